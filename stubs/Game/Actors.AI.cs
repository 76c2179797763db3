// Stand-in for the game's creature AI: BaseAI (walks straight toward a point, follows, flees, senses
// and alerts), MonsterAI (finds the nearest enemy, walks to it and attacks in range, follows when
// tamed) and Tameable (taming, commands, names).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class BaseAI : MonoBehaviour
{
    public enum AggravatedReason { Damage, Building, Theif }

    public static readonly List<BaseAI> s_instances = new List<BaseAI>();

    public float m_viewRange = 50f;
    public float m_viewAngle = 90f;
    public float m_hearRange = 9999f;
    public bool m_mistVision;
    public EffectList m_alertedEffects = new EffectList();
    public EffectList m_idleSound = new EffectList();
    public float m_idleSoundInterval = 5f;
    public float m_idleSoundChance = 0.5f;
    public float m_moveMinAngle = 10f;
    public bool m_smoothMovement = true;
    public bool m_serpentMovement;
    public bool m_jumpInterval;
    public float m_randomCircleInterval = 2f;
    public float m_randomMoveInterval = 5f;
    public float m_randomMoveRange = 4f;
    public bool m_randomFly;
    public bool m_avoidFire;
    public bool m_afraidOfFire;
    public bool m_avoidWater = true;
    public bool m_avoidLava = true;
    public bool m_aggravatable;
    public bool m_passiveAggresive;
    public string m_spawnMessage = "";
    public string m_deathMessage = "";
    public string m_alertedMessage = "";
    public float m_fleeRange = 25f;
    public float m_fleeAngle = 45f;
    public float m_fleeInterval = 2f;

    public Character m_character;
    public ZNetView m_nview;
    public Rigidbody m_body;
    public bool m_alerted;
    public bool m_aggravated;
    public ZDOID m_targetInfo;
    public Vector3 m_spawnPoint;
    public Vector3 m_randomMoveTarget;
    public float m_randomMoveUpdateTimer;
    public float m_timeSinceHurt = 99999f;
    public float m_lastFlee;
    public Vector3 m_patrolPoint;
    public bool m_patrol;
    public float m_lastMoveToTime;

    public virtual void Awake()
    {
        if (!s_instances.Contains(this)) s_instances.Add(this);
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_spawnPoint = transform.position;
        m_randomMoveTarget = transform.position;
        if (m_character != null) m_character.m_baseAI = this;
    }

    public virtual void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public static List<BaseAI> GetAllInstances() { return s_instances; }

    public virtual void FixedUpdate()
    {
        if (m_character == null || m_character.IsDead()) return;
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
        float dt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : Time.deltaTime;
        UpdateAI(dt);
    }

    /// <summary>One AI tick; false when the AI may not act now.</summary>
    public virtual bool UpdateAI(float dt)
    {
        if (m_character == null || m_character.IsDead()) return false;
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return false;
        m_timeSinceHurt += dt;
        return true;
    }

    // ---- sensing --------------------------------------------------------------------------------

    public bool IsAlerted() { return m_alerted; }

    public virtual void SetAlerted(bool alert)
    {
        if (m_alerted == alert) return;
        m_alerted = alert;
        if (alert)
        {
            m_alertedEffects.Create(transform.position, Quaternion.identity);
            if (!string.IsNullOrEmpty(m_alertedMessage) && Player.m_localPlayer != null) Player.m_localPlayer.Message(MessageHud.MessageType.Center, m_alertedMessage);
        }
    }

    public void Alert() { SetAlerted(true); }

    public virtual void OnDamaged(float damage, Character attacker)
    {
        m_timeSinceHurt = 0f;
        if (attacker != null && m_aggravatable && attacker.IsPlayer()) SetAggravated(true, AggravatedReason.Damage);
        SetAlerted(true);
    }

    public bool IsAggravatable() { return m_aggravatable; }
    public bool IsAggravated() { return m_aggravated; }
    public void SetAggravated(bool aggro, AggravatedReason reason) { if (m_aggravatable) m_aggravated = aggro; }

    public void SetTargetInfo(ZDOID targetID) { m_targetInfo = targetID; }

    public bool CanSenseTarget(Character target)
    {
        if (target == null) return false;
        return CanSeeTarget(target) || CanHearTarget(target);
    }

    public bool CanSeeTarget(Character target)
    {
        if (target == null) return false;
        float distance = Vector3.Distance(target.transform.position, transform.position);
        if (distance > m_viewRange) return false;
        // This stub has no line-of-sight test: a target within range and inside the view cone is
        // seen even through walls, and m_mistVision is never read. The game's check casts a ray
        // against blocking geometry.
        if (m_alerted || (distance < 2f && !target.IsCrouching())) return true; // a crouched target close behind is not seen
        Vector3 to = target.transform.position - transform.position;
        return Vector3.Angle(new Vector3(to.x, 0f, to.z), transform.forward) <= m_viewAngle / 2f;
    }

    public bool CanHearTarget(Character target)
    {
        return target != null && Vector3.Distance(target.transform.position, transform.position) <= Mathf.Min(m_hearRange, m_viewRange * 0.5f, target.GetNoiseRange());
    }

    public virtual Character GetTargetCreature() { return null; }

    public bool IsEnemy(Character other) { return IsEnemy(m_character, other); }

    /// <summary>Different factions are enemies, except tamed creatures with players and animals with no one unless aggravated.</summary>
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b) return false;
        Character.Faction fa = a.GetFaction();
        Character.Faction fb = b.GetFaction();
        bool aTamed = a.IsTamed();
        bool bTamed = b.IsTamed();
        bool aPlayerSide = fa == Character.Faction.Players || fa == Character.Faction.PlayerSpawned || aTamed;
        bool bPlayerSide = fb == Character.Faction.Players || fb == Character.Faction.PlayerSpawned || bTamed;
        if (aPlayerSide && bPlayerSide) return false;
        if (aPlayerSide != bPlayerSide)
        {
            Character other = aPlayerSide ? b : a;
            BaseAI ai = other.GetBaseAI();
            if (ai != null && ai.m_aggravatable && !ai.m_aggravated && other.GetFaction() != Character.Faction.AnimalsVeg) return false;
            if (other.GetFaction() == Character.Faction.TrainingDummy) return true;
            return true;
        }
        if (fa == fb) return false;
        if (fa == Character.Faction.AnimalsVeg || fb == Character.Faction.AnimalsVeg) return false;
        if (fa == Character.Faction.TrainingDummy || fb == Character.Faction.TrainingDummy) return false;
        return true;
    }

    public Character FindEnemy()
    {
        Character best = null;
        float bestDistance = float.MaxValue;
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character == m_character || character.IsDead() || !IsEnemy(character)) continue;
            if (!CanSenseTarget(character)) continue;
            float d = Vector3.Distance(character.transform.position, transform.position);
            if (d < bestDistance)
            {
                bestDistance = d;
                best = character;
            }
        }
        return best;
    }

    public static Character FindClosestEnemy(Character me, Vector3 point, float maxDistance)
    {
        Character best = null;
        float bestDistance = maxDistance;
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character == me || character.IsDead() || !IsEnemy(me, character)) continue;
            float d = Vector3.Distance(character.transform.position, point);
            if (d < bestDistance)
            {
                bestDistance = d;
                best = character;
            }
        }
        return best;
    }

    // ---- movement -------------------------------------------------------------------------------

    public bool HavePath(Vector3 target) { return true; }

    /// <summary>Walks straight toward the point; true once within dist of it.</summary>
    public bool MoveTo(float dt, Vector3 point, float dist, bool run)
    {
        // MoveTo walks in a straight line toward the point with no pathfinding, so nothing is
        // routed around obstacles. The game's BaseAI moves along a path its pathfinding computes.
        Vector3 delta = point - transform.position;
        delta.y = 0f;
        float distance = delta.magnitude;
        if (distance <= Mathf.Max(dist, 0.5f))
        {
            StopMoving();
            return true;
        }
        MoveTowards(delta.normalized, run);
        m_lastMoveToTime = Time.time;
        return false;
    }

    /// <summary>
    /// MoveAndAvoid only forwards to MoveTo here, so it does no obstacle avoidance, and HavePath
    /// above always answers true. In the game, both consult its pathfinding.
    /// </summary>
    public bool MoveAndAvoid(float dt, Vector3 point, float dist, bool run) { return MoveTo(dt, point, dist, run); }

    public void MoveTowards(Vector3 dir, bool run)
    {
        dir = dir.normalized;
        m_character.SetRun(run);
        m_character.SetMoveDir(dir);
        if (dir.magnitude > 0.01f) m_character.SetLookDir(dir);
    }

    public void StopMoving()
    {
        m_character.SetMoveDir(Vector3.zero);
    }

    public void LookAt(Vector3 point)
    {
        Vector3 dir = point - m_character.GetEyePoint();
        if (dir.magnitude > 0.001f) m_character.SetLookDir(dir.normalized);
    }

    public bool IsLookingAt(Vector3 point, float minAngle)
    {
        Vector3 dir = point - transform.position;
        dir.y = 0f;
        return dir.magnitude < 0.01f || Vector3.Angle(dir, transform.forward) <= minAngle;
    }

    public void Follow(GameObject go, float dt)
    {
        if (go == null) return;
        float distance = Vector3.Distance(go.transform.position, transform.position);
        bool run = distance > 10f;
        if (distance < 3f) StopMoving();
        else MoveTo(dt, go.transform.position, 0f, run);
    }

    public void IdleMovement(float dt)
    {
        m_randomMoveUpdateTimer += dt;
        if (m_randomMoveUpdateTimer > m_randomMoveInterval)
        {
            m_randomMoveUpdateTimer = 0f;
            Vector2 offset = UnityEngine.Random.insideUnitCircle * m_randomMoveRange;
            m_randomMoveTarget = m_spawnPoint + new Vector3(offset.x, 0f, offset.y);
        }
        MoveTo(dt, m_randomMoveTarget, 0f, false);
    }

    public bool Flee(float dt, Vector3 from)
    {
        Vector3 away = transform.position - from;
        away.y = 0f;
        if (away.magnitude < 0.01f) away = -transform.forward;
        m_lastFlee = Time.time;
        MoveTowards(away.normalized, true);
        return true;
    }

    public void SetPatrolPoint() { SetPatrolPoint(transform.position); }
    public void SetPatrolPoint(Vector3 point) { m_patrol = true; m_patrolPoint = point; m_spawnPoint = point; }
    public void ResetPatrolPoint() { m_patrol = false; }
    public bool GetPatrolPoint(out Vector3 point) { point = m_patrolPoint; return m_patrol; }

}

