// Stand-in for the game's items: ItemDrop (an item lying in the world) with ItemData and
// SharedData, and Inventory (a grid of item stacks).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour, Interactable
{
    public partial class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo = 9, Customization, Legs, Hands, Trophy,
            TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket
        }

        public enum AnimationState { Unarmed, OneHanded, TwoHandedClub, Bow, Shield, Torch, LeftTorch, Atgeir, TwoHandedAxe, FishingRod, Crossbow, Knives, Staves, Greatsword, MagicItem, DualAxes }

        public enum AiTarget { Enemy, FriendHurt, Friend }

        public partial class SharedData
        {
            public string m_name = "";
            public string m_dlc = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_attachOverride;
            public string m_description = "";
            public int m_maxStackSize = 1;
            public bool m_autoStack = true;
            public int m_maxQuality = 1;
            public float m_scaleByQuality;
            public float m_weight = 1f;
            public float m_scaleWeightByQuality;
            public int m_value;
            public bool m_teleportable = true;
            public bool m_questItem;
            public float m_equipDuration = 1f;
            public int m_variants;
            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public float m_movementModifier;
            public float m_eitrRegenModifier;
            public float m_homeItemsStaminaModifier;
            public float m_heatResistanceModifier;
            public float m_jumpStaminaModifier;
            public float m_attackStaminaModifier;
            public float m_blockStaminaModifier;
            public float m_dodgeStaminaModifier;
            public float m_swimStaminaModifier;
            public float m_sneakStaminaModifier;
            public float m_runStaminaModifier;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public bool m_isDrink;
            public float m_armor;
            public float m_armorPerLevel = 1f;
            public List<HitData.DamageModPair> m_damageModifiers = new List<HitData.DamageModPair>();
            public float m_blockPower = 10f;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus = 1.5f;
            public AnimationState m_animationState = AnimationState.OneHanded;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public int m_toolTier;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public bool m_dodgeable;
            public bool m_blockable;
            public bool m_tamedOnly;
            public bool m_alwaysRotate;
            public StatusEffect m_attackStatusEffect;
            public float m_attackStatusEffectChance = 1f;
            public GameObject m_spawnOnHit;
            public GameObject m_spawnOnHitTerrain;
            public bool m_projectileToolTier;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public bool m_useDurability;
            public bool m_destroyBroken = true;
            public bool m_canBeReparied = true;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_useDurabilityDrain = 1f;
            public float m_durabilityDrain;
            public float m_aiAttackRange = 2f;
            public float m_aiAttackRangeMin;
            public float m_aiAttackInterval = 2f;
            public float m_aiAttackMaxAngle = 5f;
            public bool m_aiInvertAngleCheck;
            public bool m_aiWhenFlying = true;
            public float m_aiWhenFlyingAltitudeMin;
            public float m_aiWhenFlyingAltitudeMax = 999999f;
            public bool m_aiWhenWalking = true;
            public bool m_aiWhenSwiming = true;
            public bool m_aiPrioritized;
            public bool m_aiInDungeonOnly;
            public bool m_aiInMistOnly;
            public float m_aiMaxHealthPercentage = 1f;
            public float m_aiMinHealthPercentage;
            public AiTarget m_aiTargetType;
            public EffectList m_hitEffect = new EffectList();
            public EffectList m_hitTerrainEffect = new EffectList();
            public EffectList m_blockEffect = new EffectList();
            public EffectList m_startEffect = new EffectList();
            public EffectList m_holdStartEffect = new EffectList();
            public EffectList m_equipEffect = new EffectList();
            public EffectList m_unequipEffect = new EffectList();
            public EffectList m_triggerEffect = new EffectList();
            public EffectList m_trailStartEffect = new EffectList();
            public StatusEffect m_consumeStatusEffect;
            public string m_ammoType = "";
            public PieceTable m_buildPieces;

            public SharedData Clone()
            {
                SharedData clone = (SharedData)MemberwiseClone();
                clone.m_attack = m_attack != null ? m_attack.Clone() : null;
                clone.m_secondaryAttack = m_secondaryAttack != null ? m_secondaryAttack.Clone() : null;
                clone.m_damageModifiers = new List<HitData.DamageModPair>(m_damageModifiers);
                return clone;
            }
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_pickedUp;
        public SharedData m_shared = new SharedData();
        public long m_crafterID;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public Vector2i m_gridPos;
        public bool m_equipped;
        public GameObject m_dropPrefab;
        public float m_lastAttackTime;
        public GameObject m_lastProjectile;

        public ItemData Clone()
        {
            ItemData clone = (ItemData)MemberwiseClone();
            clone.m_customData = new Dictionary<string, string>(m_customData);
            return clone;
        }

        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon: case ItemType.Bow: case ItemType.Shield: case ItemType.Helmet: case ItemType.Chest:
                case ItemType.Ammo: case ItemType.Legs: case ItemType.TwoHandedWeapon: case ItemType.Torch: case ItemType.Shoulder:
                case ItemType.Utility: case ItemType.Tool: case ItemType.TwoHandedWeaponLeft: case ItemType.Trinket:
                    return true;
            }
            return false;
        }

        public bool IsWeapon()
        {
            ItemType t = m_shared.m_itemType;
            return t == ItemType.OneHandedWeapon || t == ItemType.Bow || t == ItemType.TwoHandedWeapon || t == ItemType.TwoHandedWeaponLeft || t == ItemType.Torch;
        }

        public bool IsTwoHanded()
        {
            ItemType t = m_shared.m_itemType;
            return t == ItemType.TwoHandedWeapon || t == ItemType.TwoHandedWeaponLeft || t == ItemType.Bow;
        }

        // An attack counts when it has an animation, or (the stand-in's prefabs have none) when the item is a weapon.
        public bool HavePrimaryAttack() { return m_shared.m_attack != null && (!string.IsNullOrEmpty(m_shared.m_attack.m_attackAnimation) || IsWeapon() && m_shared.m_attack.m_attackType != Attack.AttackType.None); }
        public bool HaveSecondaryAttack() { return m_shared.m_secondaryAttack != null && (!string.IsNullOrEmpty(m_shared.m_secondaryAttack.m_attackAnimation) || IsWeapon() && m_shared.m_secondaryAttack.m_attackType != Attack.AttackType.None); }

        public float GetArmor() { return GetArmor(m_quality); }
        public float GetArmor(int quality) { return m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel; }

        public HitData.DamageTypes GetDamage() { return GetDamage(m_quality, m_worldLevel); }

        /// <summary>
        /// The worldLevel argument is ignored in this stub, so damage grows only with quality
        /// (damagesPerLevel times quality minus one). In the game, a world level above zero also
        /// raises the item's damage.
        /// </summary>
        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes damages = m_shared.m_damages.Clone();
            if (quality > 1) damages.Add(m_shared.m_damagesPerLevel, quality - 1);
            return damages;
        }

        public float GetBaseBlockPower() { return GetBaseBlockPower(m_quality); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public float GetBaseBlockPower(int quality)
        {
            return m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;
        }

        public float GetBlockPower(float skillFactor) { return GetBlockPower(m_quality, skillFactor); }

        public float GetBlockPower(int quality, float skillFactor)
        {
            float power = GetBaseBlockPower(quality);
            return power + power * skillFactor * 0.5f;
        }

        public float GetDeflectionForce() { return m_shared.m_deflectionForce + Mathf.Max(0, m_quality - 1) * m_shared.m_deflectionForcePerLevel; }
        public float GetMaxDurability() { return m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel; }
        public float GetDurabilityPercentage() { float max = GetMaxDurability(); return max > 0f ? Mathf.Clamp01(m_durability / max) : 1f; }
        /// <summary>
        /// In this stub, weight is only the per-item weight times the stack, and
        /// m_scaleWeightByQuality is never applied. In the game, that factor adds weight for each
        /// quality level above 1.
        /// </summary>
        public float GetWeight() { return m_shared.m_weight * m_stack; }
        public float GetNonStackedWeight() { return m_shared.m_weight; }
        public int GetValue() { return m_shared.m_value * m_stack; }

        public Sprite GetIcon()
        {
            if (m_shared.m_icons == null || m_shared.m_icons.Length == 0) return null;
            return m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];
        }

        public string GetTooltip(int stackOverride = -1) { return GetTooltip(this, m_quality, false, m_worldLevel, stackOverride); }

        /// <summary>
        /// This stub builds a short tooltip from the description, damage, armor, block power, food
        /// health, weight and set effect. qualityLevel changes only the damage, armor and block
        /// power figures, and crafting and stackOverride are ignored. The game's tooltip also lists
        /// more lines, such as durability and quality.
        /// </summary>
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1)
        {
            var lines = new List<string> { item.m_shared.m_description };
            if (item.m_shared.m_damages.HaveDamage()) lines.Add("$inventory_damage: " + item.GetDamage(qualityLevel, worldLevel));
            if (item.m_shared.m_armor > 0f) lines.Add("$item_armor: " + item.GetArmor(qualityLevel));
            if (item.m_shared.m_blockPower > 0f && item.IsWeapon() || item.m_shared.m_itemType == ItemType.Shield) lines.Add("$item_blockpower: " + item.GetBaseBlockPower(qualityLevel));
            if (item.m_shared.m_food > 0f) lines.Add("$item_food_health: " + item.m_shared.m_food);
            lines.Add("$item_weight: " + item.GetWeight());
            if (item.m_shared.m_setStatusEffect != null) lines.Add("$item_seteffect (" + item.m_shared.m_setSize + " $item_parts): " + item.m_shared.m_setStatusEffect.m_name + "\n" + item.m_shared.m_setStatusEffect.GetTooltipString());
            return string.Join("\n", lines);
        }

        public override string ToString() { return m_shared.m_name + " x" + m_stack; }
    }

    public ItemData m_itemData = new ItemData();
    public bool m_autoPickup = true;
    public bool m_autoDestroy = true;
    public ZNetView m_nview;
    public float m_spawnTime;
    private float m_slowUpdateTimer;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if ((m_itemData.m_dropPrefab == null || m_itemData.m_dropPrefab == gameObject) && ObjectDB.instance != null) // a clone points at itself
        {
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(GetPrefabName(gameObject.name));
        }
        m_spawnTime = Time.time;
    }

    private static string GetPrefabName(string name)
    {
        int index = name.IndexOf("(Clone)");
        return index >= 0 ? name.Substring(0, index) : name;
    }

    public virtual void Update()
    {
        m_slowUpdateTimer += Time.deltaTime;
        if (m_slowUpdateTimer >= 1f)
        {
            m_slowUpdateTimer -= 1f;
            SlowUpdate();
        }
    }

    /// <summary>Once a second: a stack lying on the ground is merged with a like stack nearby.</summary>
    public void SlowUpdate()
    {
        if (m_nview != null && !m_nview.IsValid()) return;
        if (m_itemData.m_stack >= m_itemData.m_shared.m_maxStackSize) return;
        foreach (ItemDrop other in FindObjectsOfType<ItemDrop>())
        {
            if (other == this || other.m_itemData.m_shared.m_name != m_itemData.m_shared.m_name || other.m_itemData.m_quality != m_itemData.m_quality) continue;
            if (Vector3.Distance(other.transform.position, transform.position) > 4f) continue;
            int room = m_itemData.m_shared.m_maxStackSize - m_itemData.m_stack;
            int move = Mathf.Min(room, other.m_itemData.m_stack);
            if (move <= 0) continue;
            m_itemData.m_stack += move;
            other.m_itemData.m_stack -= move;
            if (other.m_itemData.m_stack <= 0) Character.DestroyObject(other.gameObject);
            if (m_itemData.m_stack >= m_itemData.m_shared.m_maxStackSize) break;
        }
    }

    public bool CanPickup(bool autoPickupDelay = true)
    {
        if (m_nview != null && !m_nview.IsValid()) return false;
        return !autoPickupDelay || Time.time - m_spawnTime > 0.5f;
    }

    public string GetHoverName() { return m_itemData.m_shared.m_name; }
    public bool Interact(Humanoid character, bool hold, bool alt) { return !hold && character.Pickup(gameObject, true, false); }

    public void SetQuality(int quality)
    {
        m_itemData.m_quality = quality;
        m_itemData.m_durability = m_itemData.GetMaxDurability();
    }

    public void RequestOwn()
    {
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) m_nview.ClaimOwnership();
    }

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null) return null;
        GameObject go = Object.Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null) return null;
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_equipped = false;
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.m_spawnTime = Time.time;
        return drop;
    }
}

