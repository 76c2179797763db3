// Stand-in for the game's status effects: StatusEffect (time to live, start/stop effects, Modify* hooks),
// SE_Stats (stat changes), SE_Poison and SE_Burning (damage over time), SE_Rested, and SEMan (the list
// of effects on a character, updated each frame, with the hooks summed over its effects).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{
    [System.Flags]
    public enum StatusAttribute { None = 0, ColdResistance = 1, DoubleImpactDamage = 2, SailingPower = 4, TamingBoost = 8 }

    public string m_name = "";
    public string m_category = "";
    public Sprite m_icon;
    public bool m_flashIcon;
    public bool m_cooldownIcon;
    public string m_tooltip = "";
    public StatusAttribute m_attributes;
    public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;
    public string m_startMessage = "";
    public MessageHud.MessageType m_stopMessageType = MessageHud.MessageType.TopLeft;
    public string m_stopMessage = "";
    public MessageHud.MessageType m_repeatMessageType = MessageHud.MessageType.TopLeft;
    public string m_repeatMessage = "";
    public float m_repeatInterval;
    public float m_cooldown;
    public string m_activationAnimation = "gpower";
    public EffectList m_startEffects = new EffectList();
    public EffectList m_stopEffects = new EffectList();
    public float m_ttl;

    public float m_time;
    public Character m_character;
    public Character m_attacker;
    public bool m_isNew = true;
    public float m_msgTimer;
    public int m_nameHash;
    public int m_level;
    public GameObject[] m_startEffectInstances;

    public StatusEffect Clone()
    {
        StatusEffect clone = Instantiate(this);
        clone.name = name;
        clone.m_nameHash = 0;
        return clone;
    }

    public int NameHash()
    {
        if (m_nameHash == 0) m_nameHash = name.GetStableHashCode();
        return m_nameHash;
    }

    public virtual bool CanAdd(Character character) { return true; }

    public virtual void Setup(Character character)
    {
        m_character = character;
        if (!string.IsNullOrEmpty(m_startMessage)) m_character.Message(m_startMessageType, m_startMessage, 0, m_icon);
        TriggerStartEffects();
    }

    public virtual void SetAttacker(Character attacker) { m_attacker = attacker; }

    public virtual void SetLevel(int itemLevel, float skillLevel) { m_level = itemLevel; }

    public virtual void ResetTime() { m_time = 0f; }

    public void TriggerStartEffects()
    {
        if (m_character == null) return;
        m_startEffectInstances = m_startEffects.Create(m_character.GetCenterPoint(), m_character.transform.rotation, m_character.transform);
    }

    public virtual void Stop()
    {
        if (m_startEffectInstances != null)
        {
            foreach (GameObject go in m_startEffectInstances)
            {
                if (go != null) Destroy(go);
            }
            m_startEffectInstances = null;
        }
        if (m_character != null)
        {
            m_stopEffects.Create(m_character.transform.position, m_character.transform.rotation, m_character.transform);
            if (!string.IsNullOrEmpty(m_stopMessage)) m_character.Message(m_stopMessageType, m_stopMessage);
        }
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
        if (m_repeatInterval > 0f && !string.IsNullOrEmpty(m_repeatMessage))
        {
            m_msgTimer += dt;
            if (m_msgTimer > m_repeatInterval)
            {
                m_msgTimer = 0f;
                m_character.Message(m_repeatMessageType, m_repeatMessage);
            }
        }
    }

    public virtual bool IsDone()
    {
        return m_ttl > 0f && m_time > m_ttl;
    }

    public float GetRemaningTime() { return m_ttl - m_time; }
    public float GetRemainingTime() { return m_ttl - m_time; }
    public float GetDuration() { return m_time; }
    public bool IsCooldown() { return m_cooldownIcon; }

    public virtual string GetIconText()
    {
        if (m_ttl > 0f) return Mathf.CeilToInt(m_ttl - m_time).ToString();
        return "";
    }

    public virtual string GetTooltipString()
    {
        return m_tooltip;
    }

    public virtual void OnDestroy() { }

    public virtual void OnDamaged(HitData hit, Character attacker) { }
    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifyDamageMods(ref HitData.DamageModifiers modifiers) { }
    public virtual void ModifyHealthRegen(ref float regenMultiplier) { }
    public virtual void ModifyStaminaRegen(ref float staminaRegen) { }
    public virtual void ModifyEitrRegen(ref float eitrRegen) { }
    public virtual void ModifyMaxCarryWeight(float baseLimit, ref float limit) { }
    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) { }
    public virtual void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) { ModifySpeed(baseSpeed, ref speed); }
    public virtual void ModifySpeed(float baseSpeed, ref float speed) { }
    public virtual void ModifyJump(Vector3 baseJump, ref Vector3 jump) { }
    public virtual void ModifyWalkVelocity(ref Vector3 vel) { }
    public virtual void ModifyFallDamage(float baseDamage, ref float damage) { }
    public virtual void ModifyNoise(float baseNoise, ref float noise) { }
    public virtual void ModifyStealth(float baseStealth, ref float stealth) { }
    public virtual void ModifyRaiseSkill(Skills.SkillType skill, ref float value) { }
    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float level) { }
}

