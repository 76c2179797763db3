/*
 * Turns fire damage that the owner takes from no attacker, from themselves or from a non-enemy
 * into healing. It also clears the wet status and zeroes the fire part of the hit before the base
 * handler runs. The healing is a configured percentage of the fire damage, optionally capped, then
 * scaled by the global healing modifier. Both config entries are static and shared by every
 * instance, so they must be bound before any tooltip or damage handling reads their values.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{

    public class AttributeColdBlood : DemigodAttribute
    {
        private static ConfigEntry<int> HealthRegenerationCap;
        private static ConfigEntry<int> HealthRegenerationFromFireDmg;

        /// <summary>
        /// Binds the two shared entries. A cap of 0 is treated by GetHealthRegeneration as "no cap"
        /// rather than as "heal nothing".
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            HealthRegenerationCap = config.Bind(category, Configs.GenerateConfigKey("HealthRegenerationCap"), 25,
                new ConfigDescription("Determines the maximum amount of regenerated health per damage trigger, meaning, every time the player is damaged (e.g. in a situation where the player would be healed by 50 points, with a cap value of '25' that amount will be capped to 25). " +
                "Enter '0' to remove the cap.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            HealthRegenerationFromFireDmg = config.Bind(category, Configs.GenerateConfigKey("HealthRegenerationFromFireDmg", "%"), 50,
                new ConfigDescription("Determines the percentage of all self-inflicted fire damage returned as health (before applying any armor or resistance effects).",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeColdBlood()
        {
        }

        public AttributeColdBlood(object properties) :
            base(properties)
        {
        }

        public AttributeColdBlood(Player owner, Demigod demigod, object properties) :
            base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // The tooltip shows the percentage after the healing modifier; for example 50 with a
            // modifier of 1.0 formats as 50.
            return Helper.SafeFormat(base.GetTooltip(), HealthRegenerationFromFireDmg.Value * Helper.GetHealingModifier());
        }

        public override void OnTakingDamage(HitData hit)
        {
            // Fire damage from other players cannot be blocked
            if (hit.m_damage.m_fire > 0.0f && (hit.GetAttacker() == null || hit.GetAttacker() == Owner || !Helper.AreCharactersEnemies(hit.GetAttacker(), Owner)))
            {
                // Healing reads the fire value as it stands on entry. It must come before the
                // zeroing below, or the heal would always be computed from 0.
                Owner.Heal(GetHealthRegeneration(hit.m_damage.m_fire), true);
                if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet))
                {
                    Owner.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectWet, false);
                }
                // Zeroing the fire part means the base handler, and whatever applies the hit
                // afterwards, sees no fire damage from this source.
                hit.m_damage.m_fire = 0.0f;
            }

            base.OnTakingDamage(hit);
        }

        public float GetHealthRegenerationFactor()
        {
            // Converts the stored percentage to a fraction, e.g. 50 becomes 0.5.
            return HealthRegenerationFromFireDmg.Value / 100.0f;
        }

        public float GetHealthRegeneration(float fireDamage)
        {
            // Worked example: a factor of 0.5 and 80 fire damage give 40, which a cap of 25
            // reduces to 25. The result is then multiplied by the healing modifier. With a cap of
            // 0 the Min is skipped and 40 stays.
            return (HealthRegenerationCap.Value > 0 ? UnityEngine.Mathf.Min(GetHealthRegenerationFactor() * fireDamage, HealthRegenerationCap.Value) : GetHealthRegenerationFactor() * fireDamage) * Helper.GetHealingModifier();
        }

        public void HealFromFireDamage(float fireDamage)
        {
            // Uses the same calculation as the damage path, for callers that have a fire amount
            // but no HitData.
            Owner.Heal(GetHealthRegeneration(fireDamage), true);
        }
    }
}
