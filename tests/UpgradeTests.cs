/*
 * Checks the two role upgrade items. Prefabs are looked up in StatsManager's item dictionary under
 * a prefixed key, spawned, and used on the local player's view ID. The tests assert the per-player
 * upgrade levels in Upgrader, their effect on guiManager and ScoutMarker, and whether the shop
 * offers or holds back the items.
 */
using System.Linq;
using NexusRoles.Roles.Patches;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace NexusRoles.Tests
{
    public class UpgradeTests
    {
        /// <summary>
        /// Spawns the item's prefab and runs one frame so its components start before the test uses
        /// it.
        /// </summary>
        private static GameObject Spawn(string itemName)
        {
            GameObject item = Object.Instantiate(StatsManager.instance.itemDictionary["REPORoles_upgrade " + itemName].prefab);
            EngineHost.Frame();
            return item;
        }

        [Fact]
        public void UsingASpawnedUpgradeRaisesThePlayersLevelAndItsEffect()
        {
            Host host = Host.Level("Mage");
            int viewId = host.Player.GetComponent<PhotonView>().ViewID;
            // The mana upgrade starts at level 3, so two uses take it to 5.
            Upgrader.SetStat(3, "local", "playerUpgradeManaRegeneration");

            Spawn("Mana Regeneration Upgrade").GetComponent<ItemToggle>().ToggleItem(true, viewId);
            Spawn("Mana Regeneration Upgrade").GetComponent<ItemToggle>().ToggleItem(true, viewId);
            Spawn("Scout Cooldown Upgrade").GetComponent<ItemToggle>().ToggleItem(true, viewId);

            Assert.Equal(5, Upgrader.GetStat("local", "playerUpgradeManaRegeneration"));
            Assert.Equal(1, Upgrader.GetStat("local", "playerUpgradeScoutCooldownReduction"));
            // The levels are carried into the live effects: mana regeneration rate 5, and one
            // Scout cooldown reduction.
            Assert.Equal((5, 1), (guiManager.manaRegenRate, ScoutMarker.reductionUpgrades));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheShopOffersBothUpgradesOnlyWhenEnabled(bool enabled)
        {
            Host host = Host.Load($"[Upgrades]\nEnable Role Upgrades in Shop = {enabled}");
            host.LoadLevel("Shop");
            ShopManager shop = new GameObject("Shop Manager").AddComponent<ShopManager>();

            // Builds the shop's upgrade list from the stats manager; it holds the two role
            // upgrades only when the setting is on.
            shop.GetAllItemsFromStatsManager();

            string[] offered = shop.potentialItemUpgrades.Select(item => item.itemName).ToArray();
            Assert.Equal(enabled ? new[] { "Mana Regeneration Upgrade", "Scout Cooldown Upgrade" } : new string[0], offered);
        }

        [Fact]
        public void InTheShopAnUnpurchasedUpgradeStaysOffUntilBought()
        {
            Host host = Host.Load();
            host.LoadLevel("Shop");
            GameObject item = Object.Instantiate(StatsManager.instance.itemDictionary["REPORoles_upgrade Scout Cooldown Upgrade"].prefab);
            ItemToggle toggle = item.GetComponent<ItemToggle>();
            // The toggle is switched off by hand, as an unbought shop item would be.
            toggle.enabled = false;

            EngineHost.Frame();
            Assert.False(toggle.enabled);
            // Once the item has a purchase count, the next frame turns its toggle on.
            StatsManager.instance.itemsPurchased["REPORoles_upgrade Scout Cooldown Upgrade"] = 1;
            EngineHost.Frame();
            Assert.True(toggle.enabled);
        }
    }
}
