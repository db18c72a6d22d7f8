using UnityEngine;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// Heals the local living Tank in a level by TankPassiveRegenAmount every
    /// TankPassiveRegenIntervalSeconds. The component is on every avatar, like EngineerManager.
    /// </summary>
    public class TankManager : MonoBehaviour
    {
        private PlayerAvatar playerAvatar;
        private float regenTimer;

        private void Awake()
        {
            playerAvatar = GetComponent<PlayerAvatar>();
        }

        private void Update()
        {
            if (!ClassManager.isTank || playerAvatar != PlayerAvatar.instance || !ClassManager.LocalPlayerAliveInLevel())
            {
                regenTimer = 0f;
                return;
            }
            regenTimer += Time.deltaTime;
            int interval = NexusRolesPlugin.Settings.TankPassiveRegenIntervalSeconds.Value;
            if (regenTimer >= interval)
            {
                regenTimer -= interval;
                playerAvatar.playerHealth.Heal(NexusRolesPlugin.Settings.TankPassiveRegenAmount.Value);
            }
        }
    }
}
