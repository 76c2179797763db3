// Stand-in for the game's world objects (global namespace): the item/recipe registry (ObjectDB), building
// pieces and stations, things that take damage (trees, logs, rocks, veins, destructibles, building parts),
// things to pick or use (pickables, fish, plants, beehives, containers, carts, ships, traders, wards), drop
// tables, liquids, spawners, the ground (Heightmap) and the day (EnvMan). The world is flat ground at
// height 0 with no water above it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Something the use key works on (the host's "interact" uses the nearest one).</summary>
public partial interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

/// <summary>The registry of item prefabs, recipes and status effects.</summary>
public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
        {
            if (item != null)
            {
                m_itemByHash[item.name.GetStableHashCode()] = item;
            }
        }
        foreach (StatusEffect se in m_StatusEffects)
        {
            se?.NameHash(); // status effects are registered by their name hash, so each has it from the start
        }
    }

    public GameObject GetItemPrefab(string name)
    {
        return GetItemPrefab(name.GetStableHashCode());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject GetItemPrefab(int hash)
    {
        // The game's ObjectDB looks only in this dictionary and gives null for a hash that is not
        // registered, while this stub also scans m_items.
        if (m_itemByHash.TryGetValue(hash, out GameObject item) && item != null)
        {
            return item;
        }
        // Items added to m_items after the last UpdateRegisters are found as well.
        return m_items.Find(i => i != null && i.name.GetStableHashCode() == hash);
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        return m_StatusEffects.Find(se => se != null && se.name.GetStableHashCode() == nameHash);
    }

    /// <summary>The items of that type whose prefab name starts with the given text.</summary>
    public List<ItemDrop> GetAllItems(ItemDrop.ItemData.ItemType type, string startWith)
    {
        List<ItemDrop> result = new List<ItemDrop>();
        foreach (GameObject item in m_items)
        {
            ItemDrop itemDrop = item != null ? item.GetComponent<ItemDrop>() : null;
            if (itemDrop != null && itemDrop.m_itemData.m_shared.m_itemType == type && item.name.StartsWith(startWith))
            {
                result.Add(itemDrop);
            }
        }
        return result;
    }

    /// <summary>The recipe that makes this item (matched by the item's name token).</summary>
    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        return m_recipes.Find(r => r != null && r.m_item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
    }
}

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    public int GetRequiredStationLevel(int quality) { return Mathf.Max(1, m_minStationLevel) + (quality - 1); }
    public CraftingStation GetRequiredStation(int quality) { return m_craftingStation != null ? m_craftingStation : (quality > 1 ? m_repairStation : null); }
}

public partial class Piece : MonoBehaviour
{
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

        /// <summary>Amount for crafting (quality 1) or for the upgrade to that quality.</summary>
        public int GetAmount(int qualityLevel) { return qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel; }
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public long m_creator;
    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            m_creator = m_nview.GetZDO().GetLong("creator", m_creator);
        }
    }

    public long GetCreator() { return m_creator; }
    public void SetCreator(long uid) { m_creator = uid; if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("creator", uid); }
    public bool IsPlacedByPlayer() { return m_creator != 0L; }
    public Vector3 GetCenter() { return transform.position; }
}

/// <summary>A hammer's (or other tool's) list of buildable pieces.</summary>
public partial class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public partial class CraftingStation : MonoBehaviour
{
    public static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";
    public float m_rangeBuild = 10f;
    public bool m_craftRequireRoof;
    public bool m_craftRequireFire;
    public List<GameObject> m_attachedExtensions = new List<GameObject>();

    private void Awake() { m_allStations.Add(this); }
    private void OnDestroy() { m_allStations.Remove(this); }

    /// <summary>1 plus the extensions built next to the station.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetLevel(bool checkExtensions = true)
    {
        int level = 1;
        if (checkExtensions)
        {
            m_attachedExtensions.RemoveAll(e => e == null);
            level += m_attachedExtensions.Count;
        }
        return level;
    }

    public bool InUseDistance(Humanoid human) { return Vector3.Distance(human.transform.position, transform.position) < m_rangeBuild; }

    /// <summary>The closest station with that name token within its range of the point, or null.</summary>
    public static CraftingStation GetCraftingStation(Vector3 point, string name)
    {
        CraftingStation best = null;
        float bestDistance = float.MaxValue;
        foreach (CraftingStation station in m_allStations)
        {
            float distance = Vector3.Distance(station.transform.position, point);
            if (station.m_name == name && distance < station.m_rangeBuild && distance < bestDistance)
            {
                best = station;
                bestDistance = distance;
            }
        }
        return best;
    }
}

/// <summary>What IDestructible objects are, for hits that only affect some kinds.</summary>
[Flags]
public enum DestructibleType
{
    None = 0,
    Default = 1,
    Tree = 2,
    Character = 4,
    Everything = 7
}

/// <summary>Items dropped by chance: between m_dropMin and m_dropMax picks, weighted, each a stack.</summary>
[Serializable]
public partial class DropTable
{
    [Serializable]
    public partial struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
        public bool m_dontScale;
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1f;
    public bool m_oneOfEach;

