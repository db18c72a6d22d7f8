/*
 * Each frame both timers count down. A key press on the local Savior's own avatar then passes
 * through checks in order: role, local avatar, alive in a level, the key itself, cooldown, a held
 * head of a dead player, and an affordable cost. Each failed check after the key sets a message
 * through Show and stops before anything changes. OnGUI draws that message while its timer runs.
 */
using UnityEngine;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// The Savior revives the dead ally whose head it holds, paying with its own health. The
    /// component is on every avatar, like EngineerManager; only the local one acts.
    /// </summary>
    public class SaviorManager : MonoBehaviour
    {
        private const float ReviveCooldownSeconds = 120f;
        private const float MessageSeconds = 4f;
        private PlayerAvatar playerAvatar;
        private float cooldownLeft;
        private float messageLeft;
        private string message = "";

        private void Awake()
        {
            playerAvatar = GetComponent<PlayerAvatar>();
        }

        private void Update()
        {
            // The timers run on every avatar's component whatever the role, and they go below
            // zero, which the > 0 tests treat as over.
            cooldownLeft -= Time.deltaTime;
            messageLeft -= Time.deltaTime;
            NexusRolesConfig settings = NexusRolesPlugin.Settings;
            if (!ClassManager.isSavior || playerAvatar != PlayerAvatar.instance || !ClassManager.LocalPlayerAliveInLevel() ||
                !Input.GetKeyDown(settings.SaviorKey.Value))
            {
                return;
            }
            if (cooldownLeft > 0f)
            {
                Show(NexusLocalization.ReviveCooldown);
                return;
            }
            PhysGrabber grabber = PhysGrabber.instance;
            PlayerDeathHead head = grabber != null && grabber.grabbed && grabber.grabbedPhysGrabObject != null
                ? grabber.grabbedPhysGrabObject.GetComponent<PlayerDeathHead>()
                : null;
            if (head == null || head.playerAvatar == null || head.playerAvatar.playerHealth.health > 0)
            {
                Show(NexusLocalization.ReviveNoTarget);
                return;
            }
            PlayerHealth health = playerAvatar.playerHealth;
            // Partial cost rounds down: 50 health at 30% costs 1500 / 100 = 15, while 3 health at
            // 30% costs 0, which the next check refuses.
            int cost = NexusLocalization.IsAllSacrifice(settings.SaviorSacrificeMode.Value)
                ? health.health
                : health.health * settings.SaviorPartialCostPercent.Value / 100;
            if (cost < 1)
            {
                Show(NexusLocalization.ReviveNotEnoughHealth);
                return;
            }
            PlayerAvatar ally = head.playerAvatar;
            // The game's revive gives 1 health; the rest of SaviorReviveHealth, up to the ally's max
            // health, comes after it.
            ally.Revive();
            HealthManager.instance.SetHealth(ally.steamID, ally.playerHealth.maxHealth, Mathf.Min(ally.playerHealth.maxHealth, settings.SaviorReviveHealth.Value));
            // The cost is taken only after the revive, so all-sacrifice leaves the Savior at 0
            // health; the cooldown starts only on a successful revive.
            health.Hurt(cost);
            cooldownLeft = ReviveCooldownSeconds;
            Show(NexusLocalization.ReviveSuccess + cost + NexusLocalization.ReviveSuccessSuffix);
        }

        private void Show(string text)
        {
            message = text;
            messageLeft = MessageSeconds;
        }

        private void OnGUI()
        {
            if (messageLeft > 0f)
            {
                GUI.Label(new Rect(Screen.width / 2f - 300f, Screen.height - 160f, 600f, 40f), message);
            }
        }
    }
}
