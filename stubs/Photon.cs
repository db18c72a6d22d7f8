// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime), the game's networking. Not Photon: one
// process and no server. An RPC calls the named [PunRPC] method on the view's components at once,
// whatever its target, with a PhotonMessageInfo whose Sender is the local player.
using System;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player(int actorNumber)
    {
        public int ActorNumber { get; } = actorNumber;
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute;

    public readonly struct PhotonMessageInfo(Player sender)
    {
        public Player Sender { get; } = sender;
    }

    public static class PhotonNetwork
    {
        /// <summary>Offline unless the host says otherwise.</summary>
        public static bool InRoom { get; set; }
        public static Player LocalPlayer { get; } = new Player(1);
        /// <summary>
        /// The master client is always the local player in this stub, while in Photon it can be any
        /// other client in the room.
        /// </summary>
        public static Player MasterClient => LocalPlayer;
    }

    public class PhotonView : MonoBehaviour
    {
        private static int lastViewId;

        public int ViewID { get; set; }
        /// <summary>
        /// Every view is owned by the local player here, so IsMine is always true, unlike Photon,
        /// where a view spawned by another client belongs to that client.
        /// </summary>
        public Player Owner { get; } = PhotonNetwork.LocalPlayer;
        public Player Controller => Owner;
        public int OwnerActorNr => Owner?.ActorNumber ?? 0;
        public bool IsMine => Controller.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber;

        private void Awake() => ViewID = ++lastViewId;

        public static PhotonView Find(int viewID) => FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ViewID == viewID);

        public void RPC(string methodName, RpcTarget target, params object[] parameters) => Call(methodName, parameters);

        public void RPC(string methodName, Player targetPlayer, params object[] parameters) => Call(methodName, parameters);

        private void Call(string methodName, object[] parameters)
        {
            foreach (MonoBehaviour component in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null || method.GetCustomAttribute<PunRPC>() == null)
                {
                    continue;
                }
                object[] arguments = method.GetParameters().Length == parameters.Length
                    ? parameters
                    : parameters.Append(new PhotonMessageInfo(PhotonNetwork.LocalPlayer)).ToArray();
                method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class PhotonTransformView : MonoBehaviour;
}
