/*
 * The host: does BepInEx's part (lays out the game folder, loads the plug-in so that its Awake
 * runs) and the game's part (boots the game stand-in, runs the frame loop and reads one command a
 * line from standard input, like the game's console). Game behaviour lives in stubs/; each
 * command here is a line or two that calls it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace NorseDemigods.Host
{
    using Console = System.Console;

    public static class Program
    {
        /// <summary>
        /// Printed for any unknown or incomplete argument, and for server and connect given
        /// together; Main then returns 2.
        /// </summary>
        private const string Usage = "usage: --game DIR --profile NAME --server [--port N] | --connect 127.0.0.1:PORT";

        public static int Main(string[] args)
        {
            // Defaults: the folder "game" relative to the working directory, the profile "Player",
            // and client mode.
            string game = "game", profile = "Player";
            bool server = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // Each `when` guard checks that a value follows; if one is missing, the case
                    // fails and falls to default, so usage is printed.
                    case "--game" when i + 1 < args.Length: game = args[++i]; break;
                    case "--profile" when i + 1 < args.Length: profile = args[++i]; break;
                    case "--server": server = true; break;
                    // TryParse writes straight into GameStandIn.Port; a non-numeric value fails
                    // the guard, and the default case ends the program.
                    case "--port" when i + 1 < args.Length && int.TryParse(args[i + 1], out GameStandIn.Port): i++; break;
                    case "--connect" when i + 1 < args.Length && args[i + 1].StartsWith("127.0.0.1:") && int.TryParse(args[i + 1].Substring(10), out GameStandIn.ConnectPort): i++; break;
                    default: Console.WriteLine(Usage); return 2;
                }
            }

            // ConnectPort is 0 unless --connect parsed a port, so a nonzero value here means both
            // modes were asked for.
            if (server && GameStandIn.ConnectPort != 0)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            Start(game, profile, server);
            // Lines are read on their own thread; while none waits, the network is polled (so peers get answers).
            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            // A background thread does not keep the process alive, and CompleteAdding at the end
            // of input lets the loop below finish once the queued lines are taken.
            new System.Threading.Thread(() => { string read; while ((read = Console.ReadLine()) != null) lines.Add(read); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            while (!lines.IsCompleted)
            {
                // Waits at most 10 ms for a line; on a timeout the network is polled instead.
                if (!lines.TryTake(out string line, 10))
                    ZNet.instance?.PollNetwork();
                else if (!Execute(line))
                    break;
            }
            Stop();
            return 0;
        }

        /// <summary>Lays out the game folder, loads the plug-in as BepInEx's loader does and boots the game.</summary>
        public static void Start(string game, string profile, bool server)
        {
            // The plug-in goes to game/BepInEx/plugins/<PluginName>/, next to a config folder, as
            // BepInEx lays them out.
            string pluginDir = Path.Combine(game, "BepInEx", "plugins", NorseDemigods.PluginName);
            Directory.CreateDirectory(Path.Combine(game, "BepInEx", "config"));
            Directory.CreateDirectory(pluginDir);
            // The folder of the built plug-in assembly, from which the data files are copied.
            string built = Path.GetDirectoryName(typeof(NorseDemigods).Assembly.Location);
            // The assembly is always overwritten, unlike the data files below.
            File.Copy(typeof(NorseDemigods).Assembly.Location, Path.Combine(pluginDir, NorseDemigods.PluginName + ".dll"), true);
            // Two named data files plus every .json under the build folder whose path contains
            // "Translations", made relative by cutting the folder and its separator:
            // "/out/Translations/English.json" becomes "Translations/English.json".
            foreach (string data in new[] { "SFX.json", "Consumables.json" }.Concat(Directory.GetFiles(built, "*.json", SearchOption.AllDirectories).Where(f => f.Contains("Translations")).Select(f => f.Substring(built.Length + 1))))
            {
                // Creates subfolders for nested paths such as Translations/..., which File.Copy
                // would not create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(pluginDir, data)));
                if (!File.Exists(Path.Combine(pluginDir, data))) // a data file the user edited is kept
                    File.Copy(Path.Combine(built, data), Path.Combine(pluginDir, data), false);
            }

            // The game folder is set before LoadPlugin, because the plug-in's Awake runs inside
            // that call.
            Paths.SetGameFolder(game);
            GUIManager.Headless = server;
            Chainloader.LoadPlugin<NorseDemigods>();
            // Counts the patched methods whose owners include the plug-in's GUID; Stop prints the
            // same count after teardown, so the two lines can be compared.
            Console.WriteLine("Harmony: " + HarmonyLib.Harmony.GetAllPatchedMethods().Count(m => HarmonyLib.Harmony.GetPatchInfo(m).Owners.Contains(NorseDemigods.PluginGUID)) + " methods patched by " + NorseDemigods.PluginGUID);
            // The game boots only after the plug-in has loaded and patched.
            GameStandIn.Boot(game, profile, server);
        }

        /// <summary>Logout: the plug-in's OnDestroy runs with the game's end.</summary>
        public static void Stop()
        {
            // Object.Destroy takes effect only at the end of a frame, so a Step follows before the
            // patches are counted again.
            GameStandIn.Shutdown();
            UnityEngine.Object.Destroy(NorseDemigods.Instance.gameObject);
            StandIn.Step();
            Console.WriteLine("Harmony: " + HarmonyLib.Harmony.GetAllPatchedMethods().Count(m => HarmonyLib.Harmony.GetPatchInfo(m).Owners.Contains(NorseDemigods.PluginGUID)) + " methods patched by " + NorseDemigods.PluginGUID);
        }

        /// <summary>Runs one typed line; false ends the session.</summary>
        public static bool Execute(string line)
        {
            // Splits on spaces and drops empty entries, so "  give  Wood 5 " gives ["give",
            // "Wood", "5"].
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            string[] rest = words.Skip(1).ToArray();
            // Console commands registered with Jotunn get the whole trimmed line first, so one
            // with the same name as a word below takes precedence.
            if (CommandManager.Instance.TryRunCommand(line.Trim()))
            {
                StandIn.Step();
                return true;
            }

            // May be null; Status handles that, and Play is only reached with a player.
            Player player = Player.m_localPlayer;
            switch (words[0].ToLowerInvariant())
            {
                case "quit":
                    return false;
                case "help":
                    CommandManager.Instance.CustomCommands.ForEach(c => Console.WriteLine(c.Name + " - " + c.Help));
                    Console.WriteLine("game: status ui click give use equip store spawn key block pvp attack secondary jump look hit goto interact craft trade map texts wait save quit");
                    return true;
                case "status":
                    Status(player);
                    return true;
                case "ui":
                    Ui();
                    return true;
                // Invariant culture makes "0.5" parse the same under every locale; a "wait"
                // without a valid number falls through to Play, which has no such case, and prints
                // the unknown-command line.
                case "wait" when rest.Length == 1 && float.TryParse(rest[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                    StandIn.Run(seconds);
                    return true;
                case "save":
                    Game.instance.SavePlayerProfile(false);
                    return true;
                // This form must come before the next one: there "on" fails the float parse, so
                // "key X on" would become a press of 0 seconds.
                case "key" when rest.Length == 2 && (rest[1] == "on" || rest[1] == "off") && Enum.TryParse(rest[0], true, out KeyCode heldKey):
                    Input.Hold(heldKey, rest[1] == "on"); // held across the next commands, like `block on`
                    StandIn.Step();
                    return true;
                case "key" when rest.Length >= 1 && Enum.TryParse(rest[0], true, out KeyCode key):
                    float held = rest.Length > 1 && float.TryParse(rest[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s) ? s : 0f;
                    Input.Press(key, held);
                    // Example: a hold of 0.5 runs 0.5 + 2 × FrameTime seconds.
                    StandIn.Run(held + StandIn.FrameTime * 2); // through the release frame
                    return true;
                case "click" when rest.Length >= 1:
                    Click(string.Join(" ", rest));
                    return true;
            }
            // A failed or unknown command prints a hint but still returns true, so the session
            // goes on.
            if (player == null || !Play(player, words[0].ToLowerInvariant(), rest))
            {
                Console.WriteLine("unknown command or missing argument: " + line.Trim() + " (type help)");
                return true;
            }
            // A successful player command is followed by 0.1 s of game time.
            StandIn.Run(0.1f);
            return true;
        }

        /// <summary>The player's inputs: each one or two calls of the game stand-in.</summary>
        private static bool Play(Player player, string command, string[] args)
        {
            float number = 0f, z = 0f;
            // args[1] is parsed once here; give and craft use it as a count, and spawn uses it as
            // a distance; hit, goto and look parse args[0] into the same variable.
            bool hasNumber = args.Length > 1 && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            // The first inventory item whose drop prefab name matches args[0], ignoring case, or
            // null.
            ItemDrop.ItemData item = args.Length > 0 ? player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab != null && i.m_dropPrefab.name.Equals(args[0], StringComparison.OrdinalIgnoreCase)) : null;
            switch (command)
            {
                case "give" when args.Length > 0:
                    // AddItem returns null when nothing was added, which counts as a failed
                    // command.
                    return player.GetInventory().AddItem(args[0], hasNumber ? (int)number : 1, 1, 0, 0L, "", false, false) != null;
                case "use" when item != null:
                    player.UseItem(player.GetInventory(), item, true);
                    return true;
                case "equip" when item != null: // a refused item shows only the game's (or plug-in's) own message
                    player.EquipItem(item, true);
                    return true;
                case "tooltip" when item != null: // the inventory's tooltip of an item, as hovering it shows
                    Console.WriteLine(Localization.instance.Localize(item.GetTooltip()));
                    return true;
                // Status effects are looked up by the stable hash of the name typed.
                case "tooltip" when args.Length > 0 && player.GetSEMan().GetStatusEffect(args[0].GetStableHashCode()) is StatusEffect effect: // a status effect's tooltip, as hovering its icon shows
                    // Newlines become ", " and trailing spaces and colons are trimmed, so an empty
                    // tooltip leaves just the name: "name: " becomes "name".
                    Console.WriteLine(Localization.instance.Localize((effect.m_name + ": " + effect.GetTooltipString().Trim().Replace("\n", ", ")).TrimEnd(' ', ':')));
                    return true;
                case "store" when item != null: // into the nearest chest, as its window does
                    Container chest = GameStandIn.Nearest<Container>(player.transform.position);
                    // Short-circuiting removes the item only after the chest took it; with no
                    // chest nearby the command fails.
                    return chest != null && chest.GetInventory().AddItem(item) && player.GetInventory().RemoveItem(item);
                case "spawn" when args.Length > 0:
                    // Without a number, the prefab is spawned at distance 3.
                    GameObject spawned = GameStandIn.Spawn(player, args[0], hasNumber ? number : 3f);
                    Console.WriteLine(spawned != null ? "spawned " + spawned.name : "no prefab " + args[0]);
                    return spawned != null;
                case "block" when args.Length == 1 && (args[0] == "on" || args[0] == "off"):
                    Input.Hold(KeyCode.Mouse1, args[0] == "on");
                    return true;
                case "pvp" when args.Length == 1 && (args[0] == "on" || args[0] == "off"): // the game's PvP switch
                    player.SetPVP(args[0] == "on");
                    return true;
                case "attack":
                    Input.Press(KeyCode.Mouse0);
                    return true;
                case "secondary":
                    Input.Press(KeyCode.Mouse2);
                    return true;
                case "jump":
                    Input.Press(KeyCode.Space);
                    return true;
                case "hit" when args.Length > 0 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out number):
                    // The damage type defaults to "blunt" when none is given.
                    GameStandIn.Hit(player, number, args.Length > 1 ? args[1] : "blunt");
                    return true;
                case "goto" when args.Length == 2 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out number) && float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out z):
                    return player.TeleportTo(new Vector3(number, 0f, z), player.transform.rotation, true);
                case "look" when args.Length == 1 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out number):
                    player.SetLookDir(Quaternion.AngleAxis(number, player.transform.right) * player.transform.forward); // mouse look: degrees down
                    return true;
                case "interact":
                    // Takes the nearest Interactable in the whole scene, with no range limit.
                    Interactable target = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<Interactable>().OrderBy(i => Vector3.Distance(((MonoBehaviour)i).transform.position, player.transform.position)).FirstOrDefault();
                    return target != null && target.Interact(player, false, false);
                case "craft" when args.Length > 0:
                    InventoryGui.instance.Craft(player, args[0], hasNumber ? (int)number : 1); // a failed craft prints its reason
                    return true;
                case "trade":
                    Trader trader = GameStandIn.Nearest<Trader>(player.transform.position);
                    // No trader nearby makes the command fail.
                    trader?.GetAvailableItems().ForEach(t => Console.WriteLine($"{t.m_prefab.name} x{t.m_stack}: {t.m_price} coins"));
                    return trader != null;
                case "map":
                    Minimap.instance.m_pins.ForEach(pin => Console.WriteLine($"pin {pin.m_name} {pin.m_type} ({pin.m_pos.x:0}, {pin.m_pos.z:0})"));
                    return true;
                case "texts":
                    TextsDialog.instance.Setup(player);
                    TextsDialog.instance.m_texts.ForEach(t => Console.WriteLine("text: " + t.m_topic));
                    return true;
            }
            return false;
        }

        private static void Status(Player player)
        {
            if (player == null)
            {
                Console.WriteLine("no local player");
                return;
            }
            Console.WriteLine(GameStandIn.Describe(player));
            Demigod demigod = player.GetComponent<Demigod>();
            if (demigod == null)
            {
                Console.WriteLine("demigod: none");
                return;
            }
            var se = demigod.DemigodStatusEffect;
            // With no status effect the energy prints empty; the skill is shown with up to two
            // decimals, so 12.345 becomes 12.35.
            Console.WriteLine($"demigod: {demigod.DemigodName} energy {se?.Energy}/{SE_Demigod.GetMaxEnergy(player)} skill {player.GetSkills().GetSkillLevel(NorseDemigods.Instance.SkillDemigod):0.##}");
            foreach (var ability in demigod.Abilities.Values)
            {
                Console.WriteLine($"  ability {ability.ClassName} ({ability.AbilityParameters.AbilityType}) energy {ability.EnergyCost} cooldown {ability.Cooldown}s{(ability.IsActive ? " active" : "")}");
            }
            // Default attributes come first; dynamic ones are added when present, and a null set
            // counts as empty.
            foreach (var attribute in demigod.DefaultAttributes.Values.Concat(demigod.DynamicAttributes?.Values ?? Enumerable.Empty<DemigodAttribute>()))
            {
                // The type name without "Attribute"; levelable is checked before upgradable, and
                // an attribute that is neither shows no level.
                Console.WriteLine($"  attribute {attribute.GetType().Name.Replace("Attribute", "")}{(attribute is ILevelableAttribute l ? " level " + l.AttributeLevel : attribute is IUpgradableAttribute u ? " level " + u.AttributeLevel : "")}");
            }
        }

        /// <summary>What the screen shows: active texts and buttons, the last messages.</summary>
        private static void Ui()
        {
            // Texts inside buttons are left out here, because the button loop prints them.
            foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => !string.IsNullOrEmpty(t.text) && t.GetComponentInParent<Button>() == null))
            {
                Console.WriteLine("text: " + text.text.Replace("\n", " | "));
            }
            foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
            {
                Console.WriteLine("button: " + string.Join(" ", button.GetComponentsInChildren<Text>().Select(t => t.text)));
            }
            foreach (string message in GameStandIn.LastMessages())
            {
                Console.WriteLine("message: " + message);
            }
        }

        private static void Click(string label)
        {
            // Matches a case-insensitive substring of any child text, so "craft" matches "Craft
            // all"; when several buttons match, the first one found is used.
            Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.GetComponentsInChildren<Text>().Any(t => t.text.IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0));
            if (button == null)
            {
                Console.WriteLine("no visible button: " + label);
                return;
            }
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e) // the event system logs a handler's exception, as the engine does
            {
                // Logging the exception instead of letting it escape keeps the session running.
                Debug.LogException(e);
            }
            // Lets a frame pass so the click's effects appear before the next command.
            StandIn.Step();
        }
    }
}
