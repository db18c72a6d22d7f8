// Stand-in for the game's own classes that NexusRoles reads, writes and patches. Not the game:
// plain classes holding those fields. Methods that a patch targets are not inlined. The run's
// level is the active scene: "Main Menu" and "Lobby Menu" are menus, "Shop" is the shop, and any
// other scene is a level.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static class SemiFunc
{
    public enum itemType { item_upgrade, cart, drone }
    public enum itemVolume { small, medium, large, upgrade }

    public static bool MenuLevel() => SceneManager.GetActiveScene().name is "Main Menu" or "Lobby Menu";
    public static bool RunIsLevel() => !MenuLevel();
    public static bool RunIsShop() => SceneManager.GetActiveScene().name == "Shop";
    public static string PlayerGetSteamID(PlayerAvatar player) => player.steamID;
    public static List<PlayerAvatar> PlayerGetList() => Object.FindObjectsOfType<PlayerAvatar>().ToList();
}

public class PhysAttribute : ScriptableObject
{
    public float mass;
}

public class Value : ScriptableObject
{
    public float valueMin, valueMax;
}

public class Item : ScriptableObject
{
    public string itemName;
    public SemiFunc.itemType itemType;
    public SemiFunc.itemVolume itemVolume;
    public Value value;
    public bool maxPurchase, physicalItem;
    public int maxPurchaseAmount, maxAmount, maxAmountInShop, minPlayerCount;
    public GameObject prefab;
}

public class RoomVolume : MonoBehaviour;

public class RoomVolumeCheck : MonoBehaviour
{
    public List<RoomVolume> CurrentRooms;
    public bool Continuous;
    public Vector3 currentSize, CheckPosition;
}

public class PhysGrabObject : MonoBehaviour
{
    public Rigidbody rb;
    public bool clientNonKinematic, overrideTagsAndLayers, ignoreGrabPointCentering;
    public List<PhysGrabber> playerGrabbing;
}

public class PhysGrabObjectBoxCollider : MonoBehaviour;
public class PhysGrabObjectCollider : MonoBehaviour;

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public bool particleDisable, particleBreakSmokeDisable, hasFreezeFrameOnBreakParticles, playerHurtDisable, slidingDisable,
        indestructibleBreakEffects, canHurtLogic, destroyDisable, isCart;
    public float particleMultiplier, fragility, durability;
}

public class NotValuableObject : MonoBehaviour
{
    public PhysAttribute physAttributePreset;
    public bool hasHealth, healthDestroy;
    public int healthMax;
}

public class ItemAttributes : MonoBehaviour
{
    public Item item;
    public Vector3 costOffset;
}

public class ItemToggle : MonoBehaviour
{
    public bool playSound, autoTurnOffWhenEquipped, toggleState;
    public int playerTogglePhotonID;
    public UnityEvent onToggle;

    /// <summary>A player uses the item; player is the view ID of that player's avatar.</summary>
    public void ToggleItem(bool toggle, int player)
    {
        toggleState = toggle;
        playerTogglePhotonID = player;
        onToggle?.Invoke();
    }
}

public class ItemUpgrade : MonoBehaviour
{
    public bool isPlayerUpgrade;
    public UnityEvent upgradeEvent;

    public void PlayerUpgrade() => upgradeEvent?.Invoke();
}

public class ItemBattery : MonoBehaviour
{
    public float batteryLife;
    public int batteryBars;
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Dictionary<string, int>> dictionaryOfDictionaries = new();
    public Dictionary<string, int> itemsPurchased = new();
    public Dictionary<string, Item> itemDictionary = new();

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class ShopManager : MonoBehaviour
{
    public List<Item> potentialItemUpgrades = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllItemsFromStatsManager()
    {
        potentialItemUpgrades = StatsManager.instance.itemDictionary.Values.Where(i => i.itemType == SemiFunc.itemType.item_upgrade).ToList();
    }
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateDone() => Generated = true;
}

public class PunManager : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public string steamID;
    public bool isLocal;
    public PlayerHealth playerHealth;
    public PhysGrabber physGrabber;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }

    public void Revive() => GetComponent<PhotonView>().RPC("ReviveRPC", RpcTarget.All);

    /// <summary>Runs on every client; the revived player has 1 health.</summary>
    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReviveRPC() => playerHealth.health = 1;
}

public class PlayerHealth : MonoBehaviour
{
    public int health, maxHealth;

    public void Heal(int healAmount) => health = Mathf.Min(maxHealth, health + healAmount);
    /// <summary>
    /// Health reaching 0 only sets the field here; in the game, a Hurt that brings health to 0
    /// kills the player.
    /// </summary>
    public void Hurt(int damage) => health = Mathf.Max(0, health - damage);
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public float EnergyStart, EnergyCurrent, MoveSpeed, SprintSpeed, CrouchSpeed, JumpForce, sprintRechargeAmount;
}

public class PhysGrabber : MonoBehaviour
{
    public static PhysGrabber instance;
    public bool grabbed;
    public PhysGrabObject grabbedPhysGrabObject;
    public float grabRange, grabStrength;
}

public class PlayerDeathHead : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
}

public class EnemyHealth : MonoBehaviour
{
    public bool dead;

    /// <summary>Runs on every client when the enemy dies.</summary>
    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeathRPC() => dead = true;
}