public partial class SE_Stats : StatusEffect
{
    public float m_tickInterval;
    public float m_healthPerTickMinHealthPercentage;
    public float m_healthPerTick;
    public HitData.HitType m_hitType;
    public float m_healthOverTime;
    public float m_healthOverTimeDuration;
    public float m_healthOverTimeInterval = 5f;
    public float m_staminaOverTime;
    public float m_staminaOverTimeDuration;
    public float m_staminaDrainPerSec;
    public float m_runStaminaDrainModifier;
    public float m_jumpStaminaUseModifier;
    public float m_attackStaminaUseModifier;
    public float m_blockStaminaUseModifier;
    public float m_dodgeStaminaUseModifier;
    public float m_swimStaminaUseModifier;
    public float m_eitrOverTime;
    public float m_eitrOverTimeDuration;
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public Skills.SkillType m_raiseSkill;
    public float m_raiseSkillModifier;
    public Skills.SkillType m_skillLevel;
    public float m_skillLevelModifier;
    public Skills.SkillType m_skillLevel2;
    public float m_skillLevelModifier2;
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;
    public HitData.DamageTypes m_percentigeDamageModifiers;
    public float m_noiseModifier;
    public float m_stealthModifier;
    public float m_addMaxCarryWeight;
    public float m_speedModifier;
    public Vector3 m_jumpModifier = Vector3.zero;
    public float m_maxMaxFallSpeed;
    public float m_fallDamageModifier;

    public float m_tickTimer;
    public float m_healthOverTimeTimer;
    public float m_healthOverTimeTicks;
    public float m_healthOverTimeTickHP;

