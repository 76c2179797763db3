// Stand-in for the game's Humanoid (inventory, equipment, attacks, blocking) and Player
// (stamina, eitr, food, skills, custom data, input, teleport, death and respawn).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Humanoid : Character
{
    public float m_equipStaminaDrain = 10f;
    public float m_blockStaminaDrain = 25f;
    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    public GameObject[] m_randomArmor = new GameObject[0];
    public GameObject[] m_randomShield = new GameObject[0];
    public ItemDrop m_unarmedWeapon;
    public EffectList m_pickupEffects = new EffectList();
    public EffectList m_dropEffects = new EffectList();
    public EffectList m_consumeItemEffects = new EffectList();
    public EffectList m_equipEffects = new EffectList();
    public EffectList m_perfectBlockEffect = new EffectList();

    public Inventory m_inventory;
    public VisEquipment m_visEquipment;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop.ItemData m_legItem;
    public ItemDrop.ItemData m_helmetItem;
    public ItemDrop.ItemData m_shoulderItem;
    public ItemDrop.ItemData m_utilityItem;
    public ItemDrop.ItemData m_trinketItem;
    public ItemDrop.ItemData m_ammoItem;
    public ItemDrop.ItemData m_hiddenLeftItem;
    public ItemDrop.ItemData m_hiddenRightItem;
    public Attack m_currentAttack;
    public bool m_currentAttackIsSecondary;
    public Attack m_previousAttack;
    public float m_timeSinceLastAttack = 99999f;
    public float m_lastCombatTimer = 99999f;
    public float m_blockTimer = 9999f;
    public bool m_blocking;
    public bool m_attack;
    public bool m_attackHold;
    public bool m_secondaryAttack;
    public bool m_secondaryAttackHold;
    public float m_attackDrawTime;
    public readonly HashSet<StatusEffect> m_equipmentStatusEffects = new HashSet<StatusEffect>();
    public int m_seed;

    public override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
        if (m_inventory == null) m_inventory = new Inventory("Inventory", null, 8, 4);
        m_seed = System.Math.Abs(gameObject.name.GetHashCode());
    }

    public virtual void Start()
    {
        if (!IsPlayer() && (m_nview == null || m_nview.IsOwner()) && m_inventory.NrOfItems() == 0) GiveDefaultItems();
    }

    public Inventory GetInventory() { return m_inventory; }

    // ---- default items --------------------------------------------------------------------------

    public void GiveDefaultItems()
    {
        foreach (GameObject prefab in m_defaultItems) GiveDefaultItem(prefab);
        if (m_randomWeapon.Length > 0) GiveDefaultItem(m_randomWeapon[m_seed % m_randomWeapon.Length]);
        if (m_randomShield.Length > 0) GiveDefaultItem(m_randomShield[m_seed % m_randomShield.Length]);
        if (m_randomArmor.Length > 0) GiveDefaultItem(m_randomArmor[m_seed % m_randomArmor.Length]);
    }

    public ItemDrop.ItemData GiveDefaultItem(GameObject prefab)
    {
        if (prefab == null) return null;
        ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
        if (itemDrop == null) return null;
        ItemDrop.ItemData item = itemDrop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        if (!m_inventory.AddItem(item)) return null;
        if (item.IsEquipable() && !IsItemEquiped(item)) EquipItem(item, false);
        return item;
    }

    // ---- equipment ------------------------------------------------------------------------------

    public ItemDrop.ItemData GetRightItem() { return m_rightItem; }
    public ItemDrop.ItemData GetLeftItem() { return m_leftItem; }
    public ItemDrop.ItemData GetAmmoItem() { return m_ammoItem; }

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch) return m_leftItem;
        if (m_unarmedWeapon != null) return m_unarmedWeapon.m_itemData;
        return null;
    }

    public ItemDrop.ItemData GetCurrentBlocker()
    {
        if (m_leftItem != null) return m_leftItem;
        return GetCurrentWeapon();
    }

    public bool IsItemEquiped(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        return m_rightItem == item || m_leftItem == item || m_chestItem == item || m_legItem == item || m_helmetItem == item ||
            m_shoulderItem == item || m_utilityItem == item || m_trinketItem == item || m_ammoItem == item;
    }

    public List<ItemDrop.ItemData> GetEquippedItems()
    {
        var list = new List<ItemDrop.ItemData>();
        foreach (var item in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem, m_ammoItem })
        {
            if (item != null) list.Add(item);
        }
        return list;
    }

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || IsItemEquiped(item)) return false;
        if (!m_inventory.ContainsItem(item) && !(m_unarmedWeapon != null && item == m_unarmedWeapon.m_itemData)) return false;
        if (InAttack()) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Tool:
                if (m_rightItem != null && m_rightItem.IsTwoHanded() || m_leftItem != null && m_leftItem.IsTwoHanded()) UnequipItem(m_rightItem ?? m_leftItem, false);
                UnequipItem(m_rightItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
            case ItemDrop.ItemData.ItemType.Bow:
                UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft) m_leftItem = item;
                else m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Torch:
                if (m_rightItem != null && m_rightItem.IsTwoHanded()) UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest: UnequipItem(m_chestItem, false); m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: UnequipItem(m_legItem, false); m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Helmet: UnequipItem(m_helmetItem, false); m_helmetItem = item; break;
            case ItemDrop.ItemData.ItemType.Shoulder: UnequipItem(m_shoulderItem, false); m_shoulderItem = item; break;
            case ItemDrop.ItemData.ItemType.Utility: UnequipItem(m_utilityItem, false); m_utilityItem = item; break;
            case ItemDrop.ItemData.ItemType.Trinket: UnequipItem(m_trinketItem, false); m_trinketItem = item; break;
            case ItemDrop.ItemData.ItemType.Ammo: UnequipItem(m_ammoItem, false); m_ammoItem = item; break;
            default: return false;
        }
        item.m_equipped = true;
        if (triggerEquipEffects) m_equipEffects.Create(transform.position, Quaternion.identity);
        SetupEquipment();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_trinketItem == item) m_trinketItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        item.m_equipped = false;
        SetupEquipment();
    }

    public void UnequipAllItems()
    {
        foreach (var item in GetEquippedItems()) UnequipItem(item, false);
    }

    public bool HideHandItems(bool onlyRightHand = false, bool animateHiding = true)
    {
        if (m_leftItem == null && m_rightItem == null) return false;
        m_hiddenLeftItem = onlyRightHand ? null : m_leftItem;
        m_hiddenRightItem = m_rightItem;
        if (!onlyRightHand) UnequipItem(m_leftItem, false);
        UnequipItem(m_rightItem, false);
        return true;
    }

    public void ShowHandItems(bool onlyRightHand = false, bool animateShowing = true)
    {
        ItemDrop.ItemData left = m_hiddenLeftItem, right = m_hiddenRightItem;
        m_hiddenLeftItem = null;
        m_hiddenRightItem = null;
        if (left != null && !onlyRightHand) EquipItem(left, false);
        if (right != null) EquipItem(right, false);
    }

    /// <summary>Hands the equipment to the visual equipment and refreshes the equipment status effects.</summary>
    public void SetupEquipment()
    {
        if (m_visEquipment != null)
        {
            // Only the right, left, chest, leg and helmet items reach the visual equipment in this
            // stub, and both hands get variant 0. The game also passes the shoulder and utility
            // items and each item's variant, so capes and variant looks do not show here.
            m_visEquipment.SetRightItem(m_rightItem != null && m_rightItem.m_dropPrefab != null ? m_rightItem.m_dropPrefab.name : "", 0);
            m_visEquipment.SetLeftItem(m_leftItem != null && m_leftItem.m_dropPrefab != null ? m_leftItem.m_dropPrefab.name : "", 0);
            m_visEquipment.SetChestItem(m_chestItem != null && m_chestItem.m_dropPrefab != null ? m_chestItem.m_dropPrefab.name : "");
            m_visEquipment.SetLegItem(m_legItem != null && m_legItem.m_dropPrefab != null ? m_legItem.m_dropPrefab.name : "");
            m_visEquipment.SetHelmetItem(m_helmetItem != null && m_helmetItem.m_dropPrefab != null ? m_helmetItem.m_dropPrefab.name : "");
            m_visEquipment.UpdateEquipmentVisuals();
        }
        UpdateEquipmentStatusEffects();
    }

    public void UpdateEquipmentStatusEffects()
    {
        var wanted = new HashSet<StatusEffect>();
        var setCounts = new Dictionary<string, int>();
        foreach (var item in GetEquippedItems())
        {
            if (item.m_shared.m_equipStatusEffect != null) wanted.Add(item.m_shared.m_equipStatusEffect);
            if (!string.IsNullOrEmpty(item.m_shared.m_setName))
            {
                setCounts.TryGetValue(item.m_shared.m_setName, out int count);
                setCounts[item.m_shared.m_setName] = count + 1;
            }
        }
        foreach (var item in GetEquippedItems())
        {
            if (item.m_shared.m_setStatusEffect != null && !string.IsNullOrEmpty(item.m_shared.m_setName) && setCounts[item.m_shared.m_setName] >= item.m_shared.m_setSize)
                wanted.Add(item.m_shared.m_setStatusEffect);
        }
        foreach (var se in m_equipmentStatusEffects.ToList())
        {
            if (!wanted.Any(w => w.NameHash() == se.NameHash()))
            {
                m_seman.RemoveStatusEffect(se.NameHash(), true);
                m_equipmentStatusEffects.Remove(se);
            }
        }
        foreach (var se in wanted)
        {
            if (!m_equipmentStatusEffects.Any(h => h.NameHash() == se.NameHash()))
            {
                m_seman.AddStatusEffect(se, false, 0, 0f);
                m_equipmentStatusEffects.Add(se);
            }
        }
    }

    public override float GetEquipmentMovementModifier()
    {
        float sum = 0f;
        foreach (var item in GetEquippedItems()) sum += item.m_shared.m_movementModifier;
        return sum;
    }

    public override void ApplyArmorDamageMods(ref HitData.DamageModifiers mods)
    {
        foreach (var item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
        {
            if (item != null) mods.Apply(item.m_shared.m_damageModifiers);
        }
    }

    // ---- items ----------------------------------------------------------------------------------

    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true, bool dragdrop = false)
    {
        if (IsDead() || go == null) return false;
        ItemDrop itemDrop = go.GetComponent<ItemDrop>();
        if (itemDrop == null || !itemDrop.CanPickup(autoPickupDelay)) return false;
        ItemDrop.ItemData item = itemDrop.m_itemData;
        if (!m_inventory.CanAddItem(item)) return false;
        int stack = item.m_stack;
        bool added = m_inventory.AddItem(item);
        if (!added) return false;
        if (autoequip && item.IsWeapon() && m_rightItem == null && m_leftItem == null && item.m_equipped == false) EquipItem(item, true);
        m_pickupEffects.Create(transform.position, Quaternion.identity);
        if (IsPlayer()) Message(MessageHud.MessageType.TopLeft, "$msg_added " + item.m_shared.m_name, stack, item.GetIcon());
        Character.DestroyObject(go);
        return true;
    }

    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) inventory = m_inventory;
        if (item == null || !inventory.ContainsItem(item)) return;
        if (item.IsEquipable())
        {
            if (IsItemEquiped(item)) UnequipItem(item, true);
            else EquipItem(item, true);
            return;
        }
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            if (ConsumeItem(inventory, item)) m_consumeItemEffects.Create(transform.position, Quaternion.identity);
            return;
        }
        Message(MessageHud.MessageType.Center, "$msg_cantuseitem");
    }

    public virtual bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item.m_shared.m_consumeStatusEffect != null)
        {
            if (m_seman.HaveStatusEffect(item.m_shared.m_consumeStatusEffect.NameHash()) && !m_seman.GetStatusEffect(item.m_shared.m_consumeStatusEffect.NameHash()).CanAdd(this)) return false;
            m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, true, 0, 0f);
        }
        inventory.RemoveOneItem(item);
        return true;
    }

    public ItemDrop DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (amount <= 0 || item == null) return null;
        if (IsItemEquiped(item)) UnequipItem(item, false);
        ItemDrop drop = ItemDrop.DropItem(item, amount, transform.position + transform.forward + Vector3.up, transform.rotation);
        if (drop != null)
        {
            if (amount >= item.m_stack) inventory.RemoveItem(item);
            else inventory.RemoveItem(item, amount);
            m_dropEffects.Create(transform.position, Quaternion.identity);
        }
        return drop;
    }

    // ---- attacks --------------------------------------------------------------------------------

    /// <summary>A weapon attack, or an attack animation still playing: a clip of the animator's controller other than its first (the idle).</summary>
    public override bool InAttack()
    {
        AnimatorClipInfo[] clips = m_animator != null && m_animator.runtimeAnimatorController != null ? m_animator.GetCurrentAnimatorClipInfo(0) : new AnimatorClipInfo[0];
        return m_currentAttack != null || (clips.Length > 0 && clips[0].clip != m_animator.runtimeAnimatorController.animationClips[0]);
    }

    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() || IsDead() || IsStaggering() || IsSitting()) return false;
        if (m_blocking && !secondaryAttack) m_blocking = false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null) return false;
        if (secondaryAttack && !weapon.HaveSecondaryAttack()) return false;
        if (!secondaryAttack && !weapon.HavePrimaryAttack()) return false;
        Attack attack = (secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack).Clone();
        if (!attack.Start(this, m_body, m_zanim, m_animEvent, m_visEquipment, weapon, m_previousAttack, m_timeSinceLastAttack, GetAttackDrawPercentage())) return false;
        m_currentAttack = attack;
        m_currentAttackIsSecondary = secondaryAttack;
        m_lastCombatTimer = 0f;
        if (target != null) SetLookDir(target.transform.position - transform.position);
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || !weapon.m_shared.m_attack.m_bowDraw || m_attackDrawTime <= 0f) return 0f;
        float skillFactor = GetSkillFactor(weapon.m_shared.m_skillType);
        float duration = Mathf.Lerp(weapon.m_shared.m_attack.m_drawDurationMin, weapon.m_shared.m_attack.m_drawDurationMin * 0.2f, skillFactor);
        return duration > 0f ? Mathf.Clamp01(m_attackDrawTime / duration) : 1f;
    }

    public void AbortAttack()
    {
        if (m_currentAttack != null) m_currentAttack.Stop();
        m_previousAttack = m_currentAttack;
        m_currentAttack = null;
    }

    public override float GetTimeSinceLastAttack() { return m_timeSinceLastAttack; }

    public void UpdateAttack(float dt)
    {
        m_timeSinceLastAttack += dt;
        m_lastCombatTimer += dt;
        if (m_currentAttack == null) return;
        m_currentAttack.Update(m_animator != null ? dt * m_animator.speed : dt);
        if (m_currentAttack != null && m_currentAttack.IsDone())
        {
            m_previousAttack = m_currentAttack;
            m_currentAttack = null;
            m_timeSinceLastAttack = 0f;
        }
    }

    // ---- blocking -------------------------------------------------------------------------------

    public override bool IsBlocking()
    {
        return m_blocking && !InAttack() && !IsStaggering() && GetCurrentBlocker() != null;
    }

    /// <summary>Takes the blocker's block power off the hit (times the parry bonus in the first 0.25 s), using stamina.</summary>
    public bool BlockAttack(HitData hit, Character attacker)
    {
        if (Vector3.Dot(hit.m_dir, transform.forward) > 0.5f) return false;
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (blocker == null) return false;
        bool parry = blocker.m_shared.m_timedBlockBonus > 1f && m_blockTimer != -1f && m_blockTimer < 0.25f;
        float skillFactor = GetSkillFactor(Skills.SkillType.Blocking);
        float blockPower = blocker.GetBlockPower(skillFactor);
        if (parry) blockPower *= blocker.m_shared.m_timedBlockBonus;
        float damage = hit.GetTotalBlockableDamage();
        float stamina = m_blockStaminaDrain * Mathf.Clamp01(damage / Mathf.Max(blockPower, 0.01f));
        m_seman.ModifyBlockStaminaUsage(stamina, ref stamina);
        bool hasStamina = HaveStamina(0f);
        bool success = hasStamina && blockPower >= damage;
        if (hasStamina)
        {
            hit.m_statusEffect = "";
            hit.m_statusEffectHash = 0;
            hit.BlockDamage(blockPower);
        }
        UseStamina(stamina);
        if (!success && m_staggerWhenBlocked) Stagger(hit.m_dir);
        if (parry)
        {
            m_perfectBlockEffect.Create(hit.m_point, Quaternion.identity);
            if (attacker != null && success) attacker.Stagger(-hit.m_dir);
        }
        RaiseSkill(Skills.SkillType.Blocking, success ? 1f : 0.5f);
        return true;
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        float dt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : Time.deltaTime;
        if (m_blocking) m_blockTimer += dt;
        else m_blockTimer = -1f;
        UpdateAttack(dt);
    }
}

