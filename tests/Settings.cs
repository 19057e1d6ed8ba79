using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BuySmithingParts.Tests
{
    // Changes BuySmithingParts.dll.config in the test output and puts it back on Dispose.
    public sealed class Settings : IDisposable
    {
        private static readonly string ConfigPath = typeof(BuySmithingPartsWorker).Assembly.Location + ".config";
        private readonly string _original = File.ReadAllText(ConfigPath);

        public Settings(params (string key, string value)[] settings)
        {
            XDocument config = XDocument.Parse(_original);
            XElement appSettings = config.Root.Element("appSettings");
            foreach ((string key, string value) in settings)
            {
                appSettings.Elements("add").Where(e => (string)e.Attribute("key") == key).Remove();
                appSettings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value)));
            }
            config.Save(ConfigPath);
        }

        public void Dispose() => File.WriteAllText(ConfigPath, _original);
    }

    public class EasyConfigTests
    {
        [Fact]
        public void ReadsValueDefaultForMissingKeyAndEmptyForBlankValue()
        {
            BuySmithingPartsWorker worker = new BuySmithingPartsWorker();
            using (new Settings(("usedialog", "")))
            {
                Assert.Equal("I would like to buy some smithing parts.", EasyConfig.ReadConfigValue(worker, "player_request_smithing_recipies", "default"));
                Assert.Equal("6", EasyConfig.ReadConfigValue(worker, "max_options", "6"));
                Assert.Equal("", EasyConfig.ReadConfigValue(worker, "usedialog", "false"));
            }
        }
    }
}
