// Stand-in for HarmonyX's additions to Harmony: CreateAndPatchAll(Assembly, string) and UnpatchSelf(),
// as C# 14 extension members that hand on to the real Lib.Harmony.
using System;
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            /// <summary>Creates a Harmony instance with the given id and applies every patch class of the assembly.</summary>
            public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId = null)
            {
                var harmony = new Harmony(harmonyInstanceId ?? Guid.NewGuid().ToString());
                harmony.PatchAll(assembly);
                return harmony;
            }
        }

        extension(Harmony harmony)
        {
            /// <summary>Removes every patch this instance made.</summary>
            public void UnpatchSelf()
            {
                harmony.UnpatchAll(harmony.Id);
            }
        }
    }
}
