/*
 * Casts a burning patch on the ground. Execute spawns a fire area prefab at the player and sets
 * its owner, lifetime and fire damage. When abilities are infused, it also arms a delayed
 * explosion at the cast point. Update drives that explosion through two countdowns, charging then
 * detonation, and applies self effects at intervals while the fire area exists. While the player
 * stands inside the area, the self effects cleanse poison and frost when infused and pass the fire
 * damage to the cold blood attribute as healing.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityBurningGround : DemigodAbility
    {
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityDuration;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        /// <summary>
        /// Seconds from the cast to the charging flash, followed by ExplosionTime seconds until
        /// detonation, so an infused cast explodes about 4.8 seconds after casting.
        /// </summary>
        private const float ChargingDelay = 1.0f;
        private const float ExplosionTime = 3.8f;
        private static ConfigEntry<float> InfusedDamagePerLevel;
        private static ConfigEntry<int> InfusedDamageRadius;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 30,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityDuration = config.Bind(category, Configs.GenerateConfigKey("AbilityDuration", "seconds"), 6,
                new ConfigDescription("Duration, in seconds, the ground will burn for.",
                    new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 2,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            // Together with DamagePerLevel this gives fire per second. At skill level 50 the
            // defaults yield 2 + 0.48 × 50 = 26 before the damage modifier.
            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage", " /s"), 2.0f,
                new ConfigDescription("Fire damage at demigod skill level zero.",
                new AcceptableValueRange<float>(0.0f, 500.0f), Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel", " /s"), 0.480f,
                new ConfigDescription("Additional fire damage per demigod skill level.",
                    new AcceptableValueRange<float>(0.0f, 10.0f), Configs.IsAdminOnlyAndAdvanced));

            // At skill level 50 the default gives 62.5 explosion damage, which Update splits into
            // 50 blunt and 12.5 fire.
            InfusedDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("InfusedDamagePerLevel"), 1.25f,
                new ConfigDescription("Initial blunt and fire damage per demigod skill level. Only applicable once the ability has been infused.",
                new AcceptableValueRange<float>(0.0f, 10.0f), Configs.IsAdminOnlyAndAdvanced));

            InfusedDamageRadius = config.Bind(category, Configs.GenerateConfigKey("InfusedDamageRadius"), 9,
                new ConfigDescription("Determines the area of effect in which nearby enemies will be damaged. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        }

        private Vector3 explosionPoint;

        /// <summary>
        /// A value of -1, or any value that is not positive, means the countdown is idle, because
        /// Update only advances timers that are above zero.
        /// </summary>
        private float chargingTimer = -1;
        private float explosionTimer = -1;

        /// <summary>
        /// Unity's overloaded null check treats a destroyed component as null, so the self-effect
        /// loop in Update stops once this object is gone.
        /// </summary>
        public Aoe AoeDamage;
        private float selfEffectsTimer = -1;

        public AbilityBurningGround(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityBurningGround(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            // Icon, cooldown and energy cost are set when the ability is built, so cooldown and
            // cost follow the config values at that moment.
            Icon = Resources.IconAbilityBurningGround;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), new object[]
            {
                AbilityDuration.Value,
                BaseDamage.Value * Helper.GetDamageModifier(Owner),
                DamagePerLevel.Value * Helper.GetDamageModifier(Owner)
            });
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), new object[]
            {
                InfusedDamagePerLevel.Value * Helper.GetDamageModifier(Owner)
            });
        }

        public override string GetStatusTooltip()
        {
            // Shows the current fire damage and the explosion damage, both rounded, or 0 for the
            // explosion when abilities are not infused.
            return Helper.SafeFormat(base.GetStatusTooltip(), new object[]
            {
                GetDamage().ToString("0"),
                Helper.AreAbilitiesInfused(Owner) ? GetInfusedDamage().ToString("0") : "0"
            });
        }

        public override void Update(float dt)
        {
            // The explosion is a two-step chain. When charging ends, it plays a flash and a sound,
            // then starts explosionTimer, which the next block already counts down in the same
            // frame.
            if (chargingTimer > 0)
            {
                chargingTimer -= dt;

                if (chargingTimer <= 0)
                {
                    var fxGameObject = Helper.SpawnGameObject(Resources.FxFireExplosion, explosionPoint, Quaternion.identity);
                    Helper.DestroyFx(fxGameObject, false, false);
                    Helper.PlaySoundEffect(Resources.SfxCharging1, explosionPoint);

                    explosionTimer = ExplosionTime;
                }
            }

            if (explosionTimer > 0)
            {
                explosionTimer -= dt;

                if (explosionTimer <= 0)
                {
                    // The hit is 80% blunt and 20% fire of the infused damage. It is only reached
                    // on infused casts, because only those start chargingTimer.
                    HitData hit = new HitData();
                    hit.SetAttacker(Owner);
                    hit.m_point = explosionPoint;
                    hit.m_damage.m_blunt = GetInfusedDamage() * 0.8f;
                    hit.m_damage.m_fire = GetInfusedDamage() * 0.2f;

                    Helper.DoAreaDamage(hit, InfusedDamageRadius.Value, true, false, true, false);

                    Helper.PlaySoundEffect(Resources.SfxExplosion, explosionPoint);
                    // Louder than the noise of 40 made by the cast itself.
                    Owner.AddNoise(100);
                }
            }

            if (AoeDamage != null)
            {
                // Self effects repeat at the area's own hit interval. Execute sets the timer to
                // zero so the first one lands on the next update.
                selfEffectsTimer -= dt;
                if (selfEffectsTimer <= 0)
                {
                    selfEffectsTimer = AoeDamage.m_hitInterval;
                    ApplySelfEffects();
                }
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, false, false))
                return false;

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Only one fire area exists per ability: a recast destroys the previous one before
            // spawning a new one.
            if (AoeDamage != null)
                Helper.DestroyGameObject(AoeDamage.gameObject);

            var gameObject = Helper.SpawnGameObject("DvergerStaffFire_clusterbomb_aoe", Owner.transform.position, Quaternion.identity);
            gameObject.transform.position += new Vector3(0, 1, 0);

            AoeDamage = gameObject.GetComponent<Aoe>();
            AoeDamage.m_owner = Owner;
            // Repeated hits on the same target are allowed and the owner is excluded, so the
            // caster is never burned by this area. The fire damage is fixed at cast time and does
            // not follow later skill gains.
            AoeDamage.m_hitSame = true;
            AoeDamage.m_hitOwner = false;
            AoeDamage.m_hitFriendly = true;
            AoeDamage.m_ttl = AbilityDuration.Value;
            AoeDamage.m_damage.m_fire = GetDamage();

            selfEffectsTimer = 0.0f;

            var fxGameObject = Helper.SpawnGameObject(Resources.FxBurningGround, Owner.transform.position, Quaternion.identity);
            Helper.DestroyFx(fxGameObject, false, false);

            Helper.SpawnGameObject("sfx_dverger_fireball_rain_start", Owner.transform.position, Quaternion.identity);

            if (Helper.AreAbilitiesInfused(Owner))
            {
                // The explosion point is stored at cast time, so it stays where the player was
                // even if they move away.
                explosionPoint = Owner.GetCenterPoint() + Vector3.up * 0.5f;
                chargingTimer = ChargingDelay;
            }

            Owner.AddNoise(40);
            base.Execute();
        }

        private void ApplySelfEffects()
        {
            Vector3 point = AoeDamage.transform.position;
            // Self effects apply only while the player is alive and the nearest point of their
            // collider lies within the area's radius of its centre.
            if (Owner.IsDead() || Vector3.Distance(Owner.m_collider.ClosestPoint(point), point) > AoeDamage.m_radius)
            {
                return;
            }

            if (Helper.AreAbilitiesInfused(Owner))
            {
                if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison))
                    Owner.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectPoison, false);

                if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectFrost))
                    Owner.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectFrost, false);
            }

            // Applies fire damage as health to the player
            if (AoeDamage.m_damage.m_fire > 0 && Helper.TryGetDemigodAttribute<AttributeColdBlood>(Owner, out var coldBloodAttribute))
                coldBloodAttribute.HealFromFireDamage(AoeDamage.m_damage.m_fire);
        }

        public float GetDamage(float skillLevel)
        {
            // For example, a base of 2, 0.48 per level and skill level 25 give 14 before the
            // modifier.
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetInfusedDamage(float skillLevel)
        {
            // There is no base term, so at skill level 0 the explosion deals nothing.
            return InfusedDamagePerLevel.Value * skillLevel * Helper.GetDamageModifier(Owner);
        }

        public float GetInfusedDamage()
        {
            return GetInfusedDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
