// Stand-in for the game's session and screens (global namespace): Game (profile, locations, logout),
// Localization (a word table), MessageHud, Hud, Tutorial, TextsDialog (the compendium), Minimap pins,
// GameCamera, Menu, the console/chat (Terminal, Console, Chat), FejdStartup (connect errors) and ZInput.
// What the screen shows is kept for the host's "ui"; messages and prints go to standard output, one line each.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>The running game session: the player profile, the world's known locations and global keys.</summary>
public partial class Game : MonoBehaviour
{
    public static Game instance;

    public PlayerProfile m_playerProfile;
    public readonly HashSet<string> m_globalKeys = new HashSet<string>();
    /// <summary>The world's locations by name (a name may stand at several places).</summary>
    public readonly Dictionary<string, List<Vector3>> m_locations = new Dictionary<string, List<Vector3>>();
    public bool m_shuttingDown;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public PlayerProfile GetPlayerProfile() { return m_playerProfile; }

    public void AddLocation(string name, Vector3 position)
    {
        if (!m_locations.TryGetValue(name, out List<Vector3> positions))
        {
            m_locations[name] = positions = new List<Vector3>();
        }
        positions.Add(position);
    }

    /// <summary>Finds the location of that name closest to the point (or all of them) and pins it on the map.</summary>
    public void DiscoverClosestLocation(string name, Vector3 point, string pinName, int pinType, bool showMap = true, bool discoverAll = false)
    {
        if (!m_locations.TryGetValue(name, out List<Vector3> positions) || positions.Count == 0)
        {
            System.Console.WriteLine("No location named '" + name + "' found");
            return;
        }
        List<Vector3> found = new List<Vector3>();
        if (discoverAll)
        {
            found.AddRange(positions);
        }
        else
        {
            Vector3 closest = positions[0];
            foreach (Vector3 p in positions)
            {
                if (Vector3.Distance(p, point) < Vector3.Distance(closest, point)) closest = p;
            }
            found.Add(closest);
        }
        foreach (Vector3 p in found)
        {
            if (Minimap.instance != null)
            {
                Minimap.instance.DiscoverLocation(p, (Minimap.PinType)pinType, pinName, showMap);
            }
        }
    }

    /// <summary>Writes the local player into the profile and the profile to its file.</summary>
    public void SavePlayerProfile(bool setLogoutPoint)
    {
        Player player = Player.m_localPlayer;
        if (m_playerProfile == null)
        {
            return;
        }
        if (player != null)
        {
            m_playerProfile.SavePlayerData(player);
            if (setLogoutPoint)
            {
                m_playerProfile.SetLogoutPoint(player.transform.position);
            }
        }
        if (m_playerProfile.Save())
        {
            System.Console.WriteLine("Saved profile '" + m_playerProfile.GetName() + "'");
        }
    }

    /// <summary>Instantiates the player prefab at the point, makes it the local player, loads its data from the profile and spawns it.</summary>
    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        GameObject prefab = ZNetScene.instance.GetPrefab("Player");
        GameObject go = UnityEngine.Object.Instantiate(prefab, spawnPoint, Quaternion.identity);
        Player player = go.GetComponent<Player>();
        Player.m_localPlayer = player;
        m_playerProfile.LoadPlayerData(player);
        player.OnSpawned(false);
        return player;
    }

    /// <summary>Logout: the player is saved and removed.</summary>
    public void Logout()
    {
        Player player = Player.m_localPlayer;
        SavePlayerProfile(true);
        if (player != null)
        {
            if (ZNetScene.instance != null)
            {
                ZNetScene.instance.Destroy(player.gameObject);
            }
            else
            {
                UnityEngine.Object.Destroy(player.gameObject);
            }
            Player.m_localPlayer = null;
        }
        System.Console.WriteLine("Logged out");
    }
}

/// <summary>The word table: "$word" tokens are replaced by their text; a missing word shows as "[word]".</summary>
public partial class Localization
{
    private static Localization s_instance;
    public static Localization instance => s_instance ?? (s_instance = new Localization());

    private static readonly Regex s_wordPattern = new Regex(@"\$([A-Za-z0-9_]+)");
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public string GetSelectedLanguage() { return "English"; }

    public void AddWord(string key, string text)
    {
        m_translations[key.StartsWith("$") ? key.Substring(1) : key] = text;
    }

    public bool HaveWord(string key) { return m_translations.ContainsKey(key.TrimStart('$')); }

