using System.IO;
using BepInEx;
using NexusRoles.Roles.Patches;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NexusRoles.Tests
{
    /// <summary>
    /// The host's part for the tests: BepInEx loads the plug-in into a fresh game, and the game
    /// runs a level with its managers and the local player.
    /// </summary>
    internal sealed class Host
    {
        public static string ConfigFile => Path.Combine(Paths.ConfigPath, NexusRolesPlugin.PluginGuid + ".cfg");
        public NexusRolesConfig Settings => NexusRolesPlugin.Settings;
        public PlayerAvatar Player { get; private set; }
        public PlayerController Controller => PlayerController.instance;
        public guiManager Gui => NexusRolesPlugin.GUIinstance;

        /// <summary>
        /// A fresh game whose config file holds the given text, if any, before the plug-in loads.
        /// </summary>
        public static Host Load(string config = null, SystemLanguage language = SystemLanguage.English)
        {
            if (NexusRolesPlugin.Instance != null)
            {
                // The previous game's role is undone on its own player, and its patches removed.
                ClassManager.SetRole(-1, null);
                NexusRolesPlugin.Instance.harmony.UnpatchAll(NexusRolesPlugin.PluginGuid);
            }
            EngineHost.Reset();
            NexusRolesPlugin.GUIinstance = null;
            Application.systemLanguage = language;
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "NexusRolesTests");
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(ConfigFile, config ?? "");
            new GameObject("BepInEx_Manager").AddComponent<NexusRolesPlugin>();
            return new Host();
        }

        /// <summary>
        /// Loads the plug-in, saves the role, and runs a generated level.
        /// </summary>
        public static Host Level(string role, string config = null)
        {
            Host host = Load(config);
            host.Settings.SavedRole.Value = role;
            host.LoadLevel("Level");
            return host;
        }

        public void LoadLevel(string scene)
        {
            SceneManager.LoadScene(scene);
            if (Player == null)
            {
                // The stats, like the local player, last the whole run.
                Object.DontDestroyOnLoad(new GameObject("Stats Manager").AddComponent<StatsManager>());
            }
            GameObject punManager = new GameObject("Pun Manager");
            punManager.AddComponent<PhotonView>();
            punManager.AddComponent<PunManager>();
            new GameObject("Main Camera").AddComponent<Camera>();
            Player ??= AddPlayer("local", true);
            EngineHost.Frame();
            new GameObject("Level Generator").AddComponent<LevelGenerator>().GenerateDone();
            EngineHost.Frame();
        }

        public PlayerAvatar AddPlayer(string steamId, bool local = false)
        {
            GameObject avatar = new GameObject(steamId);
            avatar.AddComponent<PhotonView>();
            PlayerAvatar player = avatar.AddComponent<PlayerAvatar>();
            player.steamID = steamId;
            player.isLocal = local;
            player.playerHealth = avatar.AddComponent<PlayerHealth>();
            player.playerHealth.health = player.playerHealth.maxHealth = 100;
            player.physGrabber = avatar.AddComponent<PhysGrabber>();
            player.physGrabber.grabRange = 4f;
            player.physGrabber.grabStrength = 1f;
            if (local)
            {
                // The local player is kept from level to level.
                Object.DontDestroyOnLoad(avatar);
                PlayerAvatar.instance = player;
                PhysGrabber.instance = player.physGrabber;
                PlayerController controller = PlayerController.instance = avatar.AddComponent<PlayerController>();
                (controller.MoveSpeed, controller.SprintSpeed, controller.CrouchSpeed, controller.JumpForce) = (2f, 5f, 1f, 10f);
                (controller.EnergyStart, controller.EnergyCurrent, controller.sprintRechargeAmount) = (40f, 40f, 2f);
            }
            return player;
        }

        public static void Press(KeyCode key)
        {
            EngineHost.Press(key);
            EngineHost.Frame();
        }
    }
}
