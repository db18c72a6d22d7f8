using System.Collections.Generic;
using NexusRoles.Roles.Patches;
using UnityEngine;

namespace NexusRoles
{
    /// <summary>
    /// The Scout's ability: every living enemy is marked on the HUD for
    /// ScoutAbilityDurationSeconds, then the ability waits out its cooldown. PunManagerPatch puts it
    /// on the PunManager.
    /// </summary>
    public class ScoutMarker : MonoBehaviour
    {
        /// <summary>
        /// The Scout Cooldown upgrade level; each level takes 5 seconds off the cooldown.
        /// </summary>
        public static int reductionUpgrades;
        private readonly List<EnemyHealth> markedEnemies = new List<EnemyHealth>();
        private float markLeft;
        private float cooldownLeft;

        private void Update()
        {
            NexusRolesConfig settings = NexusRolesPlugin.Settings;
            if (markLeft > 0f)
            {
                markLeft -= Time.deltaTime;
                if (markLeft <= 0f)
                {
                    markedEnemies.Clear();
                    cooldownLeft = Mathf.Max(0, settings.ScoutAbilityCooldownSeconds.Value - 5 * reductionUpgrades);
                }
                return;
            }
            cooldownLeft -= Time.deltaTime;
            if (!ClassManager.isScout || !ClassManager.LocalPlayerAliveInLevel() || cooldownLeft > 0f || !Input.GetKeyDown(settings.ScoutKey.Value))
            {
                return;
            }
            foreach (EnemyHealth enemy in FindObjectsOfType<EnemyHealth>())
            {
                if (!enemy.dead)
                {
                    markedEnemies.Add(enemy);
                }
            }
            markLeft = settings.ScoutAbilityDurationSeconds.Value;
        }

        private void OnGUI()
        {
            foreach (EnemyHealth enemy in markedEnemies)
            {
                Vector3 screen = Camera.main.WorldToScreenPoint(enemy.transform.position);
                // An enemy behind the camera has no point on screen.
                if (screen.z > 0f)
                {
                    GUI.Label(new Rect(screen.x - 40f, Screen.height - screen.y, 80f, 20f), NexusLocalization.Text("Enemy", "Враг", "Ворог"));
                }
            }
        }
    }
}
