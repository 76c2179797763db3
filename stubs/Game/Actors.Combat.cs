// Stand-in for the game's combat pieces: Attack (melee hits the nearest target in front, projectile
// attacks fire projectiles), Projectile (flies straight and hits the first thing in its path), Aoe (hits
// what is inside its radius), EffectList (spawns effect prefabs), CharacterDrop, CharacterAnimEvent and
// VisEquipment.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial interface IProjectile
{
    void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo);
    string GetTooltipString(int itemQuality);
}

public partial class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area, TriggerProjectile }
    public enum HitPointType { Closest, Average, First }

    public AttackType m_attackType = AttackType.Horizontal;
    public string m_attackAnimation = "";
    public int m_attackRandomAnimations;
    public int m_attackChainLevels;
    public bool m_loopingAttack;
    public bool m_consumeItem;
    public bool m_hitTerrain = true;
    public bool m_isHomeItem;
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_attackHealth;
    public float m_attackHealthPercentage;
    public bool m_attackHealthLowBlockUse = true;
    public float m_attackHealthReturnHit;
    public bool m_attackKillsSelf;
    public float m_speedFactor = 0.2f;
    public float m_speedFactorRotation = 0.2f;
    public float m_attackStartNoise = 10f;
    public float m_attackHitNoise = 30f;
    public float m_damageMultiplier = 1f;
    public float m_damageMultiplierPerMissingHP;
    public float m_damageMultiplierByTotalHealthMissing;
    public float m_staminaReturnPerMissingHP;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_recoilPushback;
    public int m_selfDamage;
    public string m_attackOriginJoint = "";
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 0.6f;
    public float m_attackHeightChar1;
    public float m_attackHeightChar2;
    public float m_attackOffset;
    public GameObject m_spawnOnTrigger;
    public bool m_toggleFlying;
    public bool m_attach;
    public float m_attackAngle = 90f;
    public float m_attackRayWidth;
    public float m_attackRayWidthCharExtra;
    public float m_maxYAngle;
    public bool m_lowerDamagePerHit = true;
    public HitPointType m_hitPointtype;
    public bool m_hitThroughWalls;
    public bool m_multiHit = true;
    public bool m_pickaxeSpecial;
    public float m_lastChainDamageMultiplier = 2f;
    public float m_raiseSkillAmount = 1f;
    public Skills.SkillType m_skillHitType = Skills.SkillType.Swords;
    public Skills.SkillType m_specialHitSkill;
    public DestructibleType m_specialHitType;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public float m_projectileVelMin = 2f;
    public float m_projectileAccuracy = 10f;
    public float m_projectileAccuracyMin = 20f;
    public bool m_circularProjectileLaunch;
    public bool m_distributeProjectilesAroundCircle;
    public bool m_useCharacterFacing;
    public bool m_useCharacterFacingYAim;
    public float m_launchAngle;
    public int m_projectiles = 1;
    public int m_projectileBursts = 1;
    public float m_burstInterval;
    public bool m_destroyPreviousProjectile;
    public bool m_perBurstResourceUsage;
    public bool m_bowDraw;
    public float m_drawDurationMin;
    public float m_drawStaminaDrain;
    public float m_drawEitrDrain;
    public float m_reloadTime = 2f;
    public bool m_requiresReload;
    public string m_reloadAnimation = "";
    public float m_reloadStaminaDrain;
    public float m_reloadEitrDrain;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_hitTerrainEffect = new EffectList();
    public EffectList m_startEffect = new EffectList();
    public EffectList m_triggerEffect = new EffectList();
    public EffectList m_trailStartEffect = new EffectList();
    public EffectList m_burstEffect = new EffectList();

    /// <summary>Seconds from the start of an attack to its hit, and to its end.</summary>
    public float m_triggerTime = 0.3f;
    public float m_attackDuration = 0.8f;

    public Humanoid m_character;
    public Rigidbody m_body;
    public ZSyncAnimation m_zanim;
    public CharacterAnimEvent m_animEvent;
    public VisEquipment m_visEquipment;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammoItem;
    public ItemDrop.ItemData m_lastUsedAmmo;
    public float m_attackDrawPercentage;
    public float m_time;
    public bool m_wasTriggered;
    public bool m_abortAttack;
    public bool m_done;
    public int m_currentAttackCainLevel;
    public Vector3 m_projectileSpawnPoint;
    public Vector3 m_projectileAimDir;

    public Attack Clone()
    {
        return (Attack)MemberwiseClone();
    }

    public bool Start(Humanoid character, Rigidbody body, ZSyncAnimation zanim, CharacterAnimEvent animEvent, VisEquipment visEquipment, ItemDrop.ItemData weapon, Attack previousAttack, float timeSinceLastAttack, float attackDrawPercentage)
    {
        m_character = character;
        m_body = body;
        m_zanim = zanim;
        m_animEvent = animEvent;
        m_visEquipment = visEquipment;
        m_weapon = weapon;
        m_attackDrawPercentage = attackDrawPercentage;
        float stamina = GetAttackStamina();
        if (stamina > 0f && !character.HaveStamina(stamina + 0.1f))
        {
            if (character.IsPlayer()) character.Message(MessageHud.MessageType.Center, "$msg_nostamina");
            return false;
        }
        float eitr = GetAttackEitr();
        if (eitr > 0f && !character.HaveEitr(eitr + 0.1f))
        {
            if (character.IsPlayer()) character.Message(MessageHud.MessageType.Center, "$msg_noeitr");
            return false;
        }
        float health = GetAttackHealth();
        if (health > 0f && !character.HaveHealth(health + 0.1f)) return false;
        if (!string.IsNullOrEmpty(m_weapon.m_shared.m_ammoType) || m_consumeItem)
        {
            if (!m_consumeItem && !HaveAmmo(character, m_weapon)) return false;
        }
        character.UseStamina(stamina);
        character.UseEitr(eitr);
        character.UseHealth(health);
        if (m_zanim != null && !string.IsNullOrEmpty(m_attackAnimation)) m_zanim.SetTrigger(m_attackAnimation);
        m_startEffect.Create(character.transform.position, character.transform.rotation, character.transform);
        m_weapon.m_shared.m_startEffect.Create(character.transform.position, character.transform.rotation, character.transform);
        m_time = 0f;
        m_wasTriggered = false;
        m_done = false;
        m_weapon.m_lastAttackTime = Time.time;
        if (m_attackType == AttackType.Projectile && m_bowDraw && attackDrawPercentage > 0f) m_triggerTime = 0f;
        return true;
    }

    public float GetAttackStamina()
    {
        if (m_attackStamina <= 0f) return 0f;
        float stamina = m_attackStamina;
        float skillFactor = m_character != null ? m_character.GetSkillFactor(m_weapon.m_shared.m_skillType) : 0f;
        stamina -= stamina * 0.33f * skillFactor;
        if (m_character != null) m_character.GetSEMan().ModifyAttackStaminaUsage(stamina, ref stamina);
        return stamina;
    }

    public float GetAttackEitr()
    {
        if (m_attackEitr <= 0f) return 0f;
        float skillFactor = m_character != null ? m_character.GetSkillFactor(m_weapon.m_shared.m_skillType) : 0f;
        return m_attackEitr - m_attackEitr * 0.33f * skillFactor;
    }

    public float GetAttackHealth()
    {
        float health = m_attackHealth;
        if (m_attackHealthPercentage > 0f && m_character != null) health += m_character.GetHealth() * m_attackHealthPercentage / 100f;
        return health;
    }

    /// <summary>
    /// The hit fires when this timer reaches m_triggerTime, and the attack stops at the larger of
    /// m_attackDuration and m_triggerTime. In the game, the hit comes from an animation event that
    /// CharacterAnimEvent passes on, and the end of the attack follows the animation, not a fixed
    /// timer.
    /// </summary>
    public void Update(float dt)
    {
        if (m_done) return;
        m_time += dt;
        if (!m_wasTriggered && m_time >= m_triggerTime)
        {
            m_wasTriggered = true;
            OnAttackTrigger();
        }
        if (m_time >= Mathf.Max(m_attackDuration, m_triggerTime)) Stop();
    }

    public bool IsDone() { return m_done; }
    public void Stop() { m_done = true; }

    public void OnAttackTrigger()
    {
        if (m_character == null) return;
        m_triggerEffect.Create(m_character.transform.position, m_character.transform.rotation, m_character.transform);
        m_weapon.m_shared.m_triggerEffect.Create(m_character.transform.position, m_character.transform.rotation, m_character.transform);
        switch (m_attackType)
        {
            case AttackType.Projectile:
            case AttackType.TriggerProjectile:
                ProjectileAttackTriggered();
                break;
            case AttackType.None:
                if (m_consumeItem) ConsumeItem();
                break;
            default:
                DoMeleeAttack();
                break;
        }
        if (m_spawnOnTrigger != null) Object.Instantiate(m_spawnOnTrigger, m_character.transform.position, m_character.transform.rotation);
    }

    private void ConsumeItem()
    {
        if (m_weapon.m_shared.m_maxStackSize > 1 && m_weapon.m_stack > 1) m_weapon.m_stack--;
        else
        {
            m_character.UnequipItem(m_weapon, false);
            m_character.GetInventory().RemoveItem(m_weapon);
        }
    }

    public static bool HaveAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (string.IsNullOrEmpty(weapon.m_shared.m_ammoType)) return true;
        return FindAmmo(character, weapon) != null;
    }

    public static ItemDrop.ItemData FindAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (string.IsNullOrEmpty(weapon.m_shared.m_ammoType)) return null;
        ItemDrop.ItemData ammo = character.GetAmmoItem();
        if (ammo != null && character.GetInventory().ContainsItem(ammo) && ammo.m_shared.m_ammoType == weapon.m_shared.m_ammoType) return ammo;
        return character.GetInventory().GetAllItems().FirstOrDefault(i =>
            (i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo || i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable || i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable) &&
            i.m_shared.m_ammoType == weapon.m_shared.m_ammoType);
    }

    /// <summary>Takes one unit of the weapon's ammo from the inventory.</summary>
    public bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        m_ammoItem = null;
        ammoItem = null;
        if (string.IsNullOrEmpty(m_weapon.m_shared.m_ammoType)) return true;
        ammoItem = FindAmmo(m_character, m_weapon);
        if (ammoItem == null)
        {
            m_character.Message(MessageHud.MessageType.Center, "$msg_outof " + m_weapon.m_shared.m_ammoType);
            return false;
        }
        if (ammoItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            bool consumed = m_character.ConsumeItem(m_character.GetInventory(), ammoItem);
            m_ammoItem = ammoItem;
            return consumed;
        }
        m_character.GetInventory().RemoveItem(ammoItem, 1);
        m_ammoItem = ammoItem;
        return true;
    }

    public void GetProjectileSpawnPoint(out Vector3 spawnPoint, out Vector3 aimDir)
    {
        Transform t = m_character.transform;
        spawnPoint = t.position + Vector3.up * Mathf.Max(m_attackHeight, 1f) + t.forward * Mathf.Max(m_attackRange * 0.5f, 0.5f) + t.forward * m_attackOffset;
        aimDir = m_character.GetLookDir();
        if (aimDir.magnitude < 0.01f) aimDir = t.forward;
        if (m_launchAngle != 0f) aimDir = Quaternion.AngleAxis(m_launchAngle, t.right) * aimDir;
        BaseAI ai = m_character.GetBaseAI();
        Character target = ai != null ? ai.GetTargetCreature() : null;
        if (target != null) aimDir = (target.GetCenterPoint() - spawnPoint).normalized;
        aimDir = aimDir.normalized;
    }

    public void ProjectileAttackTriggered()
    {
        GetProjectileSpawnPoint(out m_projectileSpawnPoint, out m_projectileAimDir);
        for (int burst = 0; burst < Mathf.Max(1, m_projectileBursts); burst++)
        {
            FireProjectileBurst();
        }
        if (m_consumeItem) ConsumeItem();
    }

    /// <summary>Fires one burst of this attack's projectiles from the spawn point along the aim.</summary>
    public void FireProjectileBurst()
    {
        ItemDrop.ItemData ammo = null;
        if (!string.IsNullOrEmpty(m_weapon.m_shared.m_ammoType))
        {
            if (!UseAmmo(out ammo)) return;
        }
        m_lastUsedAmmo = ammo;
        GameObject prefab = m_attackProjectile;
        if (ammo != null && ammo.m_shared.m_attack != null && ammo.m_shared.m_attack.m_attackProjectile != null) prefab = ammo.m_shared.m_attack.m_attackProjectile;
        if (prefab == null) return;
        if (m_projectileSpawnPoint == Vector3.zero && m_projectileAimDir == Vector3.zero) GetProjectileSpawnPoint(out m_projectileSpawnPoint, out m_projectileAimDir);
        float skillFactor = m_character.GetSkillFactor(m_weapon.m_shared.m_skillType);
        m_burstEffect.Create(m_projectileSpawnPoint, Quaternion.identity);
        for (int i = 0; i < Mathf.Max(1, m_projectiles); i++)
        {
            Vector3 dir = m_projectileAimDir;
            float accuracy = Mathf.Lerp(m_projectileAccuracyMin, m_projectileAccuracy, skillFactor);
            if (accuracy > 0f && m_projectiles > 1)
            {
                dir = Quaternion.Euler(UnityEngine.Random.Range(-accuracy, accuracy) * 0.5f, UnityEngine.Random.Range(-accuracy, accuracy) * 0.5f, 0f) * dir;
            }
            float speed = m_bowDraw ? Mathf.Lerp(m_projectileVelMin, m_projectileVel, m_attackDrawPercentage) : m_projectileVel;
            GameObject go = Object.Instantiate(prefab, m_projectileSpawnPoint, Quaternion.LookRotation(dir));
            HitData hit = CreateHitData();
            if (ammo != null)
            {
                hit.m_damage.Add(ammo.GetDamage());
                hit.m_pushForce += ammo.m_shared.m_attackForce;
            }
            hit.m_ranged = true;
            IProjectile projectile = go.GetComponent<IProjectile>();
            if (projectile is Projectile p && m_consumeItem) p.m_respawnItemOnHit = true;
            if (projectile != null) projectile.Setup(m_character, dir * speed, m_attackHitNoise, hit, m_weapon, ammo);
            m_weapon.m_lastProjectile = go;
        }
    }

    /// <summary>The hit this attack deals: the weapon's damage scaled by the multiplier, skill and status effects.</summary>
    public HitData CreateHitData()
    {
        HitData hit = new HitData();
        hit.m_toolTier = (short)m_weapon.m_shared.m_toolTier;
        hit.m_pushForce = m_weapon.m_shared.m_attackForce * m_forceMultiplier;
        hit.m_backstabBonus = m_weapon.m_shared.m_backstabBonus;
        hit.m_staggerMultiplier = m_staggerMultiplier;
        hit.m_damage.Add(m_weapon.GetDamage());
        hit.m_blockable = m_weapon.m_shared.m_blockable;
        hit.m_dodgeable = m_weapon.m_shared.m_dodgeable;
        hit.m_skill = m_weapon.m_shared.m_skillType;
        hit.m_skillRaiseAmount = m_raiseSkillAmount;
        hit.m_skillLevel = m_character.GetSkillLevel(m_weapon.m_shared.m_skillType);
        hit.m_itemLevel = (short)m_weapon.m_quality;
        hit.m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit;
        if (m_weapon.m_shared.m_attackStatusEffect != null && UnityEngine.Random.value <= m_weapon.m_shared.m_attackStatusEffectChance)
        {
            hit.m_statusEffectHash = m_weapon.m_shared.m_attackStatusEffect.NameHash();
        }
        hit.SetAttacker(m_character);
        hit.m_damage.Modify(m_damageMultiplier);
        float skillFactor = m_character is Player player ? player.GetRandomSkillFactor(m_weapon.m_shared.m_skillType) : 1f;
        hit.m_damage.Modify(skillFactor);
        m_character.GetSEMan().ModifyAttack(m_weapon.m_shared.m_skillType, ref hit);
        return hit;
    }

    /// <summary>Hits the nearest target in front of the attacker within range and angle.</summary>
    public void DoMeleeAttack()
    {
        // This stub strikes only the single nearest valid target, and it never reads m_multiHit,
        // m_lowerDamagePerHit or m_hitThroughWalls. The game's melee sweep can damage every target
        // it crosses, and it splits the damage among them when m_lowerDamagePerHit is set.
        Transform t = m_character.transform;
        Vector3 origin = t.position + Vector3.up * m_attackHeight + t.forward * m_attackOffset;
        Vector3 forward = Vector3.RotateTowards(t.forward, m_character.GetLookDir(), m_maxYAngle * Mathf.Deg2Rad, 0f); // tilted toward the look by at most m_maxYAngle
        float range = m_attackRange + 0.5f;
        IDestructible best = null;
        GameObject bestObject = null;
        Collider bestCollider = null;
        float bestDistance = float.MaxValue;
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character == m_character || character.IsDead()) continue;
            if (!m_character.IsPlayer() && !BaseAI.IsEnemy(m_character, character)) continue;
            if (!InFront(origin, forward, character.GetCenterPoint(), character.GetCollider().SphereRadius, range, out float distance)) continue;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = character;
                bestObject = character.gameObject;
                bestCollider = character.GetCollider();
            }
        }
        foreach (Collider collider in Physics.OverlapSphere(origin, range))
        {
            if (collider == null) continue;
            GameObject go = Projectile.FindHitObject(collider);
            if (go == null || go == m_character.gameObject || go.GetComponent<Character>() != null) continue;
            IDestructible destructible = go.GetComponent<IDestructible>();
            if (destructible == null) continue;
            if (!InFront(origin, forward, collider.SphereCenter, collider.SphereRadius, range, out float distance)) continue;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = destructible;
                bestObject = go;
                bestCollider = collider;
            }
        }
        if (best == null) return;
        HitData hit = CreateHitData();
        hit.m_point = best is Character c ? c.GetCenterPoint() : bestObject.transform.position;
        hit.m_dir = forward;
        hit.m_hitCollider = bestCollider;
        best.Damage(hit);
        m_hitEffect.Create(hit.m_point, Quaternion.identity);
        m_weapon.m_shared.m_hitEffect.Create(hit.m_point, Quaternion.identity);
        if (best is Character) m_character.RaiseSkill(m_weapon.m_shared.m_skillType, m_raiseSkillAmount);
        if (m_weapon.m_shared.m_useDurability && m_character.IsPlayer()) m_weapon.m_durability -= m_weapon.m_shared.m_useDurabilityDrain;
    }

    private bool InFront(Vector3 origin, Vector3 forward, Vector3 point, float radius, float range, out float distance)
    {
        Vector3 delta = point - origin;
        distance = delta.magnitude;
        if (distance > range) return false;
        Vector3 flat = new Vector3(delta.x, 0f, delta.z);
        if (flat.magnitude > 0.01f && Vector3.Angle(new Vector3(forward.x, 0f, forward.z), flat) > Mathf.Max(m_attackAngle, 10f) / 2f) return false;
        Vector3 ray = flat.normalized * new Vector3(forward.x, 0f, forward.z).magnitude + Vector3.up * forward.y; // the sweep's ray toward the point, at the sweep's tilt
        if (flat.magnitude > 0.01f && Vector3.Cross(ray, delta).magnitude > radius) return false; // it passes the point's sphere by
        return true;
    }
}

