// Stand-in for REPOLib (REPOLib, REPOLib.Modules), the mod library that loads asset bundles and
// registers shop items and player upgrades. Not REPOLib: only the members NexusRoles calls. A
// registered item reaches the StatsManager's items when the StatsManager starts; a player upgrade
// keeps the levels by steam ID and calls the upgrade callback with each new level.
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace REPOLib
{
    public static class BundleLoader
    {
        public static void LoadBundle(string path, Action<AssetBundle> onLoaded, bool loadContents = false)
        {
            AssetBundle bundle = AssetBundle.LoadFromFile(path);
            if (bundle == null)
            {
                Console.WriteLine($"[Error  :   REPOLib] Failed to load asset bundle at '{path}'.");
                return;
            }
            onLoaded(bundle);
        }
    }
}

namespace REPOLib.Modules
{
    public static class Items
    {
        private static readonly List<Item> registered = new();

        static Items()
        {
            EngineHost.Resetting += registered.Clear;
            new Harmony("REPOLib.Items").Patch(AccessTools.Method(typeof(StatsManager), "Start"),
                postfix: new HarmonyMethod(typeof(Items), nameof(AddToStatsManager)));
        }

        /// <summary>Returns null when an item of that name is already registered.</summary>
        public static Item RegisterItem(ItemAttributes itemAttributes)
        {
            Item item = itemAttributes.item;
            if (registered.Exists(i => i.name == item.name))
            {
                return null;
            }
            item.prefab = itemAttributes.gameObject;
            registered.Add(item);
            if (StatsManager.instance != null)
            {
                AddToStatsManager(StatsManager.instance);
            }
            return item;
        }

        private static void AddToStatsManager(StatsManager __instance)
        {
            foreach (Item item in registered)
            {
                __instance.itemDictionary[item.name] = item;
            }
        }
    }

    public class PlayerUpgrade(string upgradeId, Item item, Action<PlayerAvatar, int> upgradeAction)
    {
        public string UpgradeId { get; } = upgradeId;
        public Item Item { get; } = item;
        public Dictionary<string, int> PlayerDictionary { get; set; } = new();

        public int GetLevel(PlayerAvatar player) => PlayerDictionary.TryGetValue(player.steamID, out int level) ? level : 0;

        public void AddLevel(PlayerAvatar player)
        {
            int level = GetLevel(player) + 1;
            PlayerDictionary[player.steamID] = level;
            upgradeAction?.Invoke(player, level);
        }
    }

    public static class Upgrades
    {
        private static readonly Dictionary<string, PlayerUpgrade> upgrades = new();

        static Upgrades() => EngineHost.Resetting += upgrades.Clear;

        /// <summary>Returns null when the id is taken. The start callback is kept by the real
        /// library for level starts; nothing here calls it.</summary>
        public static PlayerUpgrade RegisterUpgrade(string upgradeId, Item item, Action<PlayerAvatar, int> startAction, Action<PlayerAvatar, int> upgradeAction)
        {
            if (upgrades.ContainsKey(upgradeId))
            {
                return null;
            }
            return upgrades[upgradeId] = new PlayerUpgrade(upgradeId, item, upgradeAction);
        }

        public static bool TryGetUpgrade(string upgradeId, out PlayerUpgrade playerUpgrade) => upgrades.TryGetValue(upgradeId, out playerUpgrade);
    }

    public class REPOLibItemUpgrade : MonoBehaviour
    {
        private string _upgradeId;
        private ItemToggle _itemToggle;

        /// <summary>Raises the upgrade level of the player who toggled the item.</summary>
        public void Upgrade()
        {
            PlayerAvatar player = PhotonView.Find(_itemToggle.playerTogglePhotonID)?.GetComponent<PlayerAvatar>();
            if (player != null && Upgrades.TryGetUpgrade(_upgradeId, out PlayerUpgrade upgrade))
            {
                upgrade.AddLevel(player);
            }
        }
    }
}