    public override void Setup(Character character)
    {
        base.Setup(character);
        if (m_healthOverTime > 0f && m_healthOverTimeInterval > 0f)
        {
            if (m_healthOverTimeDuration <= 0f) m_healthOverTimeDuration = m_ttl;
            m_healthOverTimeTicks = m_healthOverTimeDuration / m_healthOverTimeInterval;
            m_healthOverTimeTickHP = m_healthOverTime / m_healthOverTimeTicks;
        }
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_tickInterval > 0f)
        {
            m_tickTimer += dt;
            if (m_tickTimer >= m_tickInterval)
            {
                m_tickTimer = 0f;
                if (m_character.GetHealthPercentage() >= m_healthPerTickMinHealthPercentage)
                {
                    if (m_healthPerTick > 0f) m_character.Heal(m_healthPerTick, true);
                    else if (m_healthPerTick < 0f)
                    {
                        HitData hit = new HitData();
                        hit.m_damage.m_damage = -m_healthPerTick;
                        hit.m_point = m_character.GetTopPoint();
                        hit.m_hitType = m_hitType;
                        m_character.Damage(hit);
                    }
                }
            }
        }
        if (m_healthOverTimeTicks > 0f)
        {
            m_healthOverTimeTimer += dt;
            if (m_healthOverTimeTimer > m_healthOverTimeInterval)
            {
                m_healthOverTimeTimer = 0f;
                m_healthOverTimeTicks -= 1f;
                m_character.Heal(m_healthOverTimeTickHP, true);
            }
        }
        if (m_staminaOverTime != 0f && m_time <= m_staminaOverTimeDuration && m_staminaOverTimeDuration > 0f)
        {
            m_character.AddStamina(m_staminaOverTime / m_staminaOverTimeDuration * dt);
        }
        if (m_eitrOverTime != 0f && m_time <= m_eitrOverTimeDuration && m_eitrOverTimeDuration > 0f)
        {
            m_character.AddEitr(m_eitrOverTime / m_eitrOverTimeDuration * dt);
        }
        if (m_staminaDrainPerSec > 0f) m_character.UseStamina(m_staminaDrainPerSec * dt);
    }

    public override void ModifyHealthRegen(ref float regenMultiplier)
    {
        if (m_healthRegenMultiplier > 1f) regenMultiplier += m_healthRegenMultiplier - 1f;
        else regenMultiplier *= m_healthRegenMultiplier;
    }

    public override void ModifyStaminaRegen(ref float staminaRegen)
    {
        if (m_staminaRegenMultiplier > 1f) staminaRegen += m_staminaRegenMultiplier - 1f;
        else staminaRegen *= m_staminaRegenMultiplier;
    }

    public override void ModifyEitrRegen(ref float eitrRegen)
    {
        if (m_eitrRegenMultiplier > 1f) eitrRegen += m_eitrRegenMultiplier - 1f;
        else eitrRegen *= m_eitrRegenMultiplier;
    }

    public override void ModifyDamageMods(ref HitData.DamageModifiers modifiers) { modifiers.Apply(m_mods); }

    public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
        if (m_raiseSkill != Skills.SkillType.None && (m_raiseSkill == Skills.SkillType.All || m_raiseSkill == skill)) value += m_raiseSkillModifier;
    }

    public override void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        if (m_skillLevel != Skills.SkillType.None && (m_skillLevel == Skills.SkillType.All || m_skillLevel == skill)) level += m_skillLevelModifier;
        if (m_skillLevel2 != Skills.SkillType.None && (m_skillLevel2 == Skills.SkillType.All || m_skillLevel2 == skill)) level += m_skillLevelModifier2;
    }

    public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        if (skill == m_modifyAttackSkill || m_modifyAttackSkill == Skills.SkillType.All) hitData.m_damage.Modify(m_damageModifier);
        hitData.m_damage.Modify(m_percentigeDamageModifiers);
    }

    public override void ModifyNoise(float baseNoise, ref float noise) { noise += baseNoise * m_noiseModifier; }
    public override void ModifyStealth(float baseStealth, ref float stealth) { stealth += baseStealth * m_stealthModifier; }
    public override void ModifyMaxCarryWeight(float baseLimit, ref float limit) { limit += m_addMaxCarryWeight; }
    public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) { drain += baseDrain * m_runStaminaDrainModifier; }
    public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) { staminaUse += baseStaminaUse * m_jumpStaminaUseModifier; }
    public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { staminaUse += baseStaminaUse * m_attackStaminaUseModifier; }
    public override void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse) { staminaUse += baseStaminaUse * m_blockStaminaUseModifier; }
    public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse) { staminaUse += baseStaminaUse * m_dodgeStaminaUseModifier; }
    public override void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse) { staminaUse += baseStaminaUse * m_swimStaminaUseModifier; }
    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) { speed += baseSpeed * m_speedModifier; }

    public override void ModifyJump(Vector3 baseJump, ref Vector3 jump)
    {
        jump += new Vector3(baseJump.x * m_jumpModifier.x, baseJump.y * m_jumpModifier.y, baseJump.z * m_jumpModifier.z);
    }

    public override void ModifyFallDamage(float baseDamage, ref float damage)
    {
        if (m_character != null && m_maxMaxFallSpeed > 0f) damage = 0f;
        damage += baseDamage * m_fallDamageModifier;
        if (damage < 0f) damage = 0f;
    }

    public override string GetTooltipString()
    {
        var lines = new List<string>();
        if (!string.IsNullOrEmpty(m_tooltip)) lines.Add(m_tooltip);
        if (m_healthRegenMultiplier != 1f) lines.Add("$se_healthregen " + ((m_healthRegenMultiplier - 1f) * 100f).ToString("+0;-0") + "%");
        if (m_staminaRegenMultiplier != 1f) lines.Add("$se_staminaregen " + ((m_staminaRegenMultiplier - 1f) * 100f).ToString("+0;-0") + "%");
        if (m_eitrRegenMultiplier != 1f) lines.Add("$se_eitrregen " + ((m_eitrRegenMultiplier - 1f) * 100f).ToString("+0;-0") + "%");
        if (m_addMaxCarryWeight != 0f) lines.Add("$se_max_carryweight " + m_addMaxCarryWeight.ToString("+0;-0"));
        if (m_speedModifier != 0f) lines.Add("$item_movement_modifier " + (m_speedModifier * 100f).ToString("+0;-0") + "%");
        foreach (var mod in m_mods) lines.Add("$inventory_dmgmod " + mod.m_modifier + " " + mod.m_type);
        if (m_skillLevel != Skills.SkillType.None) lines.Add("$skill_" + m_skillLevel.ToString().ToLowerInvariant() + " " + m_skillLevelModifier.ToString("+0;-0"));
        if (m_skillLevel2 != Skills.SkillType.None) lines.Add("$skill_" + m_skillLevel2.ToString().ToLowerInvariant() + " " + m_skillLevelModifier2.ToString("+0;-0"));
        return string.Join("\n", lines) + "\n";
    }
}

