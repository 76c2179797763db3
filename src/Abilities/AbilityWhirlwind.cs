/*
 * Execute arms a 0.4 second timer, and Update counts it down and calls Explode when it crosses
 * zero. Explode plays effects and applies area damage around the owner through
 * Helper.DoAreaDamage. ModifyWeaponSharedData switches the weapon's secondary attack to the
 * atgeir_secondary animation with no damage multiplier or stamina cost, leaving the damage to
 * Explode. Damage follows the equipped weapon's blockable damage, split evenly into blunt and
 * slash, with lightning added only when abilities are infused. Settings are static and bound by
 * SetupConfigs, which must run before the player constructor or any tooltip reads them.
 */
using BepInEx.Configuration;
using UnityEngine;
using static HitData;

namespace NorseDemigods.Abilities
{
    public class AbilityWhirlwind : DemigodAbility
    {
        /// <summary>
        /// Used for every weapon type, unlike the cleave's per-skill choice.
        /// </summary>
        private const string SecondaryAttackAnimTrigger = "atgeir_secondary";
        public const float DamageDelay = 0.4f;

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> DamageAoeRadius;
        private static ConfigEntry<int> DamageModifier;
        private static ConfigEntry<int> PushForce;
        private static ConfigEntry<float> InfusedDamagePerLevel;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityCooldown), "seconds"), 10, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityEnergyCost)), 1, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            // Radius in whole units, from 1 to 10 with a default of 4, passed straight to
            // DoAreaDamage.
            DamageAoeRadius = config.Bind(category, Configs.GenerateConfigKey(nameof(DamageAoeRadius)), 4, new ConfigDescription("Determines the area radius within which nearby enemies will be staggered.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
            DamageModifier = config.Bind(category, Configs.GenerateConfigKey(nameof(DamageModifier), "%"), 100, new ConfigDescription("Determines the damage that the player will inflict, relative to the damage inflicted with the equipped weapon.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            PushForce = config.Bind(category, Configs.GenerateConfigKey(nameof(PushForce)), 150, new ConfigDescription("Determines the push force applied to affected enemies.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            InfusedDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(InfusedDamagePerLevel)), 0.5f, new ConfigDescription("Additional lightning damage per demigod skill level inflicted on enemies. Only applicable once the ability has been infused.", new AcceptableValueRange<float>(0f, 10f), Configs.SetOrder(-1, true, true)));
        }

        /// <summary>
        /// Seconds until Explode; -1 means idle, and any value at or below zero leaves Update
        /// inactive.
        /// </summary>
        private float delayTimer = -1f;

        /// <summary>
        /// Leaves Icon, Cooldown and EnergyCost unset; only the player constructor fills them.
        /// </summary>
        public AbilityWhirlwind(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        public AbilityWhirlwind(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityWhirlwind;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            // Fills the template with the damage percent scaled by the global damage modifier.
            return Helper.SafeFormat(base.GetTooltip(), (DamageModifier.Value * Helper.GetDamageModifier()));
        }
        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), (InfusedDamagePerLevel.Value * Helper.GetDamageModifier(Owner)));
        }
        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), (GetDamage() + GetInfusedDamage()).ToString("0"));
        }

        public override void Update(float dt)
        {
            // Decrements only while a blast is pending, so Explode runs once per armed timer.
            if (delayTimer > 0)
            {
                delayTimer -= dt;
                if (delayTimer <= 0f) {
                    Explode();
                }
            }
            base.Update(dt);
        }
        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, false, false) || Owner.IsSitting()) return false;
            return base.CanExecute(showMessage);
        }
        public override void Execute()
        {
            // Executing again during the delay restarts the countdown rather than queuing a second
            // blast.
            delayTimer = DamageDelay;
            base.Execute();
        }
        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // A secondary attack with a projectile is replaced by a clone of the primary attack
            // before editing; otherwise the existing secondary attack object is edited in place.
            if (modifiedData.m_secondaryAttack.m_attackProjectile != null)
            {
                modifiedData.m_secondaryAttack = modifiedData.m_attack.Clone();
            }
            modifiedData.m_secondaryAttack.m_attackAnimation = SecondaryAttackAnimTrigger;
            // A zero multiplier and zero stamina make the swing itself deal no damage and cost
            // nothing; the blast in Explode deals the damage.
            modifiedData.m_secondaryAttack.m_damageMultiplier = 0f;
            modifiedData.m_secondaryAttack.m_attackStamina = 0f;
        }

        private void Explode()
        {
            Helper.PlaySoundEffect(Resources.SfxWaveExplosion, Owner.transform);
            Helper.PlaySoundEffect(Resources.SfxWhirlwind, Owner.transform);
            Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxWindWhirlwind, Owner.GetCenterPoint(), Owner.transform.rotation), false, false);
            GameCamera.instance.AddShake(Owner.transform.position, 25f, 1.25f, false);

            // generate the attack
            HitData hitData = new HitData();
            float damage = GetDamage();
            float infusedDamage = GetInfusedDamage();
            // Total weapon damage is split evenly, e.g. 60 becomes 30 blunt and 30 slash.
            hitData.m_damage.m_blunt = (damage / 2);
            hitData.m_damage.m_slash = (damage / 2);
            hitData.m_damage.m_lightning = infusedDamage;
            // The blast is centered on the owner, so DoAreaDamage measures DamageAoeRadius from
            // there.
            hitData.m_point = Owner.GetCenterPoint();
            hitData.m_pushForce = PushForce.Value;
            hitData.SetAttacker(Owner);
            // Resource protection is checked around the same point; when it applies, the area
            // damage is told not to hit resources.
            bool cannotAffectResources = Helper.PreventSpecialDamageToResources(Owner, hitData.m_point, 10f, 6f);
            Helper.DoAreaDamage(hitData, DamageAoeRadius.Value, true, !cannotAffectResources, true, false, null, null);

            // make some noise
            Owner.AddNoise(60f);
        }

        #region accessors
        /// <summary>
        /// Unlike the cleave, the unarmed weapon is not special-cased; e.g. 50 blockable damage at
        /// 100 percent with a modifier of 1 gives 50.
        /// </summary>
        public float GetDamage() { return Owner.GetCurrentWeapon().GetDamage().GetTotalBlockableDamage() * (DamageModifier.Value / 100f) * Helper.GetDamageModifier(); }
        public float GetInfusedDamage(float skillLevel) { return (InfusedDamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner); }
        /// <summary>
        /// Returns 0 without infusion; otherwise 0.5 per level at level 30 gives 15 before the
        /// owner's damage modifier.
        /// </summary>
        public float GetInfusedDamage()
        {
            if (!Helper.AreAbilitiesInfused(Owner)) return 0f;
            return GetInfusedDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
        #endregion
    }
}