public partial class Projectile : MonoBehaviour, IProjectile
{
    public enum ProjectileType { Arrow, Magic, Bolt, Spear, Missile, Impact, Undefined }

    public ProjectileType m_type = ProjectileType.Undefined;
    public HitData.DamageTypes m_damage;
    public float m_aoe;
    public bool m_dodgeable;
    public bool m_blockable;
    public float m_attackForce;
    public float m_backstabBonus = 4f;
    public string m_statusEffect = "";
    public int m_statusEffectHash;
    public float m_healthReturn;
    public bool m_canHitWater;
    public float m_ttl = 4f;
    public float m_gravity;
    public float m_drag;
    public float m_rayRadius;
    public bool m_stayAfterHitStatic;
    public bool m_stayAfterHitDynamic;
    public float m_stayTTL = 1f;
    public bool m_attachToClosestBone;
    public float m_attachToClosestBoneOffset;
    public GameObject m_hideOnHit;
    public bool m_stopEmittersOnHit = true;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_hitWaterEffects = new EffectList();
    public bool m_respawnItemOnHit;
    public bool m_spawnOnTtl;
    public GameObject m_spawnOnHit;
    public float m_spawnOnHitChance = 1f;
    public bool m_showBreakMessage;
    public bool m_staticHitOnly;
    public bool m_groundHitOnly;
    public bool m_doOwnerRaytest;
    public Skills.SkillType m_skill;
    public float m_raiseSkillAmount = 1f;
    public short m_toolTier;
    public System.Action<Collider, Vector3, bool> m_onHit;

