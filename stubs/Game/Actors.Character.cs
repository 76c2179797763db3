// Stand-in for the game's characters: Character (health, movement, jump, damage and death),
// and ZSyncAnimation (the animation triggers a character sends).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Character : MonoBehaviour, IDestructible
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss, MistlandsMonsters, Dverger, PlayerSpawned, TrainingDummy }

    public static readonly List<Character> s_characters = new List<Character>();
    public static int s_groundRayMask = ~0;

    public string m_name = "";
    public string m_group = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public bool m_boss;
    public bool m_dontHideBossHud;
    public string m_bossEvent = "";
    public string m_defeatSetGlobalKey = "";
    public float m_health = 10f;
    public HitData.DamageModifiers m_damageModifiers;
    public bool m_tolerateWater = true;
    public bool m_tolerateFire;
    public bool m_tolerateSmoke = true;
    public bool m_tolerateTar;
    public bool m_staggerWhenBlocked = true;
    public float m_staggerDamageFactor;
    public bool m_flying;
    public bool m_canSwim = true;
    public float m_swimDepth = 2f;
    public float m_crouchSpeed = 2f;
    public float m_walkSpeed = 1.6f;
    public float m_speed = 4f;
    public float m_turnSpeed = 300f;
    public float m_runSpeed = 7f;
    public float m_runTurnSpeed = 300f;
    public float m_flySlowSpeed = 5f;
    public float m_flyFastSpeed = 12f;
    public float m_flyTurnSpeed = 12f;
    public float m_acceleration = 1f;
    public float m_jumpForce = 10f;
    public float m_jumpForceForward;
    public float m_jumpForceTiredFactor = 0.7f;
    public float m_airControl = 0.1f;
    public float m_swimSpeed = 2f;
    public float m_swimTurnSpeed = 100f;
    public float m_swimAcceleration = 0.05f;
    public float m_jumpStaminaUsage = 10f;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_critHitEffects = new EffectList();
    public EffectList m_backstabHitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();
    public EffectList m_waterEffects = new EffectList();
    public EffectList m_tarEffects = new EffectList();
    public EffectList m_slideEffects = new EffectList();
    public EffectList m_jumpEffects = new EffectList();
    public EffectList m_flyingContinuousEffect = new EffectList();
    public GameObject m_eye;
    public GameObject m_head;

    public ZNetView m_nview;
    public SEMan m_seman;
    public BaseAI m_baseAI;
    public Rigidbody m_body;
    public Collider m_collider;
    public ZSyncAnimation m_zanim;
    public Animator m_animator;
    public CharacterAnimEvent m_animEvent;
    public Tameable m_tameable;

    public Vector3 m_moveDir = Vector3.zero;
    public Vector3 m_lookDir = Vector3.forward;
    public bool m_run;
    public bool m_walk;
    public float m_backstabTime = -99999f;
    public HitData m_lastHit;
    public float m_lastGroundTouch;
    public float m_maxAirAltitude = -10000f;
    public Vector3 m_lastGroundPoint = Vector3.zero;
    public Vector3 m_currentVel = Vector3.zero;
    private Vector3 m_bodyVel; // the body's velocity as the last walking step left it
    public float m_standUp;
    public bool m_groundContact = true;
    public float m_staggerDamage;
    public float m_staggerTimer;
    public float m_teleportTimer;
    public bool m_teleporting;
    public bool m_tamed;
    public int m_level = 1;
    public bool m_dead;
    public bool m_pvp;
    public Character m_lastHitBy;
    public System.Action m_onDeath;
    public System.Action<float, Character> m_onDamaged;

    protected float m_currentHealth = -1f;
    protected float m_maxHealth = -1f;
    private bool m_registered;

    public virtual void Awake()
    {
        if (!s_characters.Contains(this)) s_characters.Add(this);
        m_registered = true;
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null) m_nview = gameObject.AddComponent<ZNetView>();
        m_nview.Register<HitData>("RPC_Damage", RPC_Damage); // hits from other peers
        m_body = GetComponent<Rigidbody>();
        if (m_body != null) Physics.Unregister(m_body); // the character moves its body itself (UpdateWalking)
        m_collider = GetComponent<Collider>();
        if (m_collider == null) m_collider = gameObject.AddComponent<CapsuleCollider>();
        m_zanim = GetComponent<ZSyncAnimation>();
        if (m_zanim == null) m_zanim = gameObject.AddComponent<ZSyncAnimation>();
        m_animator = GetComponentInChildren<Animator>();
        m_animEvent = GetComponentInChildren<CharacterAnimEvent>();
        m_baseAI = GetComponent<BaseAI>();
        m_tameable = GetComponent<Tameable>();
        m_seman = new SEMan(this, m_nview);
        if (m_maxHealth < 0f) m_maxHealth = m_health * GetLevelHealthFactor();
        m_lookDir = transform.forward;
        m_maxAirAltitude = transform.position.y;
    }

    public virtual void OnDestroy()
    {
        s_characters.Remove(this);
        m_registered = false;
    }

    public static List<Character> GetAllCharacters()
    {
        s_characters.RemoveAll(c => c == null);
        return s_characters;
    }

    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        foreach (Character character in GetAllCharacters())
        {
            if (Vector3.Distance(character.transform.position, point) < radius) characters.Add(character);
        }
    }

    public static bool IsCharacterInRange(Vector3 point, float range)
    {
        foreach (Character character in GetAllCharacters())
        {
            if (Vector3.Distance(character.transform.position, point) < range) return true;
        }
        return false;
    }

    // ---- identity -------------------------------------------------------------------------------

    public ZDOID GetZDOID()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    }

    public ZNetView GetNView() { return m_nview; }
    public SEMan GetSEMan() { return m_seman; }
    public BaseAI GetBaseAI() { return m_baseAI; }
    public virtual bool IsPlayer() { return false; }
    public bool IsBoss() { return m_boss; }
    public virtual Faction GetFaction() { return m_faction; }
    public string GetGroup() { return m_group; }
    public virtual string GetHoverName() { return Localization.instance != null ? Localization.instance.Localize(m_name) : m_name; }
    public string GetLogName() { return IsPlayer() || !string.IsNullOrEmpty(m_name) ? GetHoverName() : name; }
    public bool IsOwner() { return m_nview != null && m_nview.IsValid() && m_nview.IsOwner(); }

    public virtual bool IsTamed()
    {
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null) return m_nview.GetZDO().GetBool("tamed", m_tamed);
        return m_tamed;
    }

    public void SetTamed(bool tamed)
    {
        m_tamed = tamed;
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null) m_nview.GetZDO().Set("tamed", tamed);
        if (m_baseAI != null && tamed) m_baseAI.SetAlerted(false);
    }

    public int GetLevel() { return m_level; }

    public void SetLevel(int level)
    {
        if (level < 1) return;
        m_level = level;
        SetMaxHealth(m_health * GetLevelHealthFactor());
    }

    private float GetLevelHealthFactor() { return m_level <= 1 ? 1f : m_level; }

    public virtual bool IsDebugFlying() { return false; }
    public virtual bool InCutscene() { return false; }
    public virtual bool IsSitting() { return false; }
    public virtual bool IsEncumbered() { return false; }
    public virtual bool IsCrouching() { return false; }
    public virtual bool InAttack() { return false; }
    public virtual bool IsBlocking() { return false; }
    public virtual bool IsDodgeInvincible() { return false; }
    public virtual bool IsStaggering() { return m_staggerTimer > 0f; }
    public virtual bool IsTeleporting() { return m_teleporting; }
    public bool IsPVPEnabled() { return m_nview != null && m_nview.IsValid() && !m_nview.IsOwner() ? m_nview.GetZDO().GetBool("pvp") : m_pvp; }
    public virtual void SetPVP(bool enabled) { m_pvp = enabled; if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("pvp", enabled); }
    /// <summary>Swimming: the water at the character stands more than its swim depth above its feet.</summary>
    public bool IsSwimming() { return m_canSwim && WaterVolume.GetWaterLevel(transform.position) - transform.position.y > m_swimDepth; }
    public bool IsFlying() { return m_flying; }
    public bool IsRunning() { return m_run && m_moveDir.magnitude > 0.1f; }
    public virtual bool InMinorAction() { return false; }
    public virtual float GetTimeSinceLastAttack() { return 99999f; }

    // ---- health ---------------------------------------------------------------------------------

    public float GetHealth() { return m_currentHealth < 0f ? m_maxHealth : m_currentHealth; } // health never set reads as the maximum
    public float GetMaxHealth() { return m_maxHealth; }
    public float GetHealthPercentage() { return m_maxHealth > 0f ? GetHealth() / m_maxHealth : 0f; }

    public void SetHealth(float health)
    {
        m_currentHealth = Mathf.Min(health, GetMaxHealth());
        if (m_currentHealth < 0f) m_currentHealth = 0f;
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null) m_nview.GetZDO().Set(ZDOVars.s_health, m_currentHealth);
        if (m_currentHealth <= 0f && !m_dead) CheckDeath();
    }

    public void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        if (m_currentHealth > health) m_currentHealth = health;
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO() != null) m_nview.GetZDO().Set("max_health", health);
    }

    /// <summary>
    /// The showText argument is ignored here. The game shows a floating heal number when it is
    /// true.
    /// </summary>
    public void Heal(float hp, bool showText = true)
    {
        if (hp <= 0f || IsDead()) return;
        SetHealth(Mathf.Min(GetHealth() + hp, GetMaxHealth()));
    }

    public bool IsDead() { return m_dead; }

    public void CheckDeath()
    {
        if (!m_dead && GetHealth() <= 0f) OnDeath();
    }

    // Stamina and eitr belong to players; creatures have unlimited.
    public virtual float GetStamina() { return 0f; }
    public virtual float GetMaxStamina() { return 0f; }
    public virtual void AddStamina(float v) { }
    public virtual void UseStamina(float stamina) { }
    public virtual bool HaveStamina(float amount = 0f) { return true; }
    public virtual float GetEitr() { return 0f; }
    public virtual float GetMaxEitr() { return 0f; }
    public virtual void AddEitr(float v) { }
    public virtual void UseEitr(float eitr) { }
    public virtual bool HaveEitr(float amount = 0f) { return true; }
    public virtual bool HaveHealth(float amount = 0f) { return GetHealth() >= amount; }
    public virtual void UseHealth(float hp) { if (hp > 0f) SetHealth(GetHealth() - hp); }

    // ---- skills ---------------------------------------------------------------------------------

    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) { }
    public virtual Skills GetSkills() { return null; }
    public virtual float GetSkillLevel(Skills.SkillType skillType) { return 0f; }
    public virtual float GetSkillFactor(Skills.SkillType skill) { return 0f; }

    // ---- damage ---------------------------------------------------------------------------------

    public virtual float GetBodyArmor() { return 0f; }

    public HitData.DamageModifiers GetDamageModifiers()
    {
        HitData.DamageModifiers mods = m_damageModifiers.Clone();
        ApplyArmorDamageMods(ref mods);
        m_seman.ModifyDamageMods(ref mods);
        return mods;
    }

    public virtual void ApplyArmorDamageMods(ref HitData.DamageModifiers mods) { }

    /// <summary>Entry for every hit: hands it to the owner, which applies it in RPC_Damage.</summary>
    public void Damage(HitData hit)
    {
        if (hit == null || this == null) return;
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner())
        {
            m_nview.InvokeRPC("RPC_Damage", hit);
            return;
        }
        RPC_Damage(0L, hit);
    }

    public void RPC_Damage(long sender, HitData hit)
    {
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
        if (GetHealth() <= 0f || IsDead() || IsTeleporting() || InCutscene()) return;
        if (hit.m_dodgeable && IsDodgeInvincible()) return;
        Character attacker = hit.GetAttacker();
        if (hit.HaveAttacker() && attacker == null) return;
        if (IsPlayer() && attacker != null && attacker.IsPlayer() && attacker != this && !hit.m_ignorePVP && !(IsPVPEnabled() && attacker.IsPVPEnabled())) return;
        if (m_baseAI != null && !m_baseAI.IsAlerted() && hit.m_backstabBonus > 1f && Time.time - m_backstabTime > 300f)
        {
            m_backstabTime = Time.time;
            hit.ApplyModifier(hit.m_backstabBonus);
            m_backstabHitEffects.Create(hit.m_point, Quaternion.identity, transform);
        }
        if (IsStaggering() && !IsPlayer())
        {
            hit.ApplyModifier(2f);
            m_critHitEffects.Create(hit.m_point, Quaternion.identity, transform);
        }
        if (hit.m_blockable && IsBlocking() && this is Humanoid humanoid)
        {
            humanoid.BlockAttack(hit, attacker);
        }
        m_seman.OnDamaged(hit, attacker);
        if (m_baseAI != null && attacker != null) m_baseAI.OnDamaged(hit.GetTotalDamage(), attacker);
        HitData.DamageModifiers mods = GetDamageModifiers();
        hit.ApplyResistance(mods, out HitData.DamageModifier mod);
        if (IsPlayer()) hit.ApplyArmor(GetBodyArmor());
        float fire = hit.m_damage.m_fire;
        float spirit = hit.m_damage.m_spirit;
        float poison = hit.m_damage.m_poison;
        float frost = hit.m_damage.m_frost;
        float lightning = hit.m_damage.m_lightning;
        hit.m_damage.m_poison = 0f;
        hit.m_damage.m_fire *= 0.5f;
        hit.m_damage.m_spirit *= 0.5f;
        ApplyDamage(hit, true, true, mod);
        if (IsDead()) return;
        AddFireDamage(fire * 0.5f);
        AddSpiritDamage(spirit * 0.5f);
        AddPoisonDamage(poison);
        AddFrostDamage(frost);
        AddLightningDamage(lightning);
        if (!string.IsNullOrEmpty(hit.m_statusEffect) || hit.m_statusEffectHash != 0)
        {
            int hash = hit.m_statusEffectHash != 0 ? hit.m_statusEffectHash : hit.m_statusEffect.GetStableHashCode();
            StatusEffect se = m_seman.AddStatusEffect(hash, true, hit.m_itemLevel, hit.m_skillLevel);
            if (se != null && attacker != null) se.SetAttacker(attacker);
        }
        if (m_onDamaged != null) m_onDamaged(hit.GetTotalDamage(), attacker);
    }

    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        if (IsDebugFlying() || IsDead() || IsTeleporting() || InCutscene()) return;
        float total = hit.GetTotalDamage();
        m_lastHit = hit;
        Character attacker = hit.GetAttacker();
        if (attacker != null) m_lastHitBy = attacker;
        if (total <= 0f) return;
        if (triggerEffects && total > 2f) m_hitEffects.Create(hit.m_point, Quaternion.identity, transform);
        float health = GetHealth() - total;
        if (hit.m_hitType == HitData.HitType.Poisoned && health < 1f) health = Mathf.Min(GetHealth(), 1f) > 1f ? 1f : health;
        if (showDamageText) System.Console.WriteLine(GetLogName() + " takes " + total.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " damage (" + hit.m_damage + "), health " + Mathf.Max(health, 0f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "/" + GetMaxHealth().ToString("0.#", System.Globalization.CultureInfo.InvariantCulture));
        m_staggerDamage += hit.m_damage.GetTotalStaggerDamage() * hit.m_staggerMultiplier;
        SetHealth(health);
    }

    public void AddFireDamage(float damage)
    {
        if (damage <= 0f) return;
        SE_Burning se = m_seman.GetStatusEffect(SEMan.s_statusEffectBurning) as SE_Burning;
        if (se == null) se = m_seman.AddStatusEffect(SEMan.s_statusEffectBurning) as SE_Burning;
        if (se != null && !se.AddFireDamage(damage)) m_seman.RemoveStatusEffect(se, false);
    }

    public void AddSpiritDamage(float damage)
    {
        if (damage <= 0f) return;
        SE_Burning se = m_seman.GetStatusEffect(SEMan.s_statusEffectSpirit) as SE_Burning;
        if (se == null) se = m_seman.AddStatusEffect(SEMan.s_statusEffectSpirit) as SE_Burning;
        if (se != null && !se.AddSpiritDamage(damage)) m_seman.RemoveStatusEffect(se, false);
    }

    public void AddPoisonDamage(float damage)
    {
        if (damage <= 0f) return;
        SE_Poison se = m_seman.GetStatusEffect(SEMan.s_statusEffectPoison) as SE_Poison;
        if (se == null) se = m_seman.AddStatusEffect(SEMan.s_statusEffectPoison) as SE_Poison;
        if (se != null) se.AddDamage(damage);
    }

    public void AddFrostDamage(float damage)
    {
        if (damage <= 0f) return;
        m_seman.AddStatusEffect(SEMan.s_statusEffectFrost, true);
    }

    public void AddLightningDamage(float damage)
    {
        if (damage <= 0f) return;
        m_seman.AddStatusEffect(SEMan.s_statusEffectLightning, true);
    }

    public virtual void OnDeath()
    {
        if (m_dead) return;
        m_dead = true;
        System.Console.WriteLine(GetLogName() + " died");
        m_deathEffects.Create(transform.position, transform.rotation, transform);
        CharacterDrop drop = GetComponent<CharacterDrop>();
        if (drop != null) drop.OnDeath();
        if (m_onDeath != null) m_onDeath();
        DestroyObject(gameObject);
    }

    /// <summary>Removes an object from the world (through the net scene when it is networked).</summary>
    public static void DestroyObject(GameObject go)
    {
        if (go == null) return;
        if (ZNetScene.instance != null && go.GetComponent<ZNetView>() != null) ZNetScene.instance.Destroy(go);
        else Object.Destroy(go);
    }

    // ---- movement -------------------------------------------------------------------------------

    public void SetMoveDir(Vector3 dir) { m_moveDir = dir; }
    public void SetRun(bool run) { m_run = run; }
    public void SetWalk(bool walk) { m_walk = walk; }
    public Vector3 GetMoveDir() { return m_moveDir; }
    public Vector3 GetLookDir() { return m_lookDir; }
    public void SetLookDir(Vector3 dir, float transitionTime = 0f)
    {
        if (dir.magnitude <= 0.001f) return;
        m_lookDir = dir.normalized;
        Vector3 flat = new Vector3(m_lookDir.x, 0f, m_lookDir.z);
        if (flat.magnitude > 0.001f) transform.rotation = Quaternion.LookRotation(flat.normalized);
    }
    public Vector3 GetVelocity() { return m_currentVel; }
    public Vector3 GetCenterPoint() { return transform.position + Vector3.up * 1f; }
    public Vector3 GetTopPoint() { return transform.position + Vector3.up * 2f; }
    public Vector3 GetEyePoint() { return m_eye != null ? m_eye.transform.position : transform.position + Vector3.up * 1.6f; }
    public Vector3 GetHeadPoint() { return m_head != null ? m_head.transform.position : transform.position + Vector3.up * 1.8f; }
    /// <summary>
    /// Radius and height are fixed here, at 0.5 and 2, whatever the collider's size. The game's
    /// Character reads them from its capsule collider.
    /// </summary>
    public float GetRadius() { return 0.5f; }
    public float GetHeight() { return 2f; }
    public Transform GetTransform() { return transform; }
    public Collider GetCollider() { return m_collider; }
    public float GetAltitude() { return transform.position.y - GetGroundHeight(transform.position); }
    public virtual float GetGroundHeight(Vector3 point) { Heightmap.GetHeight(point, out float height); return height; }

    public bool IsOnGround() { return m_groundContact; }

    public virtual float GetRunSpeedFactor()
    {
        float skillFactor = GetSkillFactor(Skills.SkillType.Run);
        return (1f + skillFactor * 0.25f) * (1f + GetEquipmentMovementModifier() * 1.5f);
    }

    public virtual float GetEquipmentMovementModifier() { return 0f; }

    public float GetJogSpeedFactor() { return 1f + GetEquipmentMovementModifier(); }

    /// <summary>The current ground speed: walk, run or crouch speed, then the status effects' changes.</summary>
    public float GetSpeed()
    {
        float speed = m_run ? m_runSpeed * GetRunSpeedFactor() : (m_walk ? m_walkSpeed : m_speed * GetJogSpeedFactor());
        if (IsCrouching()) speed = m_crouchSpeed;
        float baseSpeed = speed;
        m_seman.ModifySpeed(baseSpeed, ref speed, this, m_moveDir);
        return Mathf.Max(0f, speed);
    }

    public void Jump(bool force = false)
    {
        if (!force && (IsDead() || InAttack() || IsEncumbered() || IsSitting() || m_lastGroundTouch > 0.1f)) return;
        float stamina = m_jumpStaminaUsage;
        m_seman.ModifyJumpStaminaUsage(stamina, ref stamina);
        if (!force && !HaveStamina(stamina)) return;
        UseStamina(stamina);
        Vector3 baseJump = Vector3.up * m_jumpForce;
        Vector3 jump = baseJump;
        m_seman.ModifyJump(baseJump, ref jump);
        m_currentVel = new Vector3(m_currentVel.x + jump.x, jump.y, m_currentVel.z + jump.z);
        m_groundContact = false;
        m_lastGroundTouch = 1f;
        m_maxAirAltitude = transform.position.y;
        m_jumpEffects.Create(transform.position, transform.rotation, transform);
        RaiseSkill(Skills.SkillType.Jump, 1f);
        OnJump();
    }

    public virtual void OnJump() { }

    public void UpdateFlying(float dt)
    {
        float speed = m_run ? m_flyFastSpeed : m_flySlowSpeed;
        m_currentVel = m_moveDir * speed;
        if (m_body != null) m_body.linearVelocity = m_currentVel; // the body then moves by its velocity (MoveFlyingBody)
        else transform.position += m_currentVel * dt;
        if (m_moveDir.magnitude > 0.01f) SetLookDir(m_moveDir);
    }

    /// <summary>The physics step of a flying character's body: it moves by the velocity its flight or an ability gave it, no lower than the ground.</summary>
    private void MoveFlyingBody(float dt)
    {
        if (m_body == null) return;
        Vector3 position = transform.position + m_body.linearVelocity * dt;
        position.y = Mathf.Max(position.y, GetGroundHeight(position));
        transform.position = position;
        m_bodyVel = m_body.linearVelocity;
    }

    public void UpdateWalking(float dt)
    {
        if (m_body != null) m_currentVel += m_body.linearVelocity - m_bodyVel; // what forces and abilities gave the body since
        Vector3 flatDir = new Vector3(m_moveDir.x, 0f, m_moveDir.z);
        float speed = flatDir.magnitude > 0.01f ? GetSpeed() : 0f;
        Vector3 horizontal = flatDir.magnitude > 0.01f ? flatDir.normalized * speed * Mathf.Min(1f, flatDir.magnitude) : Vector3.zero;
        if (!m_groundContact) horizontal = Vector3.Lerp(new Vector3(m_currentVel.x, 0f, m_currentVel.z), horizontal, m_airControl);
        // This stub integrates movement by hand, with a fixed fall acceleration of 20 per second
        // squared and the heightmap as the only floor. Buildings and rocks are therefore never
        // stood on. The game's character moves through its Rigidbody and finds ground by
        // collision.
        float vertical = m_currentVel.y - (m_body == null || m_body.useGravity ? 20f * dt : 0f);
        m_currentVel = new Vector3(horizontal.x, vertical, horizontal.z);
        Vector3 position = transform.position + m_currentVel * dt;
        float ground = GetGroundHeight(position);
        if (position.y <= ground)
        {
            position.y = ground;
            if (!m_groundContact) OnLanded();
            m_groundContact = true;
            m_currentVel = new Vector3(m_currentVel.x, 0f, m_currentVel.z);
            m_lastGroundTouch = 0f;
            m_lastGroundPoint = position;
            m_maxAirAltitude = position.y;
        }
        else
        {
            m_groundContact = false;
            m_lastGroundTouch += dt;
            m_maxAirAltitude = Mathf.Max(m_maxAirAltitude, position.y);
        }
        transform.position = position;
        if (m_body != null) m_body.linearVelocity = m_bodyVel = m_currentVel;
        if (flatDir.magnitude > 0.01f && m_baseAI != null) SetLookDir(flatDir);
    }

    /// <summary>A fall of more than 4 metres hurts players: up to 100 at 20 metres, as status effects allow.</summary>
    public void OnLanded()
    {
        float fall = m_maxAirAltitude - transform.position.y;
        if (!IsPlayer() || fall <= 4f) return;
        float baseDamage = Mathf.Clamp01((fall - 4f) / 16f) * 100f;
        float damage = baseDamage;
        m_seman.ModifyFallDamage(baseDamage, ref damage);
        if (damage <= 0f) return;
        HitData hit = new HitData();
        hit.m_damage.m_damage = damage;
        hit.m_point = transform.position;
        hit.m_dir = Vector3.down;
        hit.m_hitType = HitData.HitType.Fall;
        Damage(hit);
    }

    public virtual bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        m_currentVel = Vector3.zero;
        m_maxAirAltitude = pos.y;
        return true;
    }

    public virtual void Stagger(Vector3 forceDirection)
    {
        m_staggerTimer = 1f;
        m_staggerDamage = 0f;
    }

    public virtual void OnTargeted(bool sensed, bool alerted) { }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool showInLog = true) { }

    // ---- noise, mass, ground, interior ----------------------------------------------------------

    public float m_noise;
    public float m_mass = 50f;
    public bool m_inInterior;

    /// <summary>Noise the character makes; creatures within that range hear it and are alerted.</summary>
    public void AddNoise(float range)
    {
        float noise = range;
        m_seman.ModifyNoise(range, ref noise);
        m_noise = Mathf.Max(m_noise, noise);
        foreach (BaseAI ai in BaseAI.GetAllInstances())
        {
            if (ai == null || ai.m_character == this || ai.m_character == null) continue;
            if (Vector3.Distance(ai.transform.position, transform.position) <= noise && BaseAI.IsEnemy(ai.m_character, this)) ai.SetAlerted(true);
        }
    }

    /// <summary>How far the character is heard: its stance's noise (25 m, 2 m crouched) as its status effects modify it, or a louder one it made.</summary>
    public float GetNoiseRange()
    {
        float baseNoise = IsCrouching() ? 2f : 25f;
        float noise = baseNoise;
        m_seman.ModifyNoise(baseNoise, ref noise);
        return Mathf.Max(m_noise, noise);
    }
    public float GetMass() { return m_body != null ? m_body.mass : m_mass; }
    public bool InInterior() { return m_inInterior || transform.position.y > 3000f; }
    public Heightmap.Biome GetCurrentBiome() { return Heightmap.FindBiome(transform.position); }
    public virtual bool InDodge() { return false; }
    public virtual bool IsKnockedBack() { return false; }
    public virtual bool CanMove() { return !IsDead() && !IsStaggering() && !IsSitting(); }
    public bool IsTargeted() { return BaseAI.GetAllInstances().Any(ai => ai is MonsterAI m && m.GetTargetCreature() == this); }
    public Quaternion GetLookYaw() { Vector3 flat = new Vector3(m_lookDir.x, 0f, m_lookDir.z); return flat.magnitude > 0.001f ? Quaternion.LookRotation(flat.normalized) : transform.rotation; }
    public void FaceLookDirection() { transform.rotation = GetLookYaw(); }

    /// <summary>Checks the ground under the character: touching it (within 0.05) resets the time since ground contact.</summary>
    public void UpdateGroundContact(float dt)
    {
        float ground = GetGroundHeight(transform.position);
        if (transform.position.y - ground <= 0.05f && m_currentVel.y <= 0f)
        {
            if (!m_groundContact) OnLanded();
            m_groundContact = true;
            m_lastGroundTouch = 0f;
            m_lastGroundPoint = transform.position;
            m_maxAirAltitude = transform.position.y;
        }
        else
        {
            m_groundContact = false;
            m_lastGroundTouch += dt;
        }
    }

    public virtual void FixedUpdate()
    {
        if (m_nview != null && !m_nview.IsValid()) return;
        float dt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : Time.deltaTime;
        if (m_staggerTimer > 0f) m_staggerTimer -= dt;
        if (m_nview == null || m_nview.IsOwner())
        {
            m_seman.Update(dt);
            if (!IsDead())
            {
                if (m_flying) { UpdateFlying(dt); MoveFlyingBody(dt); }
                else UpdateWalking(dt);
            }
        }
        if (m_animEvent != null) m_animEvent.CustomFixedUpdate(dt);
        CustomFixedUpdate(dt);
    }

    public virtual void CustomFixedUpdate(float dt) { }
}

