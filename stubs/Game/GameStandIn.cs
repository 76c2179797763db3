// Stand-in for the game's start-up and shut-down, driven by the host: GameStandIn.Boot lays out the session
// in the game's order (network, ObjectDB and ZNetScene with the vanilla prefabs the plug-in names, Jotunn's
// events, the screens, the profile, the local player) and GameStandIn.Shutdown logs out. The vanilla prefabs
// are blank stand-ins carrying the components the plug-in reads (items, creatures, effects, pieces, ...).
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Type = ItemDrop.ItemData.ItemType;

public static partial class GameStandIn
{
    public static GameObject Root;
    public static ObjectDB ObjectDB;
    public static ZNetScene ZNetScene;

    private static readonly List<GameObject> s_items = new List<GameObject>();
    private static readonly List<GameObject> s_prefabs = new List<GameObject>();
    private static readonly List<Recipe> s_recipes = new List<Recipe>();
    private static readonly List<StatusEffect> s_statusEffects = new List<StatusEffect>();
    private static readonly List<GameObject> s_session = new List<GameObject>();

    /// <summary>The network (set by the host before Boot): the port a server listens on; the server's port a client joins (0: none).</summary>
    public static int Port = ZNet.DefaultPort;
    public static int ConnectPort;

    /// <summary>Starts a session in the game folder with the named profile; server: a headless dedicated server without a player.</summary>
    public static void Boot(string gameDir, string profileName, bool server)
    {
        PlayerProfile.SaveFolder = Path.Combine(gameDir, "characters");

        // The session: network first (ZNet, ZRoutedRpc), then the world's registries.
        Root = Session(new GameObject("_GameMain"));
        GameObject networkObject = Inactive("_NetworkRoot");
        ZNet net = networkObject.AddComponent<ZNet>();
        net.m_isServer = ConnectPort == 0;
        net.m_isDedicated = server;
        networkObject.SetActive(true);

        if (s_items.Count == 0)
        {
            CreateVanillaPrefabs();
        }

        GameObject db = Inactive("_ObjectDB");
        ObjectDB = db.AddComponent<ObjectDB>();
        ObjectDB.m_items.AddRange(s_items);
        ObjectDB.m_recipes.AddRange(s_recipes);
        ObjectDB.m_StatusEffects.AddRange(s_statusEffects);
        db.SetActive(true); // ObjectDB.Awake

        GameObject scene = Inactive("_ZNetScene");
        ZNetScene = scene.AddComponent<ZNetScene>();
        ZNetScene.m_prefabs.AddRange(s_prefabs);
        scene.SetActive(true); // ZNetScene.Awake

        // Jotunn reads the plug-ins' translation files at its own start, before any prefab event.
        Jotunn.Managers.LocalizationManager.Instance.LoadTranslationFiles();
        Jotunn.Managers.PrefabManager.RaiseVanillaPrefabsAvailable();
        Jotunn.Managers.PieceManager.RaisePiecesRegistered();
        Jotunn.Managers.CreatureManager.RaiseVanillaCreaturesAvailable();

        // The world: the day, its locations and its creature spawner.
        Root.AddComponent<EnvMan>();
        Game game = Root.AddComponent<Game>();
        AddLocations(game);
        CreateSpawnSystem();

        // The screens (none on a headless server but the console).
        Jotunn.Managers.LocalizationManager.RaiseLocalizationAdded();
        GameObject gui = Session(new GameObject("_GameGUI"));
        gui.AddComponent<Console>();
        gui.AddComponent<Chat>();
        gui.AddComponent<Menu>();
        gui.AddComponent<InventoryGui>();
        gui.AddComponent<FejdStartup>();
        if (!server)
        {
            gui.AddComponent<MessageHud>();
            gui.AddComponent<Hud>();
            gui.AddComponent<Tutorial>();
            gui.AddComponent<TextsDialog>();
            gui.AddComponent<Minimap>();
            Session(new GameObject("_GameCamera")).AddComponent<GameCamera>();
        }
        Jotunn.Managers.GUIManager.RaiseCustomGUIAvailable();

        // The profile and the local player (a dedicated server has none).
        game.m_playerProfile = new PlayerProfile(profileName);
        bool existing = game.m_playerProfile.Load();
        System.Console.WriteLine((existing ? "Loaded profile '" : "New profile '") + game.m_playerProfile.GetName() + "'");
        if (server)
        {
            net.StartServer(gameDir, Port);
        }
        if (!server && (ConnectPort == 0 || net.Connect(ConnectPort)))
        {
            Vector3 spawnPoint = game.m_playerProfile.HaveLogoutPoint() ? game.m_playerProfile.GetLogoutPoint() : Vector3.zero;
            Player player = game.SpawnPlayer(spawnPoint);
            System.Console.WriteLine("Player '" + player.GetPlayerName() + "' spawned at (" + spawnPoint.x.ToString("0.#") + ", " + spawnPoint.z.ToString("0.#") + ")");
        }
        StandIn.Step();
    }

    /// <summary>Logout: the menu's logout saves the profile and removes the player; then the session's objects go.</summary>
    public static void Shutdown()
    {
        if (Menu.instance != null)
        {
            Menu.instance.OnLogout();
        }
        else if (Game.instance != null)
        {
            Game.instance.Logout();
        }
        StandIn.Step();
        foreach (GameObject go in s_session)
        {
            if (go != null)
            {
                UnityEngine.Object.Destroy(go);
            }
        }
        s_session.Clear();
        StandIn.Step();
    }

    // ------------------------------------------------------------------ the world's content

