/*
 * Multiplayer: a --server host and --connect hosts on 127.0.0.1, each its own process. The data-file
 * check on joining, an admin changing an online player's Demigod skill, a player's events that
 * reach its demigod through the routed RPCs, abilities against another player with PvP on, and
 * the server's admin-only config values on its clients.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace NorseDemigods.Tests
{
    /// <summary>
    /// Each test starts a --server host and then client hosts that connect to it. Clients are
    /// stopped before the server.
    /// </summary>
    public class MultiplayerTests
    {
        private static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped so the
            // server host can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static HostSession Server(out string connect, params string[] admins)
        {
            int port = FreePort();
            var server = new HostSession();
            // The game folder is created early because adminlist.txt must exist before the
            // server's first start. Each admin entry takes one line of that file.
            Directory.CreateDirectory(server.Game);
            File.WriteAllLines(Path.Combine(server.Game, "adminlist.txt"), admins);
            server.Start("--server --port " + port);
            // Waiting for the listening line means clients connect only to a server that is
            // already accepting.
            server.WaitFor("ZNet: server listening on 127.0.0.1:" + port);
            connect = "--connect 127.0.0.1:" + port;
            return server;
        }

        /// <summary>A listening server whose config has the setting.</summary>
        private static HostSession ConfiguredServer(out string connect, string setting)
        {
            int port = FreePort();
            // WithConfig has already run the host once to write the file and then set this line.
            // Only the server's file holds the setting.
            HostSession server = HostSession.WithConfig(setting);
            server.Start("--server --port " + port);
            server.WaitFor("server listening");
            connect = "--connect 127.0.0.1:" + port;
            return server;
        }

        /// <summary>The running server's file edited, then reloaded by the server.</summary>
        private static void EditWhileRunning(HostSession server, string from, string to)
        {
            // The replaced text must appear in the file, or nothing changes and the wait for a
            // reload times out.
            File.WriteAllText(server.ConfigFile, File.ReadAllText(server.ConfigFile).Replace(from, to));
            Thread.Sleep(500);
            server.Send("wait 2");
            // Returns once the server reports the reload.
            server.WaitFor("Config file reloaded");
            Thread.Sleep(500);
        }

        private static HostSession Client(string connect, string profile, string lines = "")
        {
            var client = new HostSession();
            client.Start(connect + " --profile " + profile);
            // With no lines given, a blank line goes before "status". Waiting for "player"
            // followed by the profile name returns once that status has printed, so the lines
            // typed before it have run.
            client.Send(lines + "; status");
            client.WaitFor("player " + profile);
            return client;
        }

        [Fact]
        public void ServerRefusesOtherDataFilesAndPlayersWhoAreNoAdmins()
        {
            // No admins are listed, so Sigrid's command on her own skill is refused.
            HostSession server = Server(out string connect);
            HostSession same = Client(connect, "Sigrid", "ChangeDemigodSkill 5 Sigrid");
            same.WaitFor("Only admins");
            var other = new HostSession();
            Directory.CreateDirectory(other.PluginFolder);
            string consumables = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Consumables.json"));
            // The copy differs from the test folder's file only in amounts of 10 raised to 11. The
            // server notices this and rejects Ulf, naming the file.
            File.WriteAllText(Path.Combine(other.PluginFolder, "Consumables.json"), consumables.Replace("\"Amount\": 10", "\"Amount\": 11"));
            other.Start(connect + " --profile Ulf");
            other.Send("status");
            // Ulf is disconnected before spawning, so his status finds no local player.
            other.WaitFor("no local player");

            string sameOutput = same.Stop(), otherOutput = other.Stop(), serverOutput = server.Stop();
            Assert.Contains("Data files match the server.", sameOutput);
            Assert.Contains("Only admins can change other players' demigod skill.", sameOutput);
            Assert.Contains("Player 'Sigrid' tried to change the demigod skill of 'Sigrid' without being an admin.", serverOutput);
            Assert.Contains("[Error  :    Jotunn] Disconnecting: the server uses different data files (Consumables.json).", otherOutput);
            Assert.Contains("Connection failed: The server uses different data files: Consumables.json. Install the same files as the server.", otherOutput);
            Assert.DoesNotContain("Data files match", otherOutput);
            Assert.Contains("'Ulf' disconnected", serverOutput);
        }

        [Fact]
        public void AdminChangesAnOnlineDemigodsSkillAndOtherNamesGetTheirMessage()
        {
            // The admin list holds the loopback address that the clients connect from.
            HostSession server = Server(out string connect, "127.0.0.1");
            HostSession astrid = Client(connect, "Astrid", "use DemigodRunestone; click Thor");
            HostSession bjorn = Client(connect, "Bjorn");

            // The lowercase "astrid" still finds Astrid, as the server log shows.
            astrid.Send("ChangeDemigodSkill 10 astrid; ChangeDemigodSkill 5 Bjorn; ChangeDemigodSkill 5 Nobody");
            astrid.WaitFor("No online player");
            bjorn.Send("hit 1000");
            bjorn.WaitFor("Bjorn died");
            astrid.Send("ChangeDemigodSkill 5 Bjorn; status");
            astrid.WaitFor("not spawned");
            // A second player named "ASTRID" makes "Astrid" match two online players, so the -3
            // change below is refused.
            HostSession astrid2 = Client(connect, "ASTRID");
            astrid.Send("ChangeDemigodSkill -3 Astrid");
            astrid.WaitFor("online players are named");

            string output = astrid.Stop(), serverOutput = server.Stop();
            bjorn.Stop();
            astrid2.Stop();
            Assert.Contains("[TopLeft] An admin changed your demigod skill level to 10.", output);
            Assert.Contains("Demigod skill of 'Astrid' changed from level 0 to 10.", output);
            // At skill 10, Thor's energy cap is 3, against the 2 he has at skill 0.
            Assert.Contains("demigod: Thor energy 0/3 skill 10", output);
            Assert.Contains("Player 'Astrid' is changing the demigod skill of 'astrid' by 10 levels.", serverOutput);
            Assert.Contains("Demigod skill of 'Astrid' changed from level 0 to 10.", serverOutput);
            Assert.Contains("'Bjorn' is not a demigod, so the demigod skill was not changed.", output);
            Assert.Contains("No online player is named 'Nobody'. Online players: 'Astrid', 'Bjorn'.", output);
            Assert.Contains("'Bjorn' is not spawned right now, so the demigod skill was not changed.", output);
            Assert.Contains("2 online players are named 'Astrid', so no demigod skill was changed.", output);
        }

        [Fact]
        public void BackstabOnAnotherPeersCreatureReachesTheAttackersDemigodAndEffectsAppearForTheOthers()
        {
            HostSession server = Server(out string connect);
            // Astrid spawns the Boar, so its death is reported in her output.
            HostSession astrid = Client(connect, "Astrid", "spawn Boar 60");
            HostSession ulla = Client(connect, "Ulla", "use DemigodRunestone; click Ullr; give SwordBronze; equip SwordBronze");
            // Each client waits to see the other peer's objects: Ulla's effect on becoming a
            // demigod, and Astrid's Boar.
            astrid.WaitFor("ZNet: vfx_GodExplosion of peer");
            ulla.WaitFor("ZNet: Boar of peer");

            // Ulla moves to 58.5 on the second axis, 1.5 m short of the Boar spawned at 60, before
            // attacking.
            ulla.Send("goto 0 58.5; status; attack; wait 1");
            astrid.WaitFor("Boar died");
            Thread.Sleep(500);
            ulla.Send("status");
            // The count of three covers the status from Client, the one after the goto and this
            // last one.
            ulla.WaitFor("player Ulla", 3);

            string output = ulla.Stop(), astridOutput = astrid.Stop();
            server.Stop();
            Assert.Contains("demigod: Ullr energy 0/2", output.Substring(output.IndexOf("position (0, 0, 58.5)")));
            // Energy went from 0 before the attack to 2 after it.
            Assert.StartsWith("demigod: Ullr energy 2/2", output.Substring(output.LastIndexOf("demigod: Ullr")));
            Assert.Contains("ZNet: Player of peer", astridOutput);
            Assert.DoesNotContain("Exception:", output + astridOutput);
        }

        [Fact]
        public void ClientsTakeTheServersAdminOnlyValuesOnJoiningAndAfterItsFileChangesWithoutSavingThem()
        {
            // The server's file sets the energy at base level to 7, while a client's own default
            // is 2.
            HostSession server = ConfiguredServer(out string connect, "Energy At Base Level = 7");
            HostSession astrid = Client(connect, "Astrid", "use DemigodRunestone; click Thor");
            EditWhileRunning(server, "Energy At Base Level = 7", "Energy At Base Level = 4");
            astrid.Send("status");
            // Two "player Astrid" lines are waited for: the status from Client and the one sent
            // after the edit.
            astrid.WaitFor("player Astrid", 2);

            string output = astrid.Stop();
            server.Stop();
            Assert.Contains("demigod: Thor energy 0/7 ", output);
            Assert.StartsWith("demigod: Thor energy 0/4 ", output.Substring(output.LastIndexOf("demigod: Thor")));
            // The client's own file still holds the default of 2, so the values taken from the
            // server were not saved.
            Assert.Contains("\nEnergy At Base Level = 2\n", File.ReadAllText(astrid.ConfigFile));
        }

        [Fact]
        public void ThorsDashHurtsAnotherPvpPlayerOnlyWithPvpForAbilities()
        {
            // The setting is the server's (admin-only): off at first, then on through the server's file.
            HostSession server = ConfiguredServer(out string connect, "Enable Pvp For Abilities = false");
            // Bjorn stands 5 m away, and both players have PvP switched on.
            HostSession bjorn = Client(connect, "Bjorn", "use DemigodRunestone; click Thor; RestoreEnergy; pvp on; goto 0 5");
            HostSession astrid = Client(connect, "Astrid", "use DemigodRunestone; click Thor; RestoreEnergy; pvp on");
            // Each client waits until it sees the other player before anyone dashes.
            bjorn.WaitFor("ZNet: Player of peer");
            astrid.WaitFor("ZNet: Player of peer");
            Thread.Sleep(500);
            astrid.Send("key Mouse4; status"); // through Bjorn, 5 m ahead, to beyond him
            astrid.WaitFor("player Astrid", 2);
            EditWhileRunning(server, "Enable Pvp For Abilities = false", "Enable Pvp For Abilities = true");
            bjorn.Send("key Mouse4; wait 1"); // through Astrid, now ahead of him
            astrid.WaitFor("Astrid takes");

            astrid.Stop();
            server.Stop();
            // With the setting still off, Astrid's dash left Bjorn without damage.
            Assert.DoesNotContain("Bjorn takes", bjorn.Stop());
        }
    }
}
