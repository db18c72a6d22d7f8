/*
 * Checks the settings page and config handling. Host.Load starts with config text and an optional
 * system language, and MenuAPI builds the settings and lobby menus whose button opens one shared
 * popup page. Slider and toggle changes are read straight back from the config file on disk. Saved
 * roles, Savior keys and sacrifice modes are normalised on load, and role names and texts follow
 * the system language.
 */
using System.IO;
using System.Linq;
using MenuLib;
using MenuLib.MonoBehaviors;
using UnityEngine;
using Xunit;

namespace NexusRoles.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Clicks the first button in the menu. Single both returns the popup and shows that
        /// exactly one page exists.
        /// </summary>
        private static REPOPopupPage OpenFrom(Transform menu)
        {
            menu.GetComponentInChildren<REPOButton>().onClick();
            return Object.FindObjectsOfType<REPOPopupPage>().Single();
        }

        [Fact]
        public void TheSettingsAndLobbyButtonsOpenOnePageWhoseChangesAreSavedAtOnce()
        {
            Host.Load();
            Assert.Equal("NexusRoles Settings", MenuAPI.BuildSettingsMenu().GetComponentInChildren<REPOButton>().labelText);

            REPOPopupPage page = OpenFrom(MenuAPI.BuildSettingsMenu());
            REPOSlider slider = page.GetComponentInChildren<REPOSlider>();
            // The slider picks roles by index into stringOptions, so the index of "Mage" is looked
            // up first.
            slider.SetValue(System.Array.IndexOf(slider.stringOptions, "Mage"), true);
            REPOToggle[] toggles = page.GetComponentsInChildren<REPOToggle>();
            toggles.Single(t => t.labelText == "Change role after revive").SetState(true, true);
            toggles.Single(t => t.labelText == "Mage mana position").SetState(false, true);

            // The file is read right after the changes with no separate save step, which shows
            // each change is written at once.
            string config = File.ReadAllText(Host.ConfigFile);
            Assert.Contains("Your selected role = Mage", config);
            Assert.Contains("Reaasign roles after being revived = True", config);
            Assert.Contains("Place where mana is shown = False", config);
            page.GetComponentsInChildren<REPOButton>().Single(b => b.labelText == "Back").onClick();
            Assert.False(page.isOpen);

            // The lobby menu opens the same page object, still holding the Mage choice.
            Assert.Same(page, OpenFrom(MenuAPI.BuildLobbyMenu()));
            Assert.True(page.isOpen);
            Assert.Same(slider, page.GetComponentsInChildren<REPOSlider>().Single());
            Assert.Equal("Mage", slider.stringOptions[slider.value]);
        }

        [Theory]
        [InlineData("", "Strongman")]
        [InlineData("Wizard", "Strongman")]
        [InlineData(" rUNNER ", "Runner")]
        public void ASavedRoleIsNormalisedAndSaved(string saved, string normalised)
        {
            // Unknown names fall back to Strongman. Matching ignores surrounding spaces and case,
            // and the normalised value is written back to the file.
            Host host = Host.Load($"[Role]\nYour selected role = {saved}");

            Assert.Equal(normalised, host.Settings.SavedRole.Value);
            Assert.Contains($"Your selected role = {normalised}\n", File.ReadAllText(Host.ConfigFile));
        }

        [Fact]
        public void ADisabledSavedRoleActsAsRandomUntilEnabledAgain()
        {
            Host host = Host.Load("[Role]\nYour selected role = Tank\nEnable Tank = false");

            Assert.Equal("Random", host.Settings.ChosenRoleName);
            // Role id 2 is the Tank, which is never rolled while disabled.
            Assert.NotEqual(2, host.Settings.GetSelectedRoleId(new System.Random()));
            host.Settings.EnableTank.Value = true;
            Assert.Equal("Tank", host.Settings.ChosenRoleName);
        }

        [Fact]
        public void TheSliderListsRandomThenOnlyTheEnabledRoles()
        {
            Host host = Host.Load("[Role]\nEnable Tank = false\nEnable Mage = false");

            REPOSlider slider = OpenFrom(MenuAPI.BuildSettingsMenu()).GetComponentInChildren<REPOSlider>();
            // Tank and Mage are left out, and the other roles keep their fixed order after Random.
            Assert.Equal(new[] { "Random", "Runner", "Gambler", "Strongman", "Ranged Looter", "Athletic", "Reaper", "Scout", "Regular", "Engineer", "Acrobat", "Savior" },
                slider.stringOptions);
            host.Settings.EnableMage.Value = true;
            // Reopening the page rebuilds the options of the same slider object held by the test.
            OpenFrom(MenuAPI.BuildSettingsMenu());
            Assert.Contains("Mage", slider.stringOptions);
        }

        [Theory]
        [InlineData("ALL", "All")]
        [InlineData("Всё", "All")]
        [InlineData("Some", "Part")]
        public void TheSaviorKeyVBecomesUAndTheSacrificeModeIsNormalised(string mode, string normalised)
        {
            // A stored V for the revive key is changed to U. The Russian word for "all" reads as
            // All, and any other unknown mode becomes Part.
            Host host = Host.Load($"[Savior]\nRevive Ally = V\nHealth Sacrifice = {mode}");

            Assert.Equal(KeyCode.U, host.Settings.SaviorKey.Value);
            Assert.Equal(normalised, host.Settings.SaviorSacrificeMode.Value);
        }

        [Fact]
        public void ACustomRoleNameIsShownAndADefaultOneFollowsTheLanguage()
        {
            Host host = Host.Load("[Role Names]\nRunner Name = Sprinter\nGambler Name = Игрок");

            // The Gambler's stored name is one of its localised defaults, so it shows the default
            // for the current language; the custom "Sprinter" stays as set.
            Assert.Equal(("Sprinter", "Gambler"), (host.Settings.GetRoleDisplayName(1), host.Settings.GetRoleDisplayName(3)));
            Application.systemLanguage = SystemLanguage.Ukrainian;
            Assert.Equal(("Sprinter", "Гравець"), (host.Settings.GetRoleDisplayName(1), host.Settings.GetRoleDisplayName(3)));
        }

        [Theory]
        [InlineData(SystemLanguage.Russian, "Бегун", "Случайная")]
        [InlineData(SystemLanguage.Ukrainian, "Бігун", "Випадкова")]
        public void TheTextsFollowTheSystemLanguage(SystemLanguage language, string runner, string random)
        {
            Host host = Host.Load("[Role]\nYour selected role = Runner", language);

            // The saved role itself is stored in the current language.
            Assert.Equal(runner, host.Settings.SavedRole.Value);
            Assert.Equal(random, OpenFrom(MenuAPI.BuildSettingsMenu()).GetComponentInChildren<REPOSlider>().stringOptions[0]);
        }
    }
}
