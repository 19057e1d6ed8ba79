/*
 * Builds one game state in static slots and then acts as the player. Construction runs in a set
 * order: pieces, then templates that copy them, then settlement, mission and hero, then campaign,
 * starter with the crafting behavior, game start and session launch. Talk and Say read the
 * conversation lines the module added to Starter. A line's consequence may open a trade screen,
 * after which TradeItems, Buy and Done work on InventoryManager.Instance.InventoryLogic. Building
 * a second host clears and replaces the piece and template lists and the current settlement, hero
 * and campaign.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace BuySmithingParts.Example
{
    // Does the game's part on the stand-in: loads the module from SubModule.xml, builds a small world, starts a
    // campaign with the hero standing in a town's smithy, and makes the player's moves there.
    public class SmithyHost
    {
        /// <summary>
        /// Indexed by tier minus one, so tier 3 of a blade is named "Fine Steel Blade".
        /// </summary>
        private static readonly string[] Materials = { "Iron", "Steel", "Fine Steel", "Damascus", "Masterwork" };

        public SmithyHost(int gold)
        {
            BasicCultureObject culture = new BasicCultureObject { StringId = "northern" };
            CraftingPiece.All.Clear();
            // Four piece types times five tiers gives 20 pieces with ids like "Guard_3", mesh
            // "guard_3" and weight 0.3. Only tier 1 is given by default, and only blades get
            // BladeData.
            foreach (CraftingPiece.PieceTypes pieceType in Enum.GetValues(typeof(CraftingPiece.PieceTypes)))
                for (int tier = 1; tier <= 5; tier++)
                    CraftingPiece.All.Add(new CraftingPiece
                    {
                        StringId = pieceType + "_" + tier,
                        Name = new TextObject(Materials[tier - 1] + " " + pieceType),
                        PieceType = pieceType,
                        PieceTier = tier,
                        IsGivenByDefault = tier == 1,
                        MeshName = pieceType.ToString().ToLower() + "_" + tier,
                        Weight = 0.1f * tier,
                        BladeData = pieceType == CraftingPiece.PieceTypes.Blade ? new CraftingPiece.BladeDataInfo { BodyName = "bo_sword" } : null
                    });
            // Templates are built after the pieces because CreateTemplate copies the whole current
            // piece list into each.
            CraftingTemplate.All.Clear();
            CraftingTemplate.All.Add(CreateTemplate("one_handed_sword", WeaponClass.OneHandedSword));
            CraftingTemplate.All.Add(CreateTemplate("two_handed_sword", WeaponClass.TwoHandedSword));

            Settlement.CurrentSettlement = new Settlement { StringId = "town_1", Name = new TextObject("Northwatch"), Culture = culture };
            Settlement.CurrentSettlement.SettlementComponents.Add(new SettlementComponent());
            Mission.Current = new Mission { DoesMissionRequireCivilianEquipment = true };
            Hero.MainHero = new Hero { Gold = gold, PartyBelongedTo = new MobileParty() };

            // The Campaign must exist before AddBehavior, which registers the behavior with
            // Campaign.Current. Its constructor also installs a fresh CampaignEvents.
            Campaign campaign = new Campaign();
            Starter = new CampaignGameStarter();
            Starter.AddBehavior(new CraftingCampaignBehavior());
            // StartNewGame runs the loaded module's OnGameStart with this starter. The item value
            // model is set only after that returns.
            Game.StartNewGame(campaign, Starter, LoadSubModule()).BasicModels.ItemValueModel = new DefaultItemValueModel();
            // Comes last, so OnSessionLaunched listeners find the module, the behavior and the
            // value model in place.
            campaign.LaunchSession(Starter);
        }

        public CampaignGameStarter Starter { get; }

        /// <summary>
        /// Null while no trade screen is open. Otherwise it is a new list copied from the trader
        /// roster, so Buy's index refers to the roster order at the time of the call.
        /// </summary>
        public List<ItemRosterElement> TradeItems => InventoryManager.Instance.InventoryLogic?.TraderItems.ToList();

        private static CraftingTemplate CreateTemplate(string id, WeaponClass weaponClass)
        {
            CraftingTemplate template = new CraftingTemplate { StringId = id };
            template.Pieces.AddRange(CraftingPiece.All);
            template.WeaponUsageDatas.Add(new WeaponUsageData { WeaponUsageDataId = id, WeaponClass = weaponClass, WeaponFlags = WeaponFlags.MeleeWeapon });
            return template;
        }

        private static MBSubModuleBase LoadSubModule()
        {
            // Takes the first SubModule under SubModules in SubModule.xml beside the executable.
            // Its DLLName and SubModuleClassType values name the assembly file to load and the
            // class to create.
            XElement subModule = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Root.Element("SubModules").Element("SubModule");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, (string)subModule.Element("DLLName").Attribute("value")));
            return (MBSubModuleBase)assembly.CreateInstance((string)subModule.Element("SubModuleClassType").Attribute("value"));
        }

        // The player's lines at the smith whose condition holds.
        public List<ConversationSentence> Talk() =>
            Starter.Sentences.Where(line => line.IsPlayer && line.InputToken == "blacksmith_player" && line.OnCondition()).ToList();

        // Says the player's line and returns the smith's reply.
        public string Say(int number)
        {
            // Talk is re-run, so the number refers to the lines whose condition holds now. For
            // example, "say 2" picks the second of them.
            ConversationSentence line = Talk()[number - 1];
            // The consequence runs before the reply is looked up and may open the trade screen.
            line.OnConsequence?.Invoke();
            // Picks the first smith line whose input token is the player line's output token, and
            // throws InvalidOperationException if there is none.
            return Starter.Sentences.First(reply => !reply.IsPlayer && reply.InputToken == line.OutputToken).Text;
        }

        /// <summary>
        /// A number outside 1 to Count throws ArgumentOutOfRangeException, which Program reports.
        /// </summary>
        public bool Buy(int number) => InventoryManager.Instance.InventoryLogic.BuyItem(TradeItems[number - 1]);

        /// <summary>
        /// Runs the done delegate given when the screen opened, then clears InventoryLogic, so
        /// TradeItems becomes null.
        /// </summary>
        public void Done() => InventoryManager.Instance.InventoryLogic.Done();

        public void PassDay() => Campaign.Current.PassDay();
    }
}