    public bool IsEmpty() { return m_drops.Count == 0; }

    /// <summary>One entry per dropped item (a stack of 3 gives the prefab three times).</summary>
    public List<GameObject> GetDropList()
    {
        List<GameObject> result = new List<GameObject>();
        if (m_drops.Count == 0 || UnityEngine.Random.value > m_dropChance)
        {
            return result;
        }
        List<DropData> left = new List<DropData>(m_drops);
        int picks = UnityEngine.Random.Range(m_dropMin, m_dropMax + 1);
        for (int i = 0; i < picks && left.Count > 0; i++)
        {
            float total = 0f;
            foreach (DropData d in left) total += Mathf.Max(d.m_weight, 0.0001f);
            float roll = UnityEngine.Random.Range(0f, total);
            int index = 0;
            for (; index < left.Count - 1; index++)
            {
                roll -= Mathf.Max(left[index].m_weight, 0.0001f);
                if (roll <= 0f) break;
            }
            DropData drop = left[index];
            int stack = UnityEngine.Random.Range(Mathf.Max(1, drop.m_stackMin), Mathf.Max(1, drop.m_stackMax) + 1);
            for (int s = 0; s < stack; s++)
            {
                result.Add(drop.m_item);
            }
            if (m_oneOfEach)
            {
                left.RemoveAt(index);
            }
        }
        return result;
    }

    /// <summary>Spawns the drops around a point, each a little higher than the last.</summary>
    public static void DropItems(List<GameObject> drops, Vector3 position, float yStep)
    {
        for (int i = 0; i < drops.Count; i++)
        {
            if (drops[i] != null)
            {
                UnityEngine.Object.Instantiate(drops[i], position + Vector3.up * (yStep * i), Quaternion.identity);
            }
        }
    }
}

/// <summary>Drops its table when the object it sits on (a destructible, creature, log, ...) is destroyed.</summary>
public partial class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
    public float m_spawnYOffset = 0.5f;
    public float m_spawnYStep = 0.3f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroyed()
    {
        List<GameObject> drops = m_dropWhenDestroyed.GetDropList();
        DropTable.DropItems(drops, transform.position + Vector3.up * m_spawnYOffset, m_spawnYStep);
    }

    /// <summary>Called by the destroyed object of this GameObject, if it carries a DropOnDestroyed.</summary>
    public static void NotifyDestroyed(GameObject go)
    {
        DropOnDestroyed drop = go.GetComponent<DropOnDestroyed>();
        if (drop != null)
        {
            drop.OnDestroyed();
        }
    }
}

/// <summary>Health kept in the ZDO: shared by the objects below that take damage through their RPC_Damage.</summary>
public static partial class WorldDamage
{
    /// <summary>Damage after the modifiers, or 0 when the tool tier is too low.</summary>
    public static float Apply(HitData hit, HitData.DamageModifiers modifiers, int minToolTier)
    {
        hit.ApplyResistance(modifiers, out HitData.DamageModifier _);
        return hit.m_toolTier < minToolTier ? 0f : hit.GetTotalDamage();
    }

    public static void Remove(GameObject go, ZNetView nview)
    {
        if (nview != null && nview.IsValid() && ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(go);
        }
        else
        {
            UnityEngine.Object.Destroy(go);
        }
    }
}

public partial class Destructible : MonoBehaviour, IDestructible
{
    public DestructibleType m_destructibleType = DestructibleType.Default;
    public float m_health = 1f;
    public HitData.DamageModifiers m_damages;
    public int m_minToolTier;
    public GameObject m_spawnWhenDestroyed;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public Action m_onDestroyed;
    public ZNetView m_nview;
    private bool m_destroyed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
        }
    }

    public DestructibleType GetDestructibleType() { return m_destructibleType; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_destroyed || m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        m_nview.InvokeRPC("RPC_Damage", hit);
    }

    private void RPC_Damage(long sender, HitData hit)
    {
        if (m_destroyed || !m_nview.IsOwner())
        {
            return;
        }
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health);
        float damage = WorldDamage.Apply(hit, m_damages, m_minToolTier);
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        health -= damage;
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            Destroy(hit);
        }
    }

    private void Destroy(HitData hit)
    {
        m_destroyed = true;
        m_destroyedEffect.Create(transform.position, transform.rotation, transform);
        m_onDestroyed?.Invoke();
        DropOnDestroyed.NotifyDestroyed(gameObject);
        if (m_spawnWhenDestroyed != null)
        {
            UnityEngine.Object.Instantiate(m_spawnWhenDestroyed, transform.position, transform.rotation);
        }
        WorldDamage.Remove(gameObject, m_nview);
    }
}

/// <summary>A rock that breaks in one piece once its health is gone.</summary>
public partial class MineRock : MonoBehaviour, IDestructible
{
    public string m_name = "";
    public float m_health = 2f;
    public HitData.DamageModifiers m_damageModifiers;
    public int m_minToolTier;
    public DropTable m_dropItems = new DropTable();
    public EffectList m_hitEffect = new EffectList();
    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register<HitData>("RPC_Hit", RPC_Hit);
        }
    }

    public DestructibleType GetDestructibleType() { return DestructibleType.Default; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.InvokeRPC("RPC_Hit", hit);
        }
    }

    private void RPC_Hit(long sender, HitData hit)
    {
        if (!m_nview.IsOwner())
        {
            return;
        }
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) - WorldDamage.Apply(hit, m_damageModifiers, m_minToolTier);
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            DropTable.DropItems(m_dropItems.GetDropList(), transform.position + Vector3.up, 0.3f);
            WorldDamage.Remove(gameObject, m_nview);
        }
    }
}

