/*
 * SetStrength sends an RPC to all clients, and each client's SetStrengthRPC writes the strength
 * onto every listed avatar with that steam ID. ClassManager reaches it through instance, which is
 * set when it wakes.
 */
using Photon.Pun;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// Sets a player's grab strength on every client. PunManagerPatch puts it on the PunManager.
    /// </summary>
    public class StrengthManager : MonoBehaviourPun
    {
        public static StrengthManager instance;

        private void Awake()
        {
            // If a later manager wakes, it replaces this reference.
            instance = this;
        }

        public void SetStrength(string steamId, float strength)
        {
            photonView.RPC("SetStrengthRPC", RpcTarget.All, steamId, strength);
        }

        [PunRPC]
        public void SetStrengthRPC(string steamId, float strength)
        {
            foreach (PlayerAvatar player in SemiFunc.PlayerGetList())
            {
                if (player.steamID == steamId)
                {
                    // If no avatar matches, nothing changes on that client.
                    player.physGrabber.grabStrength = strength;
                }
            }
        }
    }
}