    public string Translate(string word)
    {
        word = word.TrimStart('$');
        return m_translations.TryGetValue(word, out string text) ? text : "[" + word + "]";
    }

    /// <summary>Replaces every $word in the text (words may contain further $words).</summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text ?? string.Empty;
        }
        for (int pass = 0; pass < 4 && text.Contains("$"); pass++)
        {
            string next = s_wordPattern.Replace(text, m => Translate(m.Groups[1].Value));
            if (next == text) break;
            text = next;
        }
        return text;
    }

    public string Localize(string text, params string[] words)
    {
        string result = Localize(text);
        for (int i = 0; i < words.Length; i++)
        {
            result = result.Replace("$" + (i + 1), Localize(words[i]));
        }
        return result;
    }
}

/// <summary>The messages in the middle and top left of the screen; each is printed as one line.</summary>
public partial class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;

    public readonly List<string> m_lastMessages = new List<string>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool insertFront = false)
    {
        string line = Terminal.OneLine(Localization.instance.Localize(text));
        if (amount > 1)
        {
            line += " x" + amount;
        }
        m_lastMessages.Add("[" + type + "] " + line);
        if (m_lastMessages.Count > 10)
        {
            m_lastMessages.RemoveAt(0);
        }
        System.Console.WriteLine("[" + type + "] " + line);
    }

    public void ShowBiomeFoundMsg(string text, bool playStinger) { ShowMessage(MessageType.Center, text); }
}

/// <summary>The inventory and crafting screen: crafting takes the recipe's resources and gives the item.</summary>
public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>Crafts the item with that prefab name at the station of its recipe within range of the player, as the crafting menu does (a quality above 1 upgrades the carried item, as the upgrade tab does).</summary>
    public bool Craft(Player player, string itemPrefabName, int quality = 1)
    {
        Recipe recipe = ObjectDB.instance.m_recipes.Find(r => r != null && r.m_enabled && r.m_item != null && r.m_item.gameObject.name == itemPrefabName);
        if (recipe == null)
        {
            player.Message(MessageHud.MessageType.Center, "No recipe for " + itemPrefabName);
            return false;
        }
        CraftingStation required = recipe.GetRequiredStation(quality);
        CraftingStation station = required != null ? CraftingStation.GetCraftingStation(player.transform.position, required.m_name) : null;
        return DoCrafting(player, recipe, station, quality);
    }

    public bool DoCrafting(Player player, Recipe recipe, CraftingStation station, int quality)
    {
        Inventory inventory = player.GetInventory();
        ItemDrop.ItemData upgraded = quality > 1 ? inventory.GetAllItems().Find(i => i.m_dropPrefab == recipe.m_item.gameObject && i.m_quality == quality - 1) : null;
        if (quality > 1 && (upgraded == null || quality > recipe.m_item.m_itemData.m_shared.m_maxQuality))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_cantupgrade " + recipe.m_item.m_itemData.m_shared.m_name + " " + quality);
            return false;
        }
        CraftingStation required = recipe.GetRequiredStation(quality);
        if (required != null && (station == null || station.m_name != required.m_name))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_missingstation " + required.m_name);
            return false;
        }
        if (required != null && station.GetLevel() < recipe.GetRequiredStationLevel(quality))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_missingstation " + required.m_name + " level " + recipe.GetRequiredStationLevel(quality));
            return false;
        }
        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            int amount = requirement.GetAmount(quality);
            if (requirement.m_resItem != null && amount > 0 && inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < amount)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement: " + requirement.m_resItem.m_itemData.m_shared.m_name + " x" + amount);
                return false;
            }
        }
        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            int amount = requirement.GetAmount(quality);
            if (requirement.m_resItem != null && amount > 0)
            {
                inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, amount);
            }
        }
        if (upgraded != null)
        {
            upgraded.m_quality = quality; // the upgrade tab raises the carried item's quality and mends it
            upgraded.m_durability = upgraded.GetMaxDurability();
            player.Message(MessageHud.MessageType.TopLeft, "Upgraded " + recipe.m_item.m_itemData.m_shared.m_name + " to quality " + quality + " (durability " + upgraded.m_durability + ")");
            return true;
        }
        inventory.AddItem(recipe.m_item.gameObject.name, recipe.m_amount, quality, 0, player.GetPlayerID(), player.GetPlayerName());
        player.Message(MessageHud.MessageType.TopLeft, "Crafted " + recipe.m_item.m_itemData.m_shared.m_name, recipe.m_amount);
        return true;
    }
}

