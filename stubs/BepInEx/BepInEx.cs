// Stand-in for BepInEx (plug-in loader): plug-in base class and attributes, paths under the game folder,
// and the loader that adds a plug-in component to a new GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>
    /// Base of every plug-in. Info, Config and Logger are set in the constructor, so they are ready
    /// when Awake runs (AddComponent runs Awake right after constructing the component).
    /// </summary>
    public partial class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = BepInPlugin.FromType(GetType());
            if (metadata == null)
            {
                throw new InvalidOperationException("Plug-in type " + GetType().FullName + " has no BepInPlugin attribute.");
            }

            if (!Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out PluginInfo info))
            {
                info = new PluginInfo(metadata, GetType().Assembly.Location);
                Bootstrap.Chainloader.PluginInfos[metadata.GUID] = info;
            }
            info.Instance = this;
            Info = info;
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public partial class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out System.Version parsed) ? parsed : null;
        }

        public static BepInPlugin FromType(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(BepInPlugin), true);
            return attributes.Length == 0 ? null : (BepInPlugin)attributes[0];
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    /// <summary>Folders of the BepInEx layout under the game folder (the host sets it with SetGameFolder).</summary>
    public static partial class Paths
    {
        public static string GameRootPath { get; private set; }
        public static string BepInExRootPath { get; private set; }
        public static string PluginPath { get; private set; }
        public static string ConfigPath { get; private set; }

        static Paths()
        {
            SetGameFolder(Directory.GetCurrentDirectory());
        }

        public static void SetGameFolder(string dir)
        {
            GameRootPath = Path.GetFullPath(dir);
            BepInExRootPath = Path.Combine(GameRootPath, "BepInEx");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
            ConfigPath = Path.Combine(BepInExRootPath, "config");
        }
    }

    public partial class PluginInfo
    {
        public BepInPlugin Metadata { get; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; }

        public PluginInfo(BepInPlugin metadata, string location)
        {
            Metadata = metadata;
            Location = location;
        }

        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>The loader: records the plug-in's info and adds it to a new GameObject, so its Awake runs.</summary>
    public static partial class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static T LoadPlugin<T>() where T : BaseUnityPlugin
        {
            BepInPlugin metadata = BepInPlugin.FromType(typeof(T));
            if (metadata == null)
            {
                throw new InvalidOperationException("Plug-in type " + typeof(T).FullName + " has no BepInPlugin attribute.");
            }

            Directory.CreateDirectory(Paths.ConfigPath);
            PluginInfos[metadata.GUID] = new PluginInfo(metadata, typeof(T).Assembly.Location);
            System.Console.WriteLine(ManualLogSource.Format(LogLevel.Info, "BepInEx", "Loading [" + metadata.Name + " " + metadata.Version + "]"));
            var manager = new UnityEngine.GameObject(metadata.GUID);
            ConfigFile.BeginDeferredSaves();
            try
            {
                return manager.AddComponent<T>();
            }
            finally
            {
                // The config file is written once, after Awake has bound its entries (or when its path is asked for).
                ConfigFile.EndDeferredSaves();
            }
        }
    }
}
