/*
 * Reads commands from standard input and drives one SmithyHost, built once at start, through Run.
 * Each non-blank line is echoed and then split into words. "talk" lists the player's lines
 * numbered from 1. "say N" picks one of them, prints the smith's reply and any trade items. "buy
 * N" and "done" act on the open trade screen, and "day" advances time. Every typed number is a
 * 1-based position in the latest listing.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;

namespace BuySmithingParts.Example
{
    // Commands, one a line: talk, say N, buy N, done, day. The end of input quits.
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Starting gold comes from the first argument, else 20000. A non-numeric argument
            // throws here, outside the try below, and ends the program.
            SmithyHost host = new SmithyHost(args.Length > 0 ? int.Parse(args[0]) : 20000);
            string command;
            // ReadLine returns null at the end of input, which ends the loop and the program.
            while ((command = Console.ReadLine()) != null)
            {
                string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                Console.WriteLine("> " + command);
                try
                {
                    Run(host, words);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException || e is IndexOutOfRangeException)
                {
                    // Catches the errors a bad number causes. int.Parse throws FormatException,
                    // and "say" or "buy" with no second word throws IndexOutOfRangeException. A
                    // number outside the list throws ArgumentOutOfRangeException; for example "say
                    // 0" indexes position -1. Any other exception is not caught.
                    Console.WriteLine("No such number.");
                }
            }
        }

        private static void Run(SmithyHost host, string[] words)
        {
            // Checked before the switch, so buy and done never reach an InventoryLogic that is
            // null.
            if ((words[0] == "buy" || words[0] == "done") && host.TradeItems == null)
            {
                Console.WriteLine("No trade screen is open.");
                return;
            }
            switch (words[0])
            {
                case "talk":
                    List<ConversationSentence> lines = host.Talk();
                    for (int i = 0; i < lines.Count; i++)
                        Console.WriteLine((i + 1) + ". " + lines[i].Text);
                    break;
                case "say":
                    Console.WriteLine("Smith: " + host.Say(int.Parse(words[1])));
                    List<ItemRosterElement> items = host.TradeItems;
                    // items is null unless the chosen line opened a trade screen, in which case
                    // nothing is listed.
                    for (int i = 0; items != null && i < items.Count; i++)
                        Console.WriteLine((i + 1) + ". " + items[i].EquipmentElement.Item.Name.ToString().Replace("\n", " / ") + ": " + items[i].EquipmentElement.Item.Value + " gold");
                    break;
                case "buy":
                    Console.WriteLine(host.Buy(int.Parse(words[1])) ? "Bought." : "Refused.");
                    break;
                case "done":
                    host.Done();
                    // Printed after Done so the gold and party roster show the finished trade.
                    Console.WriteLine("Gold: " + Hero.MainHero.Gold);
                    foreach (ItemRosterElement element in Hero.MainHero.PartyBelongedTo.ItemRoster)
                        Console.WriteLine("In the party: " + element.EquipmentElement.Item.Name + " x" + element.Amount);
                    break;
                case "day":
                    host.PassDay();
                    Console.WriteLine("A day passes.");
                    break;
                default:
                    Console.WriteLine("Commands: talk, say N, buy N, done, day.");
                    break;
            }
        }
    }
}