public partial class SE_Poison : StatusEffect
{
    public float m_damageInterval = 1f;
    public float m_baseTTL = 2f;
    public float m_TTLPerDamagePlayer = 2f;
    public float m_TTLPerDamage = 2f;
    public float m_TTLPower = 0.5f;
    public float m_timer;
    public float m_damageLeft;
    public float m_damagePerHit;

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        m_timer -= dt;
        if (m_timer <= 0f && m_damageLeft > 0f)
        {
            m_timer = m_damageInterval;
            HitData hit = new HitData();
            hit.m_point = m_character.GetCenterPoint();
            hit.m_damage.m_poison = Mathf.Min(m_damagePerHit, m_damageLeft);
            hit.m_hitType = HitData.HitType.Poisoned;
            m_damageLeft -= hit.m_damage.m_poison;
            m_character.ApplyDamage(hit, true, false, HitData.DamageModifier.Normal);
        }
    }

    /// <summary>A stronger dose than what is left restarts the poison with that damage spread over its time.</summary>
    public bool AddDamage(float damage)
    {
        if (damage >= m_damageLeft)
        {
            m_damageLeft = damage;
            float perDamage = m_character != null && m_character.IsPlayer() ? m_TTLPerDamagePlayer : m_TTLPerDamage;
            m_ttl = m_baseTTL + Mathf.Pow(m_damageLeft * perDamage, m_TTLPower);
            int ticks = Mathf.Max(1, (int)(m_ttl / m_damageInterval));
            m_damagePerHit = m_damageLeft / ticks;
            ResetTime();
            return true;
        }
        return false;
    }
}

