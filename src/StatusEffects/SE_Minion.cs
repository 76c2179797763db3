/*
 * Status effect on a summoned creature that manages its health, lifetime, distance to its owner
 * and attack damage. UpdateStatusEffect applies the configured max health on the first update and
 * rescales health when the owner's summon health modifier changes. It also unsummons or teleports
 * the creature by distance, ends it after Duration, and regenerates health once per second.
 * ModifyAttack replaces the hit's damage with the configured Damages, scales it, grants demigod
 * skill experience for some demigods, and may restore owner energy. Ability and the public
 * settings must be set before the first update.
 */
using NorseDemigods.Demigods;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_Minion : StatusEffect
    {
        /// <summary>
        /// Distances from the owner in units: teleport target 30, speed boost from 35, teleport
        /// from 50, removal from 55. The checks depend on this increasing order.
        /// </summary>
        public const float ResummonDistance = 30f;
        public const float DistanceToCatchUp = ResummonDistance + 5f;
        public const float DistanceToResummon = ResummonDistance + 20f;
        public const float DistanceToUnsummon = ResummonDistance + 25f;

        /// <summary>
        /// The first instance computes the hash, and all instances share it.
        /// </summary>
        public static int? StatusEffectHash = null;

        public DemigodAbility Ability;

        public List<Damage> Damages { get; set; }
        public float MaxHealth { get; set; }
        public float Duration { get; set; }
        public float EnergyRegenerationChance { get; set; }
        public float HealthRegenerationFractionPerSecond { get; set; }

        /// <summary>
        /// Both distance behaviours are off by default, while the catch-up speed boost is on.
        /// </summary>
        public bool ResummonIfTooFar { get; set; } = false;
        public bool UnsummonIfTooFar { get; set; } = false;
        public bool AvoidTreeDamage { get; set; } = false;
        public bool IncreaseSpeedWhenFar { get; set; } = true;

        private float lifeTime = 0f;
        private float regenerationTimer = 1f;
        /// <summary>
        /// Max health after the first-update setup and before any summon modifier; rescaling always
        /// multiplies this value, so modifiers never compound.
        /// </summary>
        private float baseMaxHealth = 0f;
        private float healthModifier = 1f;
        private bool awake = false;

        public SE_Minion()
        {
            name = "SE_Minion";

            if (!StatusEffectHash.HasValue)
            {
                StatusEffectHash = NameHash();
            }
        }

        public override void UpdateStatusEffect(float dt)
        {
            // Runs once: a positive MaxHealth replaces the creature's max health and fills it,
            // while 0 keeps its current max health.
            if (!awake)
            {
                if (MaxHealth > 0f)
                {
                    m_character.SetMaxHealth(MaxHealth);
                    m_character.SetHealth(MaxHealth);
                }

                baseMaxHealth = m_character.GetMaxHealth();
                awake = true;
            }

            float newHealthModifier = Helper.GetSummonHealthModifier(Ability.Owner);

            // Rescaling keeps the health fraction: with a base of 200 at 50% health, a modifier
            // change from 1 to 1.5 gives max 300 and health 150.
            if (healthModifier != newHealthModifier)
            {
                float healthPercentage = m_character.GetHealthPercentage();

                m_character.SetMaxHealth(baseMaxHealth * newHealthModifier);
                m_character.SetHealth(m_character.GetMaxHealth() * healthPercentage);

                healthModifier = newHealthModifier;
            }

            if (UnsummonIfTooFar || ResummonIfTooFar)
            {
                float distanceToFollower = Vector3.Distance(m_character.transform.position, Ability.Owner.transform.position);

                // Removal is checked first, so with both flags set a creature 55 or more units
                // away is destroyed rather than teleported.
                if (UnsummonIfTooFar && distanceToFollower >= DistanceToUnsummon)
                {
                    DestroyCreature(m_character);
                    return;
                }
                else if (ResummonIfTooFar && distanceToFollower >= DistanceToResummon && Helper.GetSpawnPoint(Ability.Owner.transform.position, -Ability.Owner.GetLookDir(), ResummonDistance, 0.5f, float.MaxValue, out Vector3 teleportLocation) == true)
                {
                    // The spawn point is sought 30 units behind the owner's look direction, and
                    // the update carries on if none is found. The teleport RPC is sent to every
                    // peer.
                    Ability.Owner.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-TeleportCharacter", m_character.GetZDOID(), teleportLocation);
                    return;
                }
            }

            // A Duration of 0 or less means no time limit; lifeTime grows only while this branch
            // runs.
            if (Duration > 0f)
            {
                lifeTime += dt;

                if (lifeTime >= Duration)
                {
                    DestroyCreature(m_character);
                    return;
                }
            }

            if (HealthRegenerationFractionPerSecond > 0f)
            {
                regenerationTimer -= dt;

                if (regenerationTimer <= 0f)
                {
                    // Once per second: with max health 300, a fraction of 0.02 and a healing
                    // modifier of 1, the creature heals 6 points.
                    float regenerationAmount = m_character.GetMaxHealth() * HealthRegenerationFractionPerSecond * Helper.GetHealingModifier();

                    if (regenerationAmount > 0f)
                    {
                        m_character.Heal(regenerationAmount, true);
                    }

                    regenerationTimer += 1f;
                }
            }
        }

        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            if (Damages != null)
            {
                // Zeroing first makes Damages a full replacement: types not listed stay at 0, and
                // when a type appears twice the later entry wins. Without Damages the creature's
                // own hit damage is kept and only scaled below.
                hitData.ApplyModifier(0);

                foreach (Damage damage in Damages)
                {
                    switch (damage.DamageType)
                    {
                        case Damage.DamageTypeEnum.BLUNT:
                            hitData.m_damage.m_blunt = damage.DamageAmount;
                            break;

                        case Damage.DamageTypeEnum.PIERCE:
                            hitData.m_damage.m_pierce = damage.DamageAmount;
                            break;

                        case Damage.DamageTypeEnum.SLASH:
                            hitData.m_damage.m_slash = damage.DamageAmount;
                            break;

                        case Damage.DamageTypeEnum.FIRE:
                            hitData.m_damage.m_fire = damage.DamageAmount;
                            break;

                        case Damage.DamageTypeEnum.FROST:
                            hitData.m_damage.m_frost = damage.DamageAmount;
                            break;

                        case Damage.DamageTypeEnum.POISON:
                            hitData.m_damage.m_poison = damage.DamageAmount;
                            break;

                        case Damage.DamageTypeEnum.SPIRIT:
                            hitData.m_damage.m_spirit = damage.DamageAmount;
                            break;
                    }
                }
            }

            // The owner's summon damage modifier applies in both cases and before experience is
            // computed, so experience follows the scaled damage.
            hitData.ApplyModifier(Helper.GetSummonDamageModifier(Ability.Owner));

            // Hel earns experience from all blockable damage and Surtr only from fire damage;
            // other demigods earn none here.
            if (Ability.Demigod is DemigodHel)
            {
                float skillDemigodExperience = hitData.m_damage.GetTotalBlockableDamage() * ((DemigodHel)Ability.Demigod).GetSkillDemigodExperiencePerMinionDamagePoint();

                if (skillDemigodExperience > 0f)
                {
                    Ability.Demigod.DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, skillDemigodExperience);
                }
            }

            else if (Ability.Demigod is DemigodSurtr)
            {
                float skillDemigodExperience = hitData.m_damage.m_fire * ((DemigodSurtr)Ability.Demigod).GetSkillDemigodExperiencePerFireDamagePoint();

                if (skillDemigodExperience > 0f)
                {
                    Ability.Demigod.DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, skillDemigodExperience);
                }
            }

            if (EnergyRegenerationChance > 0f)
            {
                // A chance of 0.1 grants one energy on about one attack in ten.
                float randomValue = UnityEngine.Random.Range(0f, 1f);

                if (randomValue <= EnergyRegenerationChance)
                {
                    Ability.Demigod.DemigodStatusEffect.AddEnergy(1);
                }
            }

            base.ModifyAttack(skill, ref hitData);
        }

        public override void OnDamaged(HitData hit, Character attacker)
        {
            // Tree hits are reduced to nothing.
            if (AvoidTreeDamage && hit.m_hitType == HitData.HitType.Tree)
            {
                hit.ApplyModifier(0f);
            }
            // A config of 50 multiplies boss damage by 0.5; a value of 100 skips the call.
            if (Configs.FollowerDamageFromBossModifier.Value != 100 && attacker != null && attacker.IsBoss())
            {
                hit.ApplyModifier(Configs.FollowerDamageFromBossModifier.Value / 100f);
            }

            base.OnDamaged(hit, attacker);
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            // Beyond 35 units from the owner the creature moves ten times faster so it can catch
            // up.
            if (IncreaseSpeedWhenFar && Vector3.Distance(Ability.Owner.transform.position, m_character.transform.position) >= DistanceToCatchUp)
            {
                speed *= 10f;
            }

            base.ModifySpeed(baseSpeed, ref speed, character, dir);
        }

        /// <summary>
        /// Kills a character by dealing ten times its current health as generic damage through its
        /// own Damage method. It can then clear the character's death effects and destroy its game
        /// object. A null character or a missing game object is ignored.
        /// </summary>
        public static void DestroyCreature(Character character, bool destroyGameObject = false, bool ignoreDeathEffects = false)
        {
            if (character != null && character.gameObject != null)
            {
                HitData hitData = new HitData();
                hitData.m_damage.m_damage = character.GetHealth() * 10f;
                hitData.m_point = character.GetCenterPoint();
                hitData.m_hitType = HitData.HitType.Undefined;
                character.Damage(hitData);

                if (ignoreDeathEffects)
                {
                    character.m_deathEffects.m_effectPrefabs = new EffectList.EffectData[0];
                }

                if (destroyGameObject)
                {
                    Helper.DestroyGameObject(character.gameObject);
                }
            }
        }

        /// <summary>
        /// One damage type and amount; ModifyAttack writes DamageAmount into the matching HitData
        /// field and overwrites the value there instead of adding to it.
        /// </summary>
        public class Damage
        {
            public enum DamageTypeEnum
            {
                BLUNT,
                PIERCE,
                SLASH,
                FIRE,
                FROST,
                POISON,
                SPIRIT
            }

            public DamageTypeEnum DamageType { get; set; }
            public float DamageAmount { get; set; }

            public Damage(DamageTypeEnum damageType, float damageAmount)
            {
                DamageType = damageType;
                DamageAmount = damageAmount;
            }
        }
    }
}
