/*
 * Rewards the owner on each kill with a chance at one energy point and a share of max health and
 * stamina. OnVictimDeath applies these immediately, using static config percentages that all
 * instances share.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    public class AttributeThirsty : DemigodAttribute
    {
        private static ConfigEntry<int> EnergyRegenerationChanceOnKill;
        private static ConfigEntry<int> HealthRegenerationOnKill;
        private static ConfigEntry<int> StaminaRegenerationOnKill;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            // The range allows up to 500, but any value of 100 or more makes the energy roll
            // always succeed.
            EnergyRegenerationChanceOnKill = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChanceOnKill", "%"), 30,
                new ConfigDescription("Chance, as a percentage, to regenerate one energy point when killing an enemy.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            HealthRegenerationOnKill = config.Bind(category, Configs.GenerateConfigKey("HealthRegenerationOnKill", "%"), 3,
                new ConfigDescription("Health, as a percentage, regenerated when killing an enemy.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            StaminaRegenerationOnKill = config.Bind(category, Configs.GenerateConfigKey("StaminaRegenerationOnKill", "%"), 5,
                new ConfigDescription("Health, as a percentage, regenerated when killing an enemy.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeThirsty()
        {
        }

        public AttributeThirsty(object properties) : base(properties)
        {
        }

        public AttributeThirsty(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // Order must match the base tooltip placeholders: health (scaled by the healing
            // modifier), stamina, then energy chance.
            return Helper.SafeFormat(base.GetTooltip(),
                HealthRegenerationOnKill.Value * Helper.GetHealingModifier(),
                StaminaRegenerationOnKill.Value,
                EnergyRegenerationChanceOnKill.Value);
        }

        public override void OnVictimDeath(UnityEngine.Vector3 victimPosition)
        {
            // Bloodthirsty: Chance to Regen 1 energy on kill
            if (EnergyRegenerationChanceOnKill.Value > 0 && UnityEngine.Random.Range(0f, 1f) <= EnergyRegenerationChanceOnKill.Value / 100f)
            {
                // The > 0 guard matters because Random.Range(0f, 1f) can return exactly 0, which
                // would pass the <= test at a 0% setting. With 30, rolls up to 0.3 succeed.
                Demigod.DemigodStatusEffect.AddEnergy(1);
            }

            // Healing scales with max health and the healing modifier, e.g. max health 200 at 3%
            // restores 6 times the modifier. Stamina uses max stamina with no modifier, e.g. 100
            // at 5% gives 5.
            Owner.Heal(Owner.GetMaxHealth() * (HealthRegenerationOnKill.Value / 100f) * Helper.GetHealingModifier(), true);
            Owner.AddStamina(Owner.GetMaxStamina() * (StaminaRegenerationOnKill.Value / 100f));

            base.OnVictimDeath(victimPosition);
        }
    }
}
