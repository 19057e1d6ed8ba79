using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using System.Linq;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.ObjectSystem;
using System.Reflection;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using System.Threading.Tasks;
using static TaleWorlds.CampaignSystem.InventoryManager;
using static TaleWorlds.Core.Crafting;
using static System.ValueTuple;

namespace BuySmithingParts
{
    /// <summary>
    /// Campaign behavior holding the day's offer list between the dialog, the trade screen and its
    /// close callback; nothing is persisted.
    /// </summary>
    public class BuySmithingPartsWorker : CampaignBehaviorBase
    {

        /// <summary>
        /// Every part that is not given by default and not yet opened; null until
        /// refreshlockedParts first runs.
        /// </summary>
        public List<CraftingPiece> lockedParts;


        /// <summary>
        /// The parts offered today, drawn without repeats from lockedParts; parts leave it when
        /// unlocked or when a purchase fails for lack of gold.
        /// </summary>
        private List<CraftingPiece> currentInventory;

        /// <summary>
        /// Pairs each item put on the current trade screen with the part it stands for; the part is
        /// null for crafted weapons. Rebuilt every time a trade opens and read when it closes.
        /// </summary>
        private List<(EquipmentElement, CraftingPiece)> offeredInTrade;

        /// <summary>
        /// Created in openTrade; only the first branch of GenerateItem adds to it.
        /// </summary>
        private List<ItemObject> stockItemsUsed;

        /// <summary>
        /// Empty, so stock and locked parts are rebuilt from game state each session instead of
        /// being saved.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        public override void RegisterEvents()
        {
            // Dialog lines need the game starter, which is only handed over at session launch.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, addBlackSmithDialogLines);
            // Rerolls the stock daily, which also re-filters it against the hero's current gold.
            CampaignEvents.AfterDailyTickEvent.AddNonSerializedListener(this, () => refreshcurrentInventory());
        }
        public void refreshlockedParts()
        {
            lockedParts = new List<CraftingPiece>();
            ICraftingCampaignBehavior craftingBehavior = Campaign.Current.GetCampaignBehavior<ICraftingCampaignBehavior>();
            // Reads the crafting behavior of the running campaign, so this needs Campaign.Current
            // to be set.
            lockedParts = CraftingPiece.All.Where(x => !x.IsGivenByDefault && !craftingBehavior.IsOpened(x)).ToList();

        }