    public ZNetView m_nview;
    public Character m_owner;
    public Vector3 m_vel = Vector3.zero;
    public ItemDrop.ItemData m_spawnItem;
    public ItemDrop.ItemData m_ammo;
    public ItemDrop.ItemData m_weapon;
    public HitData m_originalHitData;
    public bool m_didHit;
    public float m_hitNoise;
    public Vector3 m_startPoint;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public string GetTooltipString(int itemQuality) { return ""; }

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_ammo = ammo;
        m_weapon = item;
        m_hitNoise = hitNoise;
        m_startPoint = transform.position;
        if (hitData != null)
        {
            m_originalHitData = hitData;
            m_damage = hitData.m_damage;
            m_blockable = hitData.m_blockable;
            m_dodgeable = hitData.m_dodgeable;
            m_attackForce = hitData.m_pushForce;
            m_backstabBonus = hitData.m_backstabBonus;
            if (hitData.m_statusEffectHash != 0) m_statusEffectHash = hitData.m_statusEffectHash;
            m_skill = hitData.m_skill;
            m_raiseSkillAmount = hitData.m_skillRaiseAmount;
        }
        if (m_respawnItemOnHit && item != null) m_spawnItem = item.Clone();
        if (velocity.magnitude > 0.001f) transform.rotation = Quaternion.LookRotation(velocity.normalized);
        foreach (Aoe aoe in GetComponentsInChildren<Aoe>()) aoe.Setup(owner, velocity, hitNoise, hitData, item, ammo);
    }

    public Vector3 GetVelocity() { return m_vel; }

    /// <summary>The object a collider belongs to: the first one up the hierarchy that can be damaged or is networked.</summary>
    public static GameObject FindHitObject(Collider collider)
    {
        if (collider == null) return null;
        Transform t = collider.transform;
        while (t != null)
        {
            if (t.GetComponent<IDestructible>() != null || t.GetComponent<ZNetView>() != null) return t.gameObject;
            t = t.parent;
        }
        return collider.gameObject;
    }

    public bool IsValidTarget(IDestructible destr)
    {
        Character character = destr as Character;
        if (character != null)
        {
            if (character == m_owner) return false;
            if (m_owner != null)
            {
                bool enemy = BaseAI.IsEnemy(m_owner, character) || (character.GetBaseAI() != null && character.GetBaseAI().IsAggravatable() && m_owner.IsPlayer());
                if (!m_owner.IsPlayer() && !enemy) return false;
                if (m_owner.IsPlayer() && !m_owner.IsPVPEnabled() && !enemy) return false;
            }
            if (m_dodgeable && character.IsDodgeInvincible()) return false;
        }
        return true;
    }

    public virtual void FixedUpdate()
    {
        if (m_didHit) return;
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
        float dt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : Time.deltaTime;
        Vector3 from = transform.position;
        m_vel += Vector3.down * m_gravity * dt;
        if (m_drag > 0f) m_vel *= Mathf.Max(0f, 1f - m_drag * dt);
        Vector3 to = from + m_vel * dt;
        if (m_vel.magnitude > 0.001f) transform.rotation = Quaternion.LookRotation(m_vel.normalized);
        if (FindHit(from, to, out Collider collider, out Vector3 point, out Vector3 normal))
        {
            transform.position = point;
            OnHit(collider, point, false, normal);
            return;
        }
        transform.position = to;
        m_ttl -= dt;
        if (m_ttl <= 0f)
        {
            if (m_spawnOnTtl && m_spawnOnHit != null) Instantiate(m_spawnOnHit, transform.position, transform.rotation);
            DestroySelf();
        }
    }

    /// <summary>The first thing between from and to: a character's body, another collider's sphere, or the ground.</summary>
    private bool FindHit(Vector3 from, Vector3 to, out Collider collider, out Vector3 point, out Vector3 normal)
    {
        // This stub finds hits three ways: characters by distance to their center point within
        // m_rayRadius plus one, other colliders by a sphere cast, and the ground by comparing
        // heights from Heightmap. The game's projectile uses physics casts against layer masks
        // instead.
        collider = null;
        point = to;
        normal = Vector3.up;
        Vector3 segment = to - from;
        float length = segment.magnitude;
        float best = float.MaxValue;
        if (length < 0.0001f) return false;
        Vector3 dir = segment / length;
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character == m_owner || character.IsDead() || m_groundHitOnly || m_staticHitOnly) continue;
            Vector3 center = character.GetCenterPoint();
            float along = Mathf.Clamp(Vector3.Dot(center - from, dir), 0f, length);
            Vector3 closest = from + dir * along;
            if (Vector3.Distance(closest, center) <= m_rayRadius + 1f && along < best)
            {
                best = along;
                collider = character.GetCollider();
                point = closest;
                normal = (closest - center).normalized;
            }
        }
        if (!m_groundHitOnly)
        {
            foreach (RaycastHit hit in Physics.SphereCastAll(from, Mathf.Max(m_rayRadius, 0.01f), dir, length))
            {
                if (hit.collider == null) continue;
                GameObject go = FindHitObject(hit.collider);
                if (go == gameObject || (m_owner != null && go == m_owner.gameObject)) continue;
                if (go != null && go.GetComponent<Character>() != null) continue;
                if (hit.distance < best)
                {
                    best = hit.distance;
                    collider = hit.collider;
                    point = hit.point;
                    normal = hit.normal;
                }
            }
        }
        float groundFrom = from.y - GetGroundHeight(from);
        float groundTo = to.y - GetGroundHeight(to);
        if (groundTo <= 0f && groundFrom > 0f)
        {
            float along = length * groundFrom / (groundFrom - groundTo);
            if (along < best)
            {
                best = along;
                collider = null;
                point = from + dir * along;
                normal = Vector3.up;
            }
        }
        return best < float.MaxValue;
    }

    public virtual float GetGroundHeight(Vector3 point) { Heightmap.GetHeight(point, out float height); return height; }

    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        GameObject hitObject = collider ? FindHitObject(collider) : null;
        m_didHit = true;
        bool hitCharacter = false;
        bool didDamage = false;
        IDestructible destructible = hitObject ? hitObject.GetComponent<IDestructible>() : null;
        if (destructible != null)
        {
            hitCharacter = destructible is Character;
            if (m_aoe <= 0f && IsValidTarget(destructible))
            {
                HitData hit = new HitData();
                hit.m_hitCollider = collider;
                hit.m_damage = m_damage;
                hit.m_pushForce = m_attackForce;
                hit.m_backstabBonus = m_backstabBonus;
                hit.m_ranged = true;
                hit.m_point = hitPoint;
                hit.m_dir = m_vel.normalized;
                hit.m_statusEffectHash = m_statusEffectHash != 0 ? m_statusEffectHash : (string.IsNullOrEmpty(m_statusEffect) ? 0 : m_statusEffect.GetStableHashCode());
                hit.m_skillLevel = m_originalHitData != null ? m_originalHitData.m_skillLevel : 0f;
                hit.m_itemLevel = m_originalHitData != null ? m_originalHitData.m_itemLevel : (short)0;
                hit.m_dodgeable = m_dodgeable;
                hit.m_blockable = m_blockable;
                hit.m_skill = m_skill;
                hit.m_skillRaiseAmount = m_raiseSkillAmount;
                hit.m_toolTier = m_toolTier;
                hit.m_healthReturn = m_healthReturn;
                hit.m_hitType = m_owner != null && m_owner.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit;
                hit.SetAttacker(m_owner);
                destructible.Damage(hit);
                didDamage = true;
                if (hitCharacter && m_owner != null) m_owner.RaiseSkill(m_skill, m_raiseSkillAmount);
            }
        }
        if (m_aoe > 0f) DoAOE(hitPoint, ref hitCharacter, ref didDamage);
        m_hitEffects.Create(hitPoint, Quaternion.identity);
        if (m_spawnOnHit != null && UnityEngine.Random.value <= m_spawnOnHitChance)
        {
            GameObject spawned = Instantiate(m_spawnOnHit, hitPoint, Quaternion.LookRotation(m_vel.magnitude > 0.001f ? m_vel.normalized : Vector3.forward));
            IProjectile projectile = spawned.GetComponent<IProjectile>();
            if (projectile != null) projectile.Setup(m_owner, m_vel, m_hitNoise, m_originalHitData, m_weapon, m_ammo);
        }
        if (m_spawnItem != null) ItemDrop.DropItem(m_spawnItem, 0, hitPoint + Vector3.up * 0.2f, transform.rotation);
        if (m_onHit != null) m_onHit(collider, hitPoint, water);
        if (m_hideOnHit != null) m_hideOnHit.SetActive(false);
        DestroySelf();
    }

    private void DoAOE(Vector3 hitPoint, ref bool hitCharacter, ref bool didDamage)
    {
        var hitObjects = new HashSet<GameObject>();
        var targets = new List<(IDestructible, Collider, GameObject)>();
        foreach (Character character in Character.GetAllCharacters())
        {
            if (Vector3.Distance(character.GetCenterPoint(), hitPoint) <= m_aoe && hitObjects.Add(character.gameObject)) targets.Add((character, character.GetCollider(), character.gameObject));
        }
        foreach (Collider collider in Physics.OverlapSphere(hitPoint, m_aoe))
        {
            GameObject go = FindHitObject(collider);
            if (go == null || !hitObjects.Add(go)) continue;
            IDestructible destructible = go.GetComponent<IDestructible>();
            if (destructible != null) targets.Add((destructible, collider, go));
        }
        foreach (var (destructible, collider, go) in targets)
        {
            if (!IsValidTarget(destructible)) continue;
            if (destructible is Character) hitCharacter = true;
            HitData hit = new HitData();
            hit.m_hitCollider = collider;
            hit.m_damage = m_damage;
            hit.m_pushForce = m_attackForce;
            hit.m_backstabBonus = m_backstabBonus;
            hit.m_ranged = true;
            hit.m_point = go.transform.position;
            hit.m_dir = (go.transform.position - hitPoint).normalized;
            hit.m_statusEffectHash = m_statusEffectHash;
            hit.m_dodgeable = m_dodgeable;
            hit.m_blockable = m_blockable;
            hit.m_skill = m_skill;
            hit.m_toolTier = m_toolTier;
            hit.SetAttacker(m_owner);
            destructible.Damage(hit);
            didDamage = true;
        }
    }

    private void DestroySelf()
    {
        Character.DestroyObject(gameObject);
    }
}