    private static void AddLocations(Game game)
    {
        // Each named location stands once, at a place derived from its name (so it is the same in every run).
        string[] names = { "Vendor_BlackForest", "Hildir_camp", "BogWitch_Camp", "Eikthyrnir", "GDKing", "Bonemass", "Dragonqueen", "GoblinKing", "Mistlands_DvergrBossEntrance1", "FaderLocation" };
        for (int i = 0; i < names.Length; i++)
        {
            // Locations here are placed from the name alone, unlike the game, where the world
            // generator places them from the world seed. The i-th name lies 600 + 450·i m from the
            // origin at an angle of (hash mod 360) degrees, so Vendor_BlackForest (i = 0) is 600 m
            // out and FaderLocation (i = 9) is 4650 m out, each at a fixed bearing.
            uint hash = (uint)names[i].GetStableHashCode();
            float angle = (hash % 360u) * Mathf.Deg2Rad;
            float distance = 600f + 450f * i;
            game.AddLocation(names[i], new Vector3(Mathf.Cos(angle) * distance, 0f, Mathf.Sin(angle) * distance));
        }
    }

    private static void CreateSpawnSystem()
    {
        GameObject listObject = StandIn.NewPrefab("_SpawnSystemList");
        SpawnSystemList list = listObject.AddComponent<SpawnSystemList>();
        foreach (string creature in new[] { "Deer", "Hare" })
        {
            // The list holds only Deer and Hare, at most 4 of each, checked every 120 s and
            // spawned in groups of exactly two. The game's spawn lists cover many creatures per
            // biome, each with its own limits, intervals and group sizes.
            list.m_spawners.Add(new SpawnSystem.SpawnData { m_name = creature, m_prefab = ZNetScene.GetPrefab(creature), m_maxSpawned = 4, m_spawnInterval = 120f, m_groupSizeMin = 2, m_groupSizeMax = 2 });
        }
        // Only this one spawner object exists, at (192, 0, 192). The game instead gives every
        // loaded zone its own SpawnSystem, so creatures here can appear only around that single
        // point.
        GameObject spawner = Inactive("_SpawnSystem");
        spawner.transform.position = new Vector3(192f, 0f, 192f); // the one zone with a spawner, away from the start
        spawner.AddComponent<SpawnSystem>().m_spawnLists.Add(list);
        spawner.SetActive(true); // SpawnSystem.Awake
    }

    /// <summary>An inactive object: its components wake when it is activated, after their fields are filled.</summary>
    private static GameObject Inactive(string name)
    {
        GameObject go = Session(new GameObject(name));
        go.SetActive(false);
        return go;
    }

    private static GameObject Session(GameObject go)
    {
        s_session.Add(go);
        return go;
    }

    private static void Word(string token, string text)
    {
        Localization.instance.AddWord(token, text);
    }

    private static GameObject Prefab(string name, bool networked = true)
    {
        GameObject prefab = StandIn.NewPrefab(name);
        if (networked)
        {
            prefab.AddComponent<ZNetView>();
        }
        s_prefabs.Add(prefab);
        return prefab;
    }

    private static ItemDrop Item(string name, Type type, string text, int maxStack = 50, float weight = 1f)
    {
        GameObject prefab = Prefab(name);
        ItemDrop item = prefab.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
        string token = "item_" + name.ToLowerInvariant();
        shared.m_name = "$" + token;
        shared.m_itemType = type;
        shared.m_maxStackSize = maxStack;
        shared.m_weight = weight;
        item.m_itemData.m_dropPrefab = prefab;
        shared.m_icons = new[] { Sprite.Create(new Texture2D(64, 64) { name = name }, new Rect(0f, 0f, 64f, 64f), Vector2.zero) }; // blank art
        Word(token, text);
        s_items.Add(prefab);
        return item;
    }

    /// <summary>Gives the item the game's name token, keeping its text.</summary>
    private static void Rename(ItemDrop item, string token)
    {
        string text = Localization.instance.Translate(item.m_itemData.m_shared.m_name);
        item.m_itemData.m_shared.m_name = "$" + token;
        Word(token, text);
    }

    /// <summary>The item's model: a child with a renderer, which the game swaps or hides by name.</summary>
    private static ItemDrop Model(ItemDrop item, string child)
    {
        GameObject model = new GameObject(child);
        model.AddComponent<MeshRenderer>();
        model.transform.SetParent(item.transform, false);
        return item;
    }

    private static ItemDrop Weapon(string name, Type type, string text, Skills.SkillType skill, HitData.DamageTypes damages, Attack.AttackType attackType = Attack.AttackType.Horizontal)
    {
        // Every weapon built here starts with the same values unless the caller overrides them: a
        // stack of 1, weight 2, quality up to 4, durability, and a secondary attack of the same
        // type at 1.5× damage for 30 stamina. The game sets these values separately for each
        // weapon.
        ItemDrop item = Item(name, type, text, 1, 2f);
        ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
        shared.m_skillType = skill;
        shared.m_damages = damages;
        shared.m_useDurability = true;
        shared.m_maxQuality = 4;
        shared.m_attack.m_attackType = attackType;
        shared.m_secondaryAttack.m_attackType = attackType;
        shared.m_secondaryAttack.m_damageMultiplier = 1.5f;
        shared.m_secondaryAttack.m_attackStamina = 30f;
        return item;
    }

    private static GameObject Projectile(string name)
    {
        GameObject prefab = Prefab(name);
        prefab.AddComponent<global::Projectile>();
        prefab.AddComponent<ZSyncTransform>();
        return prefab;
    }

    private static GameObject Effect(string name, bool sound = false)
    {
        GameObject prefab = Prefab(name);
        if (sound)
        {
            prefab.AddComponent<AudioSource>();
        }
        TimedDestruction timed = prefab.AddComponent<TimedDestruction>();
        timed.m_timeout = 3f;
        timed.m_triggerOnAwake = true;
        return prefab;
    }