public partial class Player : Humanoid
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();

    public class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
        public bool CanEatAgain() { return m_time < m_item.m_shared.m_foodBurnTime / 2f; }
    }

    public float m_maxCarryWeight = 300f;
    public float m_baseHP = 25f;
    public float m_baseStamina = 75f;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_eiterRegen = 2f;
    public float m_eitrRegenDelay = 1f;
    public float m_runStaminaDrain = 10f;
    public float m_dodgeStaminaUsage = 10f;
    public float m_autoPickupRange = 2f;
    public float m_queuedSecondAttackTimer;
    public float m_queuedAttackTimer;
    public string m_guardianPower = "";
    public StatusEffect m_guardianSE;
    public float m_guardianPowerCooldown;
    public readonly List<Food> m_foods = new List<Food>();
    public Skills m_skills;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public readonly Dictionary<string, string> m_knownTexts = new Dictionary<string, string>();
    public readonly HashSet<string> m_shownTutorials = new HashSet<string>();
    public HashSet<string> m_trophies = new HashSet<string>();
    public string m_emote = "";
    public bool m_placeMode;
    public GameObject m_hoveringObject;
    public bool m_crouchToggled;
    public bool m_sitting;
    public bool m_sensed;
    public float m_respawnTimer = -1f;
    public Vector3 m_spawnPoint = Vector3.zero;
    public long m_playerID;
    public string m_playerName = "";

    public float m_stamina = 75f;
    private float m_maxStamina = 75f;
    public float m_eitr;
    private float m_maxEitr;
    private float m_staminaRegenTimer;
    private float m_eitrRegenTimer;
    private float m_foodUpdateTimer;
    private float m_foodRegenTimer;

    public override void Awake()
    {
        m_faction = Faction.Players;
        m_health = m_baseHP;
        base.Awake();
        if (!s_players.Contains(this)) s_players.Add(this);
        m_skills = GetComponent<Skills>();
        if (m_skills == null) m_skills = gameObject.AddComponent<Skills>();
        m_skills.m_player = this;
        if (m_unarmedWeapon == null) m_unarmedWeapon = GetUnarmedPrefab();
        SetMaxHealth(m_baseHP, false);
        SetHealth(m_baseHP);
        m_maxStamina = m_baseStamina;
        m_stamina = m_baseStamina;
        m_inventory.m_onChanged += OnInventoryChanged;
    }

    /// <summary>Each trophy the player holds is remembered, as the game's known items are.</summary>
    public void OnInventoryChanged()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy && item.m_dropPrefab != null) m_trophies.Add(item.m_dropPrefab.name);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    private static ItemDrop s_unarmedPrefab;

    /// <summary>The fists: an unarmed weapon (ObjectDB's "PlayerUnarmed" when it has one).</summary>
    private static ItemDrop GetUnarmedPrefab()
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("PlayerUnarmed") : null;
        if (prefab != null && prefab.GetComponent<ItemDrop>() != null) return prefab.GetComponent<ItemDrop>();
        if (s_unarmedPrefab != null) return s_unarmedPrefab;
        GameObject go = StandIn.NewPrefab("PlayerUnarmed");
        s_unarmedPrefab = go.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = s_unarmedPrefab.m_itemData.m_shared;
        shared.m_name = "Unarmed";
        shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        shared.m_skillType = Skills.SkillType.Unarmed;
        shared.m_damages.m_blunt = 10f;
        shared.m_attack.m_attackStamina = 10f;
        shared.m_secondaryAttack.m_attackType = Attack.AttackType.None;
        shared.m_blockPower = 4f;
        s_unarmedPrefab.m_itemData.m_dropPrefab = go;
        return s_unarmedPrefab;
    }

    public static List<Player> GetAllPlayers()
    {
        s_players.RemoveAll(p => p == null);
        return s_players;
    }

    public static Player GetClosestPlayer(Vector3 point, float maxRange)
    {
        Player best = null;
        float bestDistance = maxRange;
        foreach (Player player in GetAllPlayers())
        {
            float d = Vector3.Distance(player.transform.position, point);
            if (d < bestDistance) { bestDistance = d; best = player; }
        }
        return best;
    }

    public static void GetPlayersInRange(Vector3 point, float range, List<Player> players)
    {
        foreach (Player player in GetAllPlayers())
        {
            if (Vector3.Distance(player.transform.position, point) < range) players.Add(player);
        }
    }

    public static bool IsPlayerInRange(Vector3 point, float range)
    {
        foreach (Player player in GetAllPlayers())
        {
            if (Vector3.Distance(player.transform.position, point) < range) return true;
        }
        return false;
    }

    public static Player GetPlayer(long playerID)
    {
        return GetAllPlayers().FirstOrDefault(p => p.GetPlayerID() == playerID);
    }

    public override bool IsPlayer() { return true; }
    public long GetPlayerID() { return m_playerID; }
    public string GetPlayerName() { return m_playerName; }
    public void SetPlayerID(long playerID, string name) { m_playerID = playerID; m_playerName = name; }
    public override string GetHoverName() { return m_playerName; }
    public override bool IsSitting() { return m_sitting; }
    public override bool IsCrouching() { return m_crouchToggled; }
    public bool IsSensed() { return m_sensed; }
    public bool m_inShelter;
    public bool InShelter() { return m_inShelter; }
    public override bool IsEncumbered() { return m_inventory != null && m_inventory.GetTotalWeight() > GetMaxCarryWeight(); }

    public float GetMaxCarryWeight()
    {
        float limit = m_maxCarryWeight;
        m_seman.ModifyMaxCarryWeight(m_maxCarryWeight, ref limit);
        return limit;
    }

    /// <summary>Called when the local player has spawned into the world.</summary>
    public void OnSpawned(bool spawnValkyrie = false)
    {
        m_localPlayer = this;
        if (m_spawnPoint == Vector3.zero) m_spawnPoint = transform.position;
        UpdateFood(0f, true);
        SetHealth(GetMaxHealth());
        m_stamina = m_maxStamina;
        m_eitr = m_maxEitr;
    }

    public void OnRespawn()
    {
        m_dead = false;
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null) m_nview.GetZDO().Set("dead", false);
        UpdateFood(0f, true);
        SetHealth(GetMaxHealth());
        m_stamina = m_maxStamina;
        m_eitr = m_maxEitr;
        System.Console.WriteLine(m_playerName + " respawned");
    }

    /// <summary>The player dies: skills drop, food is lost, and a respawn follows after a few seconds.</summary>
    public override void OnDeath()
    {
        if (m_dead) return;
        m_dead = true;
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null) m_nview.GetZDO().Set("dead", true);
        System.Console.WriteLine(m_playerName + " died");
        m_deathEffects.Create(transform.position, transform.rotation, transform);
        AbortAttack();
        m_blocking = false;
        m_skills.OnDeath();
        m_foods.Clear();
        m_seman.RemoveAllStatusEffects(false);
        m_respawnTimer = 3f;
    }

    /// <summary>As the game does: the dead player's state goes to the profile, its body goes, and a new player spawns from the profile at the spawn point.</summary>
    public void Respawn()
    {
        m_respawnTimer = -1f;
        Game.instance.m_playerProfile.SavePlayerData(this);
        DestroyObject(gameObject);
        Player player = Game.instance.SpawnPlayer(m_spawnPoint);
        player.m_spawnPoint = m_spawnPoint;
        player.OnRespawn();
    }

    /// <summary>
    /// The move happens at once in this stub, and m_teleporting is true only during the base call.
    /// The game keeps the player teleporting over several frames until the target area has loaded.
    /// Code that waits for IsTeleporting to end sees it end immediately here.
    /// </summary>
    public override bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (IsTeleporting()) return false;
        if (distantTeleport && !IsTeleportable())
        {
            Message(MessageHud.MessageType.Center, "$msg_noteleport");
            return false;
        }
        m_teleporting = true;
        base.TeleportTo(pos, rot, distantTeleport);
        m_teleporting = false;
        System.Console.WriteLine(m_playerName + " teleported to " + pos);
        return true;
    }

    public bool IsTeleportable()
    {
        return m_inventory.GetAllItems().All(i => i.m_shared.m_teleportable);
    }

    // ---- save and load --------------------------------------------------------------------------

    /// <summary>Writes the player's state: health, stamina, eitr, custom data, foods, inventory with equipment, skills and the tutorials shown.</summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(2);
        pkg.Write(GetHealth());
        pkg.Write(m_stamina);
        pkg.Write(m_eitr);
        pkg.Write(m_guardianPower ?? "");
        pkg.Write(m_customData.Count);
        foreach (var pair in m_customData)
        {
            pkg.Write(pair.Key);
            pkg.Write(pair.Value ?? "");
        }
        pkg.Write(m_foods.Count);
        foreach (Food food in m_foods)
        {
            pkg.Write(food.m_item.m_dropPrefab != null ? food.m_item.m_dropPrefab.name : food.m_name);
            pkg.Write(food.m_time);
        }
        List<ItemDrop.ItemData> items = m_inventory.GetAllItems();
        pkg.Write(items.Count);
        foreach (ItemDrop.ItemData item in items)
        {
            pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name);
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_variant);
            pkg.Write(item.m_crafterID);
            pkg.Write(item.m_crafterName ?? "");
            pkg.Write(IsItemEquiped(item));
            pkg.Write(item.m_customData.Count);
            foreach (var pair in item.m_customData)
            {
                pkg.Write(pair.Key);
                pkg.Write(pair.Value ?? "");
            }
        }
        m_skills.Save(pkg);
        pkg.Write(m_shownTutorials.Count);
        foreach (string tutorial in m_shownTutorials) pkg.Write(tutorial);
    }

    public void Load(ZPackage pkg)
    {
        int version = pkg.ReadInt();
        float health = pkg.ReadSingle();
        float stamina = pkg.ReadSingle();
        float eitr = pkg.ReadSingle();
        string guardianPower = pkg.ReadString();
        if (!string.IsNullOrEmpty(guardianPower)) SetGuardianPower(guardianPower);
        m_customData.Clear();
        int customCount = pkg.ReadInt();
        for (int i = 0; i < customCount; i++)
        {
            string key = pkg.ReadString();
            m_customData[key] = pkg.ReadString();
        }
        m_foods.Clear();
        int foodCount = pkg.ReadInt();
        for (int i = 0; i < foodCount; i++)
        {
            string name = pkg.ReadString();
            float time = pkg.ReadSingle();
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null) continue;
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            m_foods.Add(new Food { m_name = name, m_item = item, m_time = time, m_health = item.m_shared.m_food, m_stamina = item.m_shared.m_foodStamina, m_eitr = item.m_shared.m_foodEitr });
        }
        UnequipAllItems();
        m_inventory.RemoveAll();
        int itemCount = pkg.ReadInt();
        var toEquip = new List<ItemDrop.ItemData>();
        for (int i = 0; i < itemCount; i++)
        {
            string name = pkg.ReadString();
            int stack = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            int quality = pkg.ReadInt();
            int variant = pkg.ReadInt();
            long crafterID = pkg.ReadLong();
            string crafterName = pkg.ReadString();
            bool equipped = pkg.ReadBool();
            var customData = new Dictionary<string, string>();
            int n = pkg.ReadInt();
            for (int j = 0; j < n; j++)
            {
                string key = pkg.ReadString();
                customData[key] = pkg.ReadString();
            }
            ItemDrop.ItemData item = m_inventory.AddItem(name, stack, quality, variant, crafterID, crafterName, false, true);
            if (item == null) continue;
            item.m_durability = durability;
            item.m_customData = customData;
            if (equipped) toEquip.Add(item);
        }
        foreach (ItemDrop.ItemData item in toEquip) EquipItem(item, false);
        m_skills.Load(pkg);
        m_shownTutorials.Clear();
        for (int i = version >= 2 ? pkg.ReadInt() : 0; i > 0; i--) m_shownTutorials.Add(pkg.ReadString());
        UpdateFood(0f, true);
        SetHealth(health > 0f ? health : GetMaxHealth());
        m_stamina = Mathf.Min(stamina, m_maxStamina);
        m_eitr = Mathf.Min(eitr, m_maxEitr);
    }

    // ---- health, stamina, eitr ------------------------------------------------------------------

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetMaxHealth(float health, bool flashBar)
    {
        base.SetMaxHealth(health);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetMaxStamina(float stamina, bool flashBar)
    {
        m_maxStamina = stamina;
        m_stamina = Mathf.Clamp(m_stamina, 0f, m_maxStamina);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetMaxEitr(float eitr, bool flashBar)
    {
        m_maxEitr = eitr;
        m_eitr = Mathf.Clamp(m_eitr, 0f, m_maxEitr);
    }

    public override float GetStamina() { return m_stamina; }
    public override float GetMaxStamina() { return m_maxStamina; }
    public float GetStaminaPercentage() { return m_maxStamina > 0f ? m_stamina / m_maxStamina : 0f; }
    public override void AddStamina(float v) { m_stamina = Mathf.Clamp(m_stamina + v, 0f, m_maxStamina); }
    public override void UseStamina(float stamina)
    {
        if (stamina <= 0f) return;
        m_stamina = Mathf.Max(0f, m_stamina - stamina);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }
    public override bool HaveStamina(float amount = 0f)
    {
        if (m_stamina > amount) return true;
        return amount == 0f && m_stamina > 0f;
    }
    public override float GetEitr() { return m_eitr; }
    public override float GetMaxEitr() { return m_maxEitr; }
    public float GetEitrPercentage() { return m_maxEitr > 0f ? m_eitr / m_maxEitr : 0f; }
    public override void AddEitr(float v) { m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr); }
    public override void UseEitr(float eitr)
    {
        if (eitr <= 0f) return;
        m_eitr = Mathf.Max(0f, m_eitr - eitr);
        m_eitrRegenTimer = m_eitrRegenDelay;
    }
    public override bool HaveEitr(float amount = 0f)
    {
        if (m_eitr > amount) return true;
        return amount == 0f && m_eitr > 0f;
    }

    // ---- food -----------------------------------------------------------------------------------

    public List<Food> GetFoods() { return m_foods; }

    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        foreach (Food food in m_foods)
        {
            if (food.m_item.m_shared.m_name == item.m_shared.m_name)
            {
                if (food.CanEatAgain()) return true;
                if (showMessages) Message(MessageHud.MessageType.Center, "$msg_nomore " + item.m_shared.m_name);
                return false;
            }
        }
        foreach (Food food in m_foods)
        {
            if (food.CanEatAgain()) return true;
        }
        if (m_foods.Count >= 3)
        {
            if (showMessages) Message(MessageHud.MessageType.Center, "$msg_isfull");
            return false;
        }
        return true;
    }

    public bool EatFood(ItemDrop.ItemData item)
    {
        if (!CanEat(item, false)) return false;
        Food food = m_foods.FirstOrDefault(f => f.m_item.m_shared.m_name == item.m_shared.m_name);
        if (food == null)
        {
            if (m_foods.Count >= 3)
            {
                Food oldest = m_foods.Where(f => f.CanEatAgain()).OrderBy(f => f.m_time).FirstOrDefault();
                if (oldest == null) return false;
                m_foods.Remove(oldest);
            }
            food = new Food { m_name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name, m_item = item };
            m_foods.Add(food);
        }
        food.m_item = item;
        food.m_time = item.m_shared.m_foodBurnTime;
        food.m_health = item.m_shared.m_food;
        food.m_stamina = item.m_shared.m_foodStamina;
        food.m_eitr = item.m_shared.m_foodEitr;
        UpdateFood(0f, true);
        Message(MessageHud.MessageType.Center, "$msg_ate " + item.m_shared.m_name);
        return true;
    }

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    /// <summary>Counts down the foods, then sets the maxima from them (the game's order: health, stamina, eitr).</summary>
    public void UpdateFood(float dt, bool forceUpdate)
    {
        m_foodUpdateTimer += dt;
        if (m_foodUpdateTimer >= 1f || forceUpdate)
        {
            m_foodUpdateTimer = forceUpdate ? m_foodUpdateTimer : m_foodUpdateTimer - 1f;
            foreach (Food food in m_foods.ToList())
            {
                if (!forceUpdate) food.m_time -= 1f;
                if (food.m_time <= 0f)
                {
                    Message(MessageHud.MessageType.Center, "$msg_food_done");
                    m_foods.Remove(food);
                }
            }
            GetTotalFoodValue(out float hp, out float stamina, out float eitr);
            SetMaxHealth(hp, true);
            SetMaxStamina(stamina, true);
            SetMaxEitr(eitr, true);
        }
        if (!forceUpdate)
        {
            m_foodRegenTimer += dt;
            if (m_foodRegenTimer >= 10f)
            {
                m_foodRegenTimer = 0f;
                float regen = 0f;
                foreach (Food food in m_foods) regen += food.m_item.m_shared.m_foodRegen;
                if (regen > 0f)
                {
                    float multiplier = 1f;
                    m_seman.ModifyHealthRegen(ref multiplier);
                    Heal(regen * multiplier, true);
                }
            }
        }
    }

    public void UpdateStats(float dt)
    {
        if (IsDead()) return;
        if (m_staminaRegenTimer > 0f) m_staminaRegenTimer -= dt;
        else if (m_stamina < m_maxStamina)
        {
            float multiplier = 1f;
            if (m_blocking) multiplier *= 0.8f;
            if (InAttack()) multiplier *= 0.1f;
            m_seman.ModifyStaminaRegen(ref multiplier);
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + m_staminaRegen * multiplier * dt * (1f + (1f - GetStaminaPercentage())));
        }
        if (m_eitrRegenTimer > 0f) m_eitrRegenTimer -= dt;
        else if (m_eitr < m_maxEitr)
        {
            float multiplier = 1f;
            m_seman.ModifyEitrRegen(ref multiplier);
            m_eitr = Mathf.Min(m_maxEitr, m_eitr + m_maxEitr / 10f * m_eiterRegen / 2f * multiplier * dt);
        }
        if (IsRunning() && m_groundContact && m_moveDir.magnitude > 0.1f)
        {
            float drain = m_runStaminaDrain * dt;
            m_seman.ModifyRunStaminaDrain(drain, ref drain, m_moveDir);
            UseStamina(drain);
            if (!HaveStamina(0f)) m_run = false;
        }
    }

    public override bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f)
        {
            if (!CanEat(item, true)) return false;
        }
        if (item.m_shared.m_consumeStatusEffect != null)
        {
            StatusEffect existing = m_seman.GetStatusEffect(item.m_shared.m_consumeStatusEffect.NameHash());
            if (existing != null && !existing.CanAdd(this)) return false;
        }
        if (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f) EatFood(item);
        if (item.m_shared.m_consumeStatusEffect != null) m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, true, 0, 0f);
        inventory.RemoveOneItem(item);
        return true;
    }

    // ---- armor and skills -----------------------------------------------------------------------

    public override float GetBodyArmor()
    {
        float armor = 0f;
        foreach (var item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
        {
            if (item != null) armor += item.GetArmor();
        }
        return armor;
    }

    public override float GetEquipmentMovementModifier()
    {
        return base.GetEquipmentMovementModifier();
    }

    public override Skills GetSkills() { return m_skills; }

    public override void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        if (skill == Skills.SkillType.None) return;
        float factor = 1f;
        m_seman.ModifyRaiseSkill(skill, ref factor);
        value *= factor;
        m_skills.RaiseSkill(skill, value);
    }

    public override float GetSkillLevel(Skills.SkillType skillType)
    {
        float level = m_skills.GetSkillLevel(skillType);
        m_seman.ModifySkillLevel(skillType, ref level);
        return level;
    }

    public override float GetSkillFactor(Skills.SkillType skill)
    {
        return Mathf.Clamp01(GetSkillLevel(skill) / 100f);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public float GetRandomSkillFactor(Skills.SkillType skill)
    {
        float factor = GetSkillFactor(skill);
        float low = Mathf.Lerp(0.4f, 1f, factor * factor);
        float high = Mathf.Lerp(0.5f, 1f, factor);
        return UnityEngine.Random.Range(low, high);
    }

    // ---- messages and tutorials -----------------------------------------------------------------

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool showInLog = true)
    {
        if (this != m_localPlayer) return;
        if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
        else System.Console.WriteLine(msg);
    }

    public void ShowTutorial(string name, bool force = false)
    {
        if (!force && m_shownTutorials.Contains(name)) return;
        m_shownTutorials.Add(name);
        if (Tutorial.instance != null) Tutorial.instance.ShowText(name, force);
    }

    public void StartEmote(string emote, bool oneshot = true)
    {
        m_emote = emote;
        m_sitting = emote == "sit";
        if (m_zanim != null) m_zanim.SetTrigger("emote_" + emote);
    }

    public void StopEmote()
    {
        m_emote = "";
        m_sitting = false;
    }

    /// <summary>The world's effects on the player each frame: wet in water, warm near a fire, smoked in its smoke,
    /// cold on a cold night away from a fire, resting while sitting (or sheltered) warm, dry, unsensed and not burning.</summary>
    public void UpdateEnvStatusEffects(float dt)
    {
        Vector3 p = transform.position;
        bool nearFire = Fireplace.IsPointInHeat(p);
        bool cold = EnvMan.IsCold() && !nearFire;
        if (WaterVolume.GetWaterLevel(p) > p.y) m_seman.AddStatusEffect(SEMan.s_statusEffectWet, true);
        if (Fireplace.IsPointInSmoke(p)) m_seman.AddStatusEffect(SEMan.s_statusEffectSmoked, true);
        if (nearFire) m_seman.AddStatusEffect(SEMan.s_statusEffectCampFire);
        else m_seman.RemoveStatusEffect(SEMan.s_statusEffectCampFire);
        bool wet = m_seman.HaveStatusEffect(SEMan.s_statusEffectWet);
        bool burning = m_seman.HaveStatusEffect(SEMan.s_statusEffectBurning);
        if (!IsSensed() && (IsSitting() || InShelter()) && !cold && (!wet || InShelter()) && !burning && nearFire) m_seman.AddStatusEffect(SEMan.s_statusEffectResting);
        else m_seman.RemoveStatusEffect(SEMan.s_statusEffectResting, true);
        if (cold) m_seman.AddStatusEffect(SEMan.s_statusEffectCold);
        else m_seman.RemoveStatusEffect(SEMan.s_statusEffectCold, true);
    }

    public bool TakeInput() { return this == m_localPlayer && !IsDead(); }
    public bool InPlaceMode() { return m_placeMode; }

    /// <summary>What the player looks at: the nearest interactable object within 3 metres in front.</summary>
    public GameObject GetHoverObject()
    {
        if (m_hoveringObject != null) return m_hoveringObject;
        GameObject best = null;
        float bestDistance = 3f;
        foreach (Collider collider in Physics.OverlapSphere(GetEyePoint(), 3f))
        {
            GameObject go = Projectile.FindHitObject(collider);
            if (go == null || go == gameObject) continue;
            Vector3 to = go.transform.position - transform.position;
            float d = to.magnitude;
            if (d < bestDistance && Vector3.Dot(to.normalized, transform.forward) > 0f)
            {
                bestDistance = d;
                best = go;
            }
        }
        return best;
    }

    public void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
        if (visEq == null) return;
        // As in SetupEquipment, the shoulder and utility items are not passed here, and the right
        // hand gets variant 0. Only the left hand carries its real variant, while the game passes
        // every item's variant.
        visEq.SetRightItem(m_rightItem != null && m_rightItem.m_dropPrefab != null ? m_rightItem.m_dropPrefab.name : "", 0);
        visEq.SetLeftItem(m_leftItem != null && m_leftItem.m_dropPrefab != null ? m_leftItem.m_dropPrefab.name : "", m_leftItem != null ? m_leftItem.m_variant : 0);
        visEq.SetChestItem(m_chestItem != null && m_chestItem.m_dropPrefab != null ? m_chestItem.m_dropPrefab.name : "");
        visEq.SetLegItem(m_legItem != null && m_legItem.m_dropPrefab != null ? m_legItem.m_dropPrefab.name : "");
        visEq.SetHelmetItem(m_helmetItem != null && m_helmetItem.m_dropPrefab != null ? m_helmetItem.m_dropPrefab.name : "");
        visEq.UpdateEquipmentVisuals();
    }

    public bool HaveUniqueKey(string name) { return m_uniques.Contains(name); }
    public void AddUniqueKey(string name) { m_uniques.Add(name); }
    public void RemoveUniqueKey(string name) { m_uniques.Remove(name); }
    public readonly HashSet<string> m_uniques = new HashSet<string>();

    // ---- guardian power -------------------------------------------------------------------------

    public bool ActivateGuardianPower()
    {
        if (m_guardianPowerCooldown > 0f || m_guardianSE == null) return false;
        foreach (Player player in GetAllPlayers())
        {
            if (Vector3.Distance(player.transform.position, transform.position) < 10f) player.GetSEMan().AddStatusEffect(m_guardianSE.NameHash(), true);
        }
        m_guardianPowerCooldown = m_guardianSE.m_cooldown;
        return true;
    }

    public void SetGuardianPower(string name)
    {
        m_guardianPower = name;
        m_guardianSE = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(name.GetStableHashCode()) : null;
    }

    // ---- input ----------------------------------------------------------------------------------

    /// <summary>The controls of one frame. Keys (as the game's defaults): mouse 0 attack, mouse 2 secondary attack,
    /// mouse 1 block, space jump, W/A/S/D move, left shift run, left control crouch.</summary>
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold, bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge = false)
    {
        if (IsDead()) return;
        m_moveDir = movedir.magnitude > 0.01f ? transform.rotation * movedir : Vector3.zero;
        if (IsSitting() && (m_moveDir != Vector3.zero || attack || secondaryAttack || blockHold || jump)) StopEmote(); // moving or fighting stands up
        m_run = run;
        if (crouch) m_crouchToggled = !m_crouchToggled;
        bool wasBlocking = m_blocking;
        m_blocking = blockHold || block;
        if (m_blocking && !wasBlocking) m_blockTimer = 0f;
        m_attack = attack;
        m_attackHold = attackHold;
        m_secondaryAttack = secondaryAttack;
        m_secondaryAttackHold = secondaryAttackHold;
        if (attack) m_queuedAttackTimer = 0.5f;
        if (secondaryAttack) m_queuedSecondAttackTimer = 0.5f;
        if (jump) Jump(false);
    }

    public void PlayerAttackInput(float dt)
    {
        if (InAttack() || IsDead()) return;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon != null && weapon.m_shared.m_attack.m_bowDraw)
        {
            if (m_attackHold) m_attackDrawTime += dt;
            else if (m_attackDrawTime > 0f)
            {
                StartAttack(null, false);
                m_attackDrawTime = 0f;
            }
            return;
        }
        if (m_queuedAttackTimer > 0f) m_queuedAttackTimer -= dt;
        if (m_queuedSecondAttackTimer > 0f) m_queuedSecondAttackTimer -= dt;
        // Not attacking now: a pressed (or queued) attack starts or fails once; the queue only bridges a running attack.
        if (m_attack || m_queuedAttackTimer > 0f)
        {
            StartAttack(null, false);
            m_queuedAttackTimer = 0f;
        }
        else if (m_secondaryAttack || m_queuedSecondAttackTimer > 0f)
        {
            StartAttack(null, true);
            m_queuedSecondAttackTimer = 0f;
        }
        m_attack = false;
        m_secondaryAttack = false;
    }

    public virtual void Update()
    {
        // Keys and mouse buttons are fixed in this stub and read straight from Unity's Input. The
        // game reads them through its own rebindable input layer, which also handles gamepads, so
        // changed bindings have no effect here.
        if (this != m_localPlayer || IsDead()) return;
        Vector3 move = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) move += Vector3.forward;
        if (Input.GetKey(KeyCode.S)) move += Vector3.back;
        if (Input.GetKey(KeyCode.A)) move += Vector3.left;
        if (Input.GetKey(KeyCode.D)) move += Vector3.right;
        bool attack = Input.GetKeyDown(KeyCode.Mouse0);
        bool attackHold = Input.GetKey(KeyCode.Mouse0);
        bool secondary = Input.GetKeyDown(KeyCode.Mouse2);
        bool secondaryHold = Input.GetKey(KeyCode.Mouse2);
        bool block = Input.GetKeyDown(KeyCode.Mouse1);
        bool blockHold = Input.GetKey(KeyCode.Mouse1);
        bool jump = Input.GetKeyDown(KeyCode.Space);
        bool crouch = Input.GetKeyDown(KeyCode.LeftControl);
        if (Input.GetKeyDown(KeyCode.X)) { if (IsSitting()) StopEmote(); else StartEmote("sit", false); } // the sit key
        bool run = Input.GetKey(KeyCode.LeftShift);
        SetControls(move, attack, attackHold, secondary, secondaryHold, block, blockHold, jump, crouch, run, false, false);
    }

    public override void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : Time.deltaTime;
        if (m_respawnTimer > 0f)
        {
            m_respawnTimer -= dt;
            if (m_respawnTimer <= 0f) Respawn();
            return;
        }
        base.FixedUpdate();
        if (IsDead()) return;
        if (m_guardianPowerCooldown > 0f) m_guardianPowerCooldown -= dt;
        UpdateFood(dt, false);
        UpdateStats(dt);
        if (this == m_localPlayer) PlayerAttackInput(dt);
        if (this == m_localPlayer) UpdateEnvStatusEffects(dt);
    }
}
