// Stand-in for HarmonyX's Harmony.PatchAll(Type), the one member of HarmonyX that NexusRoles calls
// and that Lib.Harmony (the real package, used for all the rest) does not have.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Applies the patches of one class.</summary>
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
