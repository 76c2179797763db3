/*
 * Gives a demigod skill experience for the damage it inflicts, plus a one-time infusion of its
 * abilities when a configured enemy dies. OnVictimDamage turns blockable hit damage into skill
 * points and lowers strong spirit resistance on the victim. OnCharacterDeath compares the dead
 * character's token with the configured token and adds AttributeInfusedAbilities when the owner's
 * abilities are not yet infused. Both overrides read the entries bound in SetupConfigs.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using UnityEngine;

namespace NorseDemigods.Demigods
{
    public class DemigodKvasir : Demigod
    {
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;
        private static ConfigEntry<string> EnemyTokenToInfuseAbilities;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpInflictedDmg = config.Bind(
                category,
                Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"),
                1f,
                new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            EnemyTokenToInfuseAbilities = config.Bind(
                category,
                Configs.GenerateConfigKey("EnemyTokenToInfuseAbilities"),
                "$enemy_skeletonfire",
                new ConfigDescription("Token of the enemy required to be killed in order to infuse the player's abilities.", null, Configs.SetOrder(-1, true, true)));
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            float totalDmg = hit.GetTotalBlockableDamage();

            if (totalDmg > 0)
            {
                // This runs only for hits with positive blockable damage: Immune or VeryResistant
                // spirit becomes Resistant. The change is written to the victim's own modifier
                // field, not to this hit, and the other modifiers are left alone.
                if (victim.m_damageModifiers.m_spirit == HitData.DamageModifier.Immune || victim.m_damageModifiers.m_spirit == HitData.DamageModifier.VeryResistant)
                {
                    victim.m_damageModifiers.m_spirit = HitData.DamageModifier.Resistant;
                }

                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDmg * GetSkillDemigodExperiencePerInflictedDamagePoint());
            }

            base.OnVictimDamage(victim, hit);
        }

        public override void OnCharacterDeath(string characterToken, Vector3 characterLastPosition)
        {
            // Owners whose abilities are already infused are skipped, and the token has to equal
            // the configured value exactly.
            if (!Owner.AreAbilitiesInfused() && characterToken == EnemyTokenToInfuseAbilities.Value)
            {
                AddDynamicAttribute(typeof(AttributeInfusedAbilities), out DemigodAttribute dynamicsAttribute);
                // The explosion effect appears at the owner's position.
                Helper.SpawnGameObject("vfx_GodExplosion", Owner.transform.position, Quaternion.identity);
                Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$attribute_infusedabilities_consumption_message"));
            }

            base.OnCharacterDeath(characterToken, characterLastPosition);
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            // The default of 1 per 100 damage gives 0.01 per point, so 100 damage yields 1 skill
            // point.
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }
    }
}
