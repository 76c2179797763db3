/*
 * Status effect on the summoned wolf of an AbilityWolf. It restores the wolf's saved health,
 * regenerates health, keeps its stats in step with the owner's demigod skill and summon modifier,
 * and sets its attack damage. Each attack counts toward DataProperties.HitCount, can level the
 * wolf through Ability.UpdateLevel, can restore owner energy and, for a Fenrir owner, grants
 * demigod skill experience. Damage taken is scaled for bosses and passed to the ability, and
 * stopping or destroying the effect stops the ability.
 */
using NorseDemigods.Abilities;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_Wolf : StatusEffect
    {
        public const float RegenerationInterval = 5f;

        public static int? StatusEffectHash = null;

        public AbilityWolf Ability;

        public float Damage { get; set; }

        public enum BehaviorState
        {
            DEFAULT,
            FLEEING,
            FIGHTING
        }

        private float regenerationTimer = RegenerationInterval;
        private float lastDemigodSkillLevel = -1f;
        private float lastHealthModifier = 1f;
        private bool awake = false;

        public SE_Wolf()
        {
            name = "SE_Wolf";

            if (!StatusEffectHash.HasValue)
            {
                StatusEffectHash = NameHash();
            }
        }

        public override void UpdateStatusEffect(float dt)
        {
            if (!awake)
            {
                // Runs once: saved health is restored only when positive, otherwise the wolf keeps
                // its current health; the AI is then woken.
                if (Ability.DataProperties.Health > 0f)
                {
                    m_character.SetHealth(Ability.DataProperties.Health);
                }

                Ability.WolfMonsterAI.Wakeup();
                awake = true;
            }

            regenerationTimer -= dt;

            // Every 5 seconds the wolf heals by the ability's combat or non-combat amount; fleeing
            // counts as non-combat because only FIGHTING selects the combat value.
            if (regenerationTimer <= 0f)
            {
                // Determine how much health should be regenerated
                float healthRegeneration = GetBehaviorState() == BehaviorState.FIGHTING
                    ? Ability.GetHealthRegenerationInCombatEveryFiveSeconds(m_character)
                    : Ability.GetHealthRegenerationEveryFiveSeconds(m_character);

                if (healthRegeneration > 0f)
                {
                    m_character.Heal(healthRegeneration);
                }

                regenerationTimer += RegenerationInterval;
            }

            // Rescale health if necessary
            float demigodSkillLevel = Ability.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod);
            float summonHealthModifier = Helper.GetSummonHealthModifier(Ability.Owner);

            // Since lastDemigodSkillLevel starts at -1, this runs on the first update. Health is
            // then set to the same fraction of the new max, e.g. at 60% health a max of 250 gives
            // 150.
            if (lastDemigodSkillLevel != demigodSkillLevel || lastHealthModifier != summonHealthModifier)
            {
                float wolfHealthPercentage = m_character.GetHealthPercentage();

                Ability.UpdateProperties();
                m_character.SetHealth(m_character.GetMaxHealth() * wolfHealthPercentage);

                lastHealthModifier = summonHealthModifier;
                lastDemigodSkillLevel = demigodSkillLevel;
            }
        }

        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Incremented before UpdateLevel, so the level check sees the new count.
            Ability.DataProperties.HitCount++;

            // A level-up refreshes the stats and fully heals the wolf, and the frost theme adds an
            // ice hit effect to the birth sound.
            if (Ability.UpdateLevel())
            {
                Ability.UpdateProperties();
                m_character.SetHealth(m_character.GetMaxHealth());

                if (Ability.AbilityProperties.AbilityTheme == AbilityWolf.AbilityTheme.FROST)
                {
                    Helper.SpawnGameObject("fx_DvergerMage_Ice_hit", m_character.GetCenterPoint(), Quaternion.identity);
                }

                Helper.SpawnGameObject("sfx_wolf_birth", m_character.GetCenterPoint(), Quaternion.identity);
            }

            float damageFactor = Ability.GetDamageFactor() * Helper.GetSummonDamageModifier(Ability.Owner);

            // Overwrites slash, and also pierce for Ulv: with Damage 20 and a factor of 1.2, Ulv
            // deals 18 slash and 6 pierce and any other wolf 24 slash. Other damage fields of the
            // hit are untouched.
            if (Ability.AbilityProperties.WolfPrefab == "Ulv")
            {
                hitData.m_damage.m_slash = 0.75f * Damage * damageFactor;
                hitData.m_damage.m_pierce = 0.25f * Damage * damageFactor;
            }
            else
            {
                hitData.m_damage.m_slash = Damage * damageFactor;
            }

            // A chance of 0.25 restores one owner energy on about a quarter of attacks.
            float regenerationChance = Ability.GetRegenerationChance();

            if (regenerationChance > 0f)
            {
                float randomValue = UnityEngine.Random.Range(0f, 1f);

                if (randomValue <= regenerationChance)
                {
                    Ability.Demigod.DemigodStatusEffect.AddEnergy(1);
                }
            }

            // Fenrir's experience is the final hit damage times its per-point rate times its
            // wolf-hit multiplier.
            if (Ability.Demigod is DemigodFenrir)
            {
                float skillDemigodExperience = hitData.GetTotalBlockableDamage() * ((DemigodFenrir)Ability.Demigod).GetSkillDemigodExperiencePerInflictedDamagePoint() * ((DemigodFenrir)Ability.Demigod).GetWolfHitExperienceMultiplier();

                if (skillDemigodExperience > 0f)
                {
                    Ability.Demigod.DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, skillDemigodExperience);
                }
            }

            base.ModifyAttack(skill, ref hitData);
        }

        public override void OnDamaged(HitData hit, Character attacker)
        {
            // Boss damage is scaled first, so OnWolfHarmed receives the reduced hit.
            if (Configs.FollowerDamageFromBossModifier.Value != 100 && attacker != null && attacker.IsBoss())
            {
                hit.ApplyModifier(Configs.FollowerDamageFromBossModifier.Value / 100f);
            }

            Ability.OnWolfHarmed(attacker, hit);

            base.OnDamaged(hit, attacker);
        }

        public override void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
        {
            // Only the Wolf and Ulv prefabs get overrides; Ulv resists fire and frost but is weak
            // to poison.
            switch (Ability.AbilityProperties.WolfPrefab)
            {
                case "Wolf":
                    modifiers.m_frost = HitData.DamageModifier.Resistant;
                    break;
                case "Ulv":
                    modifiers.m_fire = HitData.DamageModifier.Resistant;
                    modifiers.m_frost = HitData.DamageModifier.Resistant;
                    modifiers.m_poison = HitData.DamageModifier.Weak;
                    break;
            }

            base.ModifyDamageMods(ref modifiers);
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            // The same ten-times catch-up beyond 35 units as SE_Minion, but always on for the
            // wolf.
            if (Vector3.Distance(Ability.Owner.transform.position, m_character.transform.position) >= SE_Minion.DistanceToCatchUp)
            {
                speed *= 10f;
            }

            base.ModifySpeed(baseSpeed, ref speed, character, dir);
        }

        /// <summary>
        /// Stop and OnDestroy both call Ability.Stop(false), so the ability ends however the effect
        /// goes away.
        /// </summary>
        public override void Stop()
        {
            Ability.Stop(false);
            base.Stop();
        }

        public override void OnDestroy()
        {
            Ability.Stop(false);
            base.OnDestroy();
        }

        /// <summary>
        /// Fleeing takes precedence: within 2.5 seconds of the AI's last flee the wolf counts as
        /// fleeing even when it has a target.
        /// </summary>
        public BehaviorState GetBehaviorState()
        {
            if (Time.time - Ability.WolfMonsterAI.m_lastFlee < 2.5f)
            {
                return BehaviorState.FLEEING;
            }

            if (Ability.WolfMonsterAI.HaveTarget())
            {
                return BehaviorState.FIGHTING;
            }

            return BehaviorState.DEFAULT;
        }
    }
}