public partial class MonsterAI : BaseAI
{
    public float m_alertRange = 9999f;
    public bool m_fleeIfHurtWhenTargetCantBeReached = true;
    public float m_fleeUnreachableSinceAttacking = 30f;
    public float m_fleeUnreachableSinceHurt = 20f;
    public bool m_fleeIfNotAlerted;
    public float m_fleeIfLowHealth;
    public float m_fleeTimeSinceHurt = 20f;
    public bool m_fleeInLava = true;
    public bool m_circulateWhileCharging;
    public bool m_circulateWhileChargingFlying;
    public bool m_enableHuntPlayer;
    public bool m_attackPlayerObjects = true;
    public int m_privateAreaTriggerTreshold = 4;
    public float m_interceptTimeMax;
    public float m_interceptTimeMin;
    public float m_maxChaseDistance;
    public float m_minAttackInterval;
    public float m_circleTargetInterval;
    public float m_circleTargetDuration = 5f;
    public float m_circleTargetDistance = 10f;
    public bool m_sleeping;
    public float m_wakeupRange = 5f;
    public bool m_noiseWakeup;
    public float m_maxNoiseWakeupRange = 50f;
    public EffectList m_wakeupEffects = new EffectList();
    public bool m_avoidLand;
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    public float m_consumeRange = 2f;
    public float m_consumeSearchRange = 5f;
    public float m_consumeSearchInterval = 10f;