/// <summary>An ore vein made of hit areas (its child colliders), each with its own health.</summary>
public partial class MineRock5 : MonoBehaviour, IDestructible
{
    public partial class HitArea
    {
        public Collider m_collider;
        public float m_health;
        public bool m_supported = true;
    }

    public string m_name = "";
    public float m_health = 2f;
    public HitData.DamageModifiers m_damageModifiers;
    public int m_minToolTier;
    public DropTable m_dropItems = new DropTable();
    public EffectList m_hitEffect = new EffectList();
    public List<HitArea> m_hitAreas;
    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_hitAreas = new List<HitArea>();
        foreach (Collider collider in GetComponentsInChildren<Collider>())
        {
            m_hitAreas.Add(new HitArea { m_collider = collider, m_health = m_health });
        }
        if (m_nview != null && m_nview.IsValid())
        {
            for (int i = 0; i < m_hitAreas.Count; i++)
            {
                m_hitAreas[i].m_health = m_nview.GetZDO().GetFloat("Health" + i, m_health);
            }
            m_nview.Register<HitData, int>("RPC_Damage", RPC_Damage);
        }
    }

    public DestructibleType GetDestructibleType() { return DestructibleType.Default; }

    /// <summary>Hits the area closest to the hit point.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview == null || !m_nview.IsValid() || m_hitAreas == null)
        {
            return;
        }
        int closest = -1;
        float closestDistance = float.MaxValue;
        for (int i = 0; i < m_hitAreas.Count; i++)
        {
            if (m_hitAreas[i].m_health <= 0f || m_hitAreas[i].m_collider == null)
            {
                continue;
            }
            float distance = Vector3.Distance(m_hitAreas[i].m_collider.transform.position, hit.m_point);
            if (distance < closestDistance)
            {
                closest = i;
                closestDistance = distance;
            }
        }
        if (closest >= 0)
        {
            m_nview.InvokeRPC("RPC_Damage", hit, closest);
        }
    }

    private void RPC_Damage(long sender, HitData hit, int hitAreaIndex)
    {
        if (!m_nview.IsOwner() || hitAreaIndex < 0 || hitAreaIndex >= m_hitAreas.Count)
        {
            return;
        }
        HitArea area = m_hitAreas[hitAreaIndex];
        if (area.m_health <= 0f)
        {
            return;
        }
        area.m_health -= WorldDamage.Apply(hit, m_damageModifiers, m_minToolTier);
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        m_nview.GetZDO().Set("Health" + hitAreaIndex, area.m_health);
        if (area.m_health > 0f)
        {
            return;
        }
        DropTable.DropItems(m_dropItems.GetDropList(), area.m_collider != null ? area.m_collider.transform.position : transform.position, 0.3f);
        if (area.m_collider != null)
        {
            area.m_collider.gameObject.SetActive(false);
        }
        if (m_hitAreas.TrueForAll(a => a.m_health <= 0f))
        {
            WorldDamage.Remove(gameObject, m_nview);
        }
    }
}

/// <summary>A standing tree: health in the ZDO; when it falls, its log (or drops) appear.</summary>
public partial class TreeBase : MonoBehaviour, IDestructible
{
    public float m_health = 1f;
    public HitData.DamageModifiers m_damageModifiers;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public GameObject m_logPrefab;
    public DropTable m_dropWhenDestroyed = new DropTable();
    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
        }
    }

    public DestructibleType GetDestructibleType() { return DestructibleType.Tree; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.InvokeRPC("RPC_Damage", hit);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (!m_nview.IsValid() || !m_nview.IsOwner())
        {
            return;
        }
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health);
        if (health <= 0f)
        {
            return;
        }
        float damage = WorldDamage.Apply(hit, m_damageModifiers, m_minToolTier);
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        health -= damage;
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            m_destroyedEffect.Create(transform.position, transform.rotation, transform);
            if (m_logPrefab != null)
            {
                UnityEngine.Object.Instantiate(m_logPrefab, transform.position + Vector3.up, transform.rotation);
            }
            DropTable.DropItems(m_dropWhenDestroyed.GetDropList(), transform.position + Vector3.up * 0.5f, 0.3f);
            WorldDamage.Remove(gameObject, m_nview);
        }
    }
}