        /// <summary>
        /// Registers, for each of three smith dialog states, a player line that opens the parts
        /// trade, an optional line that opens the weapon trade, and a smith reply that leads back
        /// to the smith's menu.
        /// </summary>
        public void addBlackSmithDialogLines(CampaignGameStarter starter)
        {

            // Fills lockedParts before any dialog condition can run, since CheckBasicRequirements
            // reads its count.
            refreshlockedParts();

            String UseDialog = EasyConfig.ReadConfigValue(this, "usedialog", "false").ToUpper();
            
            String parentdialogid = "blacksmith_player";
            String parent1 = parentdialogid;

            var blacksmithkeyname = "player_is_buying_smithing_recipies_options";
            ConversationSentence.OnConsequenceDelegate blacksmithmethodtocall = null;
            // The first assignment is replaced at once; the output token used by all player lines
            // is the confirm-purchase key plus an index.
            blacksmithkeyname = "player_is_buying_smithing_recipies_confirm_purchase";
            // Choosing the line opens the parts trade directly as its consequence.
            blacksmithmethodtocall = new ConversationSentence.OnConsequenceDelegate(() => openTrade());
            string playertalktext = EasyConfig.ReadConfigValue(this, "player_request_smithing_recipies", "Unable to load string: " + "player_request_smithing_recipies");
                                                                                                                                                      
            // Each input token gets its own line whose id and output token carry the index, e.g.
            // index 1 gives id player_request_smithing_recipies1 and output
            // player_is_buying_smithing_recipies_confirm_purchase1.
            String[] blacksmithdialogids = { parentdialogid, "weaponsmith_talk_player", "armorsmith_talk_player" };
            for (int i = 0; i < blacksmithdialogids.Length; i++)
                starter.AddPlayerLine(
                "player_request_smithing_recipies" + i.ToString()
                , blacksmithdialogids[i], blacksmithkeyname + i.ToString(), playertalktext
                , new ConversationSentence.OnConditionDelegate(() => CheckBasicRequirements())
                , blacksmithmethodtocall);


            // The value is upper-cased, so any casing of true enables the weapon lines; the
            // default is True.
            String PurchaseWeapons = EasyConfig.ReadConfigValue(this, "purchase_crafted_weapons", "True").ToUpper();
            if (PurchaseWeapons == "TRUE")
            {
                String playertalktextwep = "player_request_buy_crafted_item";
                string playertalktextwep2 = EasyConfig.ReadConfigValue(this, playertalktextwep, "Unable to load string: " + playertalktextwep);

                // All three weapon lines share one id and lead to the same indexed confirm tokens
                // as the parts lines, so both paths end in the same smith reply; their condition
                // is always true.
                for (int i = 0; i < blacksmithdialogids.Length; i++)
                    starter.AddPlayerLine(
                        playertalktextwep
                    , blacksmithdialogids[i], "player_is_buying_smithing_recipies_confirm_purchase" + i.ToString(), playertalktextwep2
                    , new ConversationSentence.OnConditionDelegate(() => true)
                    , new ConversationSentence.OnConsequenceDelegate(() => openCraftedWeaponTrade()));
            }

            // The confirm-purchase key now serves as the smith line's id and input token and as
            // the config key of its text.
            parent1 = blacksmithkeyname;
            playertalktext = blacksmithkeyname;
            blacksmithkeyname = parentdialogid;
            playertalktext = EasyConfig.ReadConfigValue(this, playertalktext, "Unable to load string: " + playertalktext);
            // Each reply listens on its indexed confirm token and returns to the matching smith
            // state, e.g. index 2 listens on ..._confirm_purchase2 and outputs
            // armorsmith_talk_player.
            for (int i = 0; i < blacksmithdialogids.Length; i++)
                starter.AddDialogLine(
                parent1 + i.ToString()
                , parent1 + i.ToString(), blacksmithdialogids[i], playertalktext
                , new ConversationSentence.OnConditionDelegate(() => true)
                , null);


            // Prepares the pieces to be purchasable.

            refreshcurrentInventory();

        }
        /// <summary>
        /// Unlock price of a part, looked up per tier in config with a computed fallback.
        /// </summary>
        private int getPriceToUnlock(CraftingPiece p)
        {
            int cost = 0;
            // A missing or unparsable setting leaves cost at 0, and an explicit 0 is treated the
            // same way.
            int.TryParse(EasyConfig.ReadConfigValue(this, "PieceCost_Tier_" + p.PieceTier.ToString(), "0"), out cost);
            if (cost == 0)
                int.TryParse((10 * (Math.Pow(10, p.PieceTier))).ToString(), out cost);
            return cost;
        }
        /// <summary>
        /// Shortens large amounts with k or m suffixes and precision decimals, using the current
        /// culture's number format; e.g. 2000 gives 2k and 1500000 with precision 2 gives 1.50m.
        /// Amounts under 1000 are plain digits.
        /// </summary>
        private string formatCurrency(int amount, int precision = 0)
        {
            string output = amount.ToString();
            if (amount >= 1000000)
                output = string.Format("{0:n" + precision.ToString() + "}m", amount /1000000.0); //means per million
            else if (amount >= 1000)
                output = string.Format("{0:n" + precision.ToString() + "}k", amount / 1000.0); // means per thousand
            return output;
        }


        /// <summary>
        /// Rebuilds currentInventory by drawing up to max_options random affordable locked parts.
        /// </summary>
        public void refreshcurrentInventory()
        {

            // Uses a fresh locked list so parts unlocked since the last roll are not offered
            // again.
            refreshlockedParts();
            List<CraftingPiece> availablelockedParts = new List<CraftingPiece>();
            // Only parts the hero can pay for with the current gold are offered.
            availablelockedParts = lockedParts.Where(x => getPriceToUnlock(x) <= Hero.MainHero.Gold).ToList();

            // A setting that does not parse leaves the count in force.
            int max_options = 6;
            // The value parsed here also becomes the default for max_trade_options below.
            if (int.TryParse(EasyConfig.ReadConfigValue(this, "max_options", "6"), out int parsedOptions)) max_options = parsedOptions;
            String UseDialog = EasyConfig.ReadConfigValue(this, "usedialog", "false").ToUpper();
            // Only when usedialog is false, in any casing, can max_trade_options override the
            // count.
            if (UseDialog == "FALSE" && int.TryParse(EasyConfig.ReadConfigValue(this, "max_trade_options", max_options.ToString()), out int parsedTradeOptions))
                max_options = parsedTradeOptions; //If dialog is disabled check for max_trade_options config and use max_options if its not found


            // A new list drops yesterday's offers even if none were bought.
            currentInventory = new List<CraftingPiece>();
            // The seed is the millisecond part of the clock, so it is one of 1000 values.
            Random r = new Random(DateTime.Now.Millisecond);
            for (int i = 0; i < max_options; i++)
            {
                // Running out of affordable parts ends the draw early, so the stock can be smaller
                // than max_options, e.g. a pool of 4 with max 6 yields 4 parts.
                if (availablelockedParts.Count == 0) return;
                // Next(n) returns 0 to n-1; a one-element pool takes index 0 directly.
                int ran = availablelockedParts.Count() == 1 ? 0 : r.Next(availablelockedParts.Count());
                currentInventory.Add(availablelockedParts[ran]); //generate a random piece
                // Removing each pick from the pool is what keeps the stock free of repeats.
                availablelockedParts.Remove(availablelockedParts[ran]);
            }
        }
        /// <summary>
        /// Dialog condition for the parts line: true only when there is stock to show.
        /// </summary>
        public bool CheckBasicRequirements()
        {
            // Stock can be empty while locked parts remain, e.g. all offers were bought or removed
            // after a failed purchase, or gold was too low at the last roll; it is rolled again
            // here.
            if (currentInventory.Count == 0 && lockedParts.Count > 0) //If the user is standing in the shop all day with a full inventory and enough gold, but the inventory is empty when we wake up, refresh the inventory
            {
                refreshlockedParts();
                refreshcurrentInventory();
            }
            // Hides the line when nothing is stocked even after the reroll, or no locked parts
            // exist.
            if (currentInventory.Count == 0 || lockedParts.Count == 0) return false;
            return true;
        }