    private static Humanoid Creature(string name, string text, float health, Character.Faction faction, ItemDrop attack, bool humanoidAI = true)
    {
        GameObject prefab = Prefab(name);
        prefab.layer = LayerMask.NameToLayer("character");
        prefab.AddComponent<ZSyncTransform>();
        SphereCollider body = prefab.AddComponent<SphereCollider>();
        body.center = Vector3.up; // the body, from the ground to head height (where the camera aims)
        body.radius = 1f;
        prefab.AddComponent<Rigidbody>();
        GameObject visual = new GameObject("Visual");
        visual.AddComponent<Animator>();
        visual.AddComponent<CharacterAnimEvent>();
        visual.AddComponent<SkinnedMeshRenderer>();
        visual.transform.SetParent(prefab.transform, false);
        Humanoid creature = prefab.AddComponent<Humanoid>();
        string token = "enemy_" + name.ToLowerInvariant();
        creature.m_name = "$" + token;
        creature.m_health = health;
        creature.m_faction = faction;
        if (attack != null)
        {
            creature.m_defaultItems = new[] { attack.gameObject };
        }
        prefab.AddComponent<MonsterAI>();
        prefab.AddComponent<CharacterDrop>();
        Word(token, text);
        return creature;
    }

    private static ItemDrop CreatureAttack(string name, float damage, float range)
    {
        HitData.DamageTypes damages = new HitData.DamageTypes { m_slash = damage };
        ItemDrop attack = Weapon(name, Type.OneHandedWeapon, name, Skills.SkillType.Unarmed, damages);
        attack.m_itemData.m_shared.m_attack.m_attackRange = range;
        attack.m_itemData.m_shared.m_aiAttackRange = range;
        attack.m_itemData.m_shared.m_blockable = true;
        return attack;
    }

    private static CraftingStation Station(string name, string token, string text)
    {
        GameObject prefab = Prefab(name);
        Piece piece = prefab.AddComponent<Piece>();
        piece.m_name = "$" + token;
        prefab.AddComponent<WearNTear>();
        CraftingStation station = prefab.AddComponent<CraftingStation>();
        station.m_name = "$" + token;
        Word(token, text);
        return station;
    }

    private static Piece.Requirement Need(ItemDrop item, int amount, int perLevel = 0)
    {
        return new Piece.Requirement { m_resItem = item, m_amount = amount, m_amountPerLevel = perLevel, m_recover = true };
    }

    private static void AddRecipe(string name, ItemDrop item, CraftingStation station, int level, params Piece.Requirement[] resources)
    {
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = name;
        recipe.m_item = item;
        recipe.m_craftingStation = station;
        recipe.m_minStationLevel = level;
        recipe.m_resources = resources;
        s_recipes.Add(recipe);
    }

    private static SE_Stats SetStats(string name) => (SE_Stats)s_statusEffects.Find(se => se.name == name);

    /// <summary>Armour pieces of one set: each has its armour and names the set, its size and its effect; helmet, chest and legs move at the given modifier.</summary>
    private static void ArmorSet(string setName, string effect, float movement, params (string name, Type type, string text, float armor)[] pieces)
    {
        foreach (var piece in pieces)
        {
            ItemDrop.ItemData.SharedData shared = Item(piece.name, piece.type, piece.text, 1, 3f).m_itemData.m_shared;
            shared.m_armor = piece.armor;
            shared.m_setName = setName;
            shared.m_setSize = pieces.Length;
            shared.m_setStatusEffect = SetStats(effect);
            shared.m_movementModifier = piece.type != Type.Shoulder ? movement : 0f;
        }
    }

    private static void AddStatusEffect<T>(string name, string text) where T : StatusEffect
    {
        T se = ScriptableObject.CreateInstance<T>();
        se.name = name;
        se.m_name = "$se_" + name.ToLowerInvariant() + "_name";
        Word("se_" + name.ToLowerInvariant() + "_name", text);
        s_statusEffects.Add(se);
    }