/// <summary>The HUD: keeps when the meters last flashed empty.</summary>
public partial class Hud : MonoBehaviour
{
    public static Hud instance;

    public float m_eitrFlashTime = -1f;
    public float m_staminaFlashTime = -1f;
    public int m_eitrFlashes;
    public int m_staminaFlashes;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public void EitrBarEmptyFlash() { m_eitrFlashTime = Time.time; m_eitrFlashes++; }
    public void StaminaBarEmptyFlash() { m_staminaFlashTime = Time.time; m_staminaFlashes++; }
}

/// <summary>The raven's tutorial texts: shown by name (the player keeps which were shown, Player.ShowTutorial).</summary>
public partial class Tutorial : MonoBehaviour
{
    [Serializable]
    public partial class TutorialText
    {
        public string m_name = "";
        public string m_globalKeyTrigger = "";
        public string m_tutorialTrigger = "";
        public string m_topic = "";
        public string m_label = "";
        public string m_text = "";
        public bool m_isMunin;
    }

    public static Tutorial instance;

    public List<TutorialText> m_texts = new List<TutorialText>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public void ShowText(string name, bool force)
    {
        TutorialText text = m_texts.Find(t => t.m_name == name);
        if (text == null)
        {
            return;
        }
        Localization loc = Localization.instance;
        System.Console.WriteLine("[Tutorial] " + Terminal.OneLine(loc.Localize(text.m_topic)) + ": " + Terminal.OneLine(loc.Localize(text.m_text)));
    }
}

/// <summary>The compendium: its list of texts is rebuilt when it opens.</summary>
public partial class TextsDialog : MonoBehaviour
{
    public partial class TextInfo
    {
        public string m_topic;
        public string m_text;

        public TextInfo(string topic, string text)
        {
            m_topic = topic;
            m_text = text;
        }
    }

    public static TextsDialog instance;

    public List<TextInfo> m_texts = new List<TextInfo>();
    public bool m_visible;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>Opens the compendium for the player.</summary>
    public void Setup(Player player)
    {
        m_visible = true;
        UpdateTextsList();
    }

    public void Hide() { m_visible = false; }
    public bool IsVisible() { return m_visible; }

    /// <summary>The texts the player knows and the tutorial texts shown, by topic.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTextsList()
    {
        m_texts.Clear();
        if (Player.m_localPlayer != null)
        {
            foreach (KeyValuePair<string, string> known in Player.m_localPlayer.m_knownTexts)
            {
                m_texts.Add(new TextInfo(Localization.instance.Localize(known.Key), Localization.instance.Localize(known.Value)));
            }
        }
        if (Tutorial.instance != null && Player.m_localPlayer != null)
        {
            foreach (string name in Player.m_localPlayer.m_shownTutorials)
            {
                Tutorial.TutorialText text = Tutorial.instance.m_texts.Find(t => t.m_name == name);
                if (text != null)
                {
                    m_texts.Add(new TextInfo(Localization.instance.Localize(text.m_topic), Localization.instance.Localize(text.m_text)));
                }
            }
        }
        m_texts.Sort((a, b) => string.Compare(a.m_topic, b.m_topic, StringComparison.Ordinal));
    }
}

/// <summary>The map's pins.</summary>
public partial class Minimap : MonoBehaviour
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, Shout, None, Boss, Player, RandomEvent, Ping, EventArea, Hildir1, Hildir2, Hildir3 }

    public partial class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
    }

    public static Minimap instance;

    public List<PinData> m_pins = new List<PinData>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L)
    {
        PinData pin = new PinData { m_name = name, m_type = type, m_pos = pos, m_save = save, m_checked = isChecked, m_ownerID = ownerID };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) { m_pins.Remove(pin); }

    /// <summary>Pins a discovered location unless a pin of that type already stands there.</summary>
    public void DiscoverLocation(Vector3 pos, PinType type, string name, bool showMap)
    {
        if (m_pins.Exists(p => p.m_type == type && Vector3.Distance(p.m_pos, pos) < 1f))
        {
            return;
        }
        AddPin(pos, type, name, true, false);
        System.Console.WriteLine("Minimap: discovered '" + Localization.instance.Localize(name) + "' at (" + pos.x.ToString("0") + ", " + pos.z.ToString("0") + ")");
    }
}

