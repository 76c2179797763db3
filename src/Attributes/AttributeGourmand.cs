/*
 * Scales food health regeneration by one configured percentage, which is shown in the tooltip and
 * returned as a factor.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using Jotunn.Utils;

namespace NorseDemigods.Attributes
{
    public class AttributeGourmand : DemigodAttribute
    {
        private static ConfigEntry<int> HealthRegenerationModifier;

        public AttributeGourmand()
        {
        }

        public AttributeGourmand(object properties) : base(properties)
        {
        }

        public AttributeGourmand(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // Shows the already scaled factor as a percentage, so a factor of 1.5 appears as 150.
            return Helper.SafeFormat(base.GetTooltip(), GetHealthRegenerationFactor() * 100.0f);
        }

        public float GetHealthRegenerationFactor()
        {
            // Only the part above or below 100% is scaled by the global healing modifier. For
            // example, 200% with a modifier of 0.5 gives 1 + 1 × 0.5 = 1.5, and 100% gives 1.0 for
            // any modifier.
            return 1.0f + (HealthRegenerationModifier.Value / 100.0f - 1.0f) * Helper.GetHealingModifier();
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            HealthRegenerationModifier = config.Bind(category, Configs.GenerateConfigKey("HealthRegenerationModifier", "%"), 200, new ConfigDescription("Multiplies the health regenerated from food, when out of combat, by this amount. Default game value = 100%.", new AcceptableValueRange<int>(0, 1000), new object[] { Configs.IsAdminOnlyAndAdvanced }));
        }
    }
}
