// Stand-in for Jotunn.Managers: registries for console commands, items, prefabs, pieces, creatures, skills,
// translations, GUI and icon rendering. Custom content goes into the game stand-in's registries (ObjectDB,
// ZNetScene, Skills) when the host reaches the matching point; the static Raise* methods fire the events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    /// <summary>Keeps the plug-ins' console commands; the host runs one by name with its arguments.</summary>
    public partial class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        public List<ConsoleCommand> CustomCommands { get; } = new List<ConsoleCommand>();

        public void AddConsoleCommand(ConsoleCommand command)
        {
            if (command == null || string.IsNullOrEmpty(command.Name))
            {
                return;
            }
            if (CustomCommands.Any(c => string.Equals(c.Name, command.Name, StringComparison.OrdinalIgnoreCase)))
            {
                Logger.LogWarning("Console command '" + command.Name + "' is already registered.");
                return;
            }
            CustomCommands.Add(command);
        }

        public ConsoleCommand GetCommand(string name)
        {
            return CustomCommands.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Runs a command line ("Name arg1 arg2"); false when no command has that name.</summary>
        public bool TryRunCommand(string line)
        {
            string[] words = (line ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return false;
            }
            ConsoleCommand command = GetCommand(words[0]);
            if (command == null)
            {
                return false;
            }
            command.Run(words.Skip(1).ToArray());
            return true;
        }
    }

    /// <summary>Custom items and recipes, added to ObjectDB (and the items to ZNetScene) once those exist.</summary>
    public partial class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public static event Action OnItemsRegistered;

        private readonly List<CustomItem> items = new List<CustomItem>();
        private readonly List<CustomRecipe> recipes = new List<CustomRecipe>();

        public bool AddItem(CustomItem customItem)
        {
            if (customItem == null || customItem.ItemPrefab == null || customItem.ItemDrop == null)
            {
                Logger.LogError("Custom item " + customItem + " has no item prefab and is not added.");
                return false;
            }
            if (items.Any(i => i.ItemPrefab.name == customItem.ItemPrefab.name))
            {
                Logger.LogWarning("Custom item '" + customItem.ItemPrefab.name + "' was already added.");
                return false;
            }
            items.Add(customItem);
            if (customItem.Recipe != null)
            {
                AddRecipe(customItem.Recipe);
            }
            return true;
        }

        public bool AddRecipe(CustomRecipe customRecipe)
        {
            if (customRecipe == null || customRecipe.Recipe == null || recipes.Contains(customRecipe))
            {
                return false;
            }
            recipes.Add(customRecipe);
            return true;
        }

        public CustomItem GetItem(string name)
        {
            return items.FirstOrDefault(i => i.ItemPrefab.name == name);
        }

        public CustomRecipe GetRecipe(string name)
        {
            return recipes.FirstOrDefault(r => r.Recipe.name == name);
        }

        /// <summary>The ItemDrop of a custom item or of an item in ObjectDB/ZNetScene with that prefab name.</summary>
        public static ItemDrop FindItemDrop(string name)
        {
            CustomItem custom = Instance.GetItem(name);
            if (custom != null)
            {
                return custom.ItemDrop;
            }
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
            if (prefab == null)
            {
                prefab = PrefabManager.Instance.GetPrefab(name);
            }
            return prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        }

        /// <summary>Puts the items and recipes not yet registered into ObjectDB and ZNetScene (when they exist).</summary>
        internal static void RegisterPending()
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null)
            {
                return;
            }
            bool added = false;
            foreach (CustomItem item in Instance.items)
            {
                if (!db.m_items.Contains(item.ItemPrefab))
                {
                    db.m_items.Add(item.ItemPrefab);
                    added = true;
                }
                PrefabManager.AddToScene(item.ItemPrefab);
            }
            foreach (CustomItem item in Instance.items.Where(i => i.Recipe != null))
            {
                Instance.AddRecipe(item.Recipe);
            }
            if (added)
            {
                db.UpdateRegisters();
            }
            foreach (CustomRecipe recipe in Instance.recipes)
            {
                if (!db.m_recipes.Contains(recipe.Recipe))
                {
                    recipe.Resolve(true);
                    db.m_recipes.Add(recipe.Recipe);
                    added = true;
                }
            }
            if (added)
            {
                Registration.SafeInvoke(OnItemsRegistered, "OnItemsRegistered");
            }
        }
    }

    /// <summary>Prefab lookups and clones (kept under an inactive container so they don't wake), and ZNetScene registration.</summary>
    public partial class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;
        public static event Action OnPrefabsRegistered;

        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private readonly List<GameObject> toRegister = new List<GameObject>();
        private Transform container;

        /// <summary>An inactive parent for the clones, so components on them don't Awake or Update.</summary>
        public Transform PrefabContainer
        {
            get
            {
                if (container == null)
                {
                    container = StandIn.NewPrefab("Jotunn_PrefabContainer").transform;
                }
                return container;
            }
        }

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject basePrefab = GetPrefab(baseName);
            if (basePrefab == null)
            {
                Logger.LogError("Could not clone prefab '" + baseName + "' as '" + name + "': not found.");
                return null;
            }
            return CreateClonedPrefab(name, basePrefab);
        }

        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            if (prefab == null)
            {
                Logger.LogError("Could not clone a missing prefab as '" + name + "'.");
                return null;
            }
            GameObject clone = UnityEngine.Object.Instantiate(prefab, PrefabContainer);
            clone.name = name;
            prefabs[name] = clone;
            return clone;
        }

        /// <summary>A blank prefab with a cube's mesh components (and a ZNetView when asked).</summary>
        public GameObject CreateEmptyPrefab(string name, bool addZNetView = true)
        {
            GameObject prefab = StandIn.NewPrefab(name);
            prefab.transform.SetParent(PrefabContainer, false);
            prefab.AddComponent<MeshFilter>();
            prefab.AddComponent<BoxCollider>();
            prefab.AddComponent<MeshRenderer>();
            if (addZNetView)
            {
                prefab.AddComponent<ZNetView>();
            }
            prefabs[name] = prefab;
            return prefab;
        }

        /// <summary>Registers the prefab into ZNetScene when the host reaches the prefab registration points.</summary>
        public void AddPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }
            prefabs[prefab.name] = prefab;
            if (!toRegister.Contains(prefab))
            {
                toRegister.Add(prefab);
            }
        }

        /// <summary>A custom prefab by name, else ZNetScene's, else an ObjectDB item.</summary>
        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (prefabs.TryGetValue(name, out GameObject prefab) && prefab != null)
            {
                return prefab;
            }
            prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            if (prefab == null && ObjectDB.instance != null)
            {
                prefab = ObjectDB.instance.GetItemPrefab(name);
            }
            return prefab;
        }

        /// <summary>Adds the prefab to ZNetScene's list and name table now (or, without ZNetScene yet, when it comes).</summary>
        public void RegisterToZNetScene(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }
            if (ZNetScene.instance == null)
            {
                AddPrefab(prefab);
                return;
            }
            AddToScene(prefab);
        }

        /// <summary>True when the prefab was not in ZNetScene yet.</summary>
        internal static bool AddToScene(GameObject prefab)
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null || prefab == null || scene.m_prefabs.Contains(prefab))
            {
                return false;
            }
            scene.m_prefabs.Add(prefab);
            scene.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            return true;
        }

        /// <summary>Registers the added prefabs into the current ZNetScene (again after a new session's ZNetScene).</summary>
        internal static void RegisterPending()
        {
            bool added = false;
            foreach (GameObject prefab in Instance.toRegister)
            {
                added |= AddToScene(prefab);
            }
            if (added)
            {
                Registration.SafeInvoke(OnPrefabsRegistered, "OnPrefabsRegistered");
            }
        }

        /// <summary>Host: ObjectDB and ZNetScene hold the vanilla prefabs. Registers pending content, then fires the event.</summary>
        public static void RaiseVanillaPrefabsAvailable()
        {
            Registration.RegisterAll();
            Registration.SafeInvoke(OnVanillaPrefabsAvailable, "OnVanillaPrefabsAvailable");
            Registration.RegisterAll();
        }

        /// <summary>Finds loaded objects by type and name among the game's prefabs and the custom prefabs.</summary>
        public static class Cache
        {
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object
            {
                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }
                foreach (GameObject prefab in AllPrefabs())
                {
                    if (typeof(T) == typeof(GameObject))
                    {
                        if (prefab.name == name)
                        {
                            return prefab as T;
                        }
                    }
                    else if (typeof(Component).IsAssignableFrom(typeof(T)))
                    {
                        foreach (Component component in prefab.GetComponentsInChildren<Component>(true))
                        {
                            if (component is T found && component.name == name)
                            {
                                return found;
                            }
                        }
                    }
                }
                if (typeof(T) == typeof(Shader))
                {
                    return Shader.Find(name) as T;
                }
                return null;
            }

            private static IEnumerable<GameObject> AllPrefabs()
            {
                foreach (GameObject prefab in Instance.prefabs.Values)
                {
                    if (prefab != null)
                    {
                        yield return prefab;
                    }
                }
                if (ZNetScene.instance != null)
                {
                    foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
                    {
                        if (prefab != null)
                        {
                            yield return prefab;
                        }
                    }
                }
                if (ObjectDB.instance != null)
                {
                    foreach (GameObject prefab in ObjectDB.instance.m_items)
                    {
                        if (prefab != null)
                        {
                            yield return prefab;
                        }
                    }
                }
            }
        }
    }

    /// <summary>Piece tables are read from the build tools in ObjectDB (their m_buildPieces).</summary>
    public partial class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        public static event Action OnPiecesRegistered;

        public List<PieceTable> GetPieceTables()
        {
            var tables = new List<PieceTable>();
            if (ObjectDB.instance == null)
            {
                return tables;
            }
            foreach (GameObject item in ObjectDB.instance.m_items)
            {
                ItemDrop itemDrop = item != null ? item.GetComponent<ItemDrop>() : null;
                PieceTable table = itemDrop != null ? itemDrop.m_itemData.m_shared.m_buildPieces : null;
                if (table != null && !tables.Contains(table))
                {
                    tables.Add(table);
                }
            }
            return tables;
        }

        /// <summary>Host: the pieces are registered. Registers pending content, then fires the event.</summary>
        public static void RaisePiecesRegistered()
        {
            Registration.RegisterAll();
            Registration.SafeInvoke(OnPiecesRegistered, "OnPiecesRegistered");
            Registration.RegisterAll();
        }
    }

    /// <summary>Custom creatures (clones of vanilla creatures), added to ZNetScene.</summary>
    public partial class CreatureManager
    {
        public static CreatureManager Instance { get; } = new CreatureManager();

        public static event Action OnVanillaCreaturesAvailable;
        public static event Action OnCreaturesRegistered;

        private readonly List<CustomCreature> creatures = new List<CustomCreature>();

        public bool AddCreature(CustomCreature customCreature)
        {
            if (customCreature == null || customCreature.Prefab == null)
            {
                Logger.LogError("Custom creature " + customCreature + " has no prefab and is not added.");
                return false;
            }
            if (creatures.Any(c => c.Prefab.name == customCreature.Prefab.name))
            {
                Logger.LogWarning("Custom creature '" + customCreature.Prefab.name + "' was already added.");
                return false;
            }
            creatures.Add(customCreature);
            return true;
        }

        public CustomCreature GetCreature(string name)
        {
            return creatures.FirstOrDefault(c => c.Prefab.name == name);
        }

        /// <summary>A custom creature's prefab, else a vanilla creature prefab from ZNetScene.</summary>
        public GameObject GetCreaturePrefab(string name)
        {
            CustomCreature custom = GetCreature(name);
            if (custom != null)
            {
                return custom.Prefab;
            }
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            return prefab != null && prefab.GetComponent<Character>() != null ? prefab : null;
        }

        internal static void RegisterPending()
        {
            bool added = false;
            foreach (CustomCreature creature in Instance.creatures)
            {
                added |= PrefabManager.AddToScene(creature.Prefab);
            }
            if (added)
            {
                Registration.SafeInvoke(OnCreaturesRegistered, "OnCreaturesRegistered");
            }
        }

        /// <summary>Host: the vanilla creatures exist. Registers pending content, then fires the event.</summary>
        public static void RaiseVanillaCreaturesAvailable()
        {
            Registration.RegisterAll();
            Registration.SafeInvoke(OnVanillaCreaturesAvailable, "OnVanillaCreaturesAvailable");
            Registration.RegisterAll();
        }
    }

    /// <summary>Custom skills: each gets a skill type from its identifier and a SkillDef in the game's Skills.</summary>
    public partial class SkillManager
    {
        public static SkillManager Instance { get; } = new SkillManager();

        private readonly Dictionary<Skills.SkillType, SkillConfig> skills = new Dictionary<Skills.SkillType, SkillConfig>();

        public IEnumerable<SkillConfig> CustomSkills => skills.Values.ToList();

        public Skills.SkillType AddSkill(SkillConfig skillConfig)
        {
            if (skillConfig == null || string.IsNullOrEmpty(skillConfig.Identifier))
            {
                Logger.LogError("A custom skill needs an identifier.");
                return Skills.SkillType.None;
            }
            Skills.SkillType type = skillConfig.UID;
            if (skills.ContainsKey(type))
            {
                Logger.LogWarning("Custom skill '" + skillConfig.Identifier + "' was already added.");
                return type;
            }
            skills[type] = skillConfig;
            RegisterPending();
            return type;
        }

        public SkillConfig GetSkill(Skills.SkillType skillType)
        {
            return skills.TryGetValue(skillType, out SkillConfig config) ? config : null;
        }

        public SkillConfig GetSkill(string identifier)
        {
            return skills.Values.FirstOrDefault(s => s.Identifier == identifier);
        }

        /// <summary>The game's skill definition for a custom skill.</summary>
        public Skills.SkillDef ToSkillDef(SkillConfig config)
        {
            return new Skills.SkillDef
            {
                m_skill = config.UID,
                m_icon = config.Icon,
                m_description = config.Description,
                m_increseStep = config.IncreaseStep
            };
        }

        /// <summary>Adds the custom skill definitions to the game's Skills (its list of skill definitions that mods add).</summary>
        internal static void RegisterPending()
        {
            foreach (SkillConfig config in Instance.skills.Values)
            {
                if (!Skills.s_extraSkillDefs.Any(d => d.m_skill == config.UID))
                {
                    Skills.s_extraSkillDefs.Add(Instance.ToSkillDef(config));
                }
                // The game shows a skill's name through the token "skill_<number>".
                if (global::Localization.instance != null && !string.IsNullOrEmpty(config.Name))
                {
                    global::Localization.instance.AddWord("skill_" + (int)config.UID, config.Name);
                }
            }
        }
    }

    /// <summary>
    /// Translations: one CustomLocalization per plug-in assembly, filled from Translations/&lt;Language&gt;/*.json
    /// beside the plug-in, and added to the game's Localization (selected language over English).
    /// </summary>
    public partial class LocalizationManager
    {
        public const string DefaultLanguage = "English";

        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public static event Action OnLocalizationAdded;

        private readonly Dictionary<Assembly, CustomLocalization> localizations = new Dictionary<Assembly, CustomLocalization>();
        private readonly HashSet<string> loadedFiles = new HashSet<string>();

        /// <summary>The language the player chose (PlayerPrefs "language"), English when none.</summary>
        public static string SelectedLanguage => PlayerPrefs.GetString("language", DefaultLanguage);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CustomLocalization GetLocalization()
        {
            return GetLocalization(Assembly.GetCallingAssembly());
        }

        public CustomLocalization GetLocalization(Assembly assembly)
        {
            if (!localizations.TryGetValue(assembly, out CustomLocalization localization))
            {
                localization = new CustomLocalization(assembly.GetName().Name);
                localizations[assembly] = localization;
            }
            return localization;
        }

        /// <summary>The word from any plug-in's translations (selected language, then English), else "[token]".</summary>
        public string TryTranslate(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return word;
            }
            string token = word.StartsWith("$") ? word.Substring(1) : word;
            foreach (string language in new[] { SelectedLanguage, DefaultLanguage })
            {
                foreach (CustomLocalization localization in localizations.Values)
                {
                    if (localization.TryGet(language, token, out string text))
                    {
                        return text;
                    }
                }
            }
            return "[" + token + "]";
        }

        /// <summary>Loads Translations/&lt;Language&gt;/*.json files found beside each plug-in (once per file).</summary>
        public void LoadTranslationFiles()
        {
            foreach (KeyValuePair<Assembly, CustomLocalization> pair in localizations.ToList())
            {
                foreach (string folder in PluginFolders(pair.Key))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories))
                    {
                        string languageFolder = Path.GetDirectoryName(file);
                        if (!string.Equals(Path.GetFileName(Path.GetDirectoryName(languageFolder)), "Translations", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        string fullPath = Path.GetFullPath(file);
                        if (!loadedFiles.Add(fullPath))
                        {
                            continue;
                        }
                        try
                        {
                            pair.Value.AddJsonFile(Path.GetFileName(languageFolder), File.ReadAllText(fullPath));
                        }
                        catch (Exception e)
                        {
                            Logger.LogWarning("Could not read translation file " + fullPath + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>The folder of the plug-in's dll and any folder under the BepInEx plugins folder holding a dll of that name.</summary>
        private static IEnumerable<string> PluginFolders(Assembly assembly)
        {
            var folders = new List<string>();
            if (!string.IsNullOrEmpty(assembly.Location))
            {
                folders.Add(Path.GetDirectoryName(Path.GetFullPath(assembly.Location)));
            }
            if (!string.IsNullOrEmpty(Paths.PluginPath) && Directory.Exists(Paths.PluginPath))
            {
                foreach (string dll in Directory.GetFiles(Paths.PluginPath, assembly.GetName().Name + ".dll", SearchOption.AllDirectories))
                {
                    folders.Add(Path.GetDirectoryName(Path.GetFullPath(dll)));
                }
            }
            return folders.Distinct().Where(Directory.Exists).ToList();
        }

        /// <summary>Adds every plug-in's words to the game's Localization: English first, then the selected language over it.</summary>
        public void AddToGameLocalization()
        {
            global::Localization game = global::Localization.instance;
            if (game == null)
            {
                return;
            }
            string selected = SelectedLanguage;
            foreach (CustomLocalization localization in localizations.Values)
            {
                foreach (KeyValuePair<string, string> word in localization.GetTranslations(DefaultLanguage))
                {
                    game.AddWord(word.Key, word.Value);
                }
                if (selected != DefaultLanguage)
                {
                    foreach (KeyValuePair<string, string> word in localization.GetTranslations(selected))
                    {
                        game.AddWord(word.Key, word.Value);
                    }
                }
            }
        }

        /// <summary>Host: the game's localization is set up. Loads the translation files, adds them to the game, fires the event.</summary>
        public static void RaiseLocalizationAdded()
        {
            Registration.RegisterAll();
            Instance.LoadTranslationFiles();
            Instance.AddToGameLocalization();
            Registration.SafeInvoke(OnLocalizationAdded, "OnLocalizationAdded");
            Registration.RegisterAll();
        }
    }

    /// <summary>The custom GUI roots, created when the game's GUI exists; IsHeadless for a dedicated server.</summary>
    public partial class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();

        public static event Action OnCustomGUIAvailable;

        /// <summary>Set by the host for a headless dedicated server (--server), before the plug-in loads.</summary>
        public static bool Headless { get; set; }

        public static GameObject CustomGUIFront { get; private set; }
        public static GameObject CustomGUIBack { get; private set; }

        /// <summary>True on a headless dedicated server: set by the host, or a running dedicated ZNet.</summary>
        public static bool IsHeadless() => Headless || (ZNet.instance != null && ZNet.instance.IsDedicated());

        /// <summary>Host: the game's GUI exists. Creates the custom GUI roots (not on a headless server), then fires the event.</summary>
        public static void RaiseCustomGUIAvailable()
        {
            Registration.RegisterAll();
            if (!IsHeadless())
            {
                if (CustomGUIFront == null)
                {
                    CustomGUIFront = new GameObject("CustomGUIFront");
                }
                if (CustomGUIBack == null)
                {
                    CustomGUIBack = new GameObject("CustomGUIBack");
                }
            }
            Registration.SafeInvoke(OnCustomGUIAvailable, "OnCustomGUIAvailable");
            Registration.RegisterAll();
        }
    }

    /// <summary>Icon rendering: makes a blank sprite of the requested size named after the rendered prefab.</summary>
    public partial class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();

        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);

        private readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();

        public class RenderRequest
        {
            public GameObject Target { get; }
            public Quaternion Rotation { get; set; } = Quaternion.identity;
            public int Width { get; set; } = 128;
            public int Height { get; set; } = 128;
            public bool UseCache { get; set; }
            public BepInPlugin TargetPlugin { get; set; }

            public RenderRequest(GameObject target)
            {
                Target = target;
            }
        }

        public Sprite Render(RenderRequest renderRequest)
        {
            if (renderRequest?.Target == null)
            {
                return null;
            }
            string key = (renderRequest.TargetPlugin?.GUID ?? string.Empty) + "/" + renderRequest.Target.name + "/" + renderRequest.Width + "x" + renderRequest.Height;
            if (renderRequest.UseCache && cache.TryGetValue(key, out Sprite cached))
            {
                return cached;
            }
            var texture = new Texture2D(renderRequest.Width, renderRequest.Height);
            texture.name = renderRequest.Target.name;
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, renderRequest.Width, renderRequest.Height), new Vector2(0.5f, 0.5f));
            sprite.name = renderRequest.Target.name;
            if (renderRequest.UseCache)
            {
                cache[key] = sprite;
            }
            return sprite;
        }
    }

    /// <summary>Registers every manager's pending content into the game's registries that exist so far.</summary>
    internal static class Registration
    {
        /// <summary>Calls each handler of an event; one that throws is logged and the others still run (as Jotunn does).</summary>
        internal static void SafeInvoke(Action handlers, string eventName)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action handler in handlers.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Logger.LogError("Exception in " + eventName + " handler " + handler.Method.DeclaringType?.Name + "." + handler.Method.Name + ": " + e);
                }
            }
        }

        internal static void RegisterAll()
        {
            PrefabManager.RegisterPending();
            ItemManager.RegisterPending();
            CreatureManager.RegisterPending();
            SkillManager.RegisterPending();
        }
    }
}