/// <summary>A fallen log: health in the ZDO; when it breaks, its drops (or smaller logs) appear.</summary>
public partial class TreeLog : MonoBehaviour, IDestructible
{
    public float m_health = 60f;
    public HitData.DamageModifiers m_damages;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public GameObject m_subLogPrefab;
    public DropTable m_dropWhenDestroyed = new DropTable();
    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
        }
    }

    public DestructibleType GetDestructibleType() { return DestructibleType.Tree; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.InvokeRPC("RPC_Damage", hit);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (!m_nview.IsValid() || !m_nview.IsOwner())
        {
            return;
        }
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health);
        if (health <= 0f)
        {
            return;
        }
        float damage = WorldDamage.Apply(hit, m_damages, m_minToolTier);
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        health -= damage;
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            m_destroyedEffect.Create(transform.position, transform.rotation, transform);
            if (m_subLogPrefab != null)
            {
                UnityEngine.Object.Instantiate(m_subLogPrefab, transform.position, transform.rotation);
            }
            DropTable.DropItems(m_dropWhenDestroyed.GetDropList(), transform.position + Vector3.up * 0.5f, 0.3f);
            WorldDamage.Remove(gameObject, m_nview);
        }
    }
}

/// <summary>A building part: health in the ZDO, destroyed at 0.</summary>
public partial class WearNTear : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public HitData.DamageModifiers m_damages;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public Action m_onDestroyed;
    public ZNetView m_nview;
    public Piece m_piece;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
        }
    }

    public DestructibleType GetDestructibleType() { return DestructibleType.Default; }
    public float GetHealthPercentage() { return m_nview != null && m_nview.IsValid() ? Mathf.Clamp01(m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) / m_health) : 1f; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.InvokeRPC("RPC_Damage", hit);
        }
    }

    private void RPC_Damage(long sender, HitData hit)
    {
        if (!m_nview.IsOwner())
        {
            return;
        }
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health);
        if (health <= 0f)
        {
            return;
        }
        health -= WorldDamage.Apply(hit, m_damages, 0);
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            m_destroyedEffect.Create(transform.position, transform.rotation, transform);
            m_onDestroyed?.Invoke();
            DropOnDestroyed.NotifyDestroyed(gameObject);
            WorldDamage.Remove(gameObject, m_nview);
        }
    }
}

/// <summary>A ward: protects the area within its radius while it is enabled.</summary>
public partial class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public string m_name = "Guardstone";
    public float m_radius = 32f;
    public Character.Faction m_ownerFaction = Character.Faction.Players;
    public bool m_enabledByDefault = true;
    public Piece m_piece;
    public ZNetView m_nview;
    public float m_flashTime;

    private void Awake()
    {
        m_piece = GetComponent<Piece>();
        m_nview = GetComponent<ZNetView>();
        m_allAreas.Add(this);
    }

    private void OnDestroy() { m_allAreas.Remove(this); }

    public bool IsEnabled()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetBool(ZDOVars.s_enabled, m_enabledByDefault) : m_enabledByDefault;
    }

    public void SetEnabled(bool enabled)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_enabled, enabled);
    }

    public bool IsInside(Vector3 point, float radius)
    {
        return Utils.DistanceXZ(transform.position, point) < m_radius + radius;
    }

    public void FlashShield(bool flashConnected)
    {
        m_flashTime = Time.time;
        // This stub only writes a console line, while the game's ward plays its shield flash
        // effect.
        System.Console.WriteLine(m_name + ": the ward's shield flashes");
    }

    public static bool CheckInPrivateArea(Vector3 point)
    {
        return m_allAreas.Exists(a => a.IsEnabled() && a.IsInside(point, 0f));
    }
}

/// <summary>Something to pick (berries, mushrooms, ...): gives its item once, then is picked.</summary>
public partial class Pickable : MonoBehaviour, Interactable
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public string m_overrideName = "";
    public ZNetView m_nview;
    public bool m_picked;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            m_picked = m_nview.GetZDO().GetBool(ZDOVars.s_picked);
            m_nview.Register("RPC_Pick", RPC_Pick);
        }
    }

    public string GetHoverName()
    {
        if (!string.IsNullOrEmpty(m_overrideName)) return m_overrideName;
        ItemDrop item = m_itemPrefab != null ? m_itemPrefab.GetComponent<ItemDrop>() : null;
        return item != null ? item.m_itemData.m_shared.m_name : name;
    }

    public bool CanBePicked() { return !m_picked && m_itemPrefab != null; }

    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat || !CanBePicked() || m_nview == null || !m_nview.IsValid())
        {
            return false;
        }
        m_nview.InvokeRPC("RPC_Pick");
        return true;
    }

    private void RPC_Pick(long sender)
    {
        if (!m_nview.IsOwner() || m_picked)
        {
            return;
        }
        for (int i = 0; i < m_amount; i++)
        {
            UnityEngine.Object.Instantiate(m_itemPrefab, transform.position + Vector3.up * (0.2f + 0.2f * i), Quaternion.identity);
        }
        m_picked = true;
        m_nview.GetZDO().Set(ZDOVars.s_picked, true);
    }
}

/// <summary>A fish: an item (its ItemDrop) that can be picked up once it is out of the water.</summary>
public partial class Fish : MonoBehaviour, Interactable
{
    public string m_name = "Fish";
    public ItemDrop m_itemDrop;
    public ZNetView m_nview;

    private void Awake()
    {
        m_itemDrop = GetComponent<ItemDrop>();
        m_nview = GetComponent<ZNetView>();
    }

