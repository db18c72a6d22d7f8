/*
 * Sets up a BepInEx plugin that binds config, registers a settings menu, applies Harmony patches
 * and creates a persistent GUI object the first time a scene loads while none exists. It then
 * loads an asset bundle and turns two bundle assets into shop upgrade items: each Item is
 * validated, its prefab is given network, physics, grab and consumption components, and both are
 * registered with REPOLib. When REPOLib applies an upgrade level, the level is stored per player
 * under a stat key in StatsManager's dictionaries, and for the local player it is copied into the
 * mana regeneration rate or the scout cooldown reduction. On spawned items, a nested MonoBehaviour
 * connects the item's toggle to the REPOLib upgrade call.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using REPOLib;
using REPOLib.Modules;
using Photon.Pun;
using HarmonyLib;
using MenuLib;
using NexusRoles.Roles;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.VisualScripting;
using UnityEngine.SceneManagement;

namespace NexusRoles
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
	[BepInDependency("nickklmao.menulib", "2.6.2")]
	[BepInDependency("nickklmao.repoconfig", "1.2.7")]
    [BepInDependency("PxntxrezStudio.REPOConomyPlus", BepInDependency.DependencyFlags.SoftDependency)]
	/**<summary>Main plugin class for Nexus: Roles. Handles loading roles & upgrades and exports stat values.</summary>**/
    public class NexusRolesPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also names the Harmony instance below, so every patch applied here is registered under
        /// this id.
        /// </summary>
        public const string PluginGuid = "com.dranovex.nuageroles";
        public const string PluginName = "NexusRoles";
        public const string PluginVersion = "4.1.4";
        public const string AssetBundleName = "NexusRoles_assets";
        /// <summary>
        /// Each stat key is used as a key in StatsManager.dictionaryOfDictionaries and also selects
        /// the local effect in ApplyLocalRoleUpgradeEffects, so both uses must agree.
        /// </summary>
        private const string ManaUpgradeStatKey = "playerUpgradeManaRegeneration";
        private const string ScoutUpgradeStatKey = "playerUpgradeScoutCooldownReduction";
        /// <summary>
        /// Assigned to RoomVolumeCheck.currentSize on every prepared upgrade prefab.
        /// </summary>
        private static readonly UnityEngine.Vector3 UpgradeColliderSize = new UnityEngine.Vector3(0.17882313f, 0.26898482f, 0.07221024f);
        /// <summary>
        /// Created on first use by GetUpgradePhysAttributePreset and then shared by every upgrade
        /// prefab.
        /// </summary>
        private static PhysAttribute upgradePhysAttributePreset;
        /// <summary>
        /// Each entry gives the bundle asset name (used for both the Item and the GameObject), the
        /// REPOLib upgrade id and the stat key. This array drives both the bundle callback in Awake
        /// and AttachRegisteredUpgradeDictionaries.
        /// </summary>
        private static readonly RoleUpgradeDefinition[] RoleUpgradeDefinitions =
        {
            new RoleUpgradeDefinition("Mana Regeneration Upgrade", "ManaRegeneration", ManaUpgradeStatKey),
            new RoleUpgradeDefinition("Scout Cooldown Upgrade", "ScoutCooldownReduction", ScoutUpgradeStatKey)
        };
        public readonly Harmony harmony = new(PluginGuid);
		public static NexusRolesPlugin Instance { get; private set; } = null!;
		internal new static ManualLogSource Logger { get; private set; } = null!;
		public static NexusRolesConfig Settings { get; private set; } = null!;
		public static string getPath()
		{
    		// Points at the bundle file that sits in the same folder as the plugin assembly.
    		return Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), AssetBundleName);
		}
		 /**<summary>Initializes the plugin by loading stat values from config and registering menu entries. This method is called when the plugin is loaded by BepInEx.<seealso cref="NexusRolesConfig"/></summary>**/
		private void Awake()
		{
			Instance = this;
			// Logger and Settings are set before anything below logs or reads config.
			Logger = base.Logger;
			Settings = new NexusRolesConfig(Config);
			Settings.Bind();
			// The callback refreshes the mana display only when the GUI object already exists,
			// which is not the case until the first scene has loaded.
			Settings.RegisterMenu(() =>
			{
				if (NexusRolesPlugin.GUIinstance != null)
				{
					NexusRolesPlugin.GUIinstance.UpdateManaDisplay();
				}
			});
			if (Instance == null) 
			{
	    		Instance = this;
			}
           harmony.PatchAll(typeof(NexusRolesPlugin));
            harmony.PatchAll(typeof(Roles.Sender));
            Logger.LogInfo($"Plugin {PluginName} v{PluginVersion} loaded successfully.");
			// Runs on every scene load, but the object is created only while GUIinstance is null;
			// DontDestroyOnLoad keeps it alive across scenes, so later loads find it and skip
			// creation.
			SceneManager.sceneLoaded += delegate (Scene scene, LoadSceneMode mode)
			{
		    	if (NexusRolesPlugin.GUIinstance == null)
		    	{
					GameObject obj = new GameObject();
					NexusRolesPlugin.GUIinstance = obj.AddComponent<Roles.Patches.guiManager>();
		        	NexusRolesPlugin.GUIinstance.text = "";
		        	NexusRolesPlugin.GUIinstance.color = Color.cyan;
			    	UnityEngine.Object.DontDestroyOnLoad(obj);
		    	}
			};
			harmony.PatchAll(typeof(PunManagerPatch));
            harmony.PatchAll(typeof(Roles.PlayerAvatarPatch));
			harmony.PatchAll(typeof(Roles.Patches.StatsManagerPatch));
			harmony.PatchAll(typeof(Roles.Patches.ShopManagerPatch));
			harmony.PatchAll(typeof(Roles.EnemyHealthPatch));
			// Each definition is handled on its own: a failed check logs and continues, and the
			// try/catch keeps an exception in one upgrade from stopping the others.
			BundleLoader.LoadBundle(getPath(), assetBundle =>
			{
				foreach (RoleUpgradeDefinition upgrade in RoleUpgradeDefinitions)
				{
					try
					{
						string upgradeName = upgrade.AssetName;
						Item foundUpgradeItem = assetBundle.LoadAsset<Item>(upgradeName);
						if (foundUpgradeItem == null)
						{
							Logger.LogError($"Failed loading Item asset '{upgradeName}' from bundle.");
							continue;
						}
						GameObject foundUpgradePrefab = assetBundle.LoadAsset<GameObject>(upgradeName);
						if (foundUpgradePrefab == null)
						{
							Logger.LogError($"Failed loading prefab for upgrade '{upgradeName}'. Make sure the prefab is included in the bundle.");
							continue;
						}
						// The renamed Item name is the key that IsPurchased looks up in
						// itemsPurchased; for the mana entry it becomes "REPORoles_upgrade Mana
						// Regeneration Upgrade".
						string legacyUpgradeName = "REPORoles_upgrade " + upgradeName;
						foundUpgradePrefab.name = legacyUpgradeName;
						foundUpgradeItem.name = legacyUpgradeName;
						foundUpgradeItem.itemName = upgradeName ?? "";
						foundUpgradeItem.physicalItem = true;
						// Validation runs before the prefab is modified, so a rejected Item leaves
						// its prefab untouched.
						if (!ValidateUpgradeItem(foundUpgradeItem, upgradeName))
						{
							continue;
						}
						ItemAttributes grabbableUpgradeItem = PrepareUpgradePrefab(foundUpgradePrefab, foundUpgradeItem, upgrade);
						if (grabbableUpgradeItem == null)
						{
							continue;
						}
						// A null result is only logged; the upgrade registration below still runs.
						var itemRef = Items.RegisterItem(grabbableUpgradeItem);
						if (itemRef == null)
						{
							Logger.LogWarning($"Items.RegisterItem returned null for '{upgradeName}'. It may already be registered or there was an error.");
						}
						else
						{
							Logger.LogInfo($"Registered upgrade item '{upgradeName}'.");
						}
						// Both callbacks route to ApplyRoleUpgradeLevel with the same captured
						// definition, so whichever one REPOLib invokes, the level is stored the
						// same way.
						var upgradeRef = REPOLib.Modules.Upgrades.RegisterUpgrade(
							upgrade.UpgradeId,
							foundUpgradeItem,
							(PlayerAvatar player, int level) => ApplyRoleUpgradeLevel(upgrade, player, level),
							(PlayerAvatar player, int level) => ApplyRoleUpgradeLevel(upgrade, player, level));
						// A null result can mean the id is already taken, so the existing upgrade
						// is looked up and still receives the stat dictionary.
						if (upgradeRef == null)
						{
							if (Upgrades.TryGetUpgrade(upgrade.UpgradeId, out var existingUpgrade) && existingUpgrade != null)
							{
								AttachUpgradeDictionary(upgrade, existingUpgrade);
								Logger.LogWarning($"Role upgrade '{upgradeName}' was already registered; attached existing REPOLib id '{upgrade.UpgradeId}'.");
							}
							else
							{
								Logger.LogWarning($"Failed to register role upgrade '{upgradeName}' with REPOLib id '{upgrade.UpgradeId}'.");
							}
						}
						else
						{
							AttachUpgradeDictionary(upgrade, upgradeRef);
							Logger.LogInfo($"Registered role upgrade '{upgradeName}' with REPOLib id '{upgrade.UpgradeId}' and stat key '{upgrade.StatKey}'.");
						}
					}
					catch (Exception ex)
					{
						Logger.LogError($"Exception while registering upgrade '{upgrade.AssetName}': {ex}");
					}
				}
			}, false);
        }
		/// <summary>
		/// Checks run in order and the first failure logs and returns false; for example an Item
		/// with maxAmountInShop 0 passes the type, volume and purchase checks but is rejected by
		/// the shop-count check.
		/// </summary>
		private static bool ValidateUpgradeItem(Item item, string upgradeName)
		{
			if (item.value == null)
			{
				Logger.LogError($"Upgrade Item asset '{upgradeName}' has no Value asset. Fix the bundle and rebuild it.");
				return false;
			}
			if (item.itemType != SemiFunc.itemType.item_upgrade)
			{
				Logger.LogError($"Upgrade Item asset '{upgradeName}' has itemType '{item.itemType}', expected '{SemiFunc.itemType.item_upgrade}'. Fix the bundle and rebuild it.");
				return false;
			}
			if (item.itemVolume != SemiFunc.itemVolume.upgrade)
			{
				Logger.LogError($"Upgrade Item asset '{upgradeName}' has itemVolume '{item.itemVolume}', expected '{SemiFunc.itemVolume.upgrade}'. Fix the bundle and rebuild it.");
				return false;
			}
			if (!item.maxPurchase || item.maxPurchaseAmount <= 0)
			{
				Logger.LogError($"Upgrade Item asset '{upgradeName}' must enable maxPurchase and set maxPurchaseAmount above zero. Fix the bundle and rebuild it.");
				return false;
			}
			if (item.maxAmount <= 0 || item.maxAmountInShop <= 0 || item.minPlayerCount <= 0)
			{
				Logger.LogError($"Upgrade Item asset '{upgradeName}' has invalid shop counts. Fix the bundle and rebuild it.");
				return false;
			}
			Logger.LogInfo($"Loaded upgrade Item asset '{upgradeName}' with value seed {item.value.valueMin}-{item.value.valueMax}.");
			return true;
		}
		/// <summary>
		/// Only a missing Rigidbody or a missing grab collider aborts with null; every other
		/// component is reused if present or added.
		/// </summary>
		private static ItemAttributes PrepareUpgradePrefab(GameObject prefab, Item item, RoleUpgradeDefinition upgrade)
		{
			string upgradeName = upgrade.AssetName;
			Rigidbody rb = prefab.GetComponent<Rigidbody>();
			if (rb == null)
			{
				Logger.LogError($"Upgrade prefab '{upgradeName}' has no Rigidbody. Fix the bundle prefab and rebuild it.");
				return null;
			}
			PhotonView photonView = prefab.GetComponent<PhotonView>() ?? prefab.AddComponent<PhotonView>();
			PhotonTransformView photonTransformView = prefab.GetComponent<PhotonTransformView>() ?? prefab.AddComponent<PhotonTransformView>();
			RoomVolumeCheck roomVolumeCheck = prefab.GetComponent<RoomVolumeCheck>() ?? prefab.AddComponent<RoomVolumeCheck>();
			// Ensures the room list exists so code reading CurrentRooms does not hit null.
			if (roomVolumeCheck.CurrentRooms == null)
			{
				roomVolumeCheck.CurrentRooms = new List<RoomVolume>();
			}
			roomVolumeCheck.Continuous = true;
			roomVolumeCheck.currentSize = UpgradeColliderSize;
			roomVolumeCheck.CheckPosition = Vector3.zero;

			PhysGrabObject physGrabObject = prefab.GetComponent<PhysGrabObject>() ?? prefab.AddComponent<PhysGrabObject>();
			// The grab object is bound to the prefab's own Rigidbody checked above.
			physGrabObject.rb = rb;
			physGrabObject.clientNonKinematic = true;
			physGrabObject.overrideTagsAndLayers = true;
			physGrabObject.ignoreGrabPointCentering = false;
			if (physGrabObject.playerGrabbing == null)
			{
				physGrabObject.playerGrabbing = new List<PhysGrabber>();
			}

			ConfigureUpgradeTemplateChildren(prefab.transform, upgradeName);
			// Without a usable Semi Box Collider the prefab cannot be grabbed, so preparation
			// stops and Awake skips registering this upgrade.
			BoxCollider boxCollider = ConfigureGrabCollider(prefab.transform, physGrabObject, upgradeName);
			if (boxCollider == null)
			{
				return null;
			}

			PhysGrabObjectImpactDetector impactDetector = prefab.GetComponent<PhysGrabObjectImpactDetector>() ?? prefab.AddComponent<PhysGrabObjectImpactDetector>();
			ConfigureUpgradeImpactDetector(impactDetector);

			NotValuableObject notValuableObject = prefab.GetComponent<NotValuableObject>() ?? prefab.AddComponent<NotValuableObject>();
			notValuableObject.physAttributePreset = GetUpgradePhysAttributePreset();
			notValuableObject.hasHealth = false;
			notValuableObject.healthDestroy = false;
			notValuableObject.healthMax = 0;

			ItemAttributes itemAttributes = prefab.GetComponent<ItemAttributes>() ?? prefab.AddComponent<ItemAttributes>();
			itemAttributes.item = item;
			itemAttributes.costOffset = new Vector3(0f, 0.18f, 0f);
			// These links are written by reflection; SetFieldIfAvailable silently skips any name
			// the type does not declare.
			SetFieldIfAvailable(typeof(ItemAttributes), itemAttributes, "roomVolumeCheck", roomVolumeCheck);
			SetFieldIfAvailable(typeof(ItemAttributes), itemAttributes, "physGrabObject", physGrabObject);
			SetFieldIfAvailable(typeof(ItemAttributes), itemAttributes, "photonView", photonView);
			SetFieldIfAvailable(typeof(PhysGrabObject), physGrabObject, "roomVolumeCheck", roomVolumeCheck);
			SetFieldIfAvailable(typeof(PhysGrabObject), physGrabObject, "photonView", photonView);
			SetFieldIfAvailable(typeof(PhysGrabObject), physGrabObject, "photonTransformView", photonTransformView);
			SetFieldIfAvailable(typeof(PhysGrabObject), physGrabObject, "impactDetector", impactDetector);

			REPOLib.Modules.REPOLibItemUpgrade itemUpgrade = prefab.GetComponent<REPOLib.Modules.REPOLibItemUpgrade>() ?? prefab.AddComponent<REPOLib.Modules.REPOLibItemUpgrade>();
			// Stores the REPOLib upgrade id on the item so that its Upgrade call applies the
			// matching registered upgrade.
			HarmonyLib.AccessTools.Field(typeof(REPOLib.Modules.REPOLibItemUpgrade), "_upgradeId").SetValue(itemUpgrade, upgrade.UpgradeId);
			if (!ConfigureUpgradeConsumption(prefab, upgrade))
			{
				return null;
			}
			// Wires the item's events again on each instance at runtime; see
			// NexusRolesUpgradeRuntimeBinder.
			NexusRolesUpgradeRuntimeBinder runtimeBinder = prefab.GetComponent<NexusRolesUpgradeRuntimeBinder>() ?? prefab.AddComponent<NexusRolesUpgradeRuntimeBinder>();
			runtimeBinder.upgradeName = upgradeName;
			Logger.LogInfo($"Prepared upgrade prefab '{upgradeName}' with runtime shop item components, REPOLib upgrade id '{upgrade.UpgradeId}', and collider '{boxCollider.name}'.");
			return itemAttributes;
		}
		/// <summary>
		/// Hides the Particle Effects child, creating one if needed, and gives the toggle and
		/// upgrade fresh empty events that the runtime binder fills in later.
		/// </summary>
		private static bool ConfigureUpgradeConsumption(GameObject prefab, RoleUpgradeDefinition upgrade)
		{
			string upgradeName = upgrade.AssetName;
			EnsureParticleEffects(prefab.transform, upgradeName);

			ItemToggle itemToggle = prefab.GetComponent<ItemToggle>() ?? prefab.AddComponent<ItemToggle>();
			itemToggle.playSound = false;
			itemToggle.autoTurnOffWhenEquipped = true;
			itemToggle.onToggle = new UnityEngine.Events.UnityEvent();

			ItemUpgrade itemUpgrade = prefab.GetComponent<ItemUpgrade>() ?? prefab.AddComponent<ItemUpgrade>();
			itemUpgrade.isPlayerUpgrade = true;
			itemUpgrade.upgradeEvent = new UnityEngine.Events.UnityEvent();
			return true;
		}
		/// <summary>
		/// For each definition that REPOLib already knows by id, points that upgrade at the current
		/// StatsManager dictionary; ids that are not registered are skipped.
		/// </summary>
		internal static void AttachRegisteredUpgradeDictionaries()
		{
			foreach (RoleUpgradeDefinition upgrade in RoleUpgradeDefinitions)
			{
				if (REPOLib.Modules.Upgrades.TryGetUpgrade(upgrade.UpgradeId, out var playerUpgrade) && playerUpgrade != null)
				{
					AttachUpgradeDictionary(upgrade, playerUpgrade);
				}
			}
		}
		/// <summary>
		/// When no StatsManager exists, EnsureUpgradeDictionary returns null and the REPOLib
		/// upgrade keeps whatever dictionary it had.
		/// </summary>
		private static void AttachUpgradeDictionary(RoleUpgradeDefinition upgrade, REPOLib.Modules.PlayerUpgrade playerUpgrade)
		{
			Dictionary<string, int> statDictionary = EnsureUpgradeDictionary(upgrade.StatKey);
			if (statDictionary == null)
			{
				return;
			}
			playerUpgrade.PlayerDictionary = statDictionary;
		}
		/// <summary>
		/// Ignores a null player and warns on an empty steam ID; otherwise stores the level for
		/// that steam ID under the stat key, and refreshes runtime values only for the local
		/// player.
		/// </summary>
		private static void ApplyRoleUpgradeLevel(RoleUpgradeDefinition upgrade, PlayerAvatar player, int level)
		{
			if (player == null)
			{
				return;
			}
			string steamId = SemiFunc.PlayerGetSteamID(player);
			if (string.IsNullOrEmpty(steamId))
			{
				Logger.LogWarning($"Could not apply role upgrade '{upgrade.AssetName}': player steam ID was empty.");
				return;
			}
			Roles.Patches.Upgrader.SetStat(level, steamId, upgrade.StatKey);
			if (player.isLocal)
			{
				ApplyLocalRoleUpgradeEffects(upgrade.StatKey);
			}
			Logger.LogInfo($"Applied role upgrade '{upgrade.AssetName}' at level {level} for {steamId}.");
		}
		/// <summary>
		/// Gets or creates the stat's dictionary: the first call for a key adds an empty dictionary
		/// to StatsManager, and later calls return that same instance. Returns null when there is
		/// no StatsManager.
		/// </summary>
		internal static Dictionary<string, int> EnsureUpgradeDictionary(string statKey)
		{
			if (StatsManager.instance == null)
			{
				return null;
			}
			if (!StatsManager.instance.dictionaryOfDictionaries.TryGetValue(statKey, out var statDictionary))
			{
				statDictionary = new Dictionary<string, int>();
				StatsManager.instance.dictionaryOfDictionaries.Add(statKey, statDictionary);
			}
			return statDictionary;
		}
		/// <summary>
		/// A stat key matching neither constant does nothing.
		/// </summary>
		private static void ApplyLocalRoleUpgradeEffects(string statKey)
		{
			if (statKey == ManaUpgradeStatKey)
			{
				Update_ManaRegeneration();
				return;
			}
			if (statKey == ScoutUpgradeStatKey)
			{
				Update_ScoutCooldown();
			}
		}
		/// <summary>
		/// Clears the detector's particle, hurt, sliding and break flags, with fragility 0 and
		/// durability 100; the reflected fields are set only where the game's type declares them.
		/// </summary>
		private static void ConfigureUpgradeImpactDetector(PhysGrabObjectImpactDetector impactDetector)
		{
			impactDetector.particleDisable = true;
			impactDetector.particleBreakSmokeDisable = true;
			impactDetector.hasFreezeFrameOnBreakParticles = false;
			impactDetector.particleMultiplier = 0f;
			impactDetector.playerHurtDisable = true;
			impactDetector.slidingDisable = true;
			impactDetector.indestructibleBreakEffects = false;
			impactDetector.canHurtLogic = false;
			impactDetector.destroyDisable = false;
			impactDetector.isCart = false;
			impactDetector.fragility = 0f;
			impactDetector.durability = 100f;

			SetFieldIfAvailable(typeof(PhysGrabObjectImpactDetector), impactDetector, "impactDisable", true);
			SetFieldIfAvailable(typeof(PhysGrabObjectImpactDetector), impactDetector, "breakLogic", false);
			SetFieldIfAvailable(typeof(PhysGrabObjectImpactDetector), impactDetector, "audioActive", false);
			SetFieldIfAvailable(typeof(PhysGrabObjectImpactDetector), impactDetector, "breakLevelHeavy", 0);
			SetFieldIfAvailable(typeof(PhysGrabObjectImpactDetector), impactDetector, "breakLevelMedium", 0);
			SetFieldIfAvailable(typeof(PhysGrabObjectImpactDetector), impactDetector, "breakLevelLight", 0);
		}
		private static PhysAttribute GetUpgradePhysAttributePreset()
		{
			if (upgradePhysAttributePreset == null)
			{
				upgradePhysAttributePreset = ScriptableObject.CreateInstance<PhysAttribute>();
				upgradePhysAttributePreset.name = "Repo Roles Upgrade PhysAttribute";
				// One preset with mass 0.25 is shared by all upgrade prefabs.
				upgradePhysAttributePreset.mass = 0.25f;
			}
			return upgradePhysAttributePreset;
		}
		/// <summary>
		/// Missing children here only log warnings; preparation continues.
		/// </summary>
		private static void ConfigureUpgradeTemplateChildren(Transform root, string upgradeName)
		{
			Transform forceGrabPoint = root.Find("Force Grab Point");
			if (forceGrabPoint != null)
			{
				SetLayerIfAvailable(forceGrabPoint.gameObject, "PhysGrabObject");
				TrySetTag(forceGrabPoint.gameObject, "Untagged");
			}
			else
			{
				Logger.LogWarning($"Upgrade prefab '{upgradeName}' is missing child 'Force Grab Point'. Fix the bundle prefab and rebuild it.");
			}
			if (root.Find("ItemEquipCube") == null)
			{
				Logger.LogWarning($"Upgrade prefab '{upgradeName}' is missing child 'ItemEquipCube'. Fix the bundle prefab and rebuild it.");
			}
		}
		/// <summary>
		/// A missing Particle Effects child is replaced with an empty placeholder; in both cases
		/// the child is deactivated.
		/// </summary>
		private static void EnsureParticleEffects(Transform root, string upgradeName)
		{
			Transform particleEffects = root.Find("Particle Effects");
			if (particleEffects == null)
			{
				GameObject particleEffectsObject = new GameObject("Particle Effects");
				particleEffects = particleEffectsObject.transform;
				particleEffects.SetParent(root, false);
				Logger.LogWarning($"Upgrade prefab '{upgradeName}' is missing child 'Particle Effects'. Created an empty runtime placeholder.");
			}
			particleEffects.gameObject.SetActive(false);
		}
		/// <summary>
		/// Returns null when the child or its BoxCollider is missing; otherwise it adds the grab
		/// collider components that are absent and links the collider to the grab object.
		/// </summary>
		private static BoxCollider ConfigureGrabCollider(Transform root, PhysGrabObject physGrabObject, string upgradeName)
		{
			Transform colliderChild = root.Find("Semi Box Collider");
			if (colliderChild == null)
			{
				Logger.LogError($"Upgrade prefab '{upgradeName}' is missing child 'Semi Box Collider'. Fix the bundle prefab and rebuild it.");
				return null;
			}
			SetLayerIfAvailable(colliderChild.gameObject, "PhysGrabObject");
			TrySetTag(colliderChild.gameObject, "Phys Grab Object");
			BoxCollider boxCollider = colliderChild.GetComponent<BoxCollider>();
			if (boxCollider == null)
			{
				Logger.LogError($"Upgrade prefab '{upgradeName}' child 'Semi Box Collider' has no BoxCollider. Fix the bundle prefab and rebuild it.");
				return null;
			}
			if (colliderChild.GetComponent<PhysGrabObjectBoxCollider>() == null)
			{
				colliderChild.gameObject.AddComponent<PhysGrabObjectBoxCollider>();
			}
			PhysGrabObjectCollider physGrabObjectCollider = colliderChild.GetComponent<PhysGrabObjectCollider>() ?? colliderChild.gameObject.AddComponent<PhysGrabObjectCollider>();
			SetFieldIfAvailable(typeof(PhysGrabObjectCollider), physGrabObjectCollider, "physGrabObject", physGrabObject);
			return boxCollider;
		}
		private static void SetLayerIfAvailable(GameObject gameObject, string layerName)
		{
			// NameToLayer returns -1 for an undefined layer, in which case the object keeps its
			// current layer.
			int layer = LayerMask.NameToLayer(layerName);
			if (layer >= 0)
			{
				gameObject.layer = layer;
			}
		}
		private static void TrySetTag(GameObject gameObject, string tag)
		{
			try
			{
				// Unity throws UnityException for a tag that is not defined in the project; it is
				// logged instead of aborting preparation.
				gameObject.tag = tag;
			}
			catch (UnityException)
			{
				Logger.LogWarning($"Could not set upgrade prefab tag '{tag}'.");
			}
		}
		private static void SetFieldIfAvailable(Type type, object instance, string fieldName, object value)
		{
			// AccessTools.Field returns null when no field of that name exists, which makes this
			// call a no-op.
			var field = HarmonyLib.AccessTools.Field(type, fieldName);
			if (field != null)
			{
				field.SetValue(instance, value);
			}
		}
		public static void Update_ManaRegeneration()
		{
		            // Updates only inside a generated non-menu level, copying the local player's
		            // stored level into guiManager.manaRegenRate.
		            if (LevelGenerator.Instance.Generated && !SemiFunc.MenuLevel())
		            {
		                Roles.Patches.guiManager.manaRegenRate = Roles.Patches.Upgrader.GetStat(PlayerAvatar.instance.steamID, ManaUpgradeStatKey);
		            }
		}
		public static void Update_ScoutCooldown()
		{
		            // Same guard as above; copies the local player's stored level into
		            // ScoutMarker.reductionUpgrades.
		            if (LevelGenerator.Instance.Generated && !SemiFunc.MenuLevel())
		            {
		                ScoutMarker.reductionUpgrades = Roles.Patches.Upgrader.GetStat(PlayerAvatar.instance.steamID, ScoutUpgradeStatKey);
		            }
		}
		public static Font newFont = null;
		public static Roles.Patches.guiManager GUIinstance = null;
		/// <summary>
		/// Immutable triple linking a bundle asset to its REPOLib id and stat key.
		/// </summary>
		private sealed class RoleUpgradeDefinition
		{
			public RoleUpgradeDefinition(string assetName, string upgradeId, string statKey)
			{
				AssetName = assetName;
				UpgradeId = upgradeId;
				StatKey = statKey;
			}
			public string AssetName { get; }
			public string UpgradeId { get; }
			public string StatKey { get; }
		}
		/// <summary>
		/// Runs on each spawned upgrade instance: Awake and Start bind the events, and Update
		/// retries if components are missing or binding has not happened yet, and enables the
		/// toggle once the item is usable.
		/// </summary>
		private sealed class NexusRolesUpgradeRuntimeBinder : MonoBehaviour
		{
			public string upgradeName = string.Empty;
			private ItemToggle itemToggle;
			private ItemUpgrade itemUpgrade;
			private REPOLib.Modules.REPOLibItemUpgrade repoLibUpgrade;
			private ItemAttributes itemAttributes;
			private bool eventsBound;
			private void Awake()
			{
				RefreshComponents();
				BindRuntimeEvents();
			}
			private void Start()
			{
				RefreshComponents();
				BindRuntimeEvents();
				EnableToggleWhenUsable();
			}
			private void Update()
			{
				// Fetches the components again if any cached reference is null.
				if (itemToggle == null || itemUpgrade == null || repoLibUpgrade == null || itemAttributes == null)
				{
					RefreshComponents();
				}
				if (!eventsBound)
				{
					BindRuntimeEvents();
				}
				EnableToggleWhenUsable();
			}
			private void RefreshComponents()
			{
				itemToggle = GetComponent<ItemToggle>();
				itemUpgrade = GetComponent<ItemUpgrade>();
				repoLibUpgrade = GetComponent<REPOLib.Modules.REPOLibItemUpgrade>();
				itemAttributes = GetComponent<ItemAttributes>();
			}
			private void BindRuntimeEvents()
			{
				// Binding waits until the toggle, ItemUpgrade and REPOLib component are all
				// present; eventsBound stays false so Update retries.
				if (itemToggle == null || itemUpgrade == null || repoLibUpgrade == null)
				{
					return;
				}
				itemToggle.playSound = false;
				itemToggle.autoTurnOffWhenEquipped = true;
				itemToggle.onToggle ??= new UnityEngine.Events.UnityEvent();
				// Builds the chain toggle → ItemUpgrade.PlayerUpgrade → upgradeEvent →
				// REPOLibItemUpgrade.Upgrade; clearing listeners first stops the Awake and Start
				// calls from adding duplicates.
				itemToggle.onToggle.RemoveAllListeners();
				itemToggle.onToggle.AddListener(itemUpgrade.PlayerUpgrade);
				itemUpgrade.isPlayerUpgrade = true;
				itemUpgrade.upgradeEvent ??= new UnityEngine.Events.UnityEvent();
				itemUpgrade.upgradeEvent.RemoveAllListeners();
				itemUpgrade.upgradeEvent.AddListener(repoLibUpgrade.Upgrade);
				SetFieldIfAvailable(typeof(REPOLib.Modules.REPOLibItemUpgrade), repoLibUpgrade, "_itemToggle", itemToggle);
				eventsBound = true;
			}
			/// <summary>
			/// Only ever switches the toggle on, never off.
			/// </summary>
			private void EnableToggleWhenUsable()
			{
				if (itemToggle != null && !itemToggle.enabled && IsUsable())
				{
					itemToggle.enabled = true;
				}
			}
			private bool IsUsable()
			{
				// Outside the shop the item is always usable; inside the shop only after purchase,
				// so an itemsPurchased count of 0 for its name keeps it disabled.
				return !SemiFunc.RunIsShop() || IsPurchased();
			}
			private bool IsPurchased()
			{
				if (StatsManager.instance == null || itemAttributes?.item == null)
				{
					return false;
				}
				// A missing key counts as not purchased.
				return StatsManager.instance.itemsPurchased.TryGetValue(itemAttributes.item.name, out int amount) && amount > 0;
			}
		}
	}
}
