/*
 * Checks one start-up of the plug-in through Host.Load, given config text with a setting the
 * plug-in binds nothing to: the written file keeps that line beside the new defaults, and REPOLib
 * knows both upgrades.
 */
using System.IO;
using REPOLib.Modules;
using Xunit;

namespace NexusRoles.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingWritesTheConfigWithItsDefaultsAndRegistersBothUpgrades()
        {
            Host.Load("[Role]\nOld Role Setting = kept");

            string config = File.ReadAllText(Host.ConfigFile);
            // A line that the plug-in binds no entry to stays in the file.
            Assert.Contains("Old Role Setting = kept", config);
            Assert.Contains("Your selected role = Strongman", config);
            Assert.Contains("Revive Ally = U", config);
            Assert.Contains("Charge Stamina Cost = 10", config);
            Assert.True(Upgrades.TryGetUpgrade("ManaRegeneration", out PlayerUpgrade mana));
            // The item gets the prefixed, spaced name shown, not the bare key it is looked up by.
            Assert.Equal("REPORoles_upgrade Mana Regeneration Upgrade", mana.Item.name);
            Assert.True(Upgrades.TryGetUpgrade("ScoutCooldownReduction", out _));
        }
    }
}