public partial class SE_Burning : StatusEffect
{
    public float m_damageInterval = 1f;
    public float m_fireDamageLeft;
    public float m_fireDamagePerHit;
    public float m_spiritDamageLeft;
    public float m_spiritDamagePerHit;
    public float m_timer;
    public HitData.DamageTypes m_damage;

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_fireDamageLeft > 0f && m_character.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet))
        {
            m_time += dt * 5f;
        }
        m_timer -= dt;
        if (m_timer <= 0f)
        {
            m_timer = m_damageInterval;
            HitData hit = new HitData();
            hit.m_point = m_character.GetCenterPoint();
            hit.m_damage.m_fire = Mathf.Min(m_fireDamagePerHit, m_fireDamageLeft);
            hit.m_damage.m_spirit = Mathf.Min(m_spiritDamagePerHit, m_spiritDamageLeft);
            hit.m_hitType = HitData.HitType.Burning;
            m_fireDamageLeft = Mathf.Max(0f, m_fireDamageLeft - hit.m_damage.m_fire);
            m_spiritDamageLeft = Mathf.Max(0f, m_spiritDamageLeft - hit.m_damage.m_spirit);
            if (hit.GetTotalDamage() > 0f) m_character.ApplyDamage(hit, true, false, HitData.DamageModifier.Normal);
        }
    }

    public override bool IsDone()
    {
        return base.IsDone() || (m_fireDamageLeft <= 0f && m_spiritDamageLeft <= 0f && m_time > m_damageInterval);
    }

    /// <summary>Fire damage to be dealt over the effect's time; refused (false) when the character tolerates fire.</summary>
    public bool AddFireDamage(float damage)
    {
        if (m_character != null && m_character.m_tolerateFire) return false;
        if (m_ttl <= 0f) m_ttl = 5f;
        int ticks = Mathf.Max(1, (int)(m_ttl / m_damageInterval));
        float perHit = damage / ticks;
        if (perHit < 0.2f && m_fireDamageLeft <= 0f) return false;
        m_fireDamageLeft += damage;
        m_fireDamagePerHit = m_fireDamageLeft / ticks;
        ResetTime();
        return true;
    }

    public bool AddSpiritDamage(float damage)
    {
        if (m_ttl <= 0f) m_ttl = 5f;
        int ticks = Mathf.Max(1, (int)(m_ttl / m_damageInterval));
        float perHit = damage / ticks;
        if (perHit < 0.2f && m_spiritDamageLeft <= 0f) return false;
        m_spiritDamageLeft += damage;
        m_spiritDamagePerHit = m_spiritDamageLeft / ticks;
        ResetTime();
        return true;
    }
}

public partial class SE_Rested : SE_Stats
{
    public float m_baseTTL = 300f;
    public float m_TTLPerComfortLevel = 60f;
    public float m_updateTimer;
    public float m_timeSinceComfortUpdate;
    public int m_comfortLevel;

    public override void Setup(Character character)
    {
        base.Setup(character);
        UpdateTTL();
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        m_updateTimer += dt;
        m_timeSinceComfortUpdate += dt;
        if (m_updateTimer > 5f)
        {
            m_updateTimer = 0f;
            m_timeSinceComfortUpdate = 0f;
            if (m_character is Player player && CalculateComfortLevel(player) != m_comfortLevel) UpdateTTL(); // the time left follows a change of comfort, else runs down
        }
    }

    private void UpdateTTL()
    {
        Player player = m_character as Player;
        if (player == null) return;
        int comfort = CalculateComfortLevel(player);
        m_comfortLevel = comfort;
        float ttl = m_baseTTL + (comfort - 1) * m_TTLPerComfortLevel;
        float left = m_ttl - m_time;
        if (ttl > left)
        {
            m_ttl = ttl;
            m_time = 0f;
        }
    }

    /// <summary>Comfort from where the player is: 1, plus 1 when sheltered.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static int CalculateComfortLevel(Player player)
    {
        if (player == null) return 0;
        return CalculateComfortLevel(player.InShelter(), player.transform.position);
    }

    /// <summary>
    /// The position argument is ignored in this stub, so comfort is only 1, or 2 when sheltered.
    /// The game also counts comfort from pieces placed near the player.
    /// </summary>
    public static int CalculateComfortLevel(bool inShelter, Vector3 position)
    {
        int comfort = 1;
        if (inShelter) comfort++;
        return comfort;
    }
}