public partial class Aoe : MonoBehaviour, IProjectile
{
    public string m_name = "";
    public bool m_useAttackSettings = true;
    public HitData.DamageTypes m_damage;
    public bool m_scaleDamageByDistance;
    public bool m_dodgeable;
    public bool m_blockable;
    public int m_toolTier;
    public float m_attackForce;
    public float m_backstabBonus = 4f;
    public string m_statusEffect = "";
    public string m_statusEffectIfBoss = "";
    public string m_statusEffectIfPlayer = "";
    public bool m_hitOwner;
    public bool m_hitParent = true;
    public bool m_hitSame;
    public bool m_hitFriendly = true;
    public bool m_hitEnemy = true;
    public bool m_hitCharacters = true;
    public bool m_hitProps = true;
    public bool m_hitTerrain;
    public bool m_ignorePVP;
    public Skills.SkillType m_skill;
    public float m_raiseSkillAmount = 1f;
    public EffectList m_hitEffects = new EffectList();
    public float m_ttl = 4f;
    public float m_hitInterval = 1f;
    public float m_radius = 4f;
    public bool m_useTriggers;
    public bool m_triggerEnterOnly;

    public ZNetView m_nview;
    public Character m_owner;
    public ItemDrop.ItemData m_itemData;
    public ItemDrop.ItemData m_ammo;
    public readonly List<GameObject> m_hitList = new List<GameObject>();
    public float m_hitTimer;
    public bool m_initRun;

