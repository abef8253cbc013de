// Stand-in for HarmonyX's call names: the plug-in calls Harmony.PatchAll(Type) and
// Harmony.UnpatchSelf(), which Lib.Harmony (the real patcher, referenced from NuGet) names otherwise.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();

        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