        /// <summary>
        /// True only for a part that is in today's stock and still locked in the crafting behavior.
        /// </summary>
        public bool CheckDialogSmithingPart(CraftingPiece piece)
        {
            ICraftingCampaignBehavior craftingBehavior = Campaign.Current.GetCampaignBehavior<ICraftingCampaignBehavior>();
            if (currentInventory.Contains(piece) && !craftingBehavior.IsOpened(piece))
                return true;
            return false;
        }

        /// <summary>
        /// Charges denarcost and unlocks the part, or reports missing gold; the placeholders
        /// {PieceName}, {PieceCost} and {PlayerGold} are filled in both messages.
        /// </summary>
        public void OpenPart(CraftingPiece selectedPiece, int denarcost)
        {
            if (denarcost > Hero.MainHero.Gold)
            {
                string lackGoldMessage = EasyConfig.ReadConfigValue(this, "Player_not_enough_gold_error", "unable to load string id: Player_not_enough_gold_error");
                lackGoldMessage = lackGoldMessage.Replace("{PieceName}", selectedPiece.Name.ToString()).Replace("{PieceCost}", formatCurrency(denarcost)).Replace("{PlayerGold}", formatCurrency(Hero.MainHero.Gold, 2));
                InformationManager.DisplayMessage(new InformationMessage(lackGoldMessage));
                // The part leaves the stock and is not offered again until the next roll.
                currentInventory.Remove(selectedPiece); //Player attempted to buy it, lost interest, now can't afford it and walks back to try to buy it again
            }
            else
            {
                // Raises the game's non-public part-unlocked event before the part is opened.
                callPrivateMethod(Campaign.Current.CampaignEvents, "CraftingPartUnlocked", new object[] { selectedPiece });
                OpenPart(selectedPiece);
                // Gold is taken after the unlock, so the message below shows the balance after
                // payment.
                Hero.MainHero.ChangeHeroGold(-1 * denarcost);
                string outputtxt = EasyConfig.ReadConfigValue(this, "text_message_on_purchase", "Unable to read stringid: text_message_on_purchase");
                outputtxt = outputtxt.Replace("{PieceName}", selectedPiece.Name.ToString()).Replace("{PieceCost}", formatCurrency(denarcost)).Replace("{PlayerGold}", formatCurrency(Hero.MainHero.Gold, 2));
                InformationManager.DisplayMessage(new InformationMessage(outputtxt));
            }
        }

        //Cloned from crafting class in game. So easy to unlock a part directly the ux is too much of a nightmare to change
        public void OpenPart(CraftingPiece selectedPiece)
        {
            ICraftingCampaignBehavior craftingBehavior = Campaign.Current.GetCampaignBehavior<ICraftingCampaignBehavior>();
            // Uses the crafting behavior's non-public instance OpenPart so the part is unlocked
            // the same way the game does it.
            MethodInfo openPartMethodInfo = craftingBehavior.GetType().GetMethod("OpenPart", BindingFlags.Instance | BindingFlags.NonPublic);
            openPartMethodInfo.Invoke(craftingBehavior, new object[] { selectedPiece });

            // PARTNAME must be set before the TextObject is shown so the placeholder resolves.
            GameTexts.SetVariable("PARTNAME", selectedPiece.Name);
            InformationManager.AddQuickInformation(new TextObject("{=p9F90bc0}New Smithing Part Unlocked: {PARTNAME}."));
            // This overload charges no gold; the trade-close path calls it directly for bought
            // parts.
            currentInventory.Remove(selectedPiece);
        }