    public virtual void Awake()
    {
        m_nview = GetComponentInParent<ZNetView>();
        m_hitTimer = 0f;
    }

    public string GetTooltipString(int itemQuality) { return ""; }

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_itemData = item;
        m_ammo = ammo;
        if (m_useAttackSettings && hitData != null)
        {
            m_damage = hitData.m_damage;
            m_blockable = hitData.m_blockable;
            m_dodgeable = hitData.m_dodgeable;
            m_attackForce = hitData.m_pushForce;
            m_backstabBonus = hitData.m_backstabBonus;
            if (hitData.m_statusEffectHash != 0) m_statusEffect = "";
            m_toolTier = hitData.m_toolTier;
            m_skill = hitData.m_skill;
        }
    }

    public virtual void Update()
    {
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
        float dt = Time.deltaTime;
        if (m_hitInterval > 0f)
        {
            m_hitTimer -= dt;
            if (m_hitTimer <= 0f)
            {
                m_hitTimer = m_hitInterval;
                CheckHits();
            }
        }
        else if (!m_initRun)
        {
            m_initRun = true;
            CheckHits();
        }
        if (m_ttl > 0f)
        {
            m_ttl -= dt;
            if (m_ttl <= 0f)
            {
                Character.DestroyObject(gameObject);
            }
        }
    }

    /// <summary>Hits each object inside the radius once per check (and only once ever unless m_hitSame).</summary>
    public void CheckHits()
    {
        if (m_hitSame || m_hitInterval > 0f && m_hitSame) m_hitList.Clear();
        var colliders = new List<Collider>();
        foreach (Collider collider in Physics.OverlapSphere(transform.position, m_radius))
        {
            if (collider != null && !colliders.Contains(collider)) colliders.Add(collider);
        }
        foreach (Character character in Character.GetAllCharacters())
        {
            Collider collider = character.GetCollider();
            if (collider != null && !colliders.Contains(collider) && Vector3.Distance(character.transform.position, transform.position) <= m_radius) colliders.Add(collider);
        }
        foreach (Collider collider in colliders)
        {
            if (ShouldHit(collider)) OnHit(collider, collider.transform.position);
        }
    }

    public bool ShouldHit(Collider collider)
    {
        GameObject go = Projectile.FindHitObject(collider);
        if (go == null || m_hitList.Contains(go)) return false;
        if (!m_hitOwner && m_owner != null && go == m_owner.gameObject) return false;
        if (!m_hitParent && transform.parent != null && go == transform.parent.gameObject) return false;
        IDestructible destructible = go.GetComponent<IDestructible>();
        if (destructible == null) return false;
        Character character = go.GetComponent<Character>();
        if (character != null)
        {
            if (!m_hitCharacters || character.IsDead()) return false;
            bool enemy = m_owner == null || character == m_owner ? m_hitOwner : BaseAI.IsEnemy(m_owner, character);
            if (!m_hitFriendly && !enemy) return false;
            if (!m_hitEnemy && enemy) return false;
            if (m_owner != null && m_owner != character && m_owner.IsPlayer() && character.IsPlayer() && !m_ignorePVP && !(m_owner.IsPVPEnabled() && character.IsPVPEnabled())) return false;
            if (m_dodgeable && character.IsDodgeInvincible()) return false;
        }
        else if (!m_hitProps)
        {
            return false;
        }
        return true;
    }

    public bool OnHit(Collider collider, Vector3 hitPoint)
    {
        GameObject go = Projectile.FindHitObject(collider);
        IDestructible destructible = go != null ? go.GetComponent<IDestructible>() : null;
        if (destructible == null) return false;
        m_hitList.Add(go);
        HitData hit = new HitData();
        hit.m_hitCollider = collider;
        hit.m_damage = m_damage;
        if (m_scaleDamageByDistance) hit.m_damage.Modify(Mathf.Clamp01(1f - Vector3.Distance(transform.position, hitPoint) / Mathf.Max(m_radius, 0.01f)));
        hit.m_pushForce = m_attackForce;
        hit.m_backstabBonus = m_backstabBonus;
        hit.m_point = hitPoint;
        hit.m_dir = (hitPoint - transform.position).normalized;
        hit.m_dodgeable = m_dodgeable;
        hit.m_blockable = m_blockable;
        hit.m_toolTier = (short)m_toolTier;
        hit.m_skill = m_skill;
        hit.m_skillRaiseAmount = m_raiseSkillAmount;
        hit.m_ignorePVP = m_ignorePVP;
        Character character = destructible as Character;
        string se = m_statusEffect;
        if (character != null && character.IsBoss() && !string.IsNullOrEmpty(m_statusEffectIfBoss)) se = m_statusEffectIfBoss;
        if (character != null && character.IsPlayer() && !string.IsNullOrEmpty(m_statusEffectIfPlayer)) se = m_statusEffectIfPlayer;
        hit.m_statusEffectHash = string.IsNullOrEmpty(se) ? 0 : se.GetStableHashCode();
        hit.m_hitType = m_owner != null && m_owner.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit;
        hit.SetAttacker(m_owner);
        destructible.Damage(hit);
        m_hitEffects.Create(hitPoint, Quaternion.identity);
        return true;
    }
}