    public bool IsOutOfWater() { return transform.position.y > WaterVolume.GetWaterLevel(transform.position); }

    /// <summary>By hand, only a fish out of the water can be taken.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt) { return !hold && IsOutOfWater() && Pickup(character); }

    public bool Pickup(Humanoid character)
    {
        return m_itemDrop != null && character.Pickup(gameObject, false, false);
    }
}

/// <summary>Water over the flat ground: a round lake around its transform up to its surface height.</summary>
public partial class WaterVolume : MonoBehaviour
{
    public static readonly List<WaterVolume> s_volumes = new List<WaterVolume>();

    public float m_radius = 5f;
    public float m_surface = 2.5f; // deeper than a body (Character.m_swimDepth): one swims in it

    private void Awake() { s_volumes.Add(this); }
    private void OnDestroy() { s_volumes.Remove(this); }

    /// <summary>The water's surface height at the point, or far below the ground where there is no water.</summary>
    public static float GetWaterLevel(Vector3 point)
    {
        float level = -10000f;
        foreach (WaterVolume volume in s_volumes)
        {
            Vector3 d = point - volume.transform.position;
            if (new Vector2(d.x, d.z).magnitude <= volume.m_radius) level = Mathf.Max(level, volume.transform.position.y + volume.m_surface);
        }
        return level;
    }
}

/// <summary>A sapling or crop: grows into one of its grown prefabs once its grow time since planting has passed.</summary>
public partial class Plant : MonoBehaviour
{
    public enum Status { Healthy, NoSun, NotCultivated, WrongBiome, NoSpace, TooHot, TooCold, NoAttachPiece, TooWet }

    public string m_name = "Plant";
    public float m_growTime = 10f;
    public float m_growTimeMax = 2000f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public Status m_status;
    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner() && ZNet.instance != null && m_nview.GetZDO().GetLong(ZDOVars.s_plantTime, 0L) == 0L)
        {
            m_nview.GetZDO().Set(ZDOVars.s_plantTime, ZNet.instance.GetTime().Ticks);
        }
    }

    /// <summary>Seconds from planting to grown: between m_growTime and m_growTimeMax, fixed per plant by its id.</summary>
    public float GetGrowTime()
    {
        float t = m_nview != null && m_nview.IsValid() ? (m_nview.GetZDO().m_uid.ID % 100) / 100f : 0f;
        return Mathf.Lerp(m_growTime, Mathf.Max(m_growTime, m_growTimeMax), t);
    }

    public double TimeSincePlanted()
    {
        long planted = m_nview.GetZDO().GetLong(ZDOVars.s_plantTime, ZNet.instance.GetTime().Ticks);
        return (ZNet.instance.GetTime() - new DateTime(planted)).TotalSeconds;
    }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || ZNet.instance == null || m_status != Status.Healthy)
        {
            return;
        }
        if (TimeSincePlanted() > GetGrowTime())
        {
            Grow();
        }
    }

    public void Grow()
    {
        if (m_grownPrefabs.Length > 0)
        {
            GameObject grown = m_grownPrefabs[(int)(m_nview.GetZDO().m_uid.ID % (uint)m_grownPrefabs.Length)];
            UnityEngine.Object.Instantiate(grown, transform.position, transform.rotation);
        }
        WorldDamage.Remove(gameObject, m_nview);
    }
}

/// <summary>A rune stone with a text to read.</summary>
public partial class RuneStone : MonoBehaviour, Interactable
{
    public string m_name = "Rune stone";
    public string m_topic = "";
    public string m_label = "";
    public string m_text = "";

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        character.Message(MessageHud.MessageType.Center, Localization.instance.Localize(string.IsNullOrEmpty(m_text) ? m_name : m_text));
        return true;
    }
}

/// <summary>A bed: using it sets the player's spawn point here.</summary>
public partial class Bed : MonoBehaviour, Interactable
{
    public Transform m_spawnPoint;

    public Vector3 GetSpawnPoint() { return m_spawnPoint != null ? m_spawnPoint.position : transform.position; }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || user != Player.m_localPlayer || Game.instance == null || Game.instance.GetPlayerProfile() == null)
        {
            return false;
        }
        // This stub only sets the spawn point, while the game's bed also claims ownership and lets
        // the player sleep.
        Game.instance.GetPlayerProfile().SetCustomSpawnPoint(GetSpawnPoint());
        user.Message(MessageHud.MessageType.Center, "$msg_spawnpointset");
        return true;
    }
}

public partial class Container : MonoBehaviour
{
    public string m_name = "Chest";
    public int m_width = 5;
    public int m_height = 2;
    public Inventory m_inventory;
    public ZNetView m_nview;
    public bool m_inUse;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // In this stub the inventory starts empty on every wake and is never read from or written
        // to the ZDO, unlike the game's container, which keeps its items in the ZDO.
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() { return m_inventory; }
    public bool IsInUse() { return m_inUse; }
    public void SetInUse(bool inUse) { m_inUse = inUse; }
}