    public Character m_targetCreature;
    public StaticTarget m_targetStatic;
    public Tameable m_tamable;
    public GameObject m_follow;
    public float m_updateTargetTimer;
    public float m_timeSinceAttacking;
    public float m_timeSinceSensedTargetCreature;
    public float m_attackTimer;

    /// <summary>
    /// Sleep is not checked in this stub. A creature with m_sleeping set finds, chases and attacks
    /// targets like an awake one. In the game's MonsterAI, a sleeping creature only watches for its
    /// wake-up conditions until it wakes.
    /// </summary>
    public override bool UpdateAI(float dt)
    {
        if (!base.UpdateAI(dt)) return false;
        Humanoid humanoid = m_character as Humanoid;
        m_timeSinceAttacking += dt;
        m_attackTimer -= dt;
        if (m_fleeIfLowHealth > 0f && m_character.GetHealthPercentage() < m_fleeIfLowHealth && m_timeSinceHurt < m_fleeTimeSinceHurt && m_targetCreature != null)
        {
            Flee(dt, m_targetCreature.transform.position);
            return true;
        }
        m_updateTargetTimer -= dt;
        if (m_updateTargetTimer <= 0f)
        {
            m_updateTargetTimer = m_targetCreature != null ? 2f : 1f;
            Character enemy = FindEnemy();
            if (enemy != null) m_targetCreature = enemy;
        }
        if (m_targetCreature != null && (m_targetCreature.IsDead() || !IsEnemy(m_targetCreature) || Vector3.Distance(m_targetCreature.transform.position, transform.position) > m_viewRange * 1.5f))
        {
            m_targetCreature = null;
        }
        if (m_targetCreature != null)
        {
            SetAlerted(true);
            SetTargetInfo(m_targetCreature.GetZDOID());
            ItemDrop.ItemData weapon = humanoid != null ? SelectBestAttack(humanoid, dt) : null;
            float range = weapon != null ? weapon.m_shared.m_aiAttackRange : 2f;
            float distance = Vector3.Distance(m_targetCreature.transform.position, transform.position);
            if (distance <= range + m_targetCreature.GetRadius())
            {
                StopMoving();
                LookAt(m_targetCreature.GetCenterPoint());
                if (weapon != null && m_attackTimer <= 0f && !humanoid.InAttack() && IsLookingAt(m_targetCreature.transform.position, weapon.m_shared.m_aiAttackMaxAngle + 10f))
                {
                    if (DoAttack(m_targetCreature, false)) m_attackTimer = weapon.m_shared.m_aiAttackInterval;
                }
            }
            else
            {
                MoveTo(dt, m_targetCreature.transform.position, range * 0.8f, true);
            }
            return true;
        }
        SetTargetInfo(ZDOID.None);
        if (m_follow != null)
        {
            Follow(m_follow, dt);
            return true;
        }
        if (m_alerted && m_timeSinceHurt > 20f) SetAlerted(false);
        IdleMovement(dt);
        return true;
    }

