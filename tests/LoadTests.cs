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
            Host.Load();

            string config = File.ReadAllText(Host.ConfigFile);
            Assert.Contains("Your selected role = Strongman", config);
            Assert.Contains("Revive Ally = U", config);
            Assert.Contains("Charge Stamina Cost = 10", config);
            Assert.True(Upgrades.TryGetUpgrade("ManaRegeneration", out PlayerUpgrade mana));
            Assert.Equal("REPORoles_upgrade Mana Regeneration Upgrade", mana.Item.name);
            Assert.True(Upgrades.TryGetUpgrade("ScoutCooldownReduction", out _));
        }
    }
}
