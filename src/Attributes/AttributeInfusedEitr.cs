/*
 * Raises maximum eitr by a flat amount and scales eitr regeneration with the demigod's unspent
 * energy. The regeneration modifier is derived from the energy held by SE_Demigod, so it grows and
 * shrinks as energy is gained or spent.
 */
using BepInEx.Configuration;
using System;

namespace NorseDemigods.Attributes
{
    [Serializable]
    public class AttributeInfusedEitr : DemigodAttribute
    {
        #region Config

        private static ConfigEntry<int> EitrRegPerUnspentEnergyPoint;
        private static ConfigEntry<int> IncreasedBaseEitr;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            EitrRegPerUnspentEnergyPoint = config.Bind(category, Configs.GenerateConfigKey(nameof(EitrRegPerUnspentEnergyPoint), "%"), 5, new ConfigDescription("Additional eitr regeneration, as a percentage, per unspent energy point. A value of 5% would mean 75% extra regeneration when having 15 unspent energy points.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            IncreasedBaseEitr = config.Bind(category, Configs.GenerateConfigKey(nameof(IncreasedBaseEitr)), 25, new ConfigDescription("Increased max eitr", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        #endregion

        public AttributeInfusedEitr() { }
        public AttributeInfusedEitr(object properties) : base(properties) { }
        public AttributeInfusedEitr(Player owner, Demigod demigod, object properties = null) : base(owner, demigod, properties) { }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), IncreasedBaseEitr.Value, EitrRegPerUnspentEnergyPoint.Value);
        }

        public float GetEitrRegenerationModifier(float energy)
        {
            // The modifier is linear in energy. With 5% and 15 unspent points it is 0.05 * 15 + 1
            // = 1.75. Zero energy or a zero setting gives exactly 1.
            return EitrRegPerUnspentEnergyPoint.Value / 100.0f * energy + 1.0f;
        }

        public float GetEitrRegenerationModifier(SE_Demigod demigodStatusEffect)
        {
            // Convenience overload that reads the current energy from the status effect, so the
            // argument must not be null.
            return GetEitrRegenerationModifier(demigodStatusEffect.Energy);
        }

        public float GetBonusMaxEitr()
        {
            // A flat number of eitr points, not a percentage; the range is 0..500.
            return IncreasedBaseEitr.Value;
        }
    }
}