public partial class SEMan
{
    public static readonly int s_statusEffectBurning = "Burning".GetStableHashCode();
    public static readonly int s_statusEffectSpirit = "Spirit".GetStableHashCode();
    public static readonly int s_statusEffectPoison = "Poison".GetStableHashCode();
    public static readonly int s_statusEffectFrost = "Frost".GetStableHashCode();
    public static readonly int s_statusEffectLightning = "Lightning".GetStableHashCode();
    public static readonly int s_statusEffectWet = "Wet".GetStableHashCode();
    public static readonly int s_statusEffectSmoked = "Smoked".GetStableHashCode();
    public static readonly int s_statusEffectCold = "Cold".GetStableHashCode();
    public static readonly int s_statusEffectFreezing = "Freezing".GetStableHashCode();
    public static readonly int s_statusEffectRested = "Rested".GetStableHashCode();
    public static readonly int s_statusEffectResting = "Resting".GetStableHashCode();
    public static readonly int s_statusEffectCampFire = "CampFire".GetStableHashCode();
    public static readonly int s_statusEffectShelter = "Shelter".GetStableHashCode();
    public static readonly int s_statusEffectEncumbered = "Encumbered".GetStableHashCode();
    public static readonly int s_statusEffectSoftDeath = "SoftDeath".GetStableHashCode();
    public static readonly int s_statusEffectSlowFall = "SlowFall".GetStableHashCode();

    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    public readonly HashSet<int> m_statusEffectsHashSet = new HashSet<int>();
    public readonly List<StatusEffect> m_removeStatusEffects = new List<StatusEffect>();
    public Character m_character;
    /// <summary>
    /// This stub keeps the view but never uses it. The game's SEMan uses its view to pass status
    /// effects over the network.
    /// </summary>
    public ZNetView m_nview;

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    public List<StatusEffect> GetStatusEffects() { return m_statusEffects; }

