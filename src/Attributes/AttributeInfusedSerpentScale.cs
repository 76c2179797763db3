/*
 * Grants a flat armor bonus from a static config entry. The bonus is identical for every instance,
 * independent of skill or level, and the tooltip shows the same value.
 */
using BepInEx.Configuration;
using System;

namespace NorseDemigods.Attributes
{
    [Serializable]
    public class AttributeInfusedSerpentScale : DemigodAttribute
    {
        private static ConfigEntry<int> BonusArmor;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusArmor = config.Bind(category, Configs.GenerateConfigKey("BonusArmor"), 5, new ConfigDescription("Permanently increase the player's armor by this amount.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeInfusedSerpentScale()
        {
        }

        public AttributeInfusedSerpentScale(object properties) : base(properties)
        {
        }

        public AttributeInfusedSerpentScale(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        /// <summary>
        /// The single argument fills the first placeholder of the base tooltip text.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(
                base.GetTooltip(),
                BonusArmor.Value
            );
        }

        /// <summary>
        /// Returns the integer setting widened to float; the default is 5.
        /// </summary>
        public float GetBonusArmor()
        {
            return BonusArmor.Value;
        }
    }
}
