/*
 * Lets the local player, while in the Engineer role during a level outside the shop, trade part of
 * their maximum stamina to add one bar of charge to a held battery item, then regains that stamina
 * over time. Update runs the regen ticks and watches the charge key. TryChargeHeldItem either
 * writes the battery directly or, when another client controls the item, asks that client through
 * ChargeItemOnControllerRPC, whose answer comes back in ChargeItemResultRPC. Stamina for a remote
 * request is reserved up front, then counted as sacrificed on success or refunded on rejection or
 * timeout. The pending fields allow just one outstanding request, and ClearPendingCharge resets
 * them.
 */
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// RPCs go through this component's own photonView, so the controller-side handler runs on the
    /// requester's copy of this component on the controller's client.
    /// </summary>
    public class EngineerManager : MonoBehaviourPun
    {
        private const float ChargeVerifyDelaySeconds = 0.5f;
        /// <summary>
        /// After this many seconds without a matching reply, a pending remote request is dropped
        /// and its reserved stamina refunded.
        /// </summary>
        private const float ChargeRequestTimeoutSeconds = 8f;
        private PlayerAvatar playerAvatar;
        /// <summary>
        /// Stamina taken off EnergyStart by confirmed charges and not yet given back by regen,
        /// death or ReturnSacrificedEnergy.
        /// </summary>
        private float sacrificedEnergy;
        private float regenTimer;
        /// <summary>
        /// These fields describe the single outstanding remote request; while chargeRequestPending
        /// is set, new charge attempts are ignored.
        /// </summary>
        private bool chargeRequestPending;
        /// <summary>
        /// Only ever incremented, so a late reply or timeout from an older request cannot match a
        /// newer one.
        /// </summary>
        private int nextChargeRequestId;
        private int pendingChargeRequestId;
        private int pendingItemViewId;
        private int pendingControllerActorNumber;
        private float pendingStaminaCost;

        private void Awake()
        {
            playerAvatar = GetComponent<PlayerAvatar>();
        }

        private void Update()
        {
            if (!ClassManager.isEngineer)
                return;

            // Only the avatar belonging to this client acts; copies on other players' avatars stay
            // idle here.
            if (playerAvatar == null || PlayerAvatar.instance == null || playerAvatar != PlayerAvatar.instance)
                return;

            if (!SemiFunc.RunIsLevel() || SemiFunc.RunIsShop())
                return;

            // Settings are clamped: negative cost or restore amounts become 0, and the interval is
            // held to at least 1 second.
            float staminaCost = Mathf.Max(0f, NexusRolesPlugin.Settings.EngineerChargeStaminaCost.Value);
            float regenPerInterval = Mathf.Max(0f, NexusRolesPlugin.Settings.EngineerStaminaRestoreAmount.Value);
            float regenInterval = Mathf.Max(1f, NexusRolesPlugin.Settings.EngineerStaminaRestoreIntervalSeconds.Value);

            if (PlayerAvatar.instance.playerHealth.health <= 0)
            {
                // On death the whole debt goes back to EnergyStart only, not EnergyCurrent, and
                // the regen timer restarts.
                if (sacrificedEnergy > 0f)
                {
                    PlayerController.instance.EnergyStart += sacrificedEnergy;
                    sacrificedEnergy = 0f;
                    regenTimer = 0f;
                }
                return;
            }

            if (sacrificedEnergy > 0f)
            {
                regenTimer += Time.deltaTime;
                // The loop catches up on long frames. With interval 5, restore 10 and debt 25,
                // 10.2 accumulated seconds give two ticks: 20 restored, 5 owed, 0.2 seconds left
                // on the timer.
                while (regenTimer >= regenInterval && sacrificedEnergy > 0f)
                {
                    regenTimer -= regenInterval;
                    float restored = Mathf.Min(regenPerInterval, sacrificedEnergy);
                    PlayerController.instance.EnergyStart += restored;
                    PlayerController.instance.EnergyCurrent += restored;
                    sacrificedEnergy -= restored;
                }
                // Dropping the leftover time means the next sacrifice waits a full interval before
                // its first tick.
                if (sacrificedEnergy <= 0f)
                {
                    regenTimer = 0f;
                }
            }
            else
            {
                regenTimer = 0f;
            }

            if (Input.GetKeyDown(NexusRolesPlugin.Settings.ChargeItemKey.Value))
            {
                TryChargeHeldItem(staminaCost);
            }
        }

        /// <summary>
        /// Called by ClassManager when the Engineer role ends, before the next role's changes: the
        /// stamina still sacrificed comes back at once, as the restore ticks would have brought it.
        /// </summary>
        internal void ReturnSacrificedEnergy()
        {
            // Unlike the death path in Update, this also raises EnergyCurrent.
            PlayerController.instance.EnergyStart += sacrificedEnergy;
            PlayerController.instance.EnergyCurrent += sacrificedEnergy;
            sacrificedEnergy = 0f;
            regenTimer = 0f;
        }

        private void TryChargeHeldItem(float staminaCost)
        {
            // Needs enough maximum stamina to cover the cost and no request already in flight.
            if (chargeRequestPending || PlayerController.instance.EnergyStart < staminaCost)
                return;

            PhysGrabber physGrabber = PhysGrabber.instance;
            if (physGrabber == null || !physGrabber.grabbed || physGrabber.grabbedPhysGrabObject == null)
                return;

            PhysGrabObject grabbed = physGrabber.grabbedPhysGrabObject;
            ItemBattery battery = FindBattery(grabbed);
            if (battery == null)
            {
                NexusRolesPlugin.Logger.LogInfo($"Engineer: no ItemBattery found on held object '{grabbed.name}'.");
                return;
            }

            float lifeBefore = battery.batteryLife;
            // A full battery costs nothing and is left alone.
            if (lifeBefore >= 100f)
                return;

            // One charge adds one bar. With 4 bars, 60 becomes 85 and 90 is capped at 100; zero
            // bars count as 1, which fills the battery.
            int totalBars = Mathf.Max(1, battery.batteryBars);
            float lifeExpected = Mathf.Min(lifeBefore + 100f / totalBars, 100f);
            PhotonView itemView = FindItemPhotonView(grabbed, battery);

            // Writes locally when the item has no view, the game is offline, or this client owns
            // the item.
            if (itemView == null || !PhotonNetwork.InRoom || itemView.IsMine)
            {
                ApplyLocalCharge(battery, grabbed.name, staminaCost, lifeBefore, lifeExpected, totalBars);
                return;
            }

            // If the view reports no controller, the master client is asked instead.
            Player authority = itemView.Controller ?? PhotonNetwork.MasterClient;
            if (authority == null)
            {
                NexusRolesPlugin.Logger.LogWarning($"Engineer: no Photon controller found for '{grabbed.name}'.");
                return;
            }

            if (PhotonNetwork.LocalPlayer != null && authority.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                ApplyLocalCharge(battery, grabbed.name, staminaCost, lifeBefore, lifeExpected, totalBars);
                return;
            }

            RequestChargeFromController(authority, itemView, grabbed.name, staminaCost);
        }

        private void ApplyLocalCharge(ItemBattery battery, string itemName, float staminaCost, float lifeBefore, float lifeExpected, int totalBars)
        {
            // Stamina is spent straight into sacrificedEnergy because the write needs no
            // confirmation.
            battery.batteryLife = lifeExpected;
            SpendStamina(staminaCost);

            NexusRolesPlugin.Logger.LogInfo($"Engineer: charged '{itemName}' from {lifeBefore:0.#} to {lifeExpected:0.#} (bars: {totalBars}).");
            StartCoroutine(VerifyCharge(battery, itemName, lifeBefore, lifeExpected));
        }

        private void RequestChargeFromController(Player controller, PhotonView itemView, string itemName, float staminaCost)
        {
            // The request must come from this client's own view: the controller checks the sender
            // against the view's owner, and the reply must arrive here.
            if (photonView == null || !photonView.IsMine)
            {
                NexusRolesPlugin.Logger.LogWarning("Engineer: cannot send a charge request from the local player's PhotonView.");
                return;
            }

            // Stamina is reserved, not yet sacrificed, so it cannot be spent twice while waiting;
            // the result handler or the timeout settles it.
            int requestId = ++nextChargeRequestId;
            chargeRequestPending = true;
            pendingChargeRequestId = requestId;
            pendingItemViewId = itemView.ViewID;
            pendingControllerActorNumber = controller.ActorNumber;
            pendingStaminaCost = staminaCost;
            ReserveStamina(staminaCost);

            NexusRolesPlugin.Logger.LogInfo(
                $"Engineer: requesting charge for '{itemName}' from Photon controller {controller.ActorNumber}.");

            // Sent to the controlling player only, with the request id echoed back for matching.
            photonView.RPC("ChargeItemOnControllerRPC", controller, itemView.ViewID, requestId);
            StartCoroutine(ChargeRequestTimeout(requestId));
        }

        [PunRPC]
        public void ChargeItemOnControllerRPC(int itemViewId, int requestId, PhotonMessageInfo info)
        {
            // Accepts only requests from the player who owns this view, so a client can only
            // charge on behalf of its own avatar.
            if (info.Sender == null || photonView == null || info.Sender.ActorNumber != photonView.OwnerActorNr)
                return;

            PhotonView itemView = PhotonView.Find(itemViewId);
            ItemBattery battery = itemView != null ? FindBattery(itemView) : null;
            bool success = false;
            float lifeBefore = 0f;
            float lifeAfter = 0f;

            // If the item is not owned here or has no battery, the reply reports failure with both
            // levels at 0.
            if (itemView != null && itemView.IsMine && battery != null)
            {
                lifeBefore = battery.batteryLife;
                if (lifeBefore < 100f)
                {
                    int totalBars = Mathf.Max(1, battery.batteryBars);
                    lifeAfter = Mathf.Min(lifeBefore + 100f / totalBars, 100f);
                    battery.batteryLife = lifeAfter;
                    // A write that does not raise the level counts as failure.
                    success = lifeAfter > lifeBefore;
                }
            }

            NexusRolesPlugin.Logger.LogInfo(
                $"Engineer: controller handled charge request {requestId} for item view {itemViewId} (success: {success}).");

            // The result goes back only to the requester.
            photonView.RPC("ChargeItemResultRPC", info.Sender, requestId, itemViewId, success, lifeBefore, lifeAfter);
        }

        [PunRPC]
        public void ChargeItemResultRPC(int requestId, int itemViewId, bool success, float lifeBefore, float lifeAfter, PhotonMessageInfo info)
        {
            // Replies for cleared, older or different-item requests are dropped, as are replies
            // from anyone but the asked controller.
            if (!chargeRequestPending || requestId != pendingChargeRequestId || itemViewId != pendingItemViewId)
                return;

            if (info.Sender == null || info.Sender.ActorNumber != pendingControllerActorNumber ||
                photonView == null || !photonView.IsMine)
                return;

            float staminaCost = pendingStaminaCost;
            // Clearing first makes the pending timeout coroutine find nothing to refund.
            ClearPendingCharge();

            if (!success)
            {
                RefundStamina(staminaCost);
                NexusRolesPlugin.Logger.LogWarning(
                    $"Engineer: controller rejected charge request {requestId}; stamina was refunded.");
                return;
            }

            // The reserved stamina now becomes debt that Update's regen pays back.
            sacrificedEnergy += staminaCost;

            PhotonView itemView = PhotonView.Find(itemViewId);
            ItemBattery battery = itemView != null ? FindBattery(itemView) : null;
            if (battery != null)
            {
                // Checks the controller's reported levels against this client's replicated copy of
                // the battery.
                StartCoroutine(VerifyCharge(battery, battery.gameObject.name, lifeBefore, lifeAfter));
            }

            NexusRolesPlugin.Logger.LogInfo(
                $"Engineer: remote charge request {requestId} confirmed ({lifeBefore:0.#} -> {lifeAfter:0.#}).");
        }

        private IEnumerator ChargeRequestTimeout(int requestId)
        {
            yield return new WaitForSeconds(ChargeRequestTimeoutSeconds);

            // Stops if the result already arrived or a newer request replaced this one.
            if (!chargeRequestPending || requestId != pendingChargeRequestId)
                yield break;

            float staminaCost = pendingStaminaCost;
            ClearPendingCharge();
            RefundStamina(staminaCost);
            NexusRolesPlugin.Logger.LogWarning(
                $"Engineer: charge request {requestId} timed out; stamina was refunded.");
        }

        private void ClearPendingCharge()
        {
            chargeRequestPending = false;
            pendingChargeRequestId = 0;
            pendingItemViewId = 0;
            pendingControllerActorNumber = 0;
            pendingStaminaCost = 0f;
        }

        private void SpendStamina(float staminaCost)
        {
            // SpendStamina reserves and also records the debt; ReserveStamina alone leaves the
            // debt unrecorded until the outcome is known.
            ReserveStamina(staminaCost);
            sacrificedEnergy += staminaCost;
        }

        private static void ReserveStamina(float staminaCost)
        {
            PlayerController.instance.EnergyStart -= staminaCost;
            // EnergyCurrent is floored at 0; EnergyStart is not floored here, because
            // TryChargeHeldItem already requires it to cover the cost.
            PlayerController.instance.EnergyCurrent = Mathf.Max(0f, PlayerController.instance.EnergyCurrent - staminaCost);
        }

        private static void RefundStamina(float staminaCost)
        {
            // The refunded current stamina never exceeds the restored maximum.
            PlayerController.instance.EnergyStart += staminaCost;
            PlayerController.instance.EnergyCurrent = Mathf.Min(
                PlayerController.instance.EnergyStart,
                PlayerController.instance.EnergyCurrent + staminaCost);
        }

        private static ItemBattery FindBattery(PhysGrabObject grabbedObject)
        {
            // Searches children first, inactive ones included, then parents.
            ItemBattery battery = grabbedObject.GetComponentInChildren<ItemBattery>(true);
            if (battery == null)
            {
                battery = grabbedObject.GetComponentInParent<ItemBattery>();
            }

            return battery;
        }

        private static ItemBattery FindBattery(PhotonView itemView)
        {
            ItemBattery battery = itemView.GetComponentInChildren<ItemBattery>(true);
            if (battery == null)
            {
                battery = itemView.GetComponentInParent<ItemBattery>();
            }

            return battery;
        }

        private static PhotonView FindItemPhotonView(PhysGrabObject grabbedObject, ItemBattery battery)
        {
            // Prefers the view above the battery, then the one above the grabbed object, then any
            // view below it.
            PhotonView itemView = battery.GetComponentInParent<PhotonView>();
            if (itemView == null)
            {
                itemView = grabbedObject.GetComponentInParent<PhotonView>();
            }

            if (itemView == null)
            {
                itemView = grabbedObject.GetComponentInChildren<PhotonView>(true);
            }

            return itemView;
        }

        private static IEnumerator VerifyCharge(ItemBattery battery, string itemName, float lifeBefore, float lifeExpected)
        {
            // Waits half a second so network sync has time to overwrite the value before it is
            // checked.
            yield return new WaitForSeconds(ChargeVerifyDelaySeconds);

            if (battery == null)
                yield break;

            float lifeAfter = battery.batteryLife;
            // A rise of 0.01 or less counts as the charge not sticking.
            if (lifeAfter <= lifeBefore + 0.01f)
            {
                NexusRolesPlugin.Logger.LogWarning(
                    $"Engineer: charge on '{itemName}' did not stick (before {lifeBefore:0.#}, expected {lifeExpected:0.#}, now {lifeAfter:0.#}). " +
                    "The game may have overwritten it through network sync.");
                yield break;
            }

            NexusRolesPlugin.Logger.LogInfo(
                $"Engineer: charge on '{itemName}' confirmed (now {lifeAfter:0.#}).");
        }
    }
}
