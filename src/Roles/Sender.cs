using HarmonyLib;
using NexusRoles.Roles.Patches;

namespace NexusRoles.Roles
{
    /// <summary>
    /// Hands out the local player's role once a level has been generated. The shop and the menus
    /// get no role.
    /// </summary>
    [HarmonyPatch(typeof(LevelGenerator))]
    internal static class Sender
    {
        [HarmonyPatch("GenerateDone")]
        [HarmonyPostfix]
        private static void GenerateDone_Postfix()
        {
            if (SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop())
            {
                NexusRolesPlugin.Update_ManaRegeneration();
                NexusRolesPlugin.Update_ScoutCooldown();
                ClassManager.AssignRole(new System.Random());
            }
            else
            {
                ClassManager.SetRole(-1, null);
            }
        }
    }
}
