/*
 * Checks the Scout's enemy markers. Enemies are placed in front of or behind the camera, G is
 * pressed, and EngineHost.Drawn is filtered for "Enemy" labels, whose screen x positions are
 * compared. Time advanced with EngineHost.Run shows how long markers last, the cooldown, and how
 * upgrades shorten it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace NexusRoles.Tests
{
    public class ScoutTests
    {
        /// <summary>
        /// Places an enemy at the given x, 10 units along z, and returns its EnemyHealth so a test
        /// can kill it or move it.
        /// </summary>
        private static EnemyHealth AddEnemy(float x)
        {
            GameObject enemy = new GameObject("Enemy");
            enemy.transform.position = new Vector3(x, 0f, 10f);
            return enemy.AddComponent<EnemyHealth>();
        }

        /// <summary>
        /// Returns the screen x of each drawn "Enemy" marker in draw order.
        /// </summary>
        private static float[] MarkedAt() => EngineHost.Drawn.Where(d => d.Text == "Enemy").Select(d => d.Position.x).ToArray();

        [Fact]
        public void AScoutMarksTheLivingEnemiesForTheDurationThenWaitsOutTheCooldown()
        {
            Host.Level("Scout");
            AddEnemy(-2f);
            AddEnemy(2f);
            // Behind the camera: no marker at a mirrored point on screen.
            AddEnemy(0f).transform.position = new Vector3(0f, 0f, -10f);

            Host.Press(KeyCode.G);
            // Only the two enemies in front of the camera are marked, one on each side of the
            // screen.
            Assert.Equal(new[] { 812f, 1028f }, MarkedAt());
            // Markers are still shown at 4.5 seconds and gone by 5.5 seconds.
            EngineHost.Run(4.5f);
            Assert.Equal(2, MarkedAt().Length);
            EngineHost.Run(1f);
            Assert.Empty(MarkedAt());
            // A press during the cooldown marks nothing; 40 more seconds (45.5 in all since the
            // first press) is enough.
            Host.Press(KeyCode.G);
            Assert.Empty(MarkedAt());
            EngineHost.Run(40f);
            Host.Press(KeyCode.G);
            Assert.Equal(2, MarkedAt().Length);
        }

        [Fact]
        public void NothingIsMarkedForADeadEnemyOrByANonScout()
        {
            Host host = Host.Level("Runner");
            AddEnemy(0f);
            Host.Press(KeyCode.G);
            Assert.Empty(MarkedAt());

            host.Settings.SavedRole.Value = "Scout";
            host.LoadLevel("Level");
            // DeathRPC kills the first enemy, so only the living one at x 2 is marked.
            AddEnemy(0f).DeathRPC();
            AddEnemy(2f);
            Host.Press(KeyCode.G);
            Assert.Equal(new[] { 1028f }, MarkedAt());
        }

        [Fact]
        public void UpgradeLevelsShortenTheCooldownButNeverBelowZero()
        {
            Host.Level("Scout");
            AddEnemy(0f);
            ScoutMarker.reductionUpgrades = 2;

            Host.Press(KeyCode.G);
            // Two upgrade levels leave G still blocked 34.5 seconds after the press, but free one
            // second later.
            EngineHost.Run(5f + 29.5f);
            Host.Press(KeyCode.G);
            Assert.Empty(MarkedAt());
            EngineHost.Run(1f);
            Host.Press(KeyCode.G);
            Assert.Single(MarkedAt());

            // Ten levels would take the cooldown below zero; G works again as soon as the 5.5
            // seconds of marking have passed.
            ScoutMarker.reductionUpgrades = 10;
            EngineHost.Run(5.5f);
            Host.Press(KeyCode.G);
            Assert.Single(MarkedAt());
        }
    }
}