public partial class EffectList
{
    public partial class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_follow;
        public bool m_inheritParentRotation;
        public bool m_inheritParentScale;
        public bool m_multiplyParentVisualScale;
        public bool m_randomRotation;
        public bool m_scale;
        public string m_childTransform = "";
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public bool HasEffects()
    {
        return m_effectPrefabs != null && m_effectPrefabs.Any(e => e != null && e.m_enabled && e.m_prefab != null);
    }

    /// <summary>Instantiates each enabled effect prefab at the position (attached to the parent when asked).</summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        var created = new List<GameObject>();
        if (m_effectPrefabs == null) return created.ToArray();
        foreach (EffectData data in m_effectPrefabs)
        {
            if (data == null || !data.m_enabled || data.m_prefab == null) continue;
            if (data.m_variant >= 0 && variant >= 0 && data.m_variant != variant) continue;
            Quaternion rotation = data.m_randomRotation ? Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) : baseRot;
            Transform parent = baseParent;
            if (parent != null && !string.IsNullOrEmpty(data.m_childTransform))
            {
                Transform child = parent.Find(data.m_childTransform);
                if (child != null) parent = child;
            }
            // This stub never applies m_follow, m_inheritParentScale or
            // m_multiplyParentVisualScale. The game's effect list uses the scale flags when it
            // places each instance.
            GameObject go = Object.Instantiate(data.m_prefab, parent != null && data.m_attach ? parent.position : basePos, parent != null && data.m_inheritParentRotation ? parent.rotation : rotation);
            if (data.m_scale && scale != 1f) go.transform.localScale = go.transform.localScale * scale;
            if (data.m_attach && parent != null) go.transform.SetParent(parent, true);
            created.Add(go);
        }
        return created.ToArray();
    }
}

