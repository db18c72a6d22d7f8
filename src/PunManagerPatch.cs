/*
 * Harmony postfix on PunManager.Start that adds StrengthManager, HealthManager and ScoutMarker
 * components to the PunManager's GameObject whenever they are absent.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using Unity.VisualScripting;
using NexusRoles.Roles.Patches;
using static UnityEngine.ParticleSystem;
namespace NexusRoles
{
    [HarmonyPatch(typeof(PunManager))]
    internal static class PunManagerPatch
    {
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        private static void Start_Postfix(PunManager __instance)
        {
            // Each check stops a repeated Start from adding a second copy of the component.
            if (__instance.GetComponent<StrengthManager>() == null)
            {
                __instance.AddComponent<StrengthManager>();
            }
            if (__instance.GetComponent<HealthManager>() == null)
            {
                __instance.AddComponent<HealthManager>();
            }
            if (__instance.GetComponent<ScoutMarker>() == null)
            {
                __instance.AddComponent<ScoutMarker>();
            }
        }
    }
}
