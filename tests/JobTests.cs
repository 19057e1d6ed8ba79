/*
 * Exercises the module's jobs end to end through SmithyHost, which each test builds with a
 * starting gold amount and then drives by talking, picking a dialog line, buying, finishing a
 * trade or passing a day. Assertions read the shared names Worker, Offer and Messages, along with
 * the main hero's gold, the party roster and the object manager's item registry. Trade tests keep
 * a fixed order: Say opens the trade, Buy picks an entry and Done settles it. After Done, the
 * generated trade items are expected to be gone unless they were kept.
 */
using System.Collections.Generic;
using System.Linq;
using BuySmithingParts.Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace BuySmithingParts.Tests
{
    // One test a job of the module, started as the example host starts it.
    public class JobTests : SmithyTests
    {
        /// <summary>
        /// Expected texts of the two player lines and the smith's answer. The dialog tests compare
        /// the player lines in this order.
        /// </summary>
        private const string PartsLine = "I would like to buy some smithing parts.";
        private const string WeaponsLine = "I would like to buy a forged weapon.";
        private const string Reply = "Have a look at what I can offer you.";

        [Fact]
        public void Start_TheGameLoadsTheModule_AndTheCampaignGetsTheBehaviour()
        {
            // Building the host alone must be enough for the campaign to receive the behaviour.
            new SmithyHost(20000);
            Assert.NotNull(Worker);
        }

        [Fact]
        public void Dialog_AddsTheBuyLinesAndTheReplyAtTheThreeSmiths_AndBuildsTheFirstOffer()
        {
            SmithyHost host = new SmithyHost(20000);
            // The same two lines and the same reply are expected under each of the three smith
            // input tokens.
            foreach (string token in new[] { "blacksmith_player", "weaponsmith_talk_player", "armorsmith_talk_player" })
            {
                List<ConversationSentence> lines = host.Starter.Sentences.Where(line => line.IsPlayer && line.InputToken == token).ToList();
                Assert.Equal(new[] { PartsLine, WeaponsLine }, lines.Select(line => line.Text));
                // Each player line must lead through its output token to a non-player reply whose
                // output token is the same smith token, so the talk returns to that smith's menu.
                Assert.All(lines, line => Assert.Contains(host.Starter.Sentences, reply => !reply.IsPlayer && reply.InputToken == line.OutputToken && reply.OutputToken == token && reply.Text == Reply));
            }
            // Talk lists the lines actually shown. With 20000 gold both lines pass their
            // conditions, which, going by the test name, also draws the first offer.
            Assert.Equal(new[] { PartsLine, WeaponsLine }, host.Talk().Select(line => line.Text));
        }

        [Fact]
        public void DailyOffer_HoldsAffordableLockedPartsWithoutRepeats_AndIsDrawnAgainAfterEachDay()
        {
            SmithyHost host = new SmithyHost(20000);
            // With 20000 gold the offer fills to six parts of tier 2 or 3. By the default price
            // rule these cost 1000 and 10000, so both tiers are affordable.
            host.Say(1);
            Assert.Equal(6, host.TradeItems.Count);
            Assert.Equal(6, Offer.Count);
            Assert.All(Offer, piece => Assert.InRange(piece.PieceTier, 2, 3));

            // After dropping to 1000 gold and passing a day, the offer is drawn again. Only tier 2
            // parts at 1000 remain affordable, so the offer becomes every tier 2 piece.
            Hero.MainHero.Gold = 1000;
            host.PassDay();
            Assert.Equal(CraftingPiece.All.Where(piece => piece.PieceTier == 2), Offer);
        }

        [Fact]
        public void PartsTrade_SellsEachOfferedPartAtItsPrice_AndDoneUnlocksWhatWasBought()
        {
            SmithyHost host = new SmithyHost(1000);
            Assert.Equal(Reply, host.Say(1));
            // Each trade entry wraps a generated item whose value is the part's price.
            List<ItemObject> items = host.TradeItems.Select(element => element.EquipmentElement.Item).ToList();
            Assert.Equal(4, items.Count);
            Assert.All(items, item => Assert.Equal(1000, item.Value));
            // While the trade is open, each generated item is registered in the object manager
            // under its string id.
            Assert.All(items, item => Assert.Same(item, MBObjectManager.Instance.GetObject<ItemObject>(item.StringId)));
            // The item name encodes the part's name, type and tier, then a line with the price,
            // where 1000 reads 1k. Matching on that name recovers the piece behind the first
            // entry.
            CraftingPiece piece = CraftingPiece.All.Single(p => items[0].Name.ToString() == p.Name + " (" + p.PieceType + ", tier 2)\nUnlock for 1k");
            // Unless createCraftedWeapon is false, the item carries a weapon design that uses the
            // offered piece.
            Assert.Contains(items[0].WeaponDesign.UsedPieces, element => element.CraftingPiece == piece);
            Assert.NotEmpty(items[0].Weapons);

            // Buying the first entry spends all 1000 gold. Done then turns the purchase into an
            // unlock instead of leaving the item in the roster.
            Assert.True(host.Buy(1));
            host.Done();
            Assert.True(CraftingBehavior.IsOpened(piece));
            Assert.Contains("New Smithing Part Unlocked: " + piece.Name + ".", Messages.ToString());
            Assert.Equal(0, Hero.MainHero.Gold);
            Assert.Empty(Hero.MainHero.PartyBelongedTo.ItemRoster);
            // Every generated part item, bought or not, is expected to be unregistered after Done.
            Assert.All(items, item => Assert.Null(MBObjectManager.Instance.GetObject<ItemObject>(item.StringId)));
            Assert.DoesNotContain("ERROR", Messages.ToString());
            // Reopening with 1000 gold offers one part fewer, since the bought piece is now
            // unlocked.
            Hero.MainHero.Gold = 1000;
            host.Say(1);
            Assert.Equal(3, host.TradeItems.Count);
        }

        [Fact]
        public void WeaponsTrade_OffersForgedWeaponsOfTheTown_AndDoneKeepsWhatWasBought()
        {
            SmithyHost host = new SmithyHost(5000);
            List<ItemObject> crafted = new List<ItemObject>();
            // Records each item announced as newly crafted, so the test can check that Done
            // announces only the bought weapon.
            CampaignEvents.OnNewItemCraftedEvent.AddNonSerializedListener(this, (item, overrideData) => crafted.Add(item));
            Assert.Equal(Reply, host.Say(2));
            List<ItemObject> items = host.TradeItems.Select(element => element.EquipmentElement.Item).ToList();
            // With 5000 gold the weapons trade lists sixteen forged items, each named with the
            // town prefix and given the current settlement's culture.
            Assert.Equal(16, items.Count);
            Assert.All(items, item => Assert.StartsWith("Northwatch Forged ", item.Name.ToString()));
            Assert.All(items, item => Assert.Same(Settlement.CurrentSettlement.Culture, item.Culture));

            Assert.True(host.Buy(1));
            host.Done();
            Assert.Equal(new[] { items[0] }, crafted);
            Assert.Same(items[0], Hero.MainHero.PartyBelongedTo.ItemRoster.Single().EquipmentElement.Item);
            // The bought weapon stays registered and sits in the party roster, while the unbought
            // ones are unregistered.
            Assert.Same(items[0], MBObjectManager.Instance.GetObject<ItemObject>(items[0].StringId));
            Assert.All(items.Skip(1), item => Assert.Null(MBObjectManager.Instance.GetObject<ItemObject>(item.StringId)));
            Assert.DoesNotContain("ERROR", Messages.ToString());
        }

        [Fact]
        public void OpenPart_ShortOfGoldWarnsAndDropsThePiece_ElseUnlocksItForTheGold()
        {
            new SmithyHost(1000);
            List<CraftingPiece> unlocked = new List<CraftingPiece>();
            // Collects the pieces passed to the unlock event, so the refused purchase can be shown
            // to fire nothing.
            CampaignEvents.CraftingPartUnlockedEvent.AddNonSerializedListener(this, unlocked.Add);

            // A cost of 1500 exceeds the 1000 gold held, so a warning is expected and the piece
            // leaves the offer still locked. In the message the cost reads 2k and the held gold
            // reads 1.00k.
            Worker.OpenPart(Piece("Blade_2"), 1500);
            Assert.Contains("You cannot afford Steel Blade: it costs 2k and you have 1.00k.", Messages.ToString());
            Assert.DoesNotContain(Piece("Blade_2"), Offer);
            Assert.False(CraftingBehavior.IsOpened(Piece("Blade_2")));

            // A cost equal to the gold held is enough. 1000 minus 1000 leaves 0, and the unlock
            // event fires once.
            Worker.OpenPart(Piece("Guard_2"), 1000);
            Assert.Equal(new[] { Piece("Guard_2") }, unlocked);
            Assert.True(CraftingBehavior.IsOpened(Piece("Guard_2")));
            Assert.Equal(0, Hero.MainHero.Gold);
            Assert.Contains("You unlocked Steel Guard for 1k; you have 0 left.", Messages.ToString());
        }

        [Fact]
        public void CheckDialogSmithingPart_IsTrueForALockedPieceOnOffer()
        {
            new SmithyHost(1000);
            // At 1000 gold Blade_2 is on offer and locked, while Blade_3 is not on offer. Once
            // OpenPart without a cost unlocks Blade_2, the check turns false for it.
            Assert.True(Worker.CheckDialogSmithingPart(Piece("Blade_2")));
            Assert.False(Worker.CheckDialogSmithingPart(Piece("Blade_3")));
            Worker.OpenPart(Piece("Blade_2"));
            Assert.False(Worker.CheckDialogSmithingPart(Piece("Blade_2")));
        }

        [Fact]
        public void Settings_ReadTheValue_TheDefaultForAMissingKey_AndEmptyForABlankValue()
        {
            BuySmithingPartsWorker worker = new BuySmithingPartsWorker();
            // Only usedialog is set, and it is set to a blank value.
            using (new Settings(("usedialog", "")))
            {
                // The request line comes from the configuration, not from the default. A key with
                // no entry falls back to the given default, while a blank value is returned as
                // empty instead of being replaced.
                Assert.Equal(PartsLine, EasyConfig.ReadConfigValue(worker, "player_request_smithing_recipies", "default"));
                Assert.Equal("6", EasyConfig.ReadConfigValue(worker, "max_options", "6"));
                Assert.Equal("", EasyConfig.ReadConfigValue(worker, "usedialog", "false"));
            }
        }
    }
}
