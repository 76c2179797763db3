/*
 * Lays a burning patch at the caster's feet that deals fire damage over time. When the owner's
 * abilities are infused, it also sets off a delayed explosion. Execute configures an Aoe taken
 * from a spawned prefab. If infused, it stores explosionPoint and starts chargingTimer. Update
 * counts chargingTimer down, plays the charge effect, hands over to explosionTimer, and on expiry
 * applies blunt and fire area damage. The patch is allowed to hit its owner, so OnTakingDamage
 * cancels the owner's own pure-fire hits. The static config entries are bound in SetupConfigs and
 * must exist before the player constructor reads their values.
 */
using NorseDemigods.Attributes;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityBurningGround : DemigodAbility
    {
        // Configuration variables

        const float ChargingDelay = 1.0f;
        /// <summary>
        /// Seconds from the end of charging to the blast, so an infused cast detonates
        /// ChargingDelay + ExplosionTime = 4.8 seconds after Execute.
        /// </summary>
        const float ExplosionTime = 3.8f;

        /// <summary>
        /// Static entries are shared by every instance of this ability. They stay null until
        /// SetupConfigs binds them.
        /// </summary>
        private static BepInEx.Configuration.ConfigEntry<int> AbilityCooldown;
        private static BepInEx.Configuration.ConfigEntry<int> AbilityDuration;
        private static BepInEx.Configuration.ConfigEntry<int> AbilityEnergyCost;
        private static BepInEx.Configuration.ConfigEntry<float> BaseDamage;
        private static BepInEx.Configuration.ConfigEntry<float> DamagePerLevel;

        // Infused Config variables

        private static BepInEx.Configuration.ConfigEntry<float> InfusedDamagePerLevel;
        private static BepInEx.Configuration.ConfigEntry<int> InfusedDamageRadius;

        // Local variables

        private float chargingTimer = -1.0f;
        /// <summary>
        /// Both timers treat values at or below zero as idle. Update only decrements a timer while
        /// it is positive, which is why they start at -1.
        /// </summary>
        private float explosionTimer = -1.0f;
        /// <summary>
        /// Captured at cast time, so the blast happens where the ability was used even if the owner
        /// moves during the 4.8 second delay.
        /// </summary>
        private Vector3 explosionPoint;
        /// <summary>
        /// Holds the Aoe of the most recently spawned patch. Each cast overwrites it.
        /// </summary>
        public Aoe AoeDamage;

        // Configuration Setup

        private static void SetupConfigs(BepInEx.Configuration.ConfigFile config, string category)
        {
            // The player constructor copies this value into Cooldown. Allowed range is 0 to 600
            // seconds.
            AbilityCooldown = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(AbilityCooldown), "seconds"),
                30,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the time, in seconds, that the player must wait before using the ability again.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 600),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            // Applied as the Aoe's m_ttl in Execute, so each cast reads the value current at that
            // moment.
            AbilityDuration = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(AbilityDuration), "seconds"),
                6,
                new BepInEx.Configuration.ConfigDescription(
                    "Duration, in seconds, the ground will burn for.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(1, 300),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            AbilityEnergyCost = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(AbilityEnergyCost)),
                2,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the amount of energy required and consumed in order to cast the ability.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 20),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            // Combined in GetDamage as BaseDamage + DamagePerLevel × level. At level 50 with the
            // defaults that is 2 + 0.48 × 50 = 26 per second, before the damage modifier.
            BaseDamage = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(BaseDamage), " /s"),
                2f,
                new BepInEx.Configuration.ConfigDescription(
                    "Fire damage at demigod skill level zero.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 500f),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            DamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(DamagePerLevel), " /s"),
                0.48f,
                new BepInEx.Configuration.ConfigDescription(
                    "Additional fire damage per demigod skill level.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            // Has no base term, so at skill level 0 the explosion deals nothing. At level 40, 1.25
            // × 40 = 50, which Update splits into 40 blunt and 10 fire.
            InfusedDamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(InfusedDamagePerLevel)),
                1.25f,
                new BepInEx.Configuration.ConfigDescription(
                    "Initial blunt and fire damage per demigod skill level. Only applicable once the ability has been infused.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            InfusedDamageRadius = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(InfusedDamageRadius)),
                9,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the area of effect in which nearby enemies will be damaged. Only applicable once the ability has been infused.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(1, 10),
                    Configs.IsAdminOnlyAndAdvanced)
                );
        }

        /// <summary>
        /// Sets no icon, cooldown or energy cost; only the player overload assigns those.
        /// </summary>
        public AbilityBurningGround(AbilityParametersStruct abilityInfo)
            : base(abilityInfo)
        {
        }

        /// <summary>
        /// Reads the bound config values, so SetupConfigs must already have run or the .Value
        /// accesses fail on null entries.
        /// </summary>
        public AbilityBurningGround(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            this.Icon = Resources.IconAbilityBurningGround;
            this.Cooldown = AbilityCooldown.Value;
            this.EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            // Format arguments are the duration, then base and per-level damage, both scaled by
            // the owner's damage modifier.
            return Helper.SafeFormat(
                base.GetTooltip(),
                AbilityDuration.Value,
                BaseDamage.Value * Helper.GetDamageModifier(this.Owner),
                DamagePerLevel.Value * Helper.GetDamageModifier(this.Owner));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(
                base.GetInfusedTooltip(),
                InfusedDamagePerLevel.Value * Helper.GetDamageModifier(this.Owner));
        }

        public override string GetStatusTooltip()
        {
            // Shows current damage rounded to whole numbers. The infused slot reads "0" unless
            // abilities are infused.
            return Helper.SafeFormat(
            base.GetStatusTooltip(),
            this.GetDamage().ToString("0"),
            Helper.AreAbilitiesInfused(this.Owner) ? this.GetInfusedDamage().ToString("0") : "0");
        }

        public override void Update(float dt)
        {
            // Charging phase. When it crosses zero it starts the explosion phase, chaining the two
            // timers.
            if (this.chargingTimer > 0.0f)
            {
                this.chargingTimer -= dt;

                if (this.chargingTimer <= 0.0f)
                {
                    // Initial explosion
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxFireExplosion, this.explosionPoint, Quaternion.identity));
                    Helper.PlaySoundEffect(Resources.SfxCharging1, this.explosionPoint);

                    // Any overshoot below zero from the charging timer is not carried into this
                    // timer.
                    this.explosionTimer = ExplosionTime;
                }
            }

            if (this.explosionTimer > 0.0f)
            {
                this.explosionTimer -= dt;

                if (this.explosionTimer <= 0.0f)
                {
                    // Built fresh for each blast. GetInfusedDamage is evaluated at detonation
                    // time, so skill gained during the delay counts.
                    HitData hitData = new HitData();
                    hitData.SetAttacker(this.Owner);
                    hitData.m_point = this.explosionPoint;
                    hitData.m_damage.m_blunt = this.GetInfusedDamage() * 0.8f;
                    hitData.m_damage.m_fire = this.GetInfusedDamage() * 0.2f;
                    // Radius comes from InfusedDamageRadius, which ranges from 1 to 10 with a
                    // default of 9.
                    Helper.DoAreaDamage(hitData, InfusedDamageRadius.Value, hitSame: true, centerAtOwner: false, ignoreLevel: true);

                    Helper.PlaySoundEffect(Resources.SfxExplosion, this.explosionPoint);
                    // The blast adds 100 noise, compared with 40 for the cast itself.
                    this.Owner.AddNoise(100f);
                }
            }

            // The base update runs after both timers have been processed for this frame.
            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(this.Owner, true, false, false))
            {
                return false;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Spawns the prefab by name at the owner's position, then raises it by one unit on the
            // y axis.
            GameObject aoe = Helper.SpawnGameObject("DvergerStaffFire_clusterbomb_aoe", this.Owner.transform.position, Quaternion.identity);
            aoe.transform.position += new Vector3(0f, 1f, 0f);

            this.AoeDamage = aoe.GetComponent<Aoe>();
            this.AoeDamage.m_owner = this.Owner;
            // hitOwner and hitFriendly are true, so the patch also burns the caster and allies.
            // OnTakingDamage cancels the caster's share.
            this.AoeDamage.m_hitSame = true;
            this.AoeDamage.m_hitOwner = true;
            this.AoeDamage.m_hitFriendly = true;
            // Duration and fire damage are fixed at cast time. Skill gained later does not change
            // a patch that is already burning.
            this.AoeDamage.m_ttl = AbilityDuration.Value;
            this.AoeDamage.m_damage.m_fire = this.GetDamage();

            Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxBurningGround, this.Owner.transform.position, Quaternion.identity));
            Helper.SpawnGameObject("sfx_dverger_fireball_rain_start", this.Owner.transform.position, Quaternion.identity);

            if (Helper.AreAbilitiesInfused(this.Owner))
            {
                // Recasting while charging restarts the charge. Recasting during the explosion
                // phase moves explosionPoint, so the pending blast goes off at the new spot.
                explosionPoint = this.Owner.GetCenterPoint() + Vector3.up * 0.5f;
                chargingTimer = ChargingDelay;
            }

            this.Owner.AddNoise(40f);
            base.Execute();
        }

        public override void OnTakingDamage(HitData hit)
        {
            // Matches only hits from the owner that are made up entirely of fire. A mixed hit such
            // as the 80/20 blunt and fire explosion fails the equality test and passes through.
            if (hit.GetAttacker() == this.Owner && hit.m_damage.GetTotalDamage() == hit.m_damage.m_fire)
            {
                if (Helper.AreAbilitiesInfused(this.Owner))
                {
                    // Infused owners also lose poison and frost effects whenever their own fire
                    // touches them.
                    if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison))
                    {
                        this.Owner.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectPoison);
                    }

                    if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectFrost))
                    {
                        this.Owner.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectFrost);
                    }
                }

                // Zeroes the hit before base.OnTakingDamage sees it.
                hit.m_damage.m_damage = 0;
                hit.m_damage.m_fire = 0;
            }

            base.OnTakingDamage(hit);
        }

        public float GetDamage(float skillLevel)
        {
            // Worked example: level 10 gives (2 + 0.48 × 10) × modifier = 6.8 × modifier.
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(this.Owner);
        }

        public float GetDamage()
        {
            return this.GetDamage(this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetInfusedDamage(float skillLevel)
        {
            // Scales linearly from zero with skill level, then multiplies by the damage modifier.
            return InfusedDamagePerLevel.Value * skillLevel * Helper.GetDamageModifier(this.Owner);
        }

        public float GetInfusedDamage()
        {
            return this.GetInfusedDamage(this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