public partial class CharacterDrop : MonoBehaviour
{
    [System.Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_onePerPlayer;
        public bool m_levelMultiplier = true;
        public bool m_dontScale;
    }

    public Vector3 m_spawnOffset = Vector3.zero;
    public List<Drop> m_drops = new List<Drop>();
    public bool m_dropsEnabled = true;
    public Character m_character;

    public virtual void Awake()
    {
        m_character = GetComponent<Character>();
    }

    public void SetDropsEnabled(bool enabled) { m_dropsEnabled = enabled; }

    /// <summary>Rolls each drop: its chance, an amount between min and max, times the level.</summary>
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var list = new List<KeyValuePair<GameObject, int>>();
        int level = m_character != null ? Mathf.Max(1, m_character.GetLevel()) : 1;
        foreach (Drop drop in m_drops)
        {
            if (drop.m_prefab == null) continue;
            float chance = drop.m_chance;
            if (drop.m_levelMultiplier) chance *= level;
            if (UnityEngine.Random.value > chance) continue;
            int amount = UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
            if (drop.m_levelMultiplier) amount *= level;
            if (drop.m_onePerPlayer) amount = Player.GetAllPlayers().Count;
            if (amount > 0) list.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
        }
        return list;
    }

    public void OnDeath()
    {
        if (!m_dropsEnabled) return;
        DropItems(GenerateDropList(), transform.position + m_spawnOffset, 0.5f);
    }

    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea)
    {
        foreach (var pair in drops)
        {
            int left = pair.Value;
            ItemDrop itemDrop = pair.Key.GetComponent<ItemDrop>();
            while (left > 0)
            {
                Vector3 offset = new Vector3(UnityEngine.Random.Range(-dropArea, dropArea), 0.5f, UnityEngine.Random.Range(-dropArea, dropArea));
                GameObject go = Object.Instantiate(pair.Key, centerPos + offset, Quaternion.identity);
                ItemDrop spawned = go.GetComponent<ItemDrop>();
                int amount = 1;
                if (spawned != null && itemDrop != null)
                {
                    amount = Mathf.Min(left, Mathf.Max(1, itemDrop.m_itemData.m_shared.m_maxStackSize));
                    spawned.m_itemData.m_stack = amount;
                    if (spawned.m_itemData.m_dropPrefab == null) spawned.m_itemData.m_dropPrefab = pair.Key;
                }
                left -= amount;
            }
        }
    }
}

