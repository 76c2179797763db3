/*
 * Awards demigod skill XP for each blockable damage point the owner inflicts and, on those same
 * hits, pierces the victim's spirit resistance via Helper. It also watches character deaths: a
 * kill of the configured enemy token while abilities are not yet infused adds the
 * infused-abilities attribute. That kill also plays an explosion effect at the owner and shows a
 * centre message.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodKvasir : Demigod
    {
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;
        private static ConfigEntry<string> EnemyTokenToInfuseAbilities;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpInflictedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"), 1f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            EnemyTokenToInfuseAbilities = config.Bind(category, Configs.GenerateConfigKey("EnemyTokenToInfuseAbilities"), "$enemy_skeletonfire", new ConfigDescription("Token of the enemy required to be killed in order to infuse the player's abilities.", null, Configs.SetOrder(-1, true, true)));
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0)
            {
                // Runs only on hits that carry blockable damage, and before the XP award.
                Helper.PierceDamageResistance(Owner, victim, HitData.DamageType.Spirit);
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
            }
            base.OnVictimDamage(victim, hit);
        }

        public override void OnCharacterDeath(string characterToken, Vector3 characterLastPosition)
        {
            // The infused check makes this a one-time event. The token match is an exact,
            // case-sensitive string comparison, so the config value must equal the dead
            // character's token as given.
            if (!Helper.AreAbilitiesInfused(Owner) && characterToken == EnemyTokenToInfuseAbilities.Value)
            {
                AddDynamicAttribute(typeof(AttributeInfusedAbilities), out DemigodAttribute infusedAbilitiesAttribute);
                Helper.SpawnGameObject("vfx_GodExplosion", Owner.transform.position, Quaternion.identity);
                Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$attribute_infusedabilities_consumption_message"));
            }
            base.OnCharacterDeath(characterToken, characterLastPosition);
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            // The default 1 per 100 becomes 0.01 per point, so 150 damage earns 1.5 points.
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }
    }
}
