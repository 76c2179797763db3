/*
 * Harmony prefix on Skills.RaiseSkill. For the local player and the one registered skill type, it
 * runs an unpatched copy of the game method, obtained through a reverse patch, and skips the
 * patched original; all other calls pass through unchanged. RegisterSkill must be called before
 * the redirect applies, and each later call replaces the earlier skill type.
 */
using HarmonyLib;
using System;

namespace NorseDemigods.Patches
{
    [HarmonyPatch(typeof(Skills), "RaiseSkill")]
    public static class PathOfValheimanFix
    {
        private static Skills.SkillType skill = Skills.SkillType.None;

        public static void RegisterSkill(Skills.SkillType skillType)
        {
            skill = skillType;
        }

        /// <summary>
        /// High priority puts this prefix ahead of normal-priority prefixes.
        /// </summary>
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(Skills __instance, Skills.SkillType skillType, float factor = 1f)
        {
            if (__instance == null || __instance.m_player == null || __instance.m_player != Player.m_localPlayer)
            {
                return true;
            }

            if (skill != Skills.SkillType.None && skillType == skill)
            {
                CallOriginalRaiseSkill(__instance, skillType, factor);

                // Skip the original method
                return false;
            }

            return true;
        }

        [HarmonyReversePatch]
        [HarmonyPatch(typeof(Skills), "RaiseSkill")]
        private static void CallOriginalRaiseSkill(Skills instance, Skills.SkillType skillType, float factor = 1f)
        {
            new NotImplementedException("This is a reverse patch.");
        }
    }
}