/// <summary>A beehive: makes one honey every m_secPerUnit seconds up to m_maxHoney; using it gives the honey.</summary>
public partial class Beehive : MonoBehaviour, Interactable
{
    public string m_name = "$piece_beehive";
    public float m_maxCover = 0.25f;
    public int m_maxHoney = 4;
    public float m_secPerUnit = 1200f;
    public ItemDrop m_honeyItem;
    public Transform m_spawnPoint;
    public ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_spawnPoint == null)
        {
            m_spawnPoint = transform;
        }
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register("RPC_Extract", RPC_Extract);
        }
    }

    /// <summary>How crowded the hive is: the share of its rays (up and four level ones) that meet a building piece within 4 m.</summary>
    public float GetCover()
    {
        Vector3[] rays = { Vector3.up, Vector3.forward, Vector3.back, Vector3.left, Vector3.right };
        int covered = 0;
        foreach (Vector3 ray in rays)
        {
            if (Physics.Raycast(transform.position, ray, 4f, LayerMask.GetMask("piece"))) covered++;
        }
        return (float)covered / rays.Length;
    }

    public int GetHoneyLevel()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetInt(ZDOVars.s_level) : 0;
    }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || ZNet.instance == null)
        {
            return;
        }
        ZDO zdo = m_nview.GetZDO();
        float progress = zdo.GetFloat("product") + Time.deltaTime;
        if (m_maxCover > 0f && GetCover() >= m_maxCover) // no space check at all when m_maxCover is 0
        {
            return;
        }
        if (progress >= m_secPerUnit)
        {
            progress -= m_secPerUnit;
            zdo.Set(ZDOVars.s_level, Mathf.Min(GetHoneyLevel() + 1, m_maxHoney));
        }
        zdo.Set("product", progress);
    }

    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat || m_nview == null || !m_nview.IsValid())
        {
            return false;
        }
        if (GetHoneyLevel() > 0)
        {
            m_nview.InvokeRPC("RPC_Extract");
            return true;
        }
        character.Message(MessageHud.MessageType.Center, m_name + " $piece_beehive_notready");
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Extract(long caller)
    {
        int level = GetHoneyLevel();
        if (level <= 0 || !m_nview.IsOwner())
        {
            return;
        }
        for (int i = 0; i < level; i++)
        {
            if (m_honeyItem != null)
            {
                UnityEngine.Object.Instantiate(m_honeyItem.gameObject, m_spawnPoint.position + Vector3.up * (0.25f * i), Quaternion.identity);
            }
        }
        m_nview.GetZDO().Set(ZDOVars.s_level, 0);
    }
}

/// <summary>A cart: a rigid body that someone can be attached to.</summary>
public partial class Vagon : MonoBehaviour
{
    public Rigidbody m_body;
    public ZNetView m_nview;
    public GameObject m_attachedObject;

    private void Awake()
    {
        m_body = GetComponent<Rigidbody>();
        m_nview = GetComponent<ZNetView>();
    }

    public bool InUse() { return m_attachedObject != null; }
}

/// <summary>Damage an object takes (and deals) on impact.</summary>
public partial class ImpactEffect : MonoBehaviour
{
    public bool m_damageToSelf = true;
    public float m_minVelocity;
}

/// <summary>A boat: the sail pushes it (and the players aboard, in m_players) along its forward direction.</summary>
public partial class Ship : MonoBehaviour, Interactable
{
    public enum Speed { Stop, Back, Slow, Half, Full }

    public Speed m_speed = Speed.Stop;
    public float m_sailForceFactor = 0.1f;
    public Rigidbody m_body;
    public ZNetView m_nview;
    public List<Player> m_players = new List<Player>();

    private void Awake()
    {
        m_body = GetComponent<Rigidbody>();
        m_nview = GetComponent<ZNetView>();
    }

    public float GetSailSize()
    {
        switch (m_speed)
        {
            case Speed.Half: return 0.5f;
            case Speed.Full: return 1f;
            default: return 0f;
        }
    }

    private static readonly int s_windControlHash = "GP_Moder".GetStableHashCode();

    /// <summary>True when a player aboard has the wind-control power; then the wind blows along the ship.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsWindControllActive()
    {
        foreach (Player player in m_players)
        {
            if (player != null && player.GetSEMan().HaveStatusEffect(s_windControlHash))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>The sail's force: sail size times the part of the wind that blows along the ship.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetSailForce(float sailSize, float dt)
    {
        // The stand-in world's wind blows north (+z); wind control turns it along the ship.
        Vector3 windDir = IsWindControllActive() ? transform.forward : Vector3.forward;
        float along = Mathf.Max(0f, Vector3.Dot(windDir, transform.forward));
        return transform.forward * (sailSize * m_sailForceFactor * along);
    }

    private void FixedUpdate()
    {
        float sail = GetSailSize();
        if (sail > 0f)
        {
            Vector3 step = GetSailForce(sail, Time.fixedDeltaTime) * Time.fixedDeltaTime;
            transform.position += step;
            foreach (Player player in m_players)
            {
                if (player != null) player.transform.position += step;
            }
        }
    }

    /// <summary>The use key at the helm: the first use boards the ship, each next one sets the sail a step up (half, full, then down).</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !(user is Player player)) return false;
        if (!m_players.Contains(player)) m_players.Add(player);
        else m_speed = m_speed == Speed.Stop ? Speed.Half : m_speed == Speed.Half ? Speed.Full : Speed.Stop;
        return true;
    }
}

public partial class Trader : MonoBehaviour
{
    public static readonly List<Trader> s_traders = new List<Trader>();
    [Serializable]
    public partial class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public int m_price = 100;
        public string m_requiredGlobalKey = "";
    }

