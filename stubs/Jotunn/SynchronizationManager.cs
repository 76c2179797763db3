// Stand-in for Jotunn's SynchronizationManager: the server sends the values of its plug-ins' admin-only config
// entries (tagged ConfigurationManagerAttributes.IsAdminOnly) to each client that joins, and again to every client
// after its config changes; a client sets them in memory (its SettingChanged handlers run), not in its own file.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace Jotunn.Managers
{
    public partial class SynchronizationManager
    {
        public static SynchronizationManager Instance { get; } = new SynchronizationManager();

        private const string ConfigRpc = "Jotunn_ConfigSync";
        private bool watching;

        private static IEnumerable<ConfigFile> ConfigFiles() => Chainloader.PluginInfos.Values.Where(p => p.Instance != null).Select(p => p.Instance.Config);

        private static bool IsAdminOnly(ConfigEntryBase entry) => entry.Description.Tags.OfType<ConfigurationManagerAttributes>().Any(a => a.IsAdminOnly == true);

        /// <summary>A client: the server's values arrive on the connection to it.</summary>
        public void RegisterClient(ZRpc serverRpc)
        {
            serverRpc.Register<ZPackage>(ConfigRpc, RPC_ConfigSync);
        }

        /// <summary>The server: a peer joined; it gets every admin-only value, and from now on config changes go to every peer.</summary>
        public void OnPeerJoined(ZNetPeer peer)
        {
            if (!watching)
            {
                watching = true;
                foreach (ConfigFile config in ConfigFiles())
                {
                    config.SettingChanged += (sender, e) => { if (IsAdminOnly(e.ChangedSetting)) SendToAll(new[] { e.ChangedSetting }); };
                    config.ConfigReloaded += (sender, e) => SendToAll(AdminOnlyEntries());
                }
            }
            peer.m_rpc.Invoke(ConfigRpc, Pack(AdminOnlyEntries()));
        }

        private static List<ConfigEntryBase> AdminOnlyEntries() => ConfigFiles().SelectMany(c => c.Keys.Select(k => c[k])).Where(IsAdminOnly).ToList();

        private static void SendToAll(IList<ConfigEntryBase> entries)
        {
            ZPackage pkg = Pack(entries);
            foreach (ZNetPeer peer in ZNet.instance.GetPeers().Where(p => p.IsReady()))
            {
                peer.m_rpc.Invoke(ConfigRpc, pkg);
            }
        }

        /// <summary>The entries as (section, key, value as text).</summary>
        private static ZPackage Pack(IList<ConfigEntryBase> entries)
        {
            ZPackage pkg = new ZPackage();
            pkg.Write(entries.Count);
            foreach (ConfigEntryBase entry in entries)
            {
                pkg.Write(entry.Definition.Section);
                pkg.Write(entry.Definition.Key);
                pkg.Write(entry.GetSerializedValue());
            }
            return pkg;
        }

        private static void RPC_ConfigSync(ZRpc rpc, ZPackage pkg)
        {
            int count = pkg.ReadInt();
            for (int i = 0; i < count; i++)
            {
                ConfigDefinition definition = new ConfigDefinition(pkg.ReadString(), pkg.ReadString());
                string value = pkg.ReadString();
                foreach (ConfigFile config in ConfigFiles().Where(c => c.ContainsKey(definition)))
                {
                    bool save = config.SaveOnConfigSet;
                    config.SaveOnConfigSet = false;
                    config[definition].SetSerializedValue(value);
                    config.SaveOnConfigSet = save;
                }
            }
            Logger.LogInfo("Received " + count + " admin-only config values from the server.");
        }
    }
}