    public ItemDrop.ItemData SelectBestAttack(Humanoid humanoid, float dt)
    {
        ItemDrop.ItemData weapon = humanoid.GetCurrentWeapon();
        if (weapon != null) return weapon;
        foreach (ItemDrop.ItemData item in humanoid.GetInventory().GetAllItems())
        {
            if (item.IsWeapon())
            {
                humanoid.EquipItem(item, false);
                return item;
            }
        }
        return null;
    }

    public bool DoAttack(Character target, bool isFriend)
    {
        Humanoid humanoid = m_character as Humanoid;
        if (humanoid == null) return false;
        bool started = humanoid.StartAttack(target, false);
        if (started) m_timeSinceAttacking = 0f;
        return started;
    }

    public override Character GetTargetCreature() { return m_targetCreature; }
    public bool HaveTarget() { return m_targetCreature != null || m_targetStatic != null; }
    public void SetTarget(Character attacker) { if (attacker != null && attacker != m_character) m_targetCreature = attacker; }
    public StaticTarget GetStaticTarget() { return m_targetStatic; }
    public GameObject GetFollowTarget() { return m_follow; }
    public void SetFollowTarget(GameObject go) { m_follow = go; }
    public bool IsSleeping() { return m_sleeping; }
    public void Wakeup() { m_sleeping = false; m_wakeupEffects.Create(transform.position, transform.rotation); }

    public override void OnDamaged(float damage, Character attacker)
    {
        base.OnDamaged(damage, attacker);
        Wakeup();
        if (attacker != null && m_targetCreature == null && IsEnemy(attacker)) m_targetCreature = attacker;
    }

    /// <summary>
    /// Both setters ignore their argument and store nothing in this stub. The game's MonsterAI
    /// keeps these flags on the creature and in its network data.
    /// </summary>
    public void SetDespawnInDay(bool despawn) { }
    public void SetEventCreature(bool despawn) { }
}

public partial class StaticTarget : MonoBehaviour { }

