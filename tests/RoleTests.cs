/*
 * Exercises role assignment end to end through the Host harness. Host.Level starts a level with a
 * saved role and optional config text, LoadLevel moves to the next scene, and Host.Press and
 * EngineHost.Run drive key presses and elapsed time. Assertions read the static ClassManager
 * state, the local player's controller and health, and EngineHost.ScreenText for the overlay.
 * Several tests chain levels because each new role must first undo the previous one. The base
 * values seen in the shop (move speed 2, stamina 40, health 100) are what the role factors are
 * checked against.
 */
using System.Linq;
using NexusRoles.Roles.Patches;
using UnityEngine;
using Xunit;

namespace NexusRoles.Tests
{
    public class RoleTests
    {
        [Fact]
        public void TheSavedRoleIsAssignedAtLevelStart()
        {
            Host host = Host.Level("Runner");

            // Role id 1 is the Runner, the same id GetRoleDisplayName(1) maps to "Runner" in the
            // settings tests.
            Assert.Equal(1, ClassManager.roleId);
            Assert.Equal((3f, 7.5f, 1.5f), (host.Controller.MoveSpeed, host.Controller.SprintSpeed, host.Controller.CrouchSpeed));
            // Stamina 60 is 1.5 times the base 40 seen once the role is undone. Both start and
            // current are raised, so the player begins the level full.
            Assert.Equal((60f, 60f), (host.Controller.EnergyStart, host.Controller.EnergyCurrent));
        }

        [Fact]
        public void TheNextLevelsRoleFirstUndoesThePreviousOne()
        {
            Host host = Host.Level("Runner");
            // The next LoadLevel reads the saved role afresh. The Runner's changes must come off
            // before the Tank's go on: 1.8 is the base 2 times 0.9, while on the Runner's 3 it
            // would give 2.7.
            host.Settings.SavedRole.Value = "Tank";
            host.LoadLevel("Level");

            Assert.Equal(1.8f, host.Controller.MoveSpeed, 4);
            Assert.Equal(40f, host.Controller.EnergyStart, 4);
            // The Tank doubles max health from 100 to 200 and fills current health to match.
            Assert.Equal((200, 200), (host.Player.playerHealth.maxHealth, host.Player.playerHealth.health));

            // The shop assigns no role (-1), so every stat returns to its base and the overlay
            // text is cleared.
            host.LoadLevel("Shop");
            Assert.Equal(-1, ClassManager.roleId);
            Assert.Equal((2f, 100), (host.Controller.MoveSpeed, host.Player.playerHealth.maxHealth));
            Assert.Equal("", EngineHost.ScreenText);

            // Undoing the Athletic's flat stamina bonus leaves no negative stamina.
            host.Settings.SavedRole.Value = "Athletic";
            host.LoadLevel("Level");
            // Current stamina is set below the Athletic's flat bonus, so subtracting that bonus on
            // undo would go under zero; the expected 0 shows the result is clamped.
            host.Controller.EnergyCurrent = 5f;
            host.LoadLevel("Shop");
            Assert.Equal((40f, 0f), (host.Controller.EnergyStart, host.Controller.EnergyCurrent));
        }

        [Fact]
        public void TheOverlayShowsTheRoleAndTheToggleKeyHidesIt()
        {
            // The config rebinds the Scout ability to F. The overlay names the rebound key, while
            // R stays the key that toggles the overlay.
            Host.Level("Scout", "[GUI]\nActivate Scout Ability = F");

            Assert.Equal("Scout\nYour stamina is more efficient. Press [F] to reveal nearby enemies.\nPress [R] to continue", EngineHost.ScreenText);
            // Exactly one item is drawn for the overlay, in cyan.
            Assert.Equal(Color.cyan, EngineHost.Drawn.Single().Color);
            // R hides the overlay, and a second press brings it back.
            Host.Press(KeyCode.R);
            Assert.Equal("", EngineHost.ScreenText);
            Host.Press(KeyCode.R);
            Assert.StartsWith("Scout\n", EngineHost.ScreenText);
        }

        [Fact]
        public void TheSaviorShowsItsPromptAndShowGuiAtStartOffWaitsForTheToggleKey()
        {
            // With show-at-start off, nothing is drawn until R is pressed. The All sacrifice mode
            // is passed to SaviorPrompt as true, along with the default U key.
            Host.Level("Savior", "[GUI]\nShow GUI when being assigned a role = false\n[Savior]\nHealth Sacrifice = All");

            Assert.Equal("", EngineHost.ScreenText);
            Host.Press(KeyCode.R);
            Assert.Equal("Savior\n" + NexusLocalization.SaviorPrompt(KeyCode.U, true, 50) + "\nPress [R] to continue", EngineHost.ScreenText);
        }