    /// <summary>The vanilla prefabs the plug-in names (items, creatures, effects, pieces and world objects), made once per process.</summary>
    private static void CreateVanillaPrefabs()
    {
        // Status effects the plug-in looks up in ObjectDB.
        AddStatusEffect<SE_Burning>("Burning", "Burning");
        AddStatusEffect<SE_Poison>("Poison", "Poisoned");
        AddStatusEffect<SE_Stats>("Frost", "Frost");
        AddStatusEffect<SE_Stats>("Lightning", "Shocked");
        AddStatusEffect<SE_Stats>("Wet", "Wet");
        AddStatusEffect<SE_Stats>("Cold", "Cold");
        AddStatusEffect<SE_Stats>("Freezing", "Freezing");
        AddStatusEffect<SE_Rested>("Rested", "Rested");
        AddStatusEffect<SE_Stats>("Resting", "Resting");
        AddStatusEffect<SE_Stats>("Spirit", "Spirit");
        AddStatusEffect<SE_Stats>("Smoked", "Smoked");
        AddStatusEffect<SE_Stats>("CampFire", "Warm");
        // The world's effects (Player.UpdateEnvStatusEffects): wet for a while, smoked for a moment, cold and resting while they last.
        SetStats("Wet").m_ttl = 120f;
        SetStats("Wet").m_healthRegenMultiplier = 0.75f;
        SetStats("Wet").m_staminaRegenMultiplier = 0.85f;
        SetStats("Smoked").m_ttl = 2f;
        SetStats("Smoked").m_healthRegenMultiplier = 0.5f;
        SetStats("Cold").m_healthRegenMultiplier = 0.5f;
        SetStats("Cold").m_staminaRegenMultiplier = 0.75f;
        SetStats("Resting").m_staminaRegenMultiplier = 2f;
        Word("se_healthregen", "Health regen");
        Word("se_staminaregen", "Stamina regen");
        Word("se_eitrregen", "Eitr regen");
        AddStatusEffect<SE_Stats>("SetEffect_FenringArmor", "Fenring set");
        AddStatusEffect<SE_Stats>("SetEffect_BerserkerArmor", "Berserker set");
        AddStatusEffect<SE_Stats>("SetEffect_RootArmor", "Root set");
        AddStatusEffect<SE_Stats>("SetEffect_TrollArmor", "Troll set");

        // Materials, food and other items.
        ItemDrop stone = Model(Item("Stone", Type.Material, "Stone"), "model");
        ItemDrop wood = Item("Wood", Type.Material, "Wood");
        ItemDrop fineWood = Item("FineWood", Type.Material, "Fine wood");
        Item("RoundLog", Type.Material, "Core wood");
        Item("ElderBark", Type.Material, "Ancient bark");
        Item("YggdrasilWood", Type.Material, "Yggdrasil wood");
        Item("Blackwood", Type.Material, "Ashwood");
        ItemDrop resin = Item("Resin", Type.Material, "Resin");
        Item("Coins", Type.Material, "Coins", 999, 0f);
        ItemDrop honey = Item("Honey", Type.Consumable, "Honey");
        honey.m_itemData.m_shared.m_food = 8f;
        honey.m_itemData.m_shared.m_foodStamina = 35f;
        honey.m_itemData.m_shared.m_foodBurnTime = 900f;
        Item("QueenBee", Type.Material, "Queen bee", 10);
        ItemDrop chitin = Item("Chitin", Type.Material, "Chitin");
        ItemDrop leather = Item("LeatherScraps", Type.Material, "Leather scraps");
        ItemDrop deerHide = Item("DeerHide", Type.Material, "Deer hide");
        Item("WolfPelt", Type.Material, "Wolf pelt");
        Item("LoxPelt", Type.Material, "Lox pelt");
        Item("ScaleHide", Type.Material, "Scale hide");
        Item("AskHide", Type.Material, "Askvin hide");
        Item("FreezeGland", Type.Material, "Freeze gland");
        Item("HardAntler", Type.Material, "Hard antler");
        Item("MorgenHeart", Type.Material, "Morgen heart");
        Item("SerpentScale", Type.Material, "Serpent scale");
        Model(Item("Thunderstone", Type.Material, "Thunder stone"), "model");
        Item("CopperOre", Type.Material, "Copper ore").m_itemData.m_shared.m_teleportable = false; // ores stay out of portals and teleports
        foreach (string material in new[] { "Ooze", "Iron", "BlackMetal", "Sap", "Crystal", "FishRaw" })
        {
            Item(material, Type.Material, material);
        }
        Item("Eitr", Type.Material, "Refined eitr");
        Item("Bloodbag", Type.Material, "Bloodbag");
        ItemDrop feathers = Item("Feathers", Type.Material, "Feathers");
        foreach (string seeds in new[] { "CarrotSeeds", "TurnipSeeds", "OnionSeeds", "VineberrySeeds", "BeechSeeds", "BirchSeeds", "PineCone" })
        {
            Item(seeds, Type.Material, seeds.Replace("Seeds", " seeds"), 100, 0.1f);
        }
        Item("Barley", Type.Material, "Barley");
        Item("Flax", Type.Material, "Flax");
        ItemDrop mushroom = Item("Mushroom", Type.Consumable, "Mushroom");
        mushroom.m_itemData.m_shared.m_food = 15f;
        mushroom.m_itemData.m_shared.m_foodStamina = 15f;
        mushroom.m_itemData.m_shared.m_foodBurnTime = 900f;
        ItemDrop carrot = Item("Carrot", Type.Consumable, "Carrot");
        carrot.m_itemData.m_shared.m_food = 10f;
        carrot.m_itemData.m_shared.m_foodStamina = 32f;
        carrot.m_itemData.m_shared.m_foodBurnTime = 1500f;
        ItemDrop fishCooked = Model(Item("FishCooked", Type.Consumable, "Cooked fish", 20), "attach");
        fishCooked.m_itemData.m_shared.m_food = 45f;
        fishCooked.m_itemData.m_shared.m_foodStamina = 15f;
        fishCooked.m_itemData.m_shared.m_foodRegen = 2f;
        fishCooked.m_itemData.m_shared.m_foodBurnTime = 1200f;
        ItemDrop bloodPudding = Model(Item("BloodPudding", Type.Consumable, "Blood pudding", 10), "attach");
        bloodPudding.m_itemData.m_shared.m_food = 25f;
        bloodPudding.m_itemData.m_shared.m_foodStamina = 75f;
        bloodPudding.m_itemData.m_shared.m_foodBurnTime = 1800f;
        Item("TrophySurtling", Type.Trophy, "Surtling trophy", 20);
        foreach (string boss in new[] { "Eikthyr", "TheElder", "Bonemass", "DragonQueen", "GoblinKing", "SeekerQueen" }) Item("Trophy" + boss, Type.Trophy, boss + " trophy", 20);
        Item("TrophyGrowth", Type.Trophy, "Growth trophy", 20);
        ItemDrop belt = Item("BeltStrength", Type.Utility, "Megingjord", 1, 1f);
        Rename(belt, "item_beltstrength");

        // Armour sets: the set's effect comes on while all its pieces are worn (root: bows +15 and slower; troll: sneak +15); iron is heavy and no set.
        ArmorSet("fenring_armor", "SetEffect_FenringArmor", 0f, ("HelmetFenring", Type.Helmet, "Fenris hood", 6f), ("ArmorFenringChest", Type.Chest, "Fenris coat", 8f), ("ArmorFenringLegs", Type.Legs, "Fenris leggings", 8f));
        ArmorSet("root_armor", "SetEffect_RootArmor", -0.05f, ("HelmetRoot", Type.Helmet, "Root mask", 20f), ("ArmorRootChest", Type.Chest, "Root harnesk", 20f), ("ArmorRootLegs", Type.Legs, "Root leggings", 20f));
        ArmorSet("troll", "SetEffect_TrollArmor", 0f, ("HelmetTrollLeather", Type.Helmet, "Troll leather helmet", 6f), ("ArmorTrollLeatherChest", Type.Chest, "Troll leather tunic", 6f), ("ArmorTrollLeatherLegs", Type.Legs, "Troll leather pants", 6f), ("CapeTrollHide", Type.Shoulder, "Troll hide cape", 1f));
        ArmorSet("", null, -0.05f, ("HelmetIron", Type.Helmet, "Iron helmet", 20f), ("ArmorIronChest", Type.Chest, "Iron scale mail", 20f), ("ArmorIronLegs", Type.Legs, "Iron greaves", 20f));
        SetStats("SetEffect_RootArmor").m_skillLevel = Skills.SkillType.Bows;
        SetStats("SetEffect_RootArmor").m_skillLevelModifier = 15f;
        SetStats("SetEffect_TrollArmor").m_skillLevel = Skills.SkillType.Sneak;
        SetStats("SetEffect_TrollArmor").m_skillLevelModifier = 15f;

        // Fish: items that swim (a Fish component beside the ItemDrop).
        ItemDrop fish1 = null;
        foreach (string fishName in new[] { "Fish1", "Fish2", "Fish4_cave", "Fish5", "Fish6", "Fish7", "Fish8", "Fish9", "Fish10", "Fish11" })
        {
            ItemDrop fish = Item(fishName, Type.Fish, "Fish (" + fishName + ")", 1, 1f);
            fish.gameObject.AddComponent<Fish>().m_name = fish.m_itemData.m_shared.m_name;
            fish.gameObject.AddComponent<SphereCollider>().center = new Vector3(0f, 0.5f, 0f);
            fish.m_itemData.m_shared.m_maxQuality = 4;
            if (fish1 == null) fish1 = fish;
        }

        // Weapons and tools.
        ItemDrop sword = Weapon("SwordBronze", Type.OneHandedWeapon, "Bronze sword", Skills.SkillType.Swords, new HitData.DamageTypes { m_slash = 35f });
        Rename(sword, "item_sword_bronze");
        ItemDrop mace = Weapon("MaceBronze", Type.OneHandedWeapon, "Bronze mace", Skills.SkillType.Clubs, new HitData.DamageTypes { m_blunt = 35f });
        Weapon("AxeBronze", Type.OneHandedWeapon, "Bronze axe", Skills.SkillType.Axes, new HitData.DamageTypes { m_slash = 40f, m_chop = 40f });
        Rename(mace, "item_mace_bronze");
        mace.m_itemData.m_shared.m_secondaryAttack.m_attackAnimation = "mace_secondary";
        ItemDrop spearChitin = Weapon("SpearChitin", Type.OneHandedWeapon, "Abyssal harpoon", Skills.SkillType.Spears, new HitData.DamageTypes { m_pierce = 25f });
        Rename(spearChitin, "item_spear_chitin");
        spearChitin.m_itemData.m_shared.m_secondaryAttack.m_attackType = Attack.AttackType.Projectile;
        spearChitin.m_itemData.m_shared.m_secondaryAttack.m_attackProjectile = Projectile("projectile_chitinharpoon");
        ItemDrop spearFlint = Weapon("SpearFlint", Type.OneHandedWeapon, "Flint spear", Skills.SkillType.Spears, new HitData.DamageTypes { m_pierce = 20f });
        Rename(spearFlint, "item_spear_flint");
        spearFlint.m_itemData.m_shared.m_secondaryAttack.m_attackType = Attack.AttackType.Projectile;
        spearFlint.m_itemData.m_shared.m_secondaryAttack.m_attackProjectile = Projectile("projectile_spear_flint");
        spearFlint.m_itemData.m_shared.m_secondaryAttack.m_attackProjectile.GetComponent<global::Projectile>().m_gravity = 5f; // a thrown spear falls and lands
        spearFlint.m_itemData.m_shared.m_secondaryAttack.m_consumeItem = true; // the thrown spear leaves the hand and drops where it hits
        Rename(Weapon("KnifeFlint", Type.OneHandedWeapon, "Flint knife", Skills.SkillType.Knives, new HitData.DamageTypes { m_slash = 10f, m_pierce = 10f }), "item_knife_flint");
        ItemDrop shield = Item("ShieldWood", Type.Shield, "Wood shield", 1, 4f);
        Rename(shield, "item_shield_wood");
        shield.m_itemData.m_shared.m_skillType = Skills.SkillType.Blocking;
        shield.m_itemData.m_shared.m_blockPowerPerLevel = 5f;
        shield.m_itemData.m_shared.m_deflectionForce = 20f;
        ItemDrop claws = Weapon("FistBjornClaw", Type.TwoHandedWeapon, "Bear claws", Skills.SkillType.Unarmed, new HitData.DamageTypes { m_slash = 30f });
        Rename(claws, "item_fistbjornclaw");
        ItemDrop staffFire = Weapon("StaffFireball", Type.TwoHandedWeapon, "Staff of embers", Skills.SkillType.ElementalMagic, new HitData.DamageTypes { m_fire = 60f, m_blunt = 10f }, Attack.AttackType.Projectile);
        Rename(staffFire, "item_stafffireball");
        staffFire.m_itemData.m_shared.m_attack.m_attackProjectile = Projectile("staff_fireball_projectile");
        staffFire.m_itemData.m_shared.m_attack.m_attackEitr = 35f;
        staffFire.m_itemData.m_shared.m_attack.m_attackStamina = 0f;
        ItemDrop staffIce = Weapon("StaffIceShards", Type.TwoHandedWeapon, "Staff of frost", Skills.SkillType.ElementalMagic, new HitData.DamageTypes { m_frost = 12f, m_pierce = 6f }, Attack.AttackType.Projectile);
        Rename(staffIce, "item_stafficeshards");
        staffIce.m_itemData.m_shared.m_attack.m_attackProjectile = Projectile("staff_iceshard_projectile");
        staffIce.m_itemData.m_shared.m_attack.m_attackEitr = 5f;
        staffIce.m_itemData.m_shared.m_attack.m_attackStamina = 0f;
        ItemDrop bow = Weapon("Bow", Type.Bow, "Crude bow", Skills.SkillType.Bows, new HitData.DamageTypes { m_pierce = 22f }, Attack.AttackType.Projectile);
        bow.m_itemData.m_shared.m_ammoType = "$ammo_arrows";
        bow.m_itemData.m_shared.m_secondaryAttack.m_attackType = Attack.AttackType.None; // a bow has no secondary attack
        ItemDrop arrow = Item("ArrowWood", Type.Ammo, "Wood arrow", 100, 0.1f);
        arrow.m_itemData.m_shared.m_ammoType = "$ammo_arrows";
        arrow.m_itemData.m_shared.m_damages = new HitData.DamageTypes { m_pierce = 22f };
        arrow.m_itemData.m_shared.m_attack.m_attackProjectile = Projectile("bow_projectile");
        ItemDrop hammer = Item("Hammer", Type.Tool, "Hammer", 1, 2f);

        // Effects and sounds (timed, networked) the plug-in spawns or clones.
        foreach (string fx in new[] { "fx_Lightning", "vfx_Burning", "vfx_Freezing", "vfx_GodExplosion", "vfx_blob_attack", "vfx_blob_death", "vfx_boar_love", "vfx_dragon_ice_hit", "vfx_ghost_death", "vfx_skeleton_death", "vfx_sledge_hit", "vfx_sledge_iron_hit", "fx_DvergerMage_Fire_hit", "fx_DvergerMage_Ice_hit", "fx_DvergerMage_Nova_ring", "fx_DvergerMage_Support_hit", "fx_Potion_frostresist", "fx_blobtar_tarball_hit", "fx_deatsquito_death", "fx_goblinking_nova", "fx_himminafl_aoe", "fx_himminafl_hit", "fx_shaman_fireball_expl", "fx_summon_skeleton", "fx_summon_skeleton_spawn" })
        {
            Effect(fx);
        }
        foreach (string sfx in new[] { "sfx_Poison_Start", "sfx_blob_hit", "sfx_blobtar_attack_spit", "sfx_claw_swing", "sfx_dragon_alerted", "sfx_dverger_fireball_rain_shot", "sfx_dverger_fireball_rain_start", "sfx_dverger_heal_finish", "sfx_fenring_claw_hit", "sfx_ghost_death", "sfx_greydwarf_shaman_heal", "sfx_imp_fireball_launch", "sfx_neck_attack", "sfx_neck_idle", "sfx_skeleton_death", "sfx_skeleton_mace_hit", "sfx_sledge_hit", "sfx_sledge_iron_hit", "sfx_wolf_attack", "sfx_wolf_birth" })
        {
            Effect(sfx, true);
        }
        Projectile("projectile_meteor");
        GameObject clusterBomb = Prefab("DvergerStaffFire_clusterbomb_aoe");
        clusterBomb.AddComponent<Aoe>();

        // The player.
        GameObject playerPrefab = Prefab("Player");
        playerPrefab.layer = LayerMask.NameToLayer("character");
        playerPrefab.AddComponent<ZSyncTransform>();
        playerPrefab.AddComponent<SphereCollider>();
        playerPrefab.AddComponent<Rigidbody>();
        playerPrefab.AddComponent<VisEquipment>().m_isPlayer = true;
        GameObject playerVisual = new GameObject("Visual");
        Animator playerAnimator = playerVisual.AddComponent<Animator>();
        playerAnimator.avatar = new Avatar { isHuman = true };
        playerAnimator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Idle" }, new AnimationClip { name = "knife_stab2", length = 0.6f } } }; // idle first, then the attack animations that abilities trigger
        playerVisual.AddComponent<CharacterAnimEvent>();
        playerVisual.transform.SetParent(playerPrefab.transform, false);
        playerPrefab.AddComponent<Player>();

        // Creatures (each with its attack as a default weapon).
        Creature("Boar", "Boar", 10f, Character.Faction.AnimalsVeg, CreatureAttack("boar_base_attack", 10f, 1.5f));
        Creature("Deer", "Deer", 10f, Character.Faction.AnimalsVeg, null).GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = deerHide.gameObject });
        Creature("Hare", "Hare", 20f, Character.Faction.AnimalsVeg, null);
        Creature("Lox", "Lox", 1000f, Character.Faction.PlainsMonsters, CreatureAttack("lox_bite", 70f, 3f));
        Creature("Asksvin", "Askvin", 300f, Character.Faction.AnimalsVeg, CreatureAttack("asksvin_bite", 60f, 2f));
        Creature("Greyling", "Greyling", 20f, Character.Faction.ForestMonsters, CreatureAttack("Greyling_attack", 8f, 1.5f));
        Humanoid wolf = Creature("Wolf", "Wolf", 80f, Character.Faction.MountainMonsters, CreatureAttack("Wolf_Bite", 30f, 2f));
        wolf.gameObject.AddComponent<Tameable>();
        Creature("Ulv", "Ulv", 250f, Character.Faction.MountainMonsters, CreatureAttack("Ulv_attack", 60f, 2f));
        Creature("Neck", "Neck", 5f, Character.Faction.AnimalsVeg, CreatureAttack("Neck_BiteAttack", 6f, 1.5f));
        Creature("Ghost", "Ghost", 60f, Character.Faction.Undead, CreatureAttack("Ghost_attack", 25f, 2f));
        Creature("Wraith", "Wraith", 450f, Character.Faction.Undead, CreatureAttack("Wraith_melee", 60f, 2.5f));
        Creature("Deathsquito", "Deathsquito", 10f, Character.Faction.PlainsMonsters, CreatureAttack("Deathsquito_sting", 90f, 1.5f));
        Creature("StoneGolem", "Stone golem", 800f, Character.Faction.MountainMonsters, CreatureAttack("StoneGolem_clubs", 120f, 3f));
        Creature("Surtling", "Surtling", 20f, Character.Faction.Demon, CreatureAttack("imp_fireball_attack", 20f, 10f));
        Creature("Skeleton", "Skeleton", 40f, Character.Faction.Undead, CreatureAttack("skeleton_sword", 25f, 2f));
        Creature("Skeleton_Hildir", "Brenna", 800f, Character.Faction.Undead, CreatureAttack("skeleton_sword_hildir", 60f, 2f)).m_name = "$enemy_skeletonfire"; // Hildir's fire skeleton: the game names her by that token
        Humanoid skeletonFriendly = Creature("Skeleton_Friendly", "Skelett", 100f, Character.Faction.Players, CreatureAttack("skeleton_sword_friendly", 30f, 2f));
        FootStep footStep = skeletonFriendly.gameObject.AddComponent<FootStep>();
        GameObject step = Effect("vfx_footstep_skeleton");
        GameObject shaker = new GameObject("camshake");
        shaker.AddComponent<CamShaker>();
        shaker.transform.SetParent(step.transform, false);
        footStep.m_effects.Add(new FootStep.StepEffect { m_name = "step", m_effectPrefabs = new[] { step } });

        // Birds: shot down, they drop feathers.
        foreach (string bird in new[] { "Crow", "Seagal" })
        {
            GameObject prefab = Prefab(bird);
            prefab.AddComponent<SphereCollider>();
            prefab.AddComponent<RandomFlyingBird>();
            prefab.AddComponent<Destructible>().m_health = 1f;
            DropOnDestroyed drop = prefab.AddComponent<DropOnDestroyed>();
            drop.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = feathers.gameObject, m_stackMin = 1, m_stackMax = 2, m_weight = 1f });
        }

        // Crafting stations, recipes and the pieces the hammer builds.
        CraftingStation workbench = Station("piece_workbench", "piece_workbench", "Workbench");
        CraftingStation forge = Station("forge", "piece_forge", "Forge");
        CraftingStation cauldron = Station("piece_cauldron", "piece_cauldron", "Cauldron");
        // Stone stands in for bronze, which is not made here: the game's bronze sword and mace
        // take bronze bars plus wood, not stone.
        AddRecipe("Recipe_SwordBronze", sword, forge, 1, Need(wood, 2, 1), Need(stone, 8, 4));
        AddRecipe("Recipe_MaceBronze", mace, forge, 1, Need(wood, 4, 2), Need(stone, 8, 4));
        AddRecipe("Recipe_SpearChitin", spearChitin, forge, 1, Need(wood, 10, 5), Need(chitin, 30, 15), Need(leather, 3, 2));
        // Cooked fish comes from a cauldron recipe that takes one Fish1. In the game, raw fish is
        // cooked on a cooking station and has no crafting recipe.
        AddRecipe("Recipe_Fish1", fishCooked, cauldron, 1, Need(fish1, 1));
        AddRecipe("Recipe_BeltStrength", belt, forge, 2, Need(stone, 10), Need(leather, 10));
        AddRecipe("Recipe_Hammer", hammer, null, 1, Need(wood, 3), Need(stone, 2));
        // The game has no crafting recipe for fine wood; it is gathered from trees. Here the
        // workbench turns 2 wood into 1 fine wood.
        AddRecipe("Recipe_FineWood", fineWood, workbench, 1, Need(wood, 2));

        GameObject ward = Prefab("guard_stone");
        Piece wardPiece = ward.AddComponent<Piece>();
        wardPiece.m_name = "$piece_guardstone";
        wardPiece.m_resources = new[] { Need(fineWood, 5), Need(resin, 5) };
        ward.AddComponent<WearNTear>();
        ward.AddComponent<PrivateArea>();
        Word("piece_guardstone", "Ward");
        GameObject chest = Prefab("piece_chest_wood");
        chest.layer = LayerMask.NameToLayer("piece");
        chest.AddComponent<Piece>().m_name = "$piece_chestwood";
        chest.AddComponent<SphereCollider>();
        chest.AddComponent<WearNTear>();
        chest.AddComponent<Container>();
        Word("piece_chestwood", "Chest");
        GameObject hive = Prefab("piece_beehive");
        hive.AddComponent<Piece>().m_name = "$piece_beehive";
        hive.AddComponent<WearNTear>();
        Beehive beehive = hive.AddComponent<Beehive>();
        beehive.m_honeyItem = honey;
        GameObject hiveSpawn = new GameObject("spawnpoint");
        hiveSpawn.transform.SetParent(hive.transform, false);
        hiveSpawn.transform.localPosition = new Vector3(0f, 0.5f, 1f);
        beehive.m_spawnPoint = hiveSpawn.transform;
        Word("piece_beehive", "Beehive");
        GameObject pieceTableObject = StandIn.NewPrefab("_HammerPieceTable");
        PieceTable pieceTable = pieceTableObject.AddComponent<PieceTable>();
        pieceTable.m_pieces.AddRange(new[] { ward, chest, hive, workbench.gameObject, forge.gameObject, cauldron.gameObject });
        Word("msg_missingrequirement", "Missing requirements");
        Word("msg_missingstation", "Requires a crafting station");
        Word("msg_cantupgrade", "Can't upgrade");
        Word("msg_added", "Added");
        Prefab("Lake").AddComponent<WaterVolume>(); // a round lake 10 m wide: fish swim in it
        Prefab("fire_pit").AddComponent<Fireplace>(); // a campfire: warm within 3 m, smoky within 1.5 m
        hammer.m_itemData.m_shared.m_buildPieces = pieceTable;

        // World objects: trees and logs, rocks, pickables, a plant, a trader, a cart, a ship, a lore stone, tar.
        GameObject log = Prefab("beech_log");
        log.AddComponent<SphereCollider>();
        TreeLog treeLog = log.AddComponent<TreeLog>();
        treeLog.m_health = 60f;
        treeLog.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = wood.gameObject, m_stackMin = 5, m_stackMax = 5, m_weight = 1f });
        GameObject tree = Prefab("Beech1");
        tree.AddComponent<SphereCollider>().center = new Vector3(0f, 1f, 0f); // the trunk at swing height
        TreeBase treeBase = tree.AddComponent<TreeBase>();
        treeBase.m_health = 30f;
        treeBase.m_logPrefab = log;
        GameObject rock = Prefab("Rock_3");
        rock.AddComponent<SphereCollider>();
        MineRock mineRock = rock.AddComponent<MineRock>();
        mineRock.m_health = 50f;
        mineRock.m_minToolTier = 0;
        mineRock.m_dropItems.m_drops.Add(new DropTable.DropData { m_item = stone.gameObject, m_stackMin = 3, m_stackMax = 6, m_weight = 1f });
        // An ore vein: a rock of two veins, each a mesh collider (a 1 m cube) with its own health.
        GameObject vein = Prefab("MineRock_Copper");
        for (int i = 0; i < 2; i++)
        {
            GameObject area = new GameObject("area" + i);
            area.AddComponent<MeshCollider>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f), new Vector3(-0.5f, 1f, -0.5f), new Vector3(0.5f, 1f, -0.5f), new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f), new Vector3(-0.5f, 1f, 0.5f), new Vector3(0.5f, 1f, 0.5f) } };
            area.transform.SetParent(vein.transform, false);
            area.transform.localPosition = new Vector3(i - 0.5f, 0f, 0f);
        }
        MineRock5 veinRock = vein.AddComponent<MineRock5>();
        veinRock.m_health = 30f;
        veinRock.m_minToolTier = 2; // copper needs an antler pickaxe or better
        veinRock.m_dropItems.m_drops.Add(new DropTable.DropData { m_item = s_prefabs.Find(g => g.name == "CopperOre"), m_stackMin = 2, m_stackMax = 2, m_weight = 1f });
        GameObject pickMushroom = Prefab("Pickable_Mushroom");
        pickMushroom.AddComponent<SphereCollider>();
        pickMushroom.AddComponent<Pickable>().m_itemPrefab = mushroom.gameObject;
        GameObject pickCarrot = Prefab("Pickable_Carrot");
        pickCarrot.AddComponent<SphereCollider>();
        pickCarrot.AddComponent<Pickable>().m_itemPrefab = carrot.gameObject;
        GameObject sapling = Prefab("sapling_carrot");
        sapling.AddComponent<SphereCollider>();
        Plant plant = sapling.AddComponent<Plant>();
        plant.m_name = "$piece_sapling_carrot";
        plant.m_growTime = 4000f;
        plant.m_growTimeMax = 5000f;
        plant.m_grownPrefabs = new[] { pickCarrot };
        GameObject haldor = Prefab("Haldor");
        haldor.AddComponent<SphereCollider>();
        Trader trader = haldor.AddComponent<Trader>();
        trader.m_name = "$npc_haldor";
        trader.m_items.Add(new Trader.TradeItem { m_prefab = claws, m_stack = 1, m_price = 620 });
        trader.m_items.Add(new Trader.TradeItem { m_prefab = fishCooked, m_stack = 5, m_price = 50, m_requiredGlobalKey = "defeated_eikthyr" });
        Word("npc_haldor", "Haldor");
        GameObject cart = Prefab("Cart");
        cart.AddComponent<Rigidbody>();
        cart.AddComponent<BoxCollider>();
        cart.AddComponent<ImpactEffect>();
        cart.AddComponent<Vagon>();
        GameObject karve = Prefab("Karve");
        karve.AddComponent<Rigidbody>();
        karve.AddComponent<Ship>();
        GameObject loreStone = Prefab("RuneStone_Boars");
        loreStone.AddComponent<SphereCollider>();
        RuneStone runeStone = loreStone.AddComponent<RuneStone>();
        runeStone.m_name = "$piece_lorestone";
        runeStone.m_text = "$lore_meadows_boars";
        Word("piece_lorestone", "Lore stone");
        Word("lore_meadows_boars", "The boars of the meadows can be tamed.");
        GameObject bed = Prefab("bed");
        bed.AddComponent<SphereCollider>();
        bed.AddComponent<Piece>().m_name = "$piece_bed";
        bed.AddComponent<WearNTear>();
        bed.AddComponent<Bed>();
        Word("piece_bed", "Bed");
        Word("msg_spawnpointset", "Spawn point set");
        Word("msg_noeitr", "Not enough eitr");
        Word("msg_noteleport", "You can't teleport with some of the items you carry");

        // The game's own words that the plug-in's texts name.
        foreach (Skills.SkillType skill in System.Enum.GetValues(typeof(Skills.SkillType)))
        {
            // Skill names are built from the enum names rather than read from the game's
            // translations. The lookbehind and lookahead put a space wherever a lowercase letter
            // meets an uppercase one, so ElementalMagic becomes "Elemental Magic" under the token
            // skill_elementalmagic.
            Word("skill_" + skill.ToString().ToLowerInvariant(), System.Text.RegularExpressions.Regex.Replace(skill.ToString(), "(?<=[a-z])(?=[A-Z])", " "));
        }
        string[] words =
        {
            "settings_jump", "Jump", "settings_secondaryattack", "Secondary attack", "menu_yes", "Yes", "menu_no", "No", "menu_close", "Close",
            "msg_skillup", "Skill improved", "se_rested_start", "You feel rested", "piece_cauldron", "Cauldron", "npc_hildir", "Hildir", "npc_bogwitch", "Bog Witch",
            "prop_beech", "Beech", "prop_birch", "Birch", "prop_oak", "Oak", "prop_pine", "Pine", "prop_yggashoot", "Yggdrasil shoot",
            "enemy_eikthyr", "Eikthyr", "enemy_gdking", "The Elder", "enemy_bonemass", "Bonemass", "enemy_dragon", "Moder", "enemy_goblinking", "Yagluth",
            "enemy_seekerqueen", "The Queen", "enemy_fader", "Fader", "enemy_skeletonfire", "Brenna", "item_chitin", "Chitin", "item_torch", "Torch",
            "item_knife_butcher", "Butcher knife", "item_spear_chitin", "Abyssal harpoon", "item_atgeir_himminafl", "Atgeir Himminafl",
            "msg_skills_lowered", "Skills lowered", "msg_ate", "Ate", "msg_nostamina", "Not enough stamina", "item_weight", "Weight", "item_seteffect", "Set effect",
            "item_parts", "parts", "item_armor", "Armor", "item_blockpower", "Block power", "item_food_health", "Health", "inventory_damage", "Damage",
            "inventory_dmgmod", "Damage modifier", "piece_beehive_notready", "is not ready",
        };
        for (int i = 0; i < words.Length; i += 2)
        {
            if (!Localization.instance.HaveWord(words[i]))
            {
                Word(words[i], words[i + 1]);
            }
        }
        GameObject tar = Prefab("TarLiquid");
        tar.AddComponent<LiquidVolume>().m_liquidType = LiquidType.Tar;
    }
}
