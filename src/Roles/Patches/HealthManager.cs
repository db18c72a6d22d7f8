using Photon.Pun;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// Sets a player's max health and health on every client. PunManagerPatch puts it on the
    /// PunManager.
    /// </summary>
    public class HealthManager : MonoBehaviourPun
    {
        public static HealthManager instance;

        private void Awake()
        {
            instance = this;
        }

        public void SetHealth(string steamId, int maxHealth, int health)
        {
            photonView.RPC("SetHealthRPC", RpcTarget.All, steamId, maxHealth, health);
        }

        [PunRPC]
        public void SetHealthRPC(string steamId, int maxHealth, int health)
        {
            foreach (PlayerAvatar player in SemiFunc.PlayerGetList())
            {
                if (player.steamID == steamId)
                {
                    player.playerHealth.maxHealth = maxHealth;
                    player.playerHealth.health = health;
                }
            }
        }
    }
}