public partial class CharacterAnimEvent : MonoBehaviour
{
    public Character m_character;
    public Animator m_animator;
    public float m_pauseTimer;

    public virtual void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_animator = GetComponent<Animator>();
        // This stub adds an Animator when none is found. The game's component only looks up the
        // Animator that is already there.
        if (m_animator == null) m_animator = gameObject.AddComponent<Animator>();
    }

    /// <summary>Runs on each fixed update of the character: counts down an animation pause.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        // This stub only counts down the pause timer and never touches the animator. The game's
        // version also updates head look-at and animator state on each fixed step.
        if (m_character == null) return;
        if (m_pauseTimer > 0f)
        {
            m_pauseTimer -= fixedDeltaTime;
            if (m_pauseTimer <= 0f) m_pauseTimer = 0f;
        }
    }
}

public partial class VisEquipment : MonoBehaviour
{
    public bool m_isPlayer;
    public string m_rightItem = "";
    public string m_leftItem = "";
    public string m_chestItem = "";
    public string m_legItem = "";
    public string m_helmetItem = "";
    public string m_shoulderItem = "";
    public string m_utilityItem = "";
    public int m_leftItemVariant;
    public int m_currentRightItemHash;
    public int m_currentLeftItemHash;
    public int m_currentChestItemHash;
    public int m_currentLegItemHash;
    public int m_currentHelmetItemHash;
    public GameObject m_rightItemInstance;
    public GameObject m_leftItemInstance;
    public GameObject m_helmetItemInstance;
    public GameObject m_hairItemInstance;
    public GameObject m_beardItemInstance;
    public List<GameObject> m_chestItemInstances = new List<GameObject>();
    public List<GameObject> m_legItemInstances = new List<GameObject>();
    public List<GameObject> m_shoulderItemInstances = new List<GameObject>();
    public List<GameObject> m_utilityItemInstances = new List<GameObject>();
    public SkinnedMeshRenderer m_bodyModel;
    public Transform m_rightHand;
    public Transform m_leftHand;
    public int m_lodRenderers;
    private bool m_dirty;

    public virtual void Awake()
    {
        m_isPlayer = GetComponent<Player>() != null;
        if (m_rightHand == null) m_rightHand = transform;
        if (m_leftHand == null) m_leftHand = transform;
    }

    /// <summary>Shows the item with that hash in the right hand (0 for an empty hand).</summary>
    public void SetRightItem(string name, int itemHash)
    {
        // This stub builds the right-hand model at once inside the setter. The game's equipment
        // records the item and rebuilds models during its visual update.
        m_rightItem = name ?? "";
        if (itemHash == 0 && !string.IsNullOrEmpty(m_rightItem)) itemHash = m_rightItem.GetStableHashCode();
        if (m_currentRightItemHash == itemHash && (itemHash == 0 || m_rightItemInstance != null)) return;
        if (m_rightItemInstance != null) Destroy(m_rightItemInstance);
        m_rightItemInstance = null;
        m_currentRightItemHash = itemHash;
        if (itemHash != 0 && ObjectDB.instance != null)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(itemHash);
            if (prefab != null)
            {
                m_rightItemInstance = Instantiate(prefab, m_rightHand.position, m_rightHand.rotation);
                ItemDrop drop = m_rightItemInstance.GetComponent<ItemDrop>();
                if (drop != null) Destroy(drop);
                m_rightItemInstance.transform.SetParent(m_rightHand, true);
            }
        }
        m_dirty = true;
    }

    public void SetLeftItem(string name, int variant)
    {
        // The left hand and the chest, leg, helmet, shoulder and utility slots only store names,
        // hashes or the dirty flag here and never get a model. The game attaches an instance for
        // each equipped slot.
        m_leftItem = name ?? "";
        m_leftItemVariant = variant;
        int hash = string.IsNullOrEmpty(m_leftItem) ? 0 : m_leftItem.GetStableHashCode();
        if (hash != m_currentLeftItemHash) m_dirty = true;
        m_currentLeftItemHash = hash;
    }

    public void SetChestItem(string name) { m_chestItem = name ?? ""; SetHash(ref m_currentChestItemHash, m_chestItem); }
    public void SetLegItem(string name) { m_legItem = name ?? ""; SetHash(ref m_currentLegItemHash, m_legItem); }
    public void SetHelmetItem(string name) { m_helmetItem = name ?? ""; SetHash(ref m_currentHelmetItemHash, m_helmetItem); }
    public void SetShoulderItem(string name, int variant) { m_shoulderItem = name ?? ""; m_dirty = true; }
    public void SetUtilityItem(string name) { m_utilityItem = name ?? ""; m_dirty = true; }

    private void SetHash(ref int current, string name)
    {
        int hash = string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode();
        if (hash != current) m_dirty = true;
        current = hash;
    }

    public void UpdateEquipmentVisuals()
    {
        if (!m_dirty) return;
        m_dirty = false;
        UpdateLodgroup();
    }

    /// <summary>Counts the renderers of the model after an equipment change.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateLodgroup()
    {
        // This stub only counts the renderers. The game's version rebuilds the LODGroup's levels
        // from those renderers.
        m_lodRenderers = GetComponentsInChildren<Renderer>().Length;
    }
}
