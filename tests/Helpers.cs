/*
 * Test support shared by the test classes. Settings rewrites the module's config file for one test
 * and restores the earlier text on Dispose. SmithyTests sends console output into Messages so
 * module messages can be checked, and looks up the worker, the crafting behavior and pieces in the
 * current campaign. Both change process-wide state, so test parallelization is turned off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BuySmithingParts.Tests
{
    // Changes BuySmithingParts.dll.config in the test output and puts it back on Dispose.
    public sealed class Settings : IDisposable
    {
        /// <summary>
        /// The config sits beside the assembly that holds BuySmithingPartsWorker and is named after
        /// it with ".config" added.
        /// </summary>
        private static readonly string ConfigPath = typeof(BuySmithingPartsWorker).Assembly.Location + ".config";
        /// <summary>
        /// Read when a Settings is created, before the constructor writes anything, so Dispose
        /// restores the earlier text.
        /// </summary>
        private readonly string _original = File.ReadAllText(ConfigPath);

        public Settings(params (string key, string value)[] settings)
        {
            XDocument config = XDocument.Parse(_original);
            XElement appSettings = config.Root.Element("appSettings");
            foreach ((string key, string value) in settings)
            {
                // Removes every existing entry with the key first, so each key ends with exactly
                // one entry holding the new value.
                appSettings.Elements("add").Where(e => (string)e.Attribute("key") == key).Remove();
                appSettings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value)));
            }
            config.Save(ConfigPath);
        }

        public void Dispose() => File.WriteAllText(ConfigPath, _original);
    }

    // Catches what the module prints through InformationManager.
    public abstract class SmithyTests : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        protected readonly StringWriter Messages = new StringWriter();

        protected SmithyTests()
        {
            // Invariant culture keeps formatted numbers in the captured messages the same on every
            // machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Console.SetOut(Messages);
        }

        public void Dispose() => Console.SetOut(_console);

        protected static BuySmithingPartsWorker Worker => Campaign.Current.GetCampaignBehavior<BuySmithingPartsWorker>();

        protected static ICraftingCampaignBehavior CraftingBehavior => Campaign.Current.GetCampaignBehavior<ICraftingCampaignBehavior>();

        /// <summary>
        /// The pieces the worker's check accepts, in CraftingPiece.All order.
        /// </summary>
        protected static List<CraftingPiece> Offer => CraftingPiece.All.Where(Worker.CheckDialogSmithingPart).ToList();

        /// <summary>
        /// Single throws unless exactly one piece has the id.
        /// </summary>
        protected static CraftingPiece Piece(string id) => CraftingPiece.All.Single(piece => piece.StringId == id);
    }
}