    public void GetHUDStatusEffects(List<StatusEffect> effects)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            if (se.m_icon != null) effects.Add(se);
        }
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = 0)
    {
        if (nameHash == 0) return null;
        StatusEffect existing = GetStatusEffect(nameHash);
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
                existing.SetLevel(itemLevel, skillLevel);
            }
            return existing;
        }
        StatusEffect prefab = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        if (prefab == null) return null;
        return AddStatusEffect(prefab, false, itemLevel, skillLevel, worldLevel);
    }

    /// <summary>Adds a copy of the effect (or resets the one present) and sets it up on the character.</summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = 0)
    {
        if (statusEffect == null) return null;
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
                existing.SetLevel(itemLevel, skillLevel);
            }
            return existing;
        }
        if (!statusEffect.CanAdd(m_character)) return null;
        StatusEffect clone = statusEffect.Clone();
        m_statusEffects.Add(clone);
        m_statusEffectsHashSet.Add(clone.NameHash());
        clone.Setup(m_character);
        clone.SetLevel(itemLevel, skillLevel);
        return clone;
    }

    public bool RemoveStatusEffect(StatusEffect se, bool quiet = false)
    {
        if (se == null) return false;
        return RemoveStatusEffect(se.NameHash(), quiet);
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        if (nameHash == 0) return false;
        for (int i = 0; i < m_statusEffects.Count; i++)
        {
            StatusEffect se = m_statusEffects[i];
            if (se.NameHash() != nameHash) continue;
            if (quiet) se.m_stopMessage = "";
            se.Stop();
            m_statusEffects.Remove(se);
            m_statusEffectsHashSet.Remove(nameHash);
            UnityEngine.Object.Destroy(se); // the copy made by AddStatusEffect: OnDestroy runs at the end of the frame
            return true;
        }
        return false;
    }

    public void RemoveAllStatusEffects(bool quiet = false)
    {
        foreach (StatusEffect se in m_statusEffects.ToList())
        {
            if (quiet) se.m_stopMessage = "";
            se.Stop();
        }
        m_statusEffects.Clear();
        m_statusEffectsHashSet.Clear();
    }

    public bool HaveStatusEffect(int nameHash) { return m_statusEffectsHashSet.Contains(nameHash); }
    public bool HaveStatusEffect(string name) { return HaveStatusEffect(name.GetStableHashCode()); }
    public bool HaveStatusEffectCategory(string cat) { return m_statusEffects.Any(s => s.m_category == cat); }
    public bool HaveStatusAttribute(StatusEffect.StatusAttribute value) { return m_statusEffects.Any(s => (s.m_attributes & value) != 0); }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            if (se.NameHash() == nameHash) return se;
        }
        return null;
    }

    /// <summary>Each frame: every effect updates; those that are done are stopped and removed.</summary>
    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToList())
        {
            if (!m_statusEffects.Contains(se)) continue;
            se.UpdateStatusEffect(dt);
            if (se.IsDone()) m_removeStatusEffects.Add(se);
        }
        foreach (StatusEffect se in m_removeStatusEffects)
        {
            if (!m_statusEffects.Contains(se)) continue;
            se.Stop();
            m_statusEffects.Remove(se);
            m_statusEffectsHashSet.Remove(se.NameHash());
            UnityEngine.Object.Destroy(se);
        }
        m_removeStatusEffects.Clear();
    }

    public void OnDamaged(HitData hit, Character attacker) { foreach (StatusEffect se in m_statusEffects.ToList()) se.OnDamaged(hit, attacker); }
    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { foreach (StatusEffect se in m_statusEffects.ToList()) se.ModifyAttack(skill, ref hitData); }
    public void ModifyDamageMods(ref HitData.DamageModifiers modifiers) { foreach (StatusEffect se in m_statusEffects) se.ModifyDamageMods(ref modifiers); }
    public void ModifyHealthRegen(ref float regenMultiplier) { foreach (StatusEffect se in m_statusEffects) se.ModifyHealthRegen(ref regenMultiplier); }
    public void ModifyStaminaRegen(ref float staminaRegen) { foreach (StatusEffect se in m_statusEffects) se.ModifyStaminaRegen(ref staminaRegen); }
    public void ModifyEitrRegen(ref float eitrRegen) { foreach (StatusEffect se in m_statusEffects) se.ModifyEitrRegen(ref eitrRegen); }
    public void ModifyMaxCarryWeight(float baseLimit, ref float limit) { foreach (StatusEffect se in m_statusEffects) se.ModifyMaxCarryWeight(baseLimit, ref limit); }
    public void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) { foreach (StatusEffect se in m_statusEffects) se.ModifyRunStaminaDrain(baseDrain, ref drain, dir); if (drain < 0f) drain = 0f; }
    public void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) { foreach (StatusEffect se in m_statusEffects) se.ModifyJumpStaminaUsage(baseStaminaUse, ref staminaUse); if (staminaUse < 0f) staminaUse = 0f; }
    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { foreach (StatusEffect se in m_statusEffects) se.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse); if (staminaUse < 0f) staminaUse = 0f; }
    public void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse) { foreach (StatusEffect se in m_statusEffects) se.ModifyBlockStaminaUsage(baseStaminaUse, ref staminaUse); if (staminaUse < 0f) staminaUse = 0f; }
    public void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse) { foreach (StatusEffect se in m_statusEffects) se.ModifyDodgeStaminaUsage(baseStaminaUse, ref staminaUse); if (staminaUse < 0f) staminaUse = 0f; }
    public void ModifySwimStaminaUsage(float baseStaminaUse, ref float staminaUse) { foreach (StatusEffect se in m_statusEffects) se.ModifySwimStaminaUsage(baseStaminaUse, ref staminaUse); if (staminaUse < 0f) staminaUse = 0f; }
    public void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) { foreach (StatusEffect se in m_statusEffects) se.ModifySpeed(baseSpeed, ref speed, character, dir); }
    public void ModifyJump(Vector3 baseJump, ref Vector3 jump) { foreach (StatusEffect se in m_statusEffects) se.ModifyJump(baseJump, ref jump); }
    public void ModifyWalkVelocity(ref Vector3 vel) { foreach (StatusEffect se in m_statusEffects) se.ModifyWalkVelocity(ref vel); }
    public void ModifyFallDamage(float baseDamage, ref float damage) { foreach (StatusEffect se in m_statusEffects) se.ModifyFallDamage(baseDamage, ref damage); }
    public void ModifyNoise(float baseNoise, ref float noise) { foreach (StatusEffect se in m_statusEffects) se.ModifyNoise(baseNoise, ref noise); }
    public void ModifyStealth(float baseStealth, ref float stealth) { foreach (StatusEffect se in m_statusEffects) se.ModifyStealth(baseStealth, ref stealth); }
    public void ModifyRaiseSkill(Skills.SkillType skill, ref float value) { foreach (StatusEffect se in m_statusEffects.ToList()) se.ModifyRaiseSkill(skill, ref value); }
    public void ModifySkillLevel(Skills.SkillType skill, ref float level) { foreach (StatusEffect se in m_statusEffects) se.ModifySkillLevel(skill, ref level); }
}
