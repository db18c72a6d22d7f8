/*
 * When EnableRoleUpgrades is off, a postfix on GetAllItemsFromStatsManager drops the plug-in's
 * upgrade items from the shop's upgrade list.
 */
using HarmonyLib;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// With EnableRoleUpgrades off, the plug-in's upgrade items leave the shop.
    /// </summary>
    [HarmonyPatch(typeof(ShopManager))]
    internal static class ShopManagerPatch
    {
        [HarmonyPatch("GetAllItemsFromStatsManager")]
        [HarmonyPostfix]
        private static void GetAllItemsFromStatsManager_Postfix(ShopManager __instance)
        {
            if (!NexusRolesPlugin.Settings.EnableRoleUpgrades.Value)
            {
                // Only names starting with this exact prefix, trailing space included, are
                // removed.
                __instance.potentialItemUpgrades.RemoveAll(item => item.name.StartsWith("REPORoles_upgrade "));
            }
        }
    }
}
