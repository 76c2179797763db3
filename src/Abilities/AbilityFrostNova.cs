/*
 * Implements a delayed frost area attack centred on the caster. Execute spawns a ring effect
 * parented to the player, plays a charge sound and arms a 1.25 second timer. When Update runs the
 * timer out, it deals frost damage within a configured radius of wherever the player stands at
 * that moment, spawns the nova effect and detaches the ring so it stays behind. Damage scales with
 * demigod skill level through GetDamage, and the player constructor reads the static config
 * entries.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityFrostNova : DemigodAbility
    {
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;

        /// <summary>
        /// Charge time between Execute and the damage. The player can move during it.
        /// </summary>
        private const float DamageDelay = 1.25f;

        /// <summary>
        /// -1 means idle. Only a positive value counts down, so damage is applied once per cast.
        /// </summary>
        private float damageTimer = -1f;
        private GameObject fxNovaRing;
        
        public AbilityFrostNova(AbilityParametersStruct abilityInfo)
            : base(abilityInfo)
        { }

        public AbilityFrostNova(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityFrostNova;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(
                category,
                Configs.GenerateConfigKey("AbilityCooldown", "seconds"),
                30, 
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            
            AbilityEnergyCost = config.Bind(
                category,
                Configs.GenerateConfigKey("AbilityEnergyCost"), 
                2, 
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            AoeDamageRadius = config.Bind(
                category,
                Configs.GenerateConfigKey("AoeDamageRadius"), 
                6, 
                new ConfigDescription("Determines the radius within which nearby enemies will be struck with the area of effect damage.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(
                category,
                Configs.GenerateConfigKey("BaseDamage"), 
                10f, 
                new ConfigDescription("Frost damage at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey("DamagePerLevel"), 
                1.4f, 
                new ConfigDescription("Additional frost damage per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), BaseDamage.Value * Helper.GetDamageModifier(Owner), DamagePerLevel.Value * Helper.GetDamageModifier(Owner));
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), GetDamage().ToString("0"));
        }

        public override void Update(float dt)
        {
            if (damageTimer > 0f)
            {
                damageTimer -= dt;

                if (damageTimer <= 0f)
                {
                    // The position is taken when the damage lands, slightly above the feet, so it
                    // follows any movement made during the charge.
                    Vector3 position = Owner.transform.position + Vector3.up * 0.1f;
                    
                    var hit = new HitData { m_point = position };
                    hit.m_damage.m_frost = GetDamage();
                    hit.SetAttacker(Owner);
                    
                    // The radius comes from config (1 to 10). The last argument passes the owner's
                    // current infused state.
                    Helper.DoAreaDamage(hit, AoeDamageRadius.Value, true, false, false, Helper.AreAbilitiesInfused(Owner));

                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxFrostNova, position, Quaternion.identity), false);
                    
                    // Detaching with worldPositionStays true leaves the ring at its current spot
                    // instead of following the player after the nova.
                    fxNovaRing.transform.SetParent(null, true);
                    
                    Owner.AddNoise(60f);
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
            // The offset uses world Vector3.forward, so the ring sits one unit toward world -Z
            // whatever way the player faces. Parenting keeps it on the player during the charge.
            fxNovaRing = Helper.SpawnGameObject("fx_DvergerMage_Nova_ring", Owner.transform.position + Vector3.up * 0.25f + Vector3.forward * -1, Quaternion.identity);
            fxNovaRing.transform.SetParent(Owner.transform);

            Helper.PlaySoundEffect(Resources.SfxFrostNovaCharge, Owner.transform);

            damageTimer = DamageDelay;

            base.Execute();
        }

        /// <summary>
        /// Example: BaseDamage 10, DamagePerLevel 1.4 and skill level 20 give 10 + 28 = 38, which
        /// is then multiplied by the owner's damage modifier.
        /// </summary>
        public float GetDamage(float skillLevel)
        {
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
