using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace JujutsuWand.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheLoaderStartsThePluginWithEveryHookApplied()
        {
            string output = HostProcess.Run(HostProcess.ConfigDir());
            Match loaded = Regex.Match(output, @"Custom Wands 0\.14\.0 loaded \((\d+) hooks ok, 0 failed\)");
            Assert.True(loaded.Success, output);
            Assert.True(int.Parse(loaded.Groups[1].Value) > 0, output);
        }

        [Fact]
        public void TheFirstStartWritesTheConfigFileAndTheNextReadsIt()
        {
            string dir = HostProcess.ConfigDir();
            HostProcess.Run(dir);
            string cfg = Path.Combine(dir, Plugin.Guid + ".cfg");
            Assert.True(File.Exists(cfg));
            string text = File.ReadAllText(cfg);
            Assert.Contains("[General]", text);
            File.WriteAllText(cfg, Regex.Replace(text, @"(?m)^InventorySlots = .*$", "InventorySlots = 6"));
            Assert.Contains("Inventory slots: 6.", HostProcess.Run(dir));
        }
    }
}
