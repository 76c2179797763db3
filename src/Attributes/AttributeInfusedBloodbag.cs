/*
 * Grants a flat maximum health bonus read from a static config entry. The value is the same for
 * every instance and does not depend on skill or level, and the tooltip shows that same number.
 */
using BepInEx.Configuration;
using System;

namespace NorseDemigods.Attributes
{
    [Serializable]
    public class AttributeInfusedBloodbag : DemigodAttribute
    {
        private static ConfigEntry<int> BonusHealth;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusHealth = config.Bind(category, Configs.GenerateConfigKey("BonusHealth"), 20, new ConfigDescription("Permanently increase the player's maximum health by this amount.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeInfusedBloodbag()
        {
        }

        public AttributeInfusedBloodbag(object properties) : base(properties)
        {
        }

        public AttributeInfusedBloodbag(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(
                base.GetTooltip(),
                BonusHealth.Value
            );
        }

        /// <summary>
        /// Widens the integer setting to float for callers; the default is 20.
        /// </summary>
        public float GetBonusHealth()
        {
            return BonusHealth.Value;
        }
    }
}