public partial class Inventory
{
    public string m_name = "";
    public Sprite m_bkg;
    public int m_width = 8;
    public int m_height = 4;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public System.Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public string GetName() { return m_name; }
    public int GetWidth() { return m_width; }
    public int GetHeight() { return m_height; }
    public List<ItemDrop.ItemData> GetAllItems() { return m_inventory; }
    public int NrOfItems() { return m_inventory.Count; }
    public int GetEmptySlots() { return m_width * m_height - m_inventory.Count; }
    public bool ContainsItem(ItemDrop.ItemData item) { return m_inventory.Contains(item); }
    public float GetTotalWeight() { return m_inventory.Sum(i => i.GetWeight()); }
    public List<ItemDrop.ItemData> GetEquippedItems() { return m_inventory.Where(i => i.m_equipped).ToList(); }

    public void Changed()
    {
        if (m_onChanged != null) m_onChanged();
    }

    private Vector2i FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (!m_inventory.Any(i => i.m_gridPos.x == x && i.m_gridPos.y == y)) return new Vector2i(x, y);
            }
        }
        return new Vector2i(-1, -1);
    }

    private int FreeStackSpace(string name, int quality)
    {
        int space = 0;
        foreach (var item in m_inventory)
        {
            if (item.m_shared.m_name == name && item.m_quality == quality) space += item.m_shared.m_maxStackSize - item.m_stack;
        }
        return space;
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        int space = FreeStackSpace(item.m_shared.m_name, item.m_quality) + GetEmptySlots() * item.m_shared.m_maxStackSize;
        return space >= stack;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        return drop != null && CanAddItem(drop.m_itemData, stack);
    }

    /// <summary>Adds the item: it fills stacks of the same name and quality first, then free slots.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || !CanAddItem(item, item.m_stack)) return false;
        int left = item.m_stack;
        if (item.m_shared.m_maxStackSize > 1)
        {
            foreach (var stack in m_inventory)
            {
                if (left <= 0) break;
                if (stack == item || stack.m_shared.m_name != item.m_shared.m_name || stack.m_quality != item.m_quality) continue;
                int move = Mathf.Min(stack.m_shared.m_maxStackSize - stack.m_stack, left);
                if (move <= 0) continue;
                stack.m_stack += move;
                left -= move;
            }
        }
        while (left > 0)
        {
            ItemDrop.ItemData part = item;
            int amount = Mathf.Min(left, Mathf.Max(1, item.m_shared.m_maxStackSize));
            if (amount < left || m_inventory.Contains(item)) part = item.Clone();
            part.m_stack = amount;
            part.m_gridPos = FindEmptySlot();
            m_inventory.Add(part);
            left -= amount;
        }
        Changed();
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item, int amount)
    {
        ItemDrop.ItemData copy = item.Clone();
        copy.m_stack = amount;
        return AddItem(copy);
    }

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null) return null;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item) ? item : null;
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, bool silent = false)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            System.Console.WriteLine("Failed to find item prefab " + name);
            return null;
        }
        ZNetView.m_forceDisableInit = true; // as the game: an instance wakes (ItemDrop.Awake) without joining the network, gives its data and goes
        GameObject instance = UnityEngine.Object.Instantiate(prefab);
        ZNetView.m_forceDisableInit = false;
        ItemDrop.ItemData item = instance.GetComponent<ItemDrop>().m_itemData.Clone();
        UnityEngine.Object.DestroyImmediate(instance);
        item.m_dropPrefab = prefab;
        item.m_stack = Mathf.Min(stack, item.m_shared.m_maxStackSize);
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_pickedUp = pickedUp;
        item.m_durability = item.GetMaxDurability();
        return AddItem(item) ? item : null;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = m_inventory.Remove(item);
        if (removed) Changed();
        return removed;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        return RemoveItem(item, 1);
    }

    /// <summary>
    /// worldLevelBased is ignored in this stub, so any matching stack is drawn from whatever its
    /// world level is. In the game, the flag limits removal to items of the current world level.
    /// </summary>
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (var item in m_inventory.ToList())
        {
            if (amount <= 0) break;
            if (!Matches(item, name, itemQuality)) continue;
            int take = Mathf.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public void RemoveAll()
    {
        m_inventory.Clear();
        Changed();
    }

    private static bool Matches(ItemDrop.ItemData item, string name, int quality = -1)
    {
        bool nameMatch = item.m_shared.m_name == name || (item.m_dropPrefab != null && item.m_dropPrefab.name == name);
        return nameMatch && (quality < 0 || item.m_quality == quality);
    }

    /// <summary>
    /// matchWorldLevel is ignored here, as it is in CountItems. Any item whose name or drop prefab
    /// name matches counts, whatever its world level, unlike the game, where the flag filters by
    /// world level.
    /// </summary>
    public bool HaveItem(string name, bool matchWorldLevel = true)
    {
        return m_inventory.Any(i => Matches(i, name));
    }

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        return m_inventory.Where(i => Matches(i, name, quality)).Sum(i => i.m_stack);
    }

    /// <summary>
    /// isPrefabName is ignored in this stub: Matches accepts either the shared name or the drop
    /// prefab's name. In the game, the flag picks which one of the two is compared.
    /// </summary>
    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false)
    {
        return m_inventory.FirstOrDefault(i => Matches(i, name, quality));
    }

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        return m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    }
}
