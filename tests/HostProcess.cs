using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Runs the example host as a user would: its own process, a config folder, lines on standard input.</summary>
    internal static class HostProcess
    {
        /// <summary>A new config folder; with settings, its .cfg starts with those lines (e.g. "[General]", "InventorySlots = 6").</summary>
        public static string ConfigDir(params string[] cfgLines)
        {
            string dir = Path.Combine(Path.GetTempPath(), "jw-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            if (cfgLines.Length > 0)
                File.WriteAllLines(Path.Combine(dir, Plugin.Guid + ".cfg"), cfgLines);
            return dir;
        }

        /// <summary>What the host printed from the first line that starts with this input on.</summary>
        public static string After(string output, string input)
        {
            int at = output.IndexOf("> " + input);
            Assert.True(at >= 0, output);
            return output.Substring(at);
        }

        /// <summary>Everything the host printed for these input lines; "/quit" is added at the end.</summary>
        public static string Run(string configDir, params string[] input)
        {
            string host = Path.Combine(AppContext.BaseDirectory, "ExampleHost.dll");
            var info = new ProcessStartInfo("dotnet", "\"" + host + "\" --config \"" + configDir + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            var output = new StringBuilder();
            using (Process p = Process.Start(info))
            {
                p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                foreach (string line in input) p.StandardInput.WriteLine(line);
                p.StandardInput.WriteLine("/quit");
                p.StandardInput.Close();
                if (!p.WaitForExit(120000)) { p.Kill(true); throw new TimeoutException("The host did not quit:\n" + output); }
                p.WaitForExit();
            }
            lock (output) return output.ToString();
        }
    }
}
