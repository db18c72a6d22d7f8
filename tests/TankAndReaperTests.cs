/*
 * Checks two timed roles with EngineHost.Run and EngineHost.Frame: the Tank's slow healing when
 * hurt, and the Reaper's buff when an enemy dies, which applies only outside a cooldown and only
 * while the Reaper is alive.
 */
using UnityEngine;
using Xunit;

namespace NexusRoles.Tests
{
    public class TankAndReaperTests
    {
        [Fact]
        public void AHurtTankRegainsTheAmountAfterEachInterval()
        {
            Host host = Host.Level("Tank");
            // 150 is below the Tank's max of 200, so regeneration has room to run.
            host.Player.playerHealth.health = 150;

            // One health is regained every 5 seconds: nothing at 4.5 seconds, +1 at 5.5, and +1
            // again at 10.5.
            EngineHost.Run(4.5f);
            Assert.Equal(150, host.Player.playerHealth.health);
            EngineHost.Run(1f);
            Assert.Equal(151, host.Player.playerHealth.health);
            EngineHost.Run(5f);
            Assert.Equal(152, host.Player.playerHealth.health);
        }

        [Fact]
        public void AnEnemyDeathBuffsALivingReaperOncePerCooldown()
        {
            Host host = Host.Level("Reaper");
            PlayerHealth health = host.Player.playerHealth;
            health.health = 100;
            EnemyHealth enemy = new GameObject("Enemy").AddComponent<EnemyHealth>();
            // Past the cooldown of any buff before this game.
            EngineHost.Run(6f);

            enemy.DeathRPC();
            // The first kill lifts max health to 155 and health from 100 to 130.
            Assert.Equal((155, 130), (health.maxHealth, health.health));
            EngineHost.Run(4.9f);
            enemy.DeathRPC();
            Assert.Equal((155, 130), (health.maxHealth, health.health));
            // 4.9 seconds plus one frame reaches the 5-second cooldown, so the third kill buffs
            // again, leaving 160 max and full health.
            EngineHost.Frame();
            enemy.DeathRPC();
            Assert.Equal((160, 160), (health.maxHealth, health.health));

            // At 0 health the Reaper gets no buff, even with the cooldown over.
            health.health = 0;
            EngineHost.Run(6f);
            enemy.DeathRPC();
            Assert.Equal((160, 0), (health.maxHealth, health.health));
        }
    }
}
