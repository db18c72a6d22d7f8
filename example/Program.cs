// The start: plays the host's part. BepInEx loads the plug-in; the game loads a level with two
// enemies and the local player, and marks the level generated. It prints the log, the player's
// stats and the text drawn on screen. The role is the one saved in the config file.
using System;
using BepInEx;
using NexusRoles;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

Console.WriteLine($"Config folder: {Paths.ConfigPath}");
new GameObject("BepInEx_Manager").AddComponent<NexusRolesPlugin>();

SceneManager.LoadScene("Level");
new GameObject("Stats Manager").AddComponent<StatsManager>();
GameObject punManager = new GameObject("Pun Manager");
punManager.AddComponent<PhotonView>();
punManager.AddComponent<PunManager>();
new GameObject("Main Camera").AddComponent<Camera>();
for (int i = 0; i < 2; i++)
{
    GameObject enemy = new GameObject("Enemy " + i);
    enemy.transform.position = new Vector3(i * 4f - 2f, 0f, 10f);
    enemy.AddComponent<EnemyHealth>();
}

GameObject avatar = new GameObject("Player");
avatar.AddComponent<PhotonView>();
PlayerAvatar player = PlayerAvatar.instance = avatar.AddComponent<PlayerAvatar>();
player.steamID = "76561198000000001";
player.isLocal = true;
player.playerHealth = avatar.AddComponent<PlayerHealth>();
player.playerHealth.health = player.playerHealth.maxHealth = 100;
player.physGrabber = PhysGrabber.instance = avatar.AddComponent<PhysGrabber>();
player.physGrabber.grabRange = 4f;
player.physGrabber.grabStrength = 1f;
PlayerController controller = PlayerController.instance = avatar.AddComponent<PlayerController>();
(controller.MoveSpeed, controller.SprintSpeed, controller.CrouchSpeed) = (2f, 5f, 1f);
(controller.EnergyStart, controller.EnergyCurrent, controller.JumpForce, controller.sprintRechargeAmount) = (40f, 40f, 17f, 2f);
PrintStats("before the level");

EngineHost.Frame();
new GameObject("Level Generator").AddComponent<LevelGenerator>().GenerateDone();
EngineHost.Frame();
PrintStats("after the level is generated");
Console.WriteLine("On screen:\n" + EngineHost.ScreenText);

void PrintStats(string when) => Console.WriteLine(
    $"Player {when}: health {player.playerHealth.health}/{player.playerHealth.maxHealth}, speed {controller.MoveSpeed}/{controller.SprintSpeed}/{controller.CrouchSpeed}, " +
    $"stamina {controller.EnergyCurrent}/{controller.EnergyStart}, jump {controller.JumpForce}, grab range {player.physGrabber.grabRange}, strength {player.physGrabber.grabStrength}");
