/*
 * After EnemyHealth.DeathRPC runs on a client, this postfix buffs only that client's own avatar,
 * and only when it is a Reaper with health above 0. Its max health grows by the per-kill bonus,
 * and its health rises by the heal, capped at the new max. Kills inside the cooldown window are
 * dropped, not saved up.
 */
using HarmonyLib;
using NexusRoles.Roles.Patches;
using UnityEngine;

namespace NexusRoles.Roles
{
    /// <summary>
    /// Each enemy death buffs the local living Reaper, at most once per ReaperBuffCooldownFrames
    /// update frames.
    /// </summary>
    [HarmonyPatch(typeof(EnemyHealth))]
    internal static class EnemyHealthPatch
    {
        private static int? lastBuffFrame;

        [HarmonyPatch("DeathRPC")]
        [HarmonyPostfix]
        private static void DeathRPC_Postfix()
        {
            NexusRolesConfig settings = NexusRolesPlugin.Settings;
            PlayerAvatar player = PlayerAvatar.instance;
            if (!ClassManager.isReaper || player == null || player.playerHealth.health <= 0)
            {
                return;
            }
            if (lastBuffFrame.HasValue && Time.frameCount - lastBuffFrame.Value < settings.ReaperBuffCooldownFrames.Value)
            {
                return;
            }
            lastBuffFrame = Time.frameCount;
            int maxHealth = player.playerHealth.maxHealth + settings.ReaperMaxHealthBonusPerKill.Value;
            // With max 100, bonus 10, health 95 and heal 20, max becomes 110 and health becomes
            // Min(110, 115) = 110.
            int health = Mathf.Min(maxHealth, player.playerHealth.health + settings.ReaperHealAmountPerKill.Value);
            HealthManager.instance.SetHealth(player.steamID, maxHealth, health);
        }
    }
}
