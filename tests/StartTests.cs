/*
 * Starts the plug-in in a host process, and once inside the test process, then checks its start-up
 * log: hooks applied, wands built, config written and read, shop settings and names, and how a
 * failing spell effect is handled. The out-of-process tests read the whole log through
 * HostProcess.Run and regular expressions. The in-process test captures Console.Out itself and
 * must put it back, since Console is static and shared by every test in the process.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using Level = StandIn.Level;
using Loader = StandIn.Loader;
using Engine = StandIn.Engine;
using Xunit;

namespace JujutsuWand.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheLoaderStartsThePluginWithEveryHookAppliedAndEveryWandBuilt()
        {
            string output = HostProcess.Run(HostProcess.ConfigDir());
            // At least one hook must apply and none may fail.
            Match loaded = Regex.Match(output, @"Custom Wands 0\.14\.0 loaded \((\d+) hooks ok, 0 failed\)");
            Assert.True(loaded.Success, output);
            Assert.True(int.Parse(loaded.Groups[1].Value) > 0, output);
            // Each wand listed with its phrases at the start is built from a game wand, with its own asset id and price.
            var listed = Regex.Matches(output, @"(?m)^\[Info   :Custom Wands\]   ([^:]+): ").Select(m => m.Groups[1].Value).ToList();
            // Except leaves any wand that is listed but not built. The check also needs more than
            // 100 listed, so an empty list can't pass.
            var built = Regex.Matches(output, @"\] (.+) built from 'PropWandOf\w+' \(assetId \d+, \d+ gold\)\.").Select(m => m.Groups[1].Value).ToList();
            Assert.True(listed.Count > 100, output);
            Assert.Empty(listed.Except(built));
            Assert.Matches(@"Added \d+ incantations to 2 voice languages\.", output);
            // The stand-in game holds every part the plug-in looks for.
            Assert.DoesNotContain("[Error", output);
            Assert.DoesNotContain("[Warning", output);
        }

        [Fact]
        public void TheFirstStartWritesTheConfigFileAndTheNextReadsIt()
        {
            string dir = HostProcess.ConfigDir();
            HostProcess.Run(dir);
            // The first run writes '<Plugin.Guid>.cfg' into the directory, and the second run
            // reads the edited file back.
            string cfg = Path.Combine(dir, Plugin.Guid + ".cfg");
            Assert.True(File.Exists(cfg));
            string text = File.ReadAllText(cfg);
            Assert.Contains("[General]", text);
            // The (?m) flag lets ^ and $ match at each line, so only the InventorySlots line is
            // rewritten.
            File.WriteAllText(cfg, Regex.Replace(text, @"(?m)^InventorySlots = .*$", "InventorySlots = 6"));
            Assert.Contains("Inventory slots: 6.", HostProcess.Run(dir));
        }

        [Fact]
        public void ThePriceNameAndSeriesSettingsChangeTheShop()
        {
            // With two series off, the pool keeps Byakuya Wand, listed at the set 77 gold. It
            // drops Cursed Stick, which is still built under its new name.
            string output = HostProcess.Run(HostProcess.ConfigDir("[General]", "WandPrice = 77", "ShopStock = Always",
                "[Series]", "Original = false", "Pokemon = false", "[JujutsuWand]", "WandName = Cursed Stick"));
            Assert.Contains("Cursed Stick built from 'PropWandOfMinorArcanes' (assetId", output);
            string pool = Regex.Match(output, @"Shop wand pool: added (.*)").Groups[1].Value;
            Assert.Contains("Byakuya Wand", pool);
            Assert.DoesNotContain("Cursed Stick", pool);   // Original series off
            Assert.DoesNotContain("Charizard Wand", pool); // Pokemon series off
            Assert.Matches(@"\[shop\] listing \d: Byakuya Wand for 77 gold", output);
        }

        [Fact]
        public void AWandsConfiguredNameIsWhatTheGameShowsForItsKey()
        {
            string output = WandSession.Use("Saitama", "Caped Baldy", new string[0], "[SaitamaWand]", "WandName = Caped Baldy");
            Assert.Contains("[inventory] Player: added: Caped Baldy (slot 1", output);
        }

        [Fact]
        public void TheGuidanceLineHookRunsWhenTheGameDrawsTheRoute()
        {
            string output = WandSession.Use("Nen", "Nen Wand", new[] { "SPIRITUAL MESSAGE" });
            Assert.Matches(@"Spiritual Message: \d+ copies running a \d+-point route\.", output);
            Assert.DoesNotContain("guidance line of", output); // the game's own line is skipped
        }

        /// <summary>
        /// The one start inside the test process (Harmony's patches stay applied): the game lacks
        /// one of its wands, and, later, the mod's own effect code fails.
        /// </summary>
        [Fact]
        public void AMissingGameWandFailsOnlyItsWandsAndAFailingEffectIsLoggedOnceAndSwallowed()
        {
            var output = new StringWriter();
            TextWriter was = Console.Out;
            // Synchronized wraps the writer so that writes from several threads don't interleave,
            // and the finally restores the real Console.Out even when an assertion fails.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Level level = Level.Build();
                // Removing the PropWandOfBasics prefab before Load leaves DumbledoreWand without
                // its base, while Saitama Wand must still build.
                level.Manager.spawnPrefabs.RemoveAll(p => p.name == "PropWandOfBasics");
                Loader.Load(typeof(Plugin), HostProcess.ConfigDir());
                StandIn.Match.Host(level);
                Engine.Run(1f);
                // The log so far is kept so that the fault check below sees only later lines.
                string start = output.ToString();
                Assert.Contains("DumbledoreWand: couldn't find the game wand it's based on, so it won't be added.", start);
                Assert.Contains("Saitama Wand built from", start);

                // A fault in one of the mod's spell effects, as its own code would throw it.
                new Harmony("tests.fault").Patch(
                    AccessTools.Method(typeof(JogoFireTornadoSpell), "UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion"),
                    prefix: new HarmonyMethod(typeof(StartTests), nameof(Fault)));
                // Mirror needs a NetworkIdentity on the object and a server spawn before the
                // spell's RpcPlayEffect can be called.
                var go = new UnityEngine.GameObject("FaultySpell");
                go.AddComponent<Mirror.NetworkIdentity>();
                var spell = go.AddComponent<JogoFireTornadoSpell>();
                Mirror.NetworkServer.Spawn(go);
                // Two calls against one expected message show that the failure is logged once, not
                // once per call.
                spell.RpcPlayEffect(YAPYAP.SpellEffectType.Cast, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
                spell.RpcPlayEffect(YAPYAP.SpellEffectType.Cast, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
                string after = output.ToString().Substring(start.Length);
                Assert.Single(Regex.Matches(after, @"A spell effect failed and was skipped \(JogoFireTornadoSpell: InvalidOperationException effect fault\)"));
                Assert.DoesNotContain("Exception in", after);
            }
            finally { Console.SetOut(was); }
        }

        /// <summary>
        /// A Harmony prefix that throws before the effect runs, so its bool return is never
        /// reached.
        /// </summary>
        private static bool Fault() => throw new InvalidOperationException("effect fault");
    }
}
