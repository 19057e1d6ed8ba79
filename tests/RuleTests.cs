/*
 * Checks the rules behind the jobs by changing one input at a time: the game type at start,
 * configuration values set in Settings blocks, and the starting gold handed to SmithyHost. Each
 * Settings object is disposed when its using block ends, so every host that depends on those
 * values is built inside the block. Expected counts, prices and message texts are compared with
 * the offer, the trade entries and the message log.
 */
using System.Linq;
using BuySmithingParts.Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using Xunit;

namespace BuySmithingParts.Tests
{
    // The rules, branches and error paths that the jobs rest on.
    public class RuleTests : SmithyTests
    {
        /// <summary>
        /// A module subclass that only records whether BeginGameStart was called.
        /// </summary>
        private class StartProbe : BuySmithingPartsModule
        {
            public bool Began;

            public override void BeginGameStart(Game game) => Began = true;
        }

        [Fact]
        public void Start_AnotherGameTypeGetsNoBehaviour_ButBegins()
        {
            new Campaign();
            StartProbe module = new StartProbe();
            // With a plain GameType instead of a campaign, the module still gets BeginGameStart,
            // but no worker is attached.
            Game.StartNewGame(new GameType(), new CampaignGameStarter(), module);
            Assert.Null(Worker);
            Assert.True(module.Began);
        }

        [Fact]
        public void Price_ComesFromPieceCostTier_ElseIsTenTimesTenToTheTier()
        {
            // Tier 3 parts take 700 from PieceCost_Tier_3, while tier 2 parts keep the computed 10
            // × 10² = 1000. At 1000 gold both tiers are affordable, so max_options of 8 fills the
            // trade.
            using (new Settings(("PieceCost_Tier_3", "700"), ("max_options", "8")))
            {
                SmithyHost host = new SmithyHost(1000);
                host.Say(1);
                Assert.Equal(8, host.TradeItems.Count);
                Assert.All(host.TradeItems, element => Assert.Equal(element.EquipmentElement.Item.Name.ToString().Contains("tier 3") ? 700 : 1000, element.EquipmentElement.Item.Value));
            }
        }

        [Theory]
        [InlineData("false", 2)]
        [InlineData("true", 3)]
        public void Offer_IsCappedByMaxTradeOptionsWhenUseDialogIsFalse_ElseByMaxOptions(string useDialog, int expected)
        {
            // With usedialog false the offer is capped by max_trade_options, here 2. With
            // usedialog true it is capped by max_options, here 3.
            using (new Settings(("usedialog", useDialog), ("max_options", "3"), ("max_trade_options", "2")))
            {
                new SmithyHost(20000);
                Assert.Equal(expected, Offer.Count);
            }
        }

        [Fact]
        public void Counts_StayInForce_WhenTheirSettingDoesNotParse()
        {
            // Unparseable counts leave the defaults in force: six parts on offer and sixteen
            // forged weapons.
            using (new Settings(("max_options", "x"), ("max_trade_options", "x"), ("max_buy_crafted_item_options", "x")))
            {
                SmithyHost host = new SmithyHost(20000);
                Assert.Equal(6, Offer.Count);
                host.Say(2);
                Assert.Equal(16, host.TradeItems.Count);
            }
            // A count that parses still applies even when another count setting fails to parse.
            using (new Settings(("max_options", "3"), ("max_trade_options", "x")))
            {
                new SmithyHost(20000);
                Assert.Equal(3, Offer.Count);
            }
        }

        [Fact]
        public void BuyLine_IsHiddenWithNothingOnOffer_AndAnEmptyOfferIsDrawnAgainWhileLockedPartsRemain()
        {
            // At 0 gold no part is affordable, so only the weapons line shows. Once the gold
            // rises, the requirement check draws the empty offer again, giving four parts.
            SmithyHost host = new SmithyHost(0);
            Assert.Equal(new[] { "I would like to buy a forged weapon." }, host.Talk().Select(line => line.Text));
            Hero.MainHero.Gold = 1000;
            Assert.True(Worker.CheckBasicRequirements());
            Assert.Equal(4, Offer.Count);
        }

        [Fact]
        public void Dialog_HasNoWeaponsLine_WhenPurchaseCraftedWeaponsIsFalse()
        {
            using (new Settings(("purchase_crafted_weapons", "false")))
            {
                SmithyHost host = new SmithyHost(20000);
                Assert.Equal(new[] { "I would like to buy some smithing parts." }, host.Talk().Select(line => line.Text));
            }
        }

        [Fact]
        public void PartsTrade_ShowsAPlainItem_WhenCreateCraftedWeaponIsFalse()
        {
            // Without a crafted weapon, the entry is a plain item with no design and no weapons.
            // It keeps the price and the name's tier and price line.
            using (new Settings(("createCraftedWeapon", "false")))
            {
                SmithyHost host = new SmithyHost(1000);
                host.Say(1);
                ItemObject item = host.TradeItems[0].EquipmentElement.Item;
                Assert.Null(item.WeaponDesign);
                Assert.Empty(item.Weapons);
                Assert.Equal(1000, item.Value);
                Assert.EndsWith("tier 2)\nUnlock for 1k", item.Name.ToString());
            }
        }

        /// <summary>
        /// Amounts shorten by scale. A cost of 3000000 reads 3m, held gold of 2500000 reads 2.50m,
        /// and amounts under a thousand, such as 999, stay as they are.
        /// </summary>
        [Theory]
        [InlineData(2500000, 3000000, "it costs 3m and you have 2.50m.")]
        [InlineData(999, 1000, "it costs 1k and you have 999.")]
        public void NotEnoughGold_ShortensAmountsToMillionsOrThousands(int gold, int cost, string expected)
        {
            new SmithyHost(gold);
            Worker.OpenPart(Piece("Blade_2"), cost);
            Assert.Contains(expected, Messages.ToString());
        }
    }
}