/// <summary>The camera: at the local player's eyes, looking where the player faces; shakes are kept.</summary>
public partial class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public float m_eyeHeight = 1.6f;
    public float m_shakeIntensity;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (player != null)
        {
            transform.position = player.transform.position + Vector3.up * m_eyeHeight;
            transform.rotation = Quaternion.LookRotation(player.GetLookDir()); // the player looks where the camera does
        }
        m_shakeIntensity = Mathf.Max(0f, m_shakeIntensity - Time.deltaTime);
    }

    /// <summary>A shake felt by the camera if it is within range of the point, weaker with distance.</summary>
    public void AddShake(Vector3 point, float range, float strength, bool continous = false)
    {
        float distance = Vector3.Distance(point, transform.position);
        if (distance > range)
        {
            return;
        }
        m_shakeIntensity = Mathf.Max(m_shakeIntensity, strength * (1f - distance / range));
    }
}

/// <summary>The in-game menu: logout and quit.</summary>
public partial class Menu : MonoBehaviour
{
    public static Menu instance;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLogout()
    {
        if (Game.instance != null)
        {
            Game.instance.Logout();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnQuit()
    {
        if (Game.instance != null)
        {
            Game.instance.Logout();
            Game.instance.m_shuttingDown = true;
        }
    }
}

/// <summary>A text window: each printed line goes to standard output.</summary>
public partial class Terminal : MonoBehaviour
{
    public readonly List<string> m_chatBuffer = new List<string>();

    public static string OneLine(string text)
    {
        return (text ?? string.Empty).Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
    }

    public void AddString(string text)
    {
        string line = OneLine(text);
        m_chatBuffer.Add(line);
        if (m_chatBuffer.Count > 100)
        {
            m_chatBuffer.RemoveAt(0);
        }
        System.Console.WriteLine(line);
    }

    public void Print(string text) { AddString(text); }
}

/// <summary>The game's console.</summary>
public partial class Console : Terminal
{
    public static Console instance;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>Stand-in code that writes Console.WriteLine (which now names this class) still reaches standard output.</summary>
    public static void WriteLine(string line) { System.Console.WriteLine(line); }
}

public partial class Chat : Terminal
{
    public static Chat instance;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }
}

/// <summary>The start screen: shows why a connection failed.</summary>
public partial class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;

    public UnityEngine.UI.Text m_connectionFailedError;

    private void Awake()
    {
        instance = this;
        GameObject error = new GameObject("ConnectionFailedError");
        error.transform.SetParent(transform, false);
        m_connectionFailedError = error.AddComponent<UnityEngine.UI.Text>();
    }
    private void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowConnectError(ZNet.ConnectionStatus statusOverride = ZNet.ConnectionStatus.None)
    {
        ZNet.ConnectionStatus status = statusOverride == ZNet.ConnectionStatus.None ? ZNet.GetConnectionStatus() : statusOverride;
        string text;
        switch (status)
        {
            case ZNet.ConnectionStatus.ErrorVersion: text = "Incompatible version"; break;
            case ZNet.ConnectionStatus.ErrorDisconnected: text = "Disconnected"; break;
            case ZNet.ConnectionStatus.ErrorConnectFailed: text = "Failed to connect"; break;
            default: text = status.ToString(); break;
        }
        if (m_connectionFailedError != null)
        {
            m_connectionFailedError.text = text;
        }
    }

    /// <summary>The error text shown (printed once the patches have had their say).</summary>
    public string GetConnectErrorText() { return m_connectionFailedError != null ? m_connectionFailedError.text : ""; }
}

/// <summary>The game's named buttons, read from the keys the host presses.</summary>
public static partial class ZInput
{
    private static KeyCode KeyOf(string name)
    {
        switch (name)
        {
            case "Attack": return KeyCode.Mouse0;
            case "Block": return KeyCode.Mouse1;
            case "SecondaryAttack": return KeyCode.Mouse2;
            case "Jump": return KeyCode.Space;
            case "Use": return KeyCode.E;
            case "Crouch": return KeyCode.LeftControl;
            case "Run": return KeyCode.LeftShift;
            case "Forward": return KeyCode.W;
            case "Backward": return KeyCode.S;
            case "Left": return KeyCode.A;
            case "Right": return KeyCode.D;
            case "GPower": return KeyCode.F;
            default: return KeyCode.None;
        }
    }

    public static bool GetButton(string name) { KeyCode key = KeyOf(name); return key != KeyCode.None && Input.GetKey(key); }
    public static bool GetButtonDown(string name) { KeyCode key = KeyOf(name); return key != KeyCode.None && Input.GetKeyDown(key); }
    public static bool GetButtonUp(string name) { KeyCode key = KeyOf(name); return key != KeyCode.None && Input.GetKeyUp(key); }
}