/// <summary>Keeps the animation triggers, bools and speed that the character's animator is given.</summary>
public partial class ZSyncAnimation : MonoBehaviour
{
    public readonly List<string> m_triggers = new List<string>();
    public readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
    public readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
    public readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
    public float m_animSpeed = 1f;

    public void SetTrigger(string name) { m_triggers.Add(name); GetComponentInChildren<Animator>()?.SetTrigger(name); } // the animator plays the clip of that name, if it has one
    /// <summary>
    /// In this stub, bools, floats, ints and speed are only recorded in these dictionaries and
    /// never reach the animator or other peers. The game's ZSyncAnimation sets them on the animator
    /// and syncs them through its network data.
    /// </summary>
    public void SetBool(string name, bool value) { m_bools[name] = value; }
    public void SetBool(int hash, bool value) { m_bools[hash.ToString()] = value; }
    public void SetFloat(string name, float value) { m_floats[name] = value; }
    public void SetFloat(int hash, float value) { m_floats[hash.ToString()] = value; }
    public void SetInt(string name, int value) { m_ints[name] = value; }
    public void SetInt(int hash, int value) { m_ints[hash.ToString()] = value; }
    public void SetSpeed(float speed) { m_animSpeed = speed; }
    public float GetSpeed() { return m_animSpeed; }
    public bool GetBool(string name) { return m_bools.TryGetValue(name, out bool v) && v; }
}