        [Fact]
        public void TheGamblerGetsOnePositiveAndOneNegativeEffectOnTwoStats()
        {
            Host host = Host.Level("Gambler");
            // These are the expected factors by stat index: 0 move speed, 1 stamina, 2 max health,
            // 3 grab strength, 4 jump force. The rolled up and down indices take their entry from
            // positive or negative, and all other stats stay at 1.
            float[] positive = { 1.3f, 1.8f, 1.8f, 1.3f, 1.5f }, negative = { 0.8f, 0.8f, 0.8f, 0.8f, 0.7f };
            // Each level rolls anew; enough levels that a roll of the same stat twice shows.
            for (int level = 0; level < 30; level++, host.LoadLevel("Level"))
            {
                int up = ClassManager.gamblerPositiveEffect, down = ClassManager.gamblerNegativeEffect;
                Assert.NotEqual(up, down);
                // Each stat is divided by its base (2, 40, 100, 1, 10) to get its factor; for
                // example, a move speed of 2.6 reads as 1.3.
                float[] changes =
                {
                    host.Controller.MoveSpeed / 2f, host.Controller.EnergyStart / 40f, host.Player.playerHealth.maxHealth / 100f,
                    host.Player.physGrabber.grabStrength, host.Controller.JumpForce / 10f
                };
                for (int stat = 0; stat < 5; stat++)
                {
                    // Precision 4 absorbs float rounding in the multiplied stats.
                    Assert.Equal(stat == up ? positive[stat] : stat == down ? negative[stat] : 1f, changes[stat], 4);
                }
                // The overlay lists the positive effect first, then the negative one.
                Assert.EndsWith($"You rolled random effects:\n{NexusLocalization.GamblerEffect(up, true)}\n{NexusLocalization.GamblerEffect(down, false)}\nPress [R] to continue",
                    EngineHost.ScreenText);
            }
        }

        [Fact]
        public void StrengthAndHealthReachAnotherPlayerThroughTheManagers()
        {
            Host host = Host.Level("Regular");
            // AddPlayer adds a second avatar; the managers find it by the name "ally".
            PlayerAvatar ally = host.AddPlayer("ally");

            StrengthManager.instance.SetStrength("ally", 2.5f);
            HealthManager.instance.SetHealth("ally", 150, 120);

            Assert.Equal(2.5f, ally.physGrabber.grabStrength);
            Assert.Equal((150, 120), (ally.playerHealth.maxHealth, ally.playerHealth.health));
            // The local player stays at grab strength 1 and health 100, so the managers change
            // only the named player.
            Assert.Equal((1f, 100), (host.Player.physGrabber.grabStrength, host.Player.playerHealth.maxHealth));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ARevivedPlayerGetsANewRoleOnlyWhenTheSettingIsOn(bool newRoleAfterRevive)
        {
            Host host = Host.Level("Tank");
            // Tank is disabled, so a fresh roll can never return Tank's id 2. That makes roleId !=
            // 2 a sign that a new role was assigned.
            host.Settings.AssignRoleAfterRevive.Value = newRoleAfterRevive;
            host.Settings.EnableTank.Value = false;
            // The player is put at 0 health, so Revive brings back a dead player.
            host.Player.playerHealth.health = 0;

            host.Player.Revive();

            Assert.Equal(newRoleAfterRevive, ClassManager.roleId != 2);
            // Even without a new role, the player keeps a role instead of dropping to -1.
            Assert.NotEqual(-1, ClassManager.roleId);
            // The revive's 1 health, halved back from the Tank's, still leaves the player alive.
            Assert.True(host.Player.playerHealth.health > 0);
        }

        [Fact]
        public void WithNoRoleEnabledThePlayerGetsNoRoleAndNoOverlay()
        {
            string[] roles = { "Runner", "Tank", "Gambler", "Strongman", "Ranged Looter", "Athletic", "Mage", "Reaper", "Scout", "Regular", "Engineer", "Acrobat", "Savior" };
            // Every role is switched off through the [Role] config section.
            Host host = Host.Level("Runner", "[Role]\n" + string.Join("\n", roles.Select(role => $"Enable {role} = false")));

            Assert.Equal(-1, ClassManager.roleId);
            Assert.Equal("", EngineHost.ScreenText);
            // Move speed stays at the base 2 even though Runner is the saved role.
            Assert.Equal(2f, host.Controller.MoveSpeed);
        }

        [Fact]
        public void AnEngineerChargeAddsOneBarAndCostsMaxStaminaThatComesBack()
        {
            Host host = Host.Level("Engineer");
            // The held item needs a PhotonView, a PhysGrabObject and an ItemBattery. It counts as
            // grabbed through the PhysGrabber singleton.
            GameObject item = new GameObject("Flashlight");
            item.AddComponent<Photon.Pun.PhotonView>();
            PhysGrabObject grabbed = item.AddComponent<PhysGrabObject>();
            ItemBattery battery = item.AddComponent<ItemBattery>();
            (battery.batteryLife, battery.batteryBars) = (50f, 4);
            (PhysGrabber.instance.grabbed, PhysGrabber.instance.grabbedPhysGrabObject) = (true, grabbed);

            // C charges the held item. One bar of a four-bar battery (25) takes 50 to 75, and the
            // charge costs 10 max stamina, taking both start and current from 40 to 30.
            Host.Press(KeyCode.C);
            Assert.Equal(75f, battery.batteryLife);
            Assert.Equal((30f, 30f), (host.Controller.EnergyStart, host.Controller.EnergyCurrent));
            // The sacrificed stamina comes back in steps: 5 after 16 seconds, and the rest by 31
            // seconds in all.
            EngineHost.Run(16f);
            Assert.Equal(35f, host.Controller.EnergyStart);
            EngineHost.Run(15f);
            Assert.Equal(40f, host.Controller.EnergyStart);

            // Stamina still sacrificed when the role ends comes back before the next role's changes.
            Host.Press(KeyCode.C);
            host.Settings.SavedRole.Value = "Runner";
            host.LoadLevel("Level");
            // 60 is the Runner's 1.5 times the full base 40, which shows that the 10 from the
            // second charge was returned first.
            Assert.Equal((60f, 60f), (host.Controller.EnergyStart, host.Controller.EnergyCurrent));
        }
    }
}