    public string m_name = "";
    public List<TradeItem> m_items = new List<TradeItem>();

    private void Awake() { s_traders.Add(this); }
    private void OnDestroy() { s_traders.Remove(this); }

    /// <summary>The items for sale (those without a global key the world hasn't reached).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<TradeItem> GetAvailableItems()
    {
        List<TradeItem> available = new List<TradeItem>();
        foreach (TradeItem item in m_items)
        {
            if (item != null && item.m_prefab != null && (string.IsNullOrEmpty(item.m_requiredGlobalKey) || (Game.instance != null && Game.instance.m_globalKeys.Contains(item.m_requiredGlobalKey))))
            {
                available.Add(item);
            }
        }
        return available;
    }
}

public enum LiquidType
{
    Water,
    Tar,
    Lava
}

/// <summary>A puddle of liquid on a grid of depths (m_width+1 squared samples, one unit apart).</summary>
public partial class LiquidVolume : MonoBehaviour
{
    public LiquidType m_liquidType = LiquidType.Tar;
    public int m_width = 10;
    public float m_scale = 1f;
    public float m_initialVolume = 100f;
    public List<float> m_depths;
    public readonly object m_meshDataLock = new object();
    public bool m_dirty;
    public bool m_needsSaving;
    public float m_timeSinceSaving;
    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        int samples = (m_width + 1) * (m_width + 1);
        m_depths = new List<float>(samples);
        byte[] saved = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetByteArray(ZDOVars.s_liquidData) : null;
        if (saved != null)
        {
            ZPackage pkg = new ZPackage(saved);
            int count = pkg.ReadInt();
            for (int i = 0; i < count; i++) m_depths.Add(pkg.ReadSingle());
        }
        else
        {
            for (int i = 0; i < samples; i++) m_depths.Add(m_initialVolume / samples);
        }
    }

    private void Update()
    {
        m_timeSinceSaving += Time.deltaTime;
        if (m_needsSaving && m_timeSinceSaving > 2f && m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
        {
            m_needsSaving = false;
            m_timeSinceSaving = 0f;
            Save();
        }
        m_dirty = false;
    }

    public void Save()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
        {
            return;
        }
        ZPackage pkg = new ZPackage();
        lock (m_meshDataLock)
        {
            pkg.Write(m_depths.Count);
            foreach (float depth in m_depths) pkg.Write(depth);
        }
        m_nview.GetZDO().Set(ZDOVars.s_liquidData, pkg.GetArray());
    }

    /// <summary>The liquid surface height above a point: the ground (this object's height) plus the depth of the nearest sample.</summary>
    public float GetSurface(Vector3 p)
    {
        Vector3 local = p - transform.position;
        float half = m_width * m_scale * 0.5f;
        int x = Mathf.Clamp(Mathf.RoundToInt((local.x + half) / m_scale), 0, m_width);
        int z = Mathf.Clamp(Mathf.RoundToInt((local.z + half) / m_scale), 0, m_width);
        lock (m_meshDataLock)
        {
            return transform.position.y + m_depths[z * (m_width + 1) + x];
        }
    }
}

public partial class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

/// <summary>The world's creature spawner: its lists say what spawns, how many and how often.</summary>
public partial class SpawnSystem : MonoBehaviour
{
    [Serializable]
    public partial class SpawnData
    {
        public string m_name = "";
        public bool m_enabled = true;
        public GameObject m_prefab;
        public int m_maxSpawned = 1;
        public float m_spawnInterval = 4f;
        public float m_spawnChance = 100f;
        public int m_groupSizeMin = 1;
        public int m_groupSizeMax = 1;
        public float m_groupRadius = 3f;
    }

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();
    public float m_zoneSize = 64f;
    public float m_spawnDistanceMin = 40f;
    public float m_spawnDistanceMax = 80f;
    private float m_updateTimer;
    private readonly Dictionary<SpawnData, float> m_lastSpawn = new Dictionary<SpawnData, float>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_spawnLists.RemoveAll(l => l == null);
        foreach (SpawnSystemList list in m_spawnLists)
        {
            list.m_spawners.RemoveAll(s => s == null || s.m_prefab == null);
        }
    }

    /// <summary>Every 4 seconds, while a player is in this spawner's zone: each spawn data whose interval has passed since its last spawn, below its maximum alive and winning its chance, spawns a group 40-80 m from that player.</summary>
    private void Update()
    {
        m_updateTimer += Time.deltaTime;
        if (m_updateTimer < 4f)
        {
            return;
        }
        m_updateTimer = 0f;
        Player player = Player.GetAllPlayers().Find(p => Mathf.Abs(p.transform.position.x - transform.position.x) <= m_zoneSize / 2f && Mathf.Abs(p.transform.position.z - transform.position.z) <= m_zoneSize / 2f);
        if (player == null)
        {
            return;
        }
        foreach (SpawnSystemList list in m_spawnLists)
        {
            foreach (SpawnData data in list.m_spawners)
            {
                if (!data.m_enabled || (m_lastSpawn.TryGetValue(data, out float last) && Time.time - last < data.m_spawnInterval))
                {
                    continue;
                }
                m_lastSpawn[data] = Time.time;
                int alive = Character.GetAllCharacters().FindAll(c => !c.IsDead() && c.name.StartsWith(data.m_prefab.name + "(")).Count;
                if (alive >= data.m_maxSpawned || UnityEngine.Random.Range(0f, 100f) > data.m_spawnChance)
                {
                    continue;
                }
                Vector2 direction = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(m_spawnDistanceMin, m_spawnDistanceMax);
                Vector3 center = player.transform.position + new Vector3(direction.x, 0f, direction.y);
                int count = UnityEngine.Random.Range(data.m_groupSizeMin, data.m_groupSizeMax + 1);
                for (int i = 0; i < count; i++)
                {
                    Vector2 offset = UnityEngine.Random.insideUnitCircle * data.m_groupRadius;
                    UnityEngine.Object.Instantiate(data.m_prefab, center + new Vector3(offset.x, 0f, offset.y), Quaternion.identity);
                }
                System.Console.WriteLine($"Spawned {data.m_prefab.name} x{count}");
            }
        }
    }
}

