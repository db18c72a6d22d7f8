/*
 * Checks the Savior's revive key. The local Savior holds the head of a dead second player, pays
 * health to revive them, and is refused without a head, with too little health, or during the
 * cooldown. The feedback line on screen is checked after each attempt.
 */
using UnityEngine;
using Xunit;

namespace NexusRoles.Tests
{
    public class SaviorTests
    {
        /// <summary>
        /// Adds an ally at 0 health and a "Death Head" object linked to it, then marks that head as
        /// grabbed through the PhysGrabber singleton, which is what U acts on.
        /// </summary>
        private static PlayerAvatar HoldDeadAllysHead(Host host)
        {
            PlayerAvatar ally = host.AddPlayer("ally");
            ally.playerHealth.health = 0;
            GameObject head = new GameObject("Death Head");
            head.AddComponent<PlayerDeathHead>().playerAvatar = ally;
            (PhysGrabber.instance.grabbed, PhysGrabber.instance.grabbedPhysGrabObject) = (true, head.AddComponent<PhysGrabObject>());
            return ally;
        }

        [Fact]
        public void ASaviorHoldingADeadAllysHeadRevivesItWithPartOfItsHealth()
        {
            Host host = Host.Level("Savior");
            host.Player.playerHealth.health = 80;
            PlayerAvatar ally = HoldDeadAllysHead(host);

            // In the default partial mode, 80 health costs 40 (half), and the ally comes back at
            // 25.
            Host.Press(KeyCode.U);

            Assert.Equal((25, 40), (ally.playerHealth.health, host.Player.playerHealth.health));
            Assert.Contains("Ally revived. You sacrificed 40 health.", EngineHost.ScreenText);
            // The feedback line is gone after 4.5 seconds.
            EngineHost.Run(4.5f);
            Assert.DoesNotContain("Ally revived", EngineHost.ScreenText);
        }

        [Fact]
        public void TheSaviorIsRefusedWithoutAHeadWithTooLittleHealthAndOnCooldown()
        {
            // A 10 percent cost sets the later price: 10 percent of 80 is 8, so 80 drops to 72.
            Host host = Host.Level("Savior", "[Savior]\nPartial Health Cost Percent = 10");
            Host.Press(KeyCode.U);
            // With nothing held, the first press only gives a hint.
            Assert.Contains("Hold a fallen ally's head to revive them.", EngineHost.ScreenText);

            host.Player.playerHealth.health = 9;
            PlayerAvatar ally = HoldDeadAllysHead(host);
            Host.Press(KeyCode.U);
            Assert.Contains("Not enough health to make the sacrifice.", EngineHost.ScreenText);
            // A refused sacrifice leaves both players' health as it was.
            Assert.Equal((0, 9), (ally.playerHealth.health, host.Player.playerHealth.health));

            host.Player.playerHealth.health = 80;
            Host.Press(KeyCode.U);
            Assert.Equal((25, 72), (ally.playerHealth.health, host.Player.playerHealth.health));
            ally.playerHealth.health = 0;
            // The cooldown is 120 seconds from the successful revive: after 119 seconds U is
            // refused, and one more second lets it through.
            EngineHost.Run(119f);
            Host.Press(KeyCode.U);
            Assert.Contains("The revive ability is recharging.", EngineHost.ScreenText);
            EngineHost.Run(1f);
            Host.Press(KeyCode.U);
            Assert.Equal(25, ally.playerHealth.health);
        }

        [Fact]
        public void InAllModeTheSaviorGivesAllItsHealth()
        {
            // In All mode the Savior gives its entire health, and the revive health setting is
            // raised to 100.
            Host host = Host.Level("Savior", "[Savior]\nHealth Sacrifice = All\nAlly Revive Health = 100");
            host.Player.playerHealth.health = 80;
            PlayerAvatar ally = HoldDeadAllysHead(host);
            ally.playerHealth.maxHealth = 75;

            Host.Press(KeyCode.U);

            // The revive health stops at the ally's max health.
            Assert.Equal((75, 0), (ally.playerHealth.health, host.Player.playerHealth.health));
            // The message reports the full 80 given, not the 75 the ally actually received.
            Assert.Contains("You sacrificed 80 health.", EngineHost.ScreenText);
        }
    }
}