        /// <summary>
        /// Builds the item that stands for a part on the trade screen, either a weapon designed
        /// around the part or a plain goods item, and gives it the unlock price as its value.
        /// </summary>
        public ItemObject GenerateItem(CraftingPiece craftingPiece, string name, int itemCost)
        {
            ItemObject result = null;

            List<ItemObject> source = new List<ItemObject>();

            if (source.Count() > 0)
            {
                stockItemsUsed.Add(source[0]);
                result = new ItemObject(source[0]);

                setPrivateProp(result, "Name", new TextObject(name));
                result.StringId =
                    !string.IsNullOrEmpty(result.StringId)
                        ? result.StringId
                        : result.WeaponDesign.HashedCode;
                setPrivateProp(result, "Id", null);
                setPrivateProp(result, "IsReady", false);
                setPrivateProp(result, "IsRegistered", false);
            }
            else
            {
                result = new ItemObject();
                bool createCraftedWeapon = true; //default to showing generic weapon
                // Any value other than true, in any casing, selects the plain goods item.
                if (EasyConfig.ReadConfigValue(this, "createCraftedWeapon", "true").ToUpper() != "TRUE")
                    createCraftedWeapon = false;
                if (createCraftedWeapon)
                {
                    // Slots start as invalid placeholders in Blade, Guard, Handle, Pommel order,
                    // because the next step indexes by (int)PieceType and so relies on those enum
                    // values matching these positions.
                    WeaponDesignElement[] craftingpiecearray = {
                    WeaponDesignElement.GetInvalidPieceForType(CraftingPiece.PieceTypes.Blade),
                    WeaponDesignElement.GetInvalidPieceForType(CraftingPiece.PieceTypes.Guard),
                    WeaponDesignElement.GetInvalidPieceForType(CraftingPiece.PieceTypes.Handle),
                    WeaponDesignElement.GetInvalidPieceForType(CraftingPiece.PieceTypes.Pommel)
                    };
                    craftingpiecearray[(int)craftingPiece.PieceType] = WeaponDesignElement.CreateUsablePiece(craftingPiece);
                    List<CraftingTemplate> templatesthathavepiece = CraftingTemplate.All.Where(x => x.Pieces.Contains(craftingPiece)).ToList();
                    // Takes the first template that contains the part, or the first template of
                    // all if none does.
                    CraftingTemplate basetemplate = templatesthathavepiece.Count == 0 ? CraftingTemplate.All.First() : templatesthathavepiece.First(); //find all templates that have the piece. else just take the first template
                    for (int i = 0; i < craftingpiecearray.Length; i++)
                    {
                        // Every slot except the part's own gets the template's first piece of that
                        // type; a slot with no such piece keeps its invalid placeholder.
                        if (i != (int)craftingPiece.PieceType)
                        {
                            List<CraftingPiece> Cpieces = basetemplate.Pieces.Where(x => (int)x.PieceType == i).ToList();
                            if (Cpieces.Count() > 0)
                            {
                                craftingpiecearray[i] = WeaponDesignElement.CreateUsablePiece(Cpieces.First());
                            }
                        }
                    }
                    // The template is looked up again by its StringId to build the design.
                    WeaponDesign wd = new WeaponDesign(CraftingTemplate.GetTemplateFromId(basetemplate.StringId), craftingPiece.Name.ToString(), craftingpiecearray);

                    // Culture comes from the current settlement, so this runs only while the
                    // player is in one.
                    GenerateItem(wd, name, Settlement.CurrentSettlement.Culture, ref result, null, getPriceToUnlock(craftingPiece));

                }
                else //create generic weapon. Was created to fix bad weapons, besides thats the only difference to the original game.
                {
                    // The part's hash code gives the plain item its StringId, which
                    // RegisterTempItemObject checks for duplicates.
                    result.StringId = craftingPiece.GetHashCode().ToString();
                    InitItemObject(result, new TextObject(name), craftingPiece.MeshName);
                }
            }

            // Set after both branches so the trade screen shows the unlock price as the item's
            // value.
            setPrivateProp(result, "Value", itemCost);
            result.DetermineItemCategoryForItem();

            return result;
        }




        /// <summary>
        /// Turns a weapon design into a crafted item: sums weight, picks appearance and flags, sets
        /// the item's data by reflection and then attaches its weapon usages.
        /// </summary>
        public void GenerateItem(WeaponDesign weaponDesign, string name, BasicCultureObject culture, ref ItemObject itemObject, OverrideData overridenData, int itemCost)
        {

            if (itemObject == null)
                itemObject = new ItemObject();
            // A missing override means all-zero overrides, so the override weight added later is
            // 0.
            if (overridenData == null)
                overridenData = new OverrideData(0f, 0, 0, 0, 0);
            // Weight is the sum of every slot's scaled weight rounded to two decimals, e.g. 0.8 +
            // 0.35 + 0.2 gives 1.35.
            float weight = (float)Math.Round(weaponDesign.UsedPieces.Sum((WeaponDesignElement selectedUsablePiece) => selectedUsablePiece.ScaledWeight), 2);
            Game.Current.BasicModels.ItemValueModel?.CalculateValue(itemObject);
            // Appearance comes from slot 3 (pommel) when valid, otherwise from slot 0 (blade).
            float appearance = weaponDesign.UsedPieces[3].IsValid ? weaponDesign.UsedPieces[3].CraftingPiece.Appearance : weaponDesign.UsedPieces[0].CraftingPiece.Appearance;
            // Keeps an existing StringId and otherwise uses the design's hashed code.
            itemObject.StringId = !string.IsNullOrEmpty(itemObject.StringId) ? itemObject.StringId : weaponDesign.HashedCode;

            // Reads the item flags the game's Crafting class computes for a design, through its
            // non-public static GetItemFlags.
            MethodInfo dynMethod = typeof(Crafting).GetMethod("GetItemFlags",
            BindingFlags.Static | BindingFlags.NonPublic);
            object[] args = { weaponDesign };
            ItemFlags itemProperties = (ItemFlags)dynMethod.Invoke(new Crafting(CraftingTemplate.All.First(), culture), args);
            
            // The {=!} prefix marks the name as having no localization id so it shows as given.
            InitCraftedItemObject(ref itemObject, new TextObject("{=!}" + name), culture, itemProperties, overridenData.WeightOverriden + weight, appearance, weaponDesign);
            itemObject = GenerateCraftedItem(itemObject, weaponDesign, overridenData);
        }

