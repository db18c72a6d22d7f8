using HarmonyLib;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// Once the StatsManager has started, the registered upgrades keep their levels in its stat
    /// dictionaries.
    /// </summary>
    [HarmonyPatch(typeof(StatsManager))]
    internal static class StatsManagerPatch
    {
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        private static void Start_Postfix()
        {
            NexusRolesPlugin.AttachRegisteredUpgradeDictionaries();
        }
    }
}