/// <summary>The ground: flat at height 0 everywhere; every place is in the Meadows.</summary>
public partial class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
        All = 895
    }

    public static float GroundHeight = 0f;

    /// <summary>
    /// This stub always returns true with GroundHeight, while the game's version returns false
    /// where no heightmap is loaded at the point.
    /// </summary>
    public static bool GetHeight(Vector3 worldPos, out float height)
    {
        height = GroundHeight;
        return true;
    }

    /// <summary>
    /// This stub gives Meadows for every point, while the game's version reads the biome from the
    /// terrain loaded at that point.
    /// </summary>
    public static Biome FindBiome(Vector3 point) { return Biome.Meadows; }
}

/// <summary>The day: a day lasts m_dayLengthSec seconds of network time; the world starts in the morning.</summary>
public partial class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public float m_dayLengthSec = 1800f;
    public float m_startFraction = 0.3f;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public float GetDayFraction()
    {
        double time = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0.0;
        return (float)((time / m_dayLengthSec + m_startFraction) % 1.0);
    }

    public static bool IsNight()
    {
        if (instance == null) return false;
        float fraction = instance.GetDayFraction();
        return fraction < 0.25f || fraction > 0.75f;
    }

    public static bool IsDay() { return !IsNight(); }

    /// <summary>The nights are cold (the world's one biome is cold at night, not freezing).</summary>
    public static bool IsCold() { return IsNight(); }
}

/// <summary>A burning fire: it warms what is within its heat radius, and its smoke reaches what is within its smoke radius.</summary>
public partial class Fireplace : MonoBehaviour
{
    public static readonly List<Fireplace> s_fires = new List<Fireplace>();

    public float m_heatRadius = 3f;
    public float m_smokeRadius = 1.5f;

    private void Awake() { s_fires.Add(this); }
    private void OnDestroy() { s_fires.Remove(this); }

    public static bool IsPointInHeat(Vector3 point) { return s_fires.Exists(f => Vector3.Distance(f.transform.position, point) <= f.m_heatRadius); }
    public static bool IsPointInSmoke(Vector3 point) { return s_fires.Exists(f => Vector3.Distance(f.transform.position, point) <= f.m_smokeRadius); }
}

/// <summary>Footstep effects of a creature.</summary>
public partial class FootStep : MonoBehaviour
{
    [Serializable]
    public partial class StepEffect
    {
        public string m_name = "";
        public GameObject[] m_effectPrefabs = new GameObject[0];
    }

    public List<StepEffect> m_effects = new List<StepEffect>();
}

/// <summary>Shakes the camera when its effect plays.</summary>
public partial class CamShaker : MonoBehaviour
{
    public float m_strength = 1f;
    public float m_range = 50f;

    private void Start()
    {
        if (GameCamera.instance != null)
        {
            GameCamera.instance.AddShake(transform.position, m_range, m_strength, false);
        }
    }
}

/// <summary>Destroys its object m_timeout seconds after it wakes, when m_triggerOnAwake is set (as the game's effect prefabs set it); one added with the default stays idle.</summary>
public partial class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;
    public bool m_triggerOnAwake;
    private float m_timer;

    private void Awake() { m_timer = 0f; }

    private void Update()
    {
        if (!m_triggerOnAwake)
        {
            return;
        }
        m_timer += Time.deltaTime;
        if (m_timer >= m_timeout)
        {
            m_triggerOnAwake = false;
            ZNetView view = GetComponent<ZNetView>();
            WorldDamage.Remove(gameObject, view);
        }
    }
}

/// <summary>A bird that flies around its spawn point.</summary>
public partial class RandomFlyingBird : MonoBehaviour
{
    public float m_flyRange = 20f;
}
