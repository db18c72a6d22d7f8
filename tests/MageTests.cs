/*
 * Drives a Mage level built by Host.Level and checks the spells by their effects: key presses
 * spend mana from 8 and change health and the controller's speeds and jump force, boosts wear off
 * on time, mana returns, and the drawn mana follows a settings toggle. EngineHost.Run advances
 * game time in 0.1 s frames, so boost ends and regeneration can be timed.
 */
using System.Linq;
using MenuLib;
using MenuLib.MonoBehaviors;
using NexusRoles.Roles.Patches;
using UnityEngine;
using Xunit;

namespace NexusRoles.Tests
{
    public class MageTests
    {
        [Fact]
        public void AMageCastsHealAndSpeedAndTheSpeedBoostEnds()
        {
            Host host = Host.Level("Mage");
            host.Player.playerHealth.health = 50;
            Assert.Contains("Mana: 8/8", EngineHost.ScreenText);

            Host.Press(KeyCode.H);
            Host.Press(KeyCode.J);
            Assert.Equal(55, host.Player.playerHealth.health);
            // Heal adds 5 (50 → 55); the speed boost lifts move 2 → 2.8 and sprint 5 → 7, from the
            // base values checked at the end; H and J spend 1 + 2 mana.
            Assert.Equal((2.8f, 7f), (host.Controller.MoveSpeed, host.Controller.SprintSpeed));
            Assert.Contains("Mana: 5/8", EngineHost.ScreenText);
            Host.Press(KeyCode.M);
            Assert.Contains("[H] Heal - 1 mana\n[N] Stamina refill - 1 mana\n[J] Speed boost - 2 mana", EngineHost.ScreenText);
            Host.Press(KeyCode.M);
            Assert.DoesNotContain("[H] Heal", EngineHost.ScreenText);

            // At 29 s the boost still holds; by 30 s move, sprint and crouch speeds are back to 2,
            // 5 and 1.
            EngineHost.Run(29f);
            Assert.Equal(2.8f, host.Controller.MoveSpeed, 4);
            EngineHost.Run(1f);
            Assert.Equal((2f, 5f, 1f), (host.Controller.MoveSpeed, host.Controller.SprintSpeed, host.Controller.CrouchSpeed));
        }

        [Fact]
        public void TooLittleManaCastsNothing()
        {
            Host host = Host.Level("Mage");
            host.Player.playerHealth.health = 50;

            // An overcharge costs 3, as the regen test's 8 → 5 shows, so O, O and J spend 3 + 3 +
            // 2 and leave 0: heal and the jump boost then do nothing.
            Host.Press(KeyCode.O);
            Host.Press(KeyCode.O);
            Host.Press(KeyCode.J);
            Host.Press(KeyCode.H);
            Host.Press(KeyCode.K);

            Assert.Equal(0, host.Gui.mana);
            Assert.Equal((50, 10f), (host.Player.playerHealth.health, host.Controller.JumpForce));
        }

        [Fact]
        public void OverchargeDoublesTheHealAndTheBoostTime()
        {
            Host host = Host.Level("Mage");
            host.Player.playerHealth.health = 50;

            // After O, heal gives 10 instead of 5 (50 → 60) and the jump boost (10 → 13) lasts 60
            // s instead of 30.
            Host.Press(KeyCode.O);
            Host.Press(KeyCode.H);
            Host.Press(KeyCode.K);
            Assert.Equal((60, 13f), (host.Player.playerHealth.health, host.Controller.JumpForce));
            EngineHost.Run(59f);
            Assert.Equal(13f, host.Controller.JumpForce);
            EngineHost.Run(1f);
            Assert.Equal(10f, host.Controller.JumpForce);
        }

        [Fact]
        public void RecastingARunningBoostRestartsItWithoutStacking()
        {
            Host host = Host.Level("Mage");

            // The recast at 20 s keeps jump force at 13, not higher, and restarts the 30 s: it
            // still holds at 40 s and ends by 50 s.
            Host.Press(KeyCode.K);
            EngineHost.Run(20f);
            Host.Press(KeyCode.K);
            Assert.Equal(13f, host.Controller.JumpForce);
            EngineHost.Run(20f);
            Assert.Equal(13f, host.Controller.JumpForce);
            EngineHost.Run(10f);
            Assert.Equal(10f, host.Controller.JumpForce);
        }

        [Theory]
        [InlineData(4, 6f)]
        [InlineData(9, 2f)]
        public void ManaComesBackFasterWithTheUpgradeLevel(int level, float interval)
        {
            Host host = Host.Level("Mage");
            // After the overcharge, one mana point returns per interval: every 6 s at level 4 and
            // every 2 s at level 9, checked half a second on either side.
            guiManager.manaRegenRate = level;

            Host.Press(KeyCode.O);
            EngineHost.Run(interval - 0.5f);
            Assert.Equal(5, host.Gui.mana);
            EngineHost.Run(1f);
            Assert.Equal(6, host.Gui.mana);
        }

        [Fact]
        public void TheManaPositionToggleMovesTheDrawnMana()
        {
            Host.Level("Mage");
            Assert.Equal(10f, EngineHost.Drawn.Single(d => d.Text.StartsWith("Mana")).Position.y);

            MenuAPI.BuildSettingsMenu().GetComponentInChildren<REPOButton>().onClick();
            Object.FindObjectOfType<REPOPopupPage>().GetComponentsInChildren<REPOToggle>()
                .Single(toggle => toggle.labelText == "Mage mana position").SetState(false, true);
            // Another frame is needed because EngineHost.Frame clears the drawn text and redraws
            // it through OnGUI.
            EngineHost.Frame();

            Rect left = EngineHost.Drawn.Single(d => d.Text.StartsWith("Mana")).Position;
            Assert.Equal((20f, 120f), (left.x, left.y));
        }
    }
}
