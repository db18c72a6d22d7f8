using HarmonyLib;
using NexusRoles.Roles.Patches;
using Unity.VisualScripting;

namespace NexusRoles.Roles
{
    [HarmonyPatch(typeof(PlayerAvatar))]
    internal static class PlayerAvatarPatch
    {
        /// <summary>
        /// Every avatar gets each per-avatar role component once; only the local one acts.
        /// </summary>
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void Awake_Postfix(PlayerAvatar __instance)
        {
            if (__instance.GetComponent<EngineerManager>() == null)
            {
                __instance.AddComponent<EngineerManager>();
            }
            if (__instance.GetComponent<TankManager>() == null)
            {
                __instance.AddComponent<TankManager>();
            }
            if (__instance.GetComponent<SaviorManager>() == null)
            {
                __instance.AddComponent<SaviorManager>();
            }
        }

        /// <summary>
        /// The revive runs on every client; the revived local player gets a new random enabled
        /// role when AfterDeathNewRole is on.
        /// </summary>
        [HarmonyPatch("ReviveRPC")]
        [HarmonyPostfix]
        private static void ReviveRPC_Postfix(PlayerAvatar __instance)
        {
            if (__instance != PlayerAvatar.instance || !NexusRolesPlugin.Settings.AfterDeathNewRole)
            {
                return;
            }
            System.Random random = new System.Random();
            ClassManager.SetRole(NexusRolesPlugin.Settings.ResolveEnabledRoleIdOrRandom(0, random), random);
        }
    }
}