        /// <summary>
        /// Adds one weapon component per template usage that no valid piece lists as unavailable.
        /// </summary>
        public ItemObject GenerateCraftedItem(ItemObject item, WeaponDesign craftedData, OverrideData overridenData)
        {
            if (item == null)
                item = new ItemObject();
            foreach (WeaponDesignElement usedPiece in craftedData.UsedPieces)
            {
                // Pieces missing from the template are only reported as debug messages; the item
                // is still built.
                if (usedPiece.IsValid && !craftedData.Template.Pieces.Contains(usedPiece.CraftingPiece))
                    displayDebugMessage("The piece with id \"" + usedPiece.CraftingPiece.StringId + "\" is missing in the template \"" + craftedData.Template.StringId + "\"");
            }
            bool usageAdded = false;
            foreach (WeaponUsageData weaponUsageData in craftedData.Template.WeaponUsageDatas)
            {
                // A usage is skipped when any valid piece names its id among its unavailable
                // usages.
                bool usable = !craftedData.UsedPieces.Any((WeaponDesignElement piece) => piece.IsValid && piece.CraftingPiece.UnavailableUsages.Any((string uc) => uc == weaponUsageData.WeaponUsageDataId));
                if (!usable) continue;
                WeaponComponentData weaponComponentData = new WeaponComponentData(item, weaponUsageData.WeaponClass, weaponUsageData.WeaponFlags | craftedData.WeaponFlags);
                // FillWeapon sits in a non-public helper nested inside Crafting and is reached by
                // reflection for each usage.
                MethodInfo method = typeof(Crafting).GetNestedType("CraftedItemGenerationHelper", BindingFlags.NonPublic | BindingFlags.Static).GetNestedType("CraftingStats", BindingFlags.NonPublic | BindingFlags.Static).GetMethod("FillWeapon");
                method.Invoke(this, new object[] { weaponComponentData, weaponUsageData, usageAdded, overridenData });
                item.AddWeapon(weaponComponentData);
                // The first usage that is added is filled with false and all later ones with
                // true.
                usageAdded = true;
            }
            return item;
        }
        /// <summary>
        /// Shows the message only when show_debug_messages is true in any casing.
        /// </summary>
        public void displayDebugMessage(string message)
        {
            if (EasyConfig.ReadConfigValue(this, "show_debug_messages", "False").ToUpper() == "TRUE")
            {
                InformationManager.DisplayMessage(new InformationMessage(message));
            }
        }

