/*
 * Runs the host as a user does: a fresh game folder, the typed lines on standard input, and the
 * printed lines back. Each run is its own process, so nothing carries over between tests but
 * what the game folder keeps (profile, config).
 */
using System;
using System.Diagnostics;
using System.IO;

namespace NorseDemigods.Tests
{
    public sealed class HostSession
    {
        public string Game { get; } = Path.Combine(Path.GetTempPath(), "nd-test-" + Guid.NewGuid().ToString("N"));

        public string PluginFolder => Path.Combine(Game, "BepInEx", "plugins", "NorseDemigods");

        public string ConfigFile => Path.Combine(Game, "BepInEx", "config", "NorseDemigods.cfg");

        /// <summary>Starts the host on this game folder, types the lines, then quits; returns all it printed.</summary>
        public string Run(string lines, string options = "")
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorseDemigods.Host.exe");
            var start = new ProcessStartInfo("mono", $"--debug \"{exe}\" --game \"{Game}\" {options}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(lines.Replace("; ", "\n") + "\nquit\n");
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("host did not end: " + output);
                }
                return output + error.Result;
            }
        }
    }
}