public partial class Tameable : MonoBehaviour
{
    public float m_fedDuration = 30f;
    public float m_tamingTime = 1800f;
    public bool m_startsTamed;
    public EffectList m_tamedEffect = new EffectList();
    public EffectList m_sootheEffect = new EffectList();
    public EffectList m_petEffect = new EffectList();
    public bool m_commandable;
    public float m_unsummonDistance;
    public float m_unsummonOnOwnerLogoutSeconds;
    public EffectList m_unSummonEffect = new EffectList();
    public Skills.SkillType m_levelUpOwnerSkill;
    public float m_levelUpFactor = 1f;
    public ItemDrop m_saddleItem;
    public bool m_dropSaddleOnDeath = true;
    public Vector3 m_dropSaddleOffset = new Vector3(0f, 1f, 0f);
    public float m_dropItemVel = 5f;
    public List<string> m_randomStartingName = new List<string>();

    public Character m_character;
    public MonsterAI m_monsterAI;
    public ZNetView m_nview;
    public string m_tamedName = "";
    public long m_ownerID;
    public float m_tameTimeLeft;
    public float m_lastFed = -99999f;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
        m_monsterAI = GetComponent<MonsterAI>();
        if (m_monsterAI != null) m_monsterAI.m_tamable = this;
        m_tameTimeLeft = m_tamingTime;
        if (m_character != null)
        {
            m_character.m_tameable = this;
            if (m_startsTamed) m_character.SetTamed(true);
        }
    }

    public bool IsTamed() { return m_character != null && m_character.IsTamed(); }

    /// <summary>Tames the creature: it stops being alerted and becomes a friend of the players.</summary>
    public void Tame()
    {
        if (m_character == null || m_character.IsTamed()) return;
        m_character.SetTamed(true);
        if (m_monsterAI != null)
        {
            m_monsterAI.m_targetCreature = null;
            m_monsterAI.SetAlerted(false);
        }
        m_tamedEffect.Create(transform.position, transform.rotation);
        Player closest = Player.GetClosestPlayer(transform.position, 30f);
        if (closest != null) closest.Message(MessageHud.MessageType.Center, m_character.m_name + " $hud_tamedone");
    }

    public bool IsHungry() { return Time.time - m_lastFed > m_fedDuration; }
    public void OnConsumedItem(ItemDrop item) { m_lastFed = Time.time; m_sootheEffect.Create(transform.position, transform.rotation); }

    public void DecreaseRemainingTime(float time)
    {
        m_tameTimeLeft -= time;
        if (m_tameTimeLeft <= 0f) Tame();
    }

    public float GetRemainingTime() { return Mathf.Max(0f, m_tameTimeLeft); }
    public float GetTameness() { return m_tamingTime > 0f ? (int)((1f - Mathf.Clamp01(GetRemainingTime() / m_tamingTime)) * 100f) : 100f; }

    /// <summary>A commandable tame follows the user, or stays when already following.</summary>
    public void Command(Humanoid user, bool message = true)
    {
        if (m_monsterAI == null || !IsTamed() || !m_commandable) return;
        if (m_monsterAI.GetFollowTarget() == user.gameObject)
        {
            m_monsterAI.SetFollowTarget(null);
            m_monsterAI.SetPatrolPoint();
            if (message) user.Message(MessageHud.MessageType.Center, GetHoverName() + " $hud_tamestay");
        }
        else
        {
            m_monsterAI.ResetPatrolPoint();
            m_monsterAI.SetFollowTarget(user.gameObject);
            if (message) user.Message(MessageHud.MessageType.Center, GetHoverName() + " $hud_tamefollow");
        }
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (!IsTamed()) return false;
        if (m_commandable) Command(user);
        else m_petEffect.Create(transform.position, transform.rotation);
        return true;
    }

    public string GetHoverName()
    {
        return string.IsNullOrEmpty(m_tamedName) ? (m_character != null ? m_character.m_name : name) : m_tamedName;
    }

    public string GetText() { return m_tamedName; }
    public void SetText(string text) { m_tamedName = text; }
    public void SetName(string name) { m_tamedName = name; }
    public string GetName() { return m_tamedName; }
    public long GetOwner() { return m_ownerID; }
    public void SetOwner(long id) { m_ownerID = id; }

    public void UnSummon()
    {
        m_unSummonEffect.Create(transform.position, transform.rotation);
        Character.DestroyObject(gameObject);
    }
}
