/*
 * Runs the host as a user does: a fresh game folder, the typed lines on standard input, and the
 * printed lines back (Run; or Start, Send, WaitFor and Stop to act while it runs, e.g. edit a file).
 * Each run is its own process, so nothing carries over between tests but what the game folder keeps
 * (profile, config).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace NorseDemigods.Tests
{
    public sealed class HostSession
    {
        public string Game { get; } = Path.Combine(Path.GetTempPath(), "nd-test-" + Guid.NewGuid().ToString("N"));

        public string PluginFolder => Path.Combine(Game, "BepInEx", "plugins", "NorseDemigods");

        public string ConfigFile => Path.Combine(Game, "BepInEx", "config", "NorseDemigods.cfg");

        /// <summary>A session whose .cfg exists (a first run wrote it) with the given "Key = value" lines set.</summary>
        public static HostSession WithConfig(params string[] settings)
        {
            var session = new HostSession();
            session.Run("status");
            string config = File.ReadAllText(session.ConfigFile);
            foreach (string setting in settings)
            {
                string key = setting.Substring(0, setting.IndexOf(" = "));
                Xunit.Assert.Matches(new Regex("^" + Regex.Escape(key) + " = ", RegexOptions.Multiline), config);
                config = Regex.Replace(config, "^" + Regex.Escape(key) + " = .*$", setting, RegexOptions.Multiline);
            }
            File.WriteAllText(session.ConfigFile, config);
            return session;
        }

        /// <summary>How often the text stands in the output.</summary>
        public static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        private Process host;
        private readonly StringBuilder printed = new StringBuilder();
        private readonly StringBuilder errors = new StringBuilder();

        /// <summary>Starts the host on this game folder, types the lines, then quits; returns all it printed.</summary>
        public string Run(string lines, string options = "")
        {
            Start(options);
            Send(lines);
            return Stop();
        }

        /// <summary>Starts the host on this game folder and keeps it running for Send, WaitFor and Stop.</summary>
        public void Start(string options = "")
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorseDemigods.Host.exe");
            var start = new ProcessStartInfo("mono", $"--debug \"{exe}\" --game \"{Game}\" {options}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            printed.Clear();
            errors.Clear();
            host = Process.Start(start);
            host.OutputDataReceived += (sender, e) => { lock (printed) { printed.Append(e.Data).Append('\n'); } };
            host.ErrorDataReceived += (sender, e) => { lock (printed) { errors.Append(e.Data).Append('\n'); } };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
        }

        /// <summary>Types the lines ("; " separates them) into the running host.</summary>
        public void Send(string lines)
        {
            host.StandardInput.Write(lines.Replace("; ", "\n") + "\n");
            host.StandardInput.Flush();
        }

        /// <summary>Waits until the host has printed the text (that many times); returns all it printed so far.</summary>
        public string WaitFor(string text, int times = 1)
        {
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 60; Thread.Sleep(50))
            {
                lock (printed)
                {
                    string output = printed.ToString();
                    if ((output.Length - output.Replace(text, "").Length) / text.Length >= times)
                    {
                        return output;
                    }
                }
            }
            throw new TimeoutException("host did not print " + text + ": " + printed);
        }

        /// <summary>Quits the host; returns all it printed (standard output, then standard error).</summary>
        public string Stop()
        {
            Send("quit");
            host.StandardInput.Close();
            if (!host.WaitForExit(120000))
            {
                host.Kill();
                throw new TimeoutException("host did not end: " + printed);
            }
            host.WaitForExit();
            host.Dispose();
            return printed.ToString() + errors;
        }
    }
}