        /// <summary>
        /// Invokes a non-public method by name, trying instance then static lookup; public methods
        /// are not searched. Returns the method's result, or null with an error message when none
        /// is found, so a null result alone does not tell the two apart.
        /// </summary>
        public Object callPrivateMethod(Object o, string methodname, Object[] args)
        {
            MethodInfo dynObj = o.GetType().GetMethod(methodname, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (dynObj == null) dynObj = o.GetType().GetMethod(methodname, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (dynObj != null)
            {
                return dynObj.Invoke(o, args);
            }
            InformationManager.DisplayMessage(new InformationMessage("ERROR: BuySmithingParts.callPrivateMethod couldn't find method: " + methodname));
            return null;
        }
        /// <summary>
        /// Finds a field by trying non-public instance, non-public static, then default public
        /// lookup; on a miss it posts a message and returns null.
        /// </summary>
        public FieldInfo getPrivateField(Object o, string fieldname)
        {
            FieldInfo obj = o.GetType().GetField(fieldname, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (obj == null) obj = o.GetType().GetField(fieldname, BindingFlags.NonPublic | BindingFlags.Static);
            if (obj == null) obj = o.GetType().GetField(fieldname);
            if (obj != null)
                return obj;
            InformationManager.DisplayMessage(new InformationMessage("ERROR: BuySmithingParts.setPrivateProp couldn't find property: " + fieldname));
            return null;
        }
        /// <summary>
        /// A missing field produces two messages, one from getPrivateField and one here.
        /// </summary>
        public void setPrivateField(Object o, string fieldname, Object newvalue)
        {
            FieldInfo obj = getPrivateField(o, fieldname);
            if (obj != null)
                obj.SetValue(o, newvalue);
            else
                InformationManager.DisplayMessage(new InformationMessage("ERROR: BuySmithingParts.setPrivateProp couldn't find property: " + fieldname));

        }
        /// <summary>
        /// Returns a property's value, or null when it is missing; passing showwarning false lets
        /// callers probe for a name without a message.
        /// </summary>
        public Object getPublicProp(Object o, string fieldname, bool showwarning = true)
        {
            PropertyInfo obj = o.GetType().GetProperty(fieldname, BindingFlags.Instance | BindingFlags.Public);
            if (obj == null) obj = o.GetType().GetProperty(fieldname, BindingFlags.Static | BindingFlags.Public);
            if (obj == null) obj = o.GetType().GetProperty(fieldname);
            if (obj != null) return obj.GetValue(o);
            if (showwarning)
                InformationManager.DisplayMessage(new InformationMessage("ERROR: BuySmithingParts.getPublicProp couldn't find property: " + fieldname));
            return null;
        }
        /// <summary>
        /// Same lookup order as getPrivateField, for properties, returning the PropertyInfo itself.
        /// </summary>
        public PropertyInfo getPrivateProp(Object o, string fieldname, bool showwarning = true)
        {
            PropertyInfo obj = o.GetType().GetProperty(fieldname, BindingFlags.NonPublic | BindingFlags.Instance);
            if (obj == null) obj = o.GetType().GetProperty(fieldname, BindingFlags.NonPublic | BindingFlags.Static);
            if (obj == null) obj = o.GetType().GetProperty(fieldname);
            if (obj != null) return obj;
            if (showwarning)
                InformationManager.DisplayMessage(new InformationMessage("ERROR: BuySmithingParts.getPublicProp couldn't find property: " + fieldname));
            return null;
        }
        public void setPrivateProp(Object o, string fieldname, Object newvalue)
        {
            PropertyInfo obj = getPrivateProp(o, fieldname);
            if (obj != null)
                obj.SetValue(o, newvalue);
            else
                InformationManager.DisplayMessage(new InformationMessage("ERROR: BuySmithingParts.setPrivateProp couldn't find property: " + fieldname));

        }
        /// <summary>
        /// Sets up a plain goods item with weight 1, an unassigned category and the part's mesh.
        /// </summary>
        public void InitItemObject(ItemObject itemObject, TextObject name, string meshname)
        {
            setPrivateProp(itemObject, "Weight", 1);
            setPrivateProp(itemObject, "Name", name);
            setPrivateProp(itemObject, "ItemCategory", DefaultItemCategories.Unassigned);
            setPrivateProp(itemObject, "MultiMeshName", meshname);
            setPrivateProp(itemObject, "RecalculateBody", false);
            // Type is written as a field, unlike the other members set here.
            setPrivateField(itemObject, "Type", ItemObject.ItemTypeEnum.Goods);
        }
        /// <summary>
        /// Fills a crafted item's data by reflection from the design, culture, flags, weight and
        /// appearance.
        /// </summary>
        public void InitCraftedItemObject(ref ItemObject itemObject, TextObject name, BasicCultureObject culture, ItemFlags itemProperties, float weight, float appearance, WeaponDesign craftedData)
        {
            // Body names come from slot 0's blade data; a piece without blade data gives null
            // through ?.
            string bodyName = craftedData.UsedPieces[0].CraftingPiece.BladeData?.BodyName;
            string holsterBodyName = craftedData.UsedPieces[0].CraftingPiece.BladeData?.HolsterBodyName;

            setPrivateProp(itemObject, "Weight", weight);
            setPrivateProp(itemObject, "Name", name);
            setPrivateProp(itemObject, "MultiMeshName", "");
            setPrivateProp(itemObject, "HolsterMeshName", null);
            setPrivateProp(itemObject, "HolsterWithWeaponMeshName", null);
            setPrivateProp(itemObject, "ItemHolsters", (string[])craftedData.Template.ItemHolsters.Clone());
            setPrivateProp(itemObject, "ItemHolsters", null);
            setPrivateProp(itemObject, "HolsterPositionShift", craftedData.HolsterShiftAmount);
            setPrivateProp(itemObject, "FlyingMeshName", null);
            setPrivateProp(itemObject, "BodyName", bodyName);
            // The holster body falls back to the main body when the piece has no holster body.
            setPrivateProp(itemObject, "HolsterBodyName", holsterBodyName ?? bodyName);
            setPrivateProp(itemObject, "CollisionBodyName", "");
            setPrivateProp(itemObject, "RecalculateBody", true);
            setPrivateProp(itemObject, "Culture", culture);
            setPrivateProp(itemObject, "Difficulty", 0);
            setPrivateProp(itemObject, "ScaleFactor", 1f);
            setPrivateField(itemObject, "Type", ItemObject.ItemTypeEnum.Goods);
            setPrivateProp(itemObject, "ItemFlags", itemProperties);
            setPrivateProp(itemObject, "Appearance", appearance);
            setPrivateProp(itemObject, "WeaponDesign", craftedData);
        }


        /// <summary>
        /// Offers max_buy_crafted_item_options random crafted weapons of the settlement's culture;
        /// items the player buys are kept when the screen closes.
        /// </summary>
        public void openCraftedWeaponTrade()
        {
            ItemRoster itemRoster = new ItemRoster();
            offeredInTrade = new List<(EquipmentElement, CraftingPiece)> { };

            int max_options = 16;
            // Defaults to 16 when the setting is missing or unparsable.
            if (int.TryParse(EasyConfig.ReadConfigValue(this, "max_buy_crafted_item_options", "16"), out int parsedOptions)) max_options = parsedOptions;


            for (int i = 0; i < max_options; i++)
            {
                ItemObject tempItemObjectForVisual = Crafting.CreateRandomCraftedItem(Settlement.CurrentSettlement.Culture);
                
                // Prefixes the settlement name and replaces Crafted with Forged, e.g. Crafted
                // Sword becomes <settlement> Forged Sword.
                setPrivateProp(tempItemObjectForVisual, "Name", new TextObject(Settlement.CurrentSettlement.Name.ToString() + " " + tempItemObjectForVisual.Name.ToString().Replace("Crafted ", "Forged ")));
                setPrivateProp(tempItemObjectForVisual, "NotMerchandise", true);
                
                // Registration lets the game resolve the item by StringId while it is on the trade
                // screen.
                RegisterTempItemObject(tempItemObjectForVisual);
                itemRoster.AddToCounts(tempItemObjectForVisual, 1, true);
                // The roster element is read back to record the EquipmentElement the trade screen
                // will report; the null part marks it as a weapon, not a part.
                var itemRosterElement1 = itemRoster.ElementAt(itemRoster.FindIndexOfItem(tempItemObjectForVisual));
                offeredInTrade.Add((itemRosterElement1.EquipmentElement, null));
            }

            // The settlement's first component acts as the trade partner.
            SettlementComponent settlementComponent = Settlement.CurrentSettlement.SettlementComponents.First();

            // Civilian equipment is turned off only while the screen is opened and then restored;
            // this needs Mission.Current, so the dialog must run inside a mission.
            bool civilianbefore = Mission.Current.DoesMissionRequireCivilianEquipment;
            Mission.Current.DoesMissionRequireCivilianEquipment = false;
            InventoryManager.OpenScreenAsTrade(itemRoster, settlementComponent, InventoryManager.InventoryCategoryType.None, doneWithCraftedItemPurchase);
            Mission.Current.DoesMissionRequireCivilianEquipment = civilianbefore;



        }

        /// <summary>
        /// Opens a trade screen with one generated item per stocked part; at close, bought items
        /// unlock their parts instead of staying in the party.
        /// </summary>
        public void openTrade()
        {
            ItemRoster itemRoster = new ItemRoster();
            offeredInTrade = new List<(EquipmentElement, CraftingPiece)> { };
            // Reset each opening, alongside offeredInTrade.
            stockItemsUsed = new List<ItemObject> { }; // used to count temp qty items bought.

            for (int i = 0; i < currentInventory.Count; i++)//Generate items in the current inventory
            {
                CraftingPiece selectedpiece = currentInventory[i];
                string itemDescription = EasyConfig.ReadConfigValue(this, "item_trade_description", "Unable to load string: item_trade_description");
                // Fills {PieceType}, {PieceTier}, {PieceName} and {PieceCost} and turns {NewLine}
                // into a line break, e.g. a tier 2 part with no tier setting shows cost 1k.
                itemDescription = itemDescription.Replace("{PieceType}", selectedpiece.PieceType.Description()).Replace("{PieceTier}", selectedpiece.PieceTier.ToString()).Replace("{PieceName}", selectedpiece.Name.ToString()).Replace("{PieceCost}", formatCurrency(getPriceToUnlock(selectedpiece))).Replace("{NewLine}","\n");
                ItemObject tempItemObjectForVisual = GenerateItem(selectedpiece, itemDescription, getPriceToUnlock(selectedpiece));
                
                RegisterTempItemObject(tempItemObjectForVisual);
                // One of each, so each bought element stands for a single part.
                ItemRosterElement itemRosterElement = new ItemRosterElement(tempItemObjectForVisual, 1);
                itemRoster.Add(itemRosterElement);
                offeredInTrade.Add((itemRosterElement.EquipmentElement,selectedpiece));
            }


            SettlementComponent settlementComponent = Settlement.CurrentSettlement.SettlementComponents.First();
            
            bool civilianbefore = Mission.Current.DoesMissionRequireCivilianEquipment;
            Mission.Current.DoesMissionRequireCivilianEquipment = false;
            // The parameterless wrapper runs the close logic with keepPurchasedItems false.
            InventoryManager.OpenScreenAsTrade(itemRoster, settlementComponent, InventoryManager.InventoryCategoryType.All, new DoneLogicExtrasDelegate(doneLogicExtrasDelegate));
            Mission.Current.DoesMissionRequireCivilianEquipment = civilianbefore;


        }



        /// <summary>
        /// Close callback for the weapon trade: bought items are kept.
        /// </summary>
        private void doneWithCraftedItemPurchase()
        {
            doneLogicExtrasDelegate(true);
        }
        /// <summary>
        /// Close callback for the parts trade: bought items are turned into unlocks and removed.
        /// </summary>
        private void doneLogicExtrasDelegate()
        {
            doneLogicExtrasDelegate(false);
        }
        /// <summary>
        /// Handles both trade kinds at screen close, then unregisters every offered item that was
        /// not kept.
        /// </summary>
        private void doneLogicExtrasDelegate(bool keepPurchasedItems = false)
        {
            // Probes two property names without warnings because the inventory logic is exposed
            // under either one.
            InventoryLogic inventoryLogic = (InventoryLogic)getPublicProp(InventoryManager.Instance, "InventoryLogic", false); //In 1.4.3 this version is used
            if (inventoryLogic == null) inventoryLogic = (InventoryLogic)getPublicProp(InventoryManager.Instance, "MyInventoryLogic", false); //In 1.4.2 this version is used

            List<ItemObject> playerboughtcraftpieces = new List<ItemObject> { };
            if (inventoryLogic == null)
            {
                InformationManager.DisplayMessage(new InformationMessage("ERROR: BuySmithingParts couldn't find property InventoryLogic(1.4.3) or MyInventoryLogic(1.4.2), possibly using an incompatible game version"));
            }
            else
            {
                List<(ItemRosterElement items, int number)> boughtItems = inventoryLogic.GetBoughtItems(); //we do it this way cause of some issue with some random spacing amount and removeTempItemObject would get called on the wrong thing

                if (keepPurchasedItems)
                {
                    // Keeps the offered items whose reference matches a bought element; these are
                    // the only ones spared from unregistering below.
                    playerboughtcraftpieces = boughtItems.SelectMany(x => offeredInTrade, (x, y) => new { x = x, y = y }).Where(e => e.y.Item1.Item == e.x.items.EquipmentElement.Item).Select(e => e.y.Item1.Item).ToList();

                }
                else
                {
                    // Each bought element is mapped back to its part by item reference, the part
                    // is unlocked, and one copy is taken from the party roster.
                    ItemRoster itemroster = Hero.MainHero.PartyBelongedTo.ItemRoster;
                    for (int i = 0; i < boughtItems.Count(); i++)
                    {
                        ItemRosterElement rosterElement = boughtItems[i].items;
                        List<(EquipmentElement, CraftingPiece)> purchasedpiece = new List<(EquipmentElement, CraftingPiece)>(offeredInTrade.Where(x => x.Item1.Item == rosterElement.EquipmentElement.Item));
                        if (purchasedpiece.Count > 0) OpenPart(purchasedpiece[0].Item2);
                        // One is removed per element, matching the single copy each part was
                        // offered with.
                        itemroster.AddToCounts(boughtItems[i].items.EquipmentElement.Item, -1);//need to remove the generated item
                    }
                    // Clears roster entries left at zero after the removals.
                    inventoryLogic.RemoveZeroCounts();
                }
            }


            // In parts mode the kept list is empty, so every offered item is unregistered, bought
            // or not.
            for (int i = 0; i < offeredInTrade.Count(); i++)
            {
                if (!playerboughtcraftpieces.Contains(offeredInTrade[i].Item1.Item)) //if item was not bought by player
                {
                    UnregisterTempItemObject(offeredInTrade[i].Item1.Item);
                }
                else //its the player's item
                {
                    // Raises the game's new-item-crafted event for a kept weapon through its
                    // private field and non-public Invoke, with the item and a null second
                    // argument.
                    object[] parameters = new object[] { offeredInTrade[i].Item1.Item, null };
                    object campaignEventsOnNewItemCraftedEvent = getPrivateField(CampaignEvents.Instance, "_onNewItemCraftedEvent").GetValue(CampaignEvents.Instance);

                    MethodInfo invokeMethod = campaignEventsOnNewItemCraftedEvent.GetType().GetMethod("Invoke", BindingFlags.NonPublic | BindingFlags.Instance);
                    invokeMethod.Invoke(campaignEventsOnNewItemCraftedEvent, parameters);
                }

            }

        }
        /// <summary>
        /// Skips registration when any item with the same StringId already exists, so a repeated id
        /// reuses the existing object.
        /// </summary>
        private void RegisterTempItemObject(ItemObject _tempItemObjectForVisual)
        {
            if (MBObjectManager.Instance.GetObject<ItemObject>(_tempItemObjectForVisual.StringId) != null)
                return;
            MBObjectManager.Instance.RegisterObject<ItemObject>(_tempItemObjectForVisual);
        }

        /// <summary>
        /// Null items are ignored.
        /// </summary>
        private void UnregisterTempItemObject(ItemObject _tempItemObjectForVisual)
        {
            if (_tempItemObjectForVisual == null)
                return;
            MBObjectManager.Instance.UnregisterObject(_tempItemObjectForVisual);
        }


    }
}
