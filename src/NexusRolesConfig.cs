/*
 * Binds the mod's BepInEx settings and answers role questions from them for the rest of the
 * plugin. The settings cover the chosen role, a switch per role, key bindings, balance numbers,
 * and custom role names and descriptions. The constructor only stores the ConfigFile, so Bind must
 * run before any property, role lookup or menu is used, because every entry is null until then.
 * The stored SavedRole text passes through NormalizeRoleName and GetSelectableRoleName and becomes
 * a role id. Ids 1 to 13 index both AllRoleChoices and the enable switches, and id 0 is the Random
 * choice. RegisterMenu adds MenuLib buttons to the settings and lobby menus; both open one lazily
 * built popup page whose widgets write back to the entries and save the file.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using MenuLib;
using MenuLib.MonoBehaviors;
using UnityEngine;

namespace NexusRoles
{
    /// <summary>
    /// State is split between entries, which live in the config file, and MenuLib widgets, which
    /// are created once and then reused whenever the popup page builds its contents.
    /// </summary>
    public sealed class NexusRolesConfig
    {
        /// <summary>
        /// The file that every Bind call registers into and every setter saves. It is set once in
        /// the constructor and is readonly afterwards.
        /// </summary>
        private readonly ConfigFile configFile;
        /// <summary>
        /// Created lazily inside the popup page's builder callbacks and kept here so a later build
        /// reuses it instead of adding a duplicate. It stays null until that first build, and
        /// RefreshRoleSlider checks for that.
        /// </summary>
        private REPOSlider roleSlider;
        /// <summary>
        /// Cached popup page. EnsureConfigPage builds it on first need and returns this same
        /// instance afterwards, so the settings and lobby buttons open one shared page.
        /// </summary>
        private REPOPopupPage configPage;
        private REPOButton buttonOpen;
        private REPOButton buttonOpenLobby;
        /// <summary>
        /// Back button on the popup page. Its click closes the cached configPage.
        /// </summary>
        private REPOButton buttonClose;
        /// <summary>
        /// Mirrors AssignRoleAfterRevive. It takes its starting state from the entry when it is
        /// created, and each flip goes through SetReassignRoleAfterRevive.
        /// </summary>
        private REPOToggle afterDeathRoleToggle;
        /// <summary>
        /// Mirrors MageTopManaConf. Each flip goes through SetMageManaTop, which can also redraw
        /// the mana display.
        /// </summary>
        private REPOToggle mageTopMana;
        /// <summary>
        /// Redraw callback handed in by RegisterMenu. It is null until RegisterMenu runs, which is
        /// why SetMageManaTop calls it with the null-conditional operator.
        /// </summary>
        private Action updateManaDisplay;
        /// <summary>
        /// Localized name of role id 0, the Random choice. GetAvailableRoleChoices always puts it
        /// first, and GetSelectedRoleId compares against it to decide on a random draw.
        /// </summary>
        private static string RandomRoleName => NexusLocalization.RoleName(0);
        /// <summary>
        /// Fallback for blank or unrecognized role text and the default SavedRole value. It is
        /// taken from id 4, the same id that the name and description switches map to the Strongman
        /// entries.
        /// </summary>
        private static string DefaultRoleName => NexusLocalization.RoleName(4);
        /// <summary>
        /// Each read builds a new 14-element array from RoleName for ids 0 through 13, so each
        /// index equals its role id. Loops here use its Length as the bound, so id 13 is the last
        /// role they visit. A new role therefore has to be added both here and in IsRoleEnabled.
        /// </summary>
        private static string[] AllRoleChoices =>
        [
            NexusLocalization.RoleName(0),
            NexusLocalization.RoleName(1),
            NexusLocalization.RoleName(2),
            NexusLocalization.RoleName(3),
            NexusLocalization.RoleName(4),
            NexusLocalization.RoleName(5),
            NexusLocalization.RoleName(6),
            NexusLocalization.RoleName(7),
            NexusLocalization.RoleName(8),
            NexusLocalization.RoleName(9),
            NexusLocalization.RoleName(10),
            NexusLocalization.RoleName(11),
            NexusLocalization.RoleName(12),
            NexusLocalization.RoleName(13)
        ];

        /// <summary>
        /// Only stores the file. No entry exists until Bind is called.
        /// </summary>
        public NexusRolesConfig(ConfigFile configFile)
        {
            this.configFile = configFile;
        }

        /// <summary>
        /// Key bindings bound by Bind. The Scout key lives in the GUI section, not in a Scout
        /// section, and the Savior key is declared further down.
        /// </summary>
        public ConfigEntry<KeyCode> ToggleKey { get; private set; }
        public ConfigEntry<KeyCode> ShowSpellsKey { get; private set; }
        public ConfigEntry<KeyCode> HealKey { get; private set; }
        public ConfigEntry<KeyCode> SpeedKey { get; private set; }
        public ConfigEntry<KeyCode> OverchargeKey { get; private set; }
        public ConfigEntry<KeyCode> JumpKey { get; private set; }
        public ConfigEntry<KeyCode> StaminaKey { get; private set; }
        public ConfigEntry<KeyCode> ScoutKey { get; private set; }
        public ConfigEntry<KeyCode> ChargeItemKey { get; private set; }

        /// <summary>
        /// Per-role balance numbers. Each one is bound with an AcceptableValueRange, so BepInEx
        /// keeps its value inside that range instead of using out-of-range file text as is.
        /// </summary>
        public ConfigEntry<float> RunnerSpeedMultiplier { get; private set; }
        public ConfigEntry<float> RunnerStaminaMultiplier { get; private set; }
        public ConfigEntry<float> TankHealthMultiplier { get; private set; }
        public ConfigEntry<float> TankSpeedMultiplier { get; private set; }
        public ConfigEntry<int> TankPassiveRegenAmount { get; private set; }
        public ConfigEntry<int> TankPassiveRegenIntervalSeconds { get; private set; }
        public ConfigEntry<float> GamblerPositiveSpeedMultiplier { get; private set; }
        public ConfigEntry<float> GamblerPositiveStaminaMultiplier { get; private set; }
        public ConfigEntry<float> GamblerPositiveHealthMultiplier { get; private set; }
        public ConfigEntry<float> GamblerPositiveStrengthMultiplier { get; private set; }
        public ConfigEntry<float> GamblerPositiveJumpMultiplier { get; private set; }
        public ConfigEntry<float> GamblerNegativeSpeedMultiplier { get; private set; }
        public ConfigEntry<float> GamblerNegativeStaminaMultiplier { get; private set; }
        public ConfigEntry<float> GamblerNegativeHealthMultiplier { get; private set; }
        public ConfigEntry<float> GamblerNegativeStrengthMultiplier { get; private set; }
        public ConfigEntry<float> GamblerNegativeJumpMultiplier { get; private set; }
        public ConfigEntry<float> StrongmanStrengthMultiplier { get; private set; }
        public ConfigEntry<float> StrongmanStrengthBonus { get; private set; }
        public ConfigEntry<float> RangedLooterGrabRangeMultiplier { get; private set; }
        public ConfigEntry<float> RangedLooterStrengthMultiplier { get; private set; }
        public ConfigEntry<float> AthleticStrengthMultiplier { get; private set; }
        public ConfigEntry<int> AthleticStaminaBonus { get; private set; }
        public ConfigEntry<float> AthleticJumpForceBonus { get; private set; }
        public ConfigEntry<float> ReaperHealthMultiplier { get; private set; }
        public ConfigEntry<int> ReaperMaxHealthBonusPerKill { get; private set; }
        public ConfigEntry<int> ReaperHealAmountPerKill { get; private set; }
        public ConfigEntry<int> ReaperBuffCooldownFrames { get; private set; }
        public ConfigEntry<float> ScoutStaminaMultiplier { get; private set; }
        public ConfigEntry<float> ScoutSprintRechargeMultiplier { get; private set; }
        public ConfigEntry<int> ScoutAbilityDurationSeconds { get; private set; }
        public ConfigEntry<int> ScoutAbilityCooldownSeconds { get; private set; }
        public ConfigEntry<int> MageMaxMana { get; private set; }
        public ConfigEntry<int> MageHealAmount { get; private set; }
        public ConfigEntry<float> MageSpeedMultiplier { get; private set; }
        public ConfigEntry<float> MageJumpForceBonus { get; private set; }
        public ConfigEntry<float> MageOverchargeMultiplier { get; private set; }
        public ConfigEntry<int> MageSpeedBoostDurationSeconds { get; private set; }
        public ConfigEntry<int> MageJumpBoostDurationSeconds { get; private set; }
        public ConfigEntry<int> MageOverchargeDurationSeconds { get; private set; }
        public ConfigEntry<int> EngineerChargeStaminaCost { get; private set; }
        public ConfigEntry<int> EngineerStaminaRestoreAmount { get; private set; }
        public ConfigEntry<int> EngineerStaminaRestoreIntervalSeconds { get; private set; }
        /// <summary>
        /// Custom display names for roles 1 to 11, each defaulting to RoleName of the same id.
        /// GetRoleDisplayName decides whether to return the stored text or the live localized name.
        /// </summary>
        public ConfigEntry<string> CustomRoleNameRunner { get; private set; }
        public ConfigEntry<string> CustomRoleNameTank { get; private set; }
        public ConfigEntry<string> CustomRoleNameGambler { get; private set; }
        public ConfigEntry<string> CustomRoleNameStrongman { get; private set; }
        public ConfigEntry<string> CustomRoleNameRL { get; private set; }
        public ConfigEntry<string> CustomRoleNameAthletic { get; private set; }
        public ConfigEntry<string> CustomRoleNameMage { get; private set; }
        public ConfigEntry<string> CustomRoleNameReaper { get; private set; }
        public ConfigEntry<string> CustomRoleNameScout { get; private set; }
        public ConfigEntry<string> CustomRoleNameRegular { get; private set; }
        public ConfigEntry<string> CustomRoleNameEngineer { get; private set; }
        /// <summary>
        /// Custom assignment texts for roles 1 to 11. GetRoleDescription reads them with the same
        /// rule that GetRoleDisplayName uses for names.
        /// </summary>
        public ConfigEntry<string> CustomRoleDecRunner { get; private set; }
        public ConfigEntry<string> CustomRoleDecTank { get; private set; }
        public ConfigEntry<string> CustomRoleDecGambler { get; private set; }
        public ConfigEntry<string> CustomRoleDecStrongman { get; private set; }
        public ConfigEntry<string> CustomRoleDecRL { get; private set; }
        public ConfigEntry<string> CustomRoleDecAthletic { get; private set; }
        public ConfigEntry<string> CustomRoleDecMage { get; private set; }
        public ConfigEntry<string> CustomRoleDecReaper { get; private set; }
        public ConfigEntry<string> CustomRoleDecScout { get; private set; }
        public ConfigEntry<string> CustomRoleDecRegular { get; private set; }
        public ConfigEntry<string> CustomRoleDecEngineer { get; private set; }
        /// <summary>
        /// Raw role text as stored. Readers in this class pass it through NormalizeRoleName or
        /// GetSelectableRoleName instead of using the stored string directly.
        /// </summary>
        public ConfigEntry<string> SavedRole { get; private set; }
        public ConfigEntry<bool> EnableRoleUpgrades { get; private set; }

        /// <summary>
        /// Read through AfterDeathNewRole and changed from the popup toggle through
        /// SetReassignRoleAfterRevive, which also saves the file.
        /// </summary>
        public ConfigEntry<bool> AssignRoleAfterRevive { get; private set; }
        public ConfigEntry<bool> MageTopManaConf { get; private set; }
        public ConfigEntry<bool> ShowGUIAtStart { get; private set; }
        public ConfigEntry<bool> EnableRunner { get; private set; }
        public ConfigEntry<bool> EnableTank { get; private set; }
        public ConfigEntry<bool> EnableGambler { get; private set; }
        public ConfigEntry<bool> EnableStrongman { get; private set; }
        public ConfigEntry<bool> EnableRL { get; private set; }
        public ConfigEntry<bool> EnableAthletic { get; private set; }
        public ConfigEntry<bool> EnableMage { get; private set; }
        public ConfigEntry<bool> EnableReaper { get; private set; }
        public ConfigEntry<bool> EnableScout { get; private set; }
        public ConfigEntry<bool> EnableRegular { get; private set; }
        public ConfigEntry<bool> EnableEngineer { get; private set; }
        /// <summary>
        /// Ids 12 and 13 have enable switches and their own tuning or key entries, but no custom
        /// name or description entries. The name and description lookups therefore fall back to
        /// localization for them.
        /// </summary>
        public ConfigEntry<bool> EnableAcrobat { get; private set; }
        public ConfigEntry<bool> EnableSavior { get; private set; }
        public ConfigEntry<float> AcrobatHealthMultiplier { get; private set; }
        public ConfigEntry<float> AcrobatStrengthMultiplier { get; private set; }
        public ConfigEntry<float> AcrobatSpeedMultiplier { get; private set; }
        public ConfigEntry<float> AcrobatJumpForceBonus { get; private set; }
        /// <summary>
        /// SaviorSacrificeMode stores localized text rather than an enum, and Bind rewrites it to
        /// the current language's Part or All.
        /// </summary>
        public ConfigEntry<KeyCode> SaviorKey { get; private set; }
        public ConfigEntry<string> SaviorSacrificeMode { get; private set; }
        public ConfigEntry<int> SaviorPartialCostPercent { get; private set; }
        public ConfigEntry<int> SaviorReviveHealth { get; private set; }

        /// <summary>
        /// Shortcuts to the current entry values. Like every property here, they throw a
        /// NullReferenceException if read before Bind, because the entries are still null.
        /// </summary>
        public bool AfterDeathNewRole => AssignRoleAfterRevive.Value;
        public bool MageTopManaTop => MageTopManaConf.Value;
        /// <summary>
        /// The saved role after normalization, with a disabled role reported as the Random name.
        /// Reading it never changes the stored SavedRole text.
        /// </summary>
        public string ChosenRoleName => GetSelectableRoleName(SavedRole.Value);

        /// <summary>
        /// Maps a role id to its custom name entry, then returns either the text the user stored or
        /// the current localized name for that id.
        /// </summary>
        public string GetRoleDisplayName(int roleId)
        {
            // Only ids 1 to 11 have entries. Id 0, ids 12 and 13, and any other id get null here.
            ConfigEntry<string> entry = roleId switch
            {
                1 => CustomRoleNameRunner,
                2 => CustomRoleNameTank,
                3 => CustomRoleNameGambler,
                4 => CustomRoleNameStrongman,
                5 => CustomRoleNameRL,
                6 => CustomRoleNameAthletic,
                7 => CustomRoleNameMage,
                8 => CustomRoleNameReaper,
                9 => CustomRoleNameScout,
                10 => CustomRoleNameRegular,
                11 => CustomRoleNameEngineer,
                _ => null
            };

            // A null entry, or stored text that IsDefaultRoleName accepts as the default for this
            // id, yields the live RoleName, so an unedited entry follows the current localization.
            // Text it does not accept is returned unchanged. Example: id 2 left at its bound
            // default gives RoleName(2).
            return entry == null || NexusLocalization.IsDefaultRoleName(roleId, entry.Value)
                ? NexusLocalization.RoleName(roleId)
                : entry.Value;
        }

        /// <summary>
        /// Uses the same selection rule as GetRoleDisplayName, applied to the description entries
        /// with IsDefaultRoleDescription as the test.
        /// </summary>
        public string GetRoleDescription(int roleId)
        {
            ConfigEntry<string> entry = roleId switch
            {
                1 => CustomRoleDecRunner,
                2 => CustomRoleDecTank,
                3 => CustomRoleDecGambler,
                4 => CustomRoleDecStrongman,
                5 => CustomRoleDecRL,
                6 => CustomRoleDecAthletic,
                7 => CustomRoleDecMage,
                8 => CustomRoleDecReaper,
                9 => CustomRoleDecScout,
                10 => CustomRoleDecRegular,
                11 => CustomRoleDecEngineer,
                _ => null
            };

            // Ids without an entry, including 12 and 13, always read their text from
            // RoleDescription.
            return entry == null || NexusLocalization.IsDefaultRoleDescription(roleId, entry.Value)
                ? NexusLocalization.RoleDescription(roleId)
                : entry.Value;
        }

        /// <summary>
        /// Registers the entries declared above and must run before RegisterMenu, GetSelectedRoleId
        /// or any property read, since all of them dereference the entries. BepInEx finds each
        /// stored value by its section and key pair. Renaming either string therefore makes the old
        /// value unreachable, and the default is used instead.
        /// </summary>
        public void Bind()
        {
            // The default and the allowed list are built from localized names at bind time, so the
            // list accepts only names in the language active then. ValidateSavedRole, at the end
            // of Bind, still normalizes whatever text is stored.
            SavedRole = configFile.Bind(
                "Role",
                "Your selected role",
                DefaultRoleName,
                new ConfigDescription(
                    NexusLocalization.Text(
                        "Preferred role for this player. Disabled roles temporarily act as Random.",
                        "Предпочитаемая роль игрока. Если роль отключена, временно выбирается случайная роль.",
                        "Бажана роль гравця. Якщо роль вимкнено, тимчасово обирається випадкова роль."),
                    new AcceptableValueList<string>(AllRoleChoices)));

            // The key string is this setting's stored identifier. Changing it, even by one letter,
            // loses every existing saved choice.
            AssignRoleAfterRevive = configFile.Bind(
                "Role",
                "Reaasign roles after being revived",
                false,
                new ConfigDescription(
                    NexusLocalization.Text(
                        "When enabled, a player receives a new role after dying and being revived.",
                        "Если включено, после смерти и воскрешения игрок получает новую роль.",
                        "Якщо ввімкнено, після смерті та воскресіння гравець отримує нову роль."
                    )
                )
            );

            // True places mana at the top. The popup toggle shows TOP and LEFT as its two labels
            // and starts from this value.
            MageTopManaConf = configFile.Bind(
                "Role",
                "Place where mana is shown",
                true,
                new ConfigDescription(
                    NexusLocalization.Text(
                        "Controls Mage mana display placement. True shows mana at the top; false shows it beside stamina.",
                        "Положение маны Мага: сверху или рядом с индикатором выносливости.",
                        "Визначає позицію мани Мага: зверху або поруч з індикатором витривалості."
                    )
                )
            );

            ShowGUIAtStart = configFile.Bind(
                "GUI",
                "Show GUI when being assigned a role",
                true,
                new ConfigDescription(
                    NexusLocalization.Text(
                        "Shows the role information overlay when a role is assigned.",
                        "Показывает описание роли после её назначения.",
                        "Показує опис ролі після її призначення."
                    )
                )
            );

            EnableRoleUpgrades = configFile.Bind(
                "Upgrades",
                "Enable Role Upgrades in Shop",
                true,
                new ConfigDescription(
                    NexusLocalization.Text(
                        "Enables NexusRoles upgrade items in the shop.",
                        "Добавляет предметы улучшения ролей в магазин.",
                        "Додає предмети покращення ролей до магазину."
                    )
                )
            );

            // Switches for ids 1 to 11, all in the Role section. IsRoleEnabled maps each id to one
            // of them. A disabled role is dropped from random draws and from the slider, and
            // reading the preference treats it as Random without rewriting SavedRole.
            EnableRunner = configFile.Bind(
                "Role",
                "Enable Runner",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Runner to be selected or randomly assigned.", "Позволяет выбрать Бегуна или получить эту роль случайно.", "Дозволяє обрати Бігуна або отримати цю роль випадково."))
            );

            EnableTank = configFile.Bind(
                "Role",
                "Enable Tank",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Tank to be selected or randomly assigned.", "Позволяет выбрать Танка или получить эту роль случайно.", "Дозволяє обрати Танка або отримати цю роль випадково."))
            );

            EnableGambler = configFile.Bind(
                "Role",
                "Enable Gambler",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Gambler to be selected or randomly assigned.", "Позволяет выбрать Игрока или получить эту роль случайно.", "Дозволяє обрати Гравця або отримати цю роль випадково."))
            );

            EnableStrongman = configFile.Bind(
                "Role",
                "Enable Strongman",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Strongman to be selected or randomly assigned.", "Позволяет выбрать Силача или получить эту роль случайно.", "Дозволяє обрати Силача або отримати цю роль випадково."))
            );

            EnableRL = configFile.Bind(
                "Role",
                "Enable Ranged Looter",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Ranged Looter to be selected or randomly assigned.", "Позволяет выбрать Дальнобойщика или получить эту роль случайно.", "Дозволяє обрати Далекобійника або отримати цю роль випадково."))
            );

            EnableAthletic = configFile.Bind(
                "Role",
                "Enable Athletic",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Athletic to be selected or randomly assigned.", "Позволяет выбрать Атлета или получить эту роль случайно.", "Дозволяє обрати Атлета або отримати цю роль випадково."))
            );

            EnableMage = configFile.Bind(
                "Role",
                "Enable Mage",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Mage to be selected or randomly assigned.", "Позволяет выбрать Мага или получить эту роль случайно.", "Дозволяє обрати Мага або отримати цю роль випадково."))
            );

            EnableReaper = configFile.Bind(
                "Role",
                "Enable Reaper",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Reaper to be selected or randomly assigned.", "Позволяет выбрать Жнеца или получить эту роль случайно.", "Дозволяє обрати Жнеця або отримати цю роль випадково."))
            );

            EnableScout = configFile.Bind(
                "Role",
                "Enable Scout",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Scout to be selected or randomly assigned.", "Позволяет выбрать Разведчика или получить эту роль случайно.", "Дозволяє обрати Розвідника або отримати цю роль випадково."))
            );

            EnableRegular = configFile.Bind(
                "Role",
                "Enable Regular",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Regular to be selected or randomly assigned.", "Позволяет выбрать Обычного или получить эту роль случайно.", "Дозволяє обрати Звичайного або отримати цю роль випадково."))
            );

            EnableEngineer = configFile.Bind(
                "Role",
                "Enable Engineer",
                true,
                new ConfigDescription(NexusLocalization.Text("Allows Engineer to be selected or randomly assigned.", "Позволяет выбрать Инженера или получить эту роль случайно.", "Дозволяє обрати Інженера або отримати цю роль випадково."))
            );
            // Acrobat and Savior are ids 12 and 13 in both AllRoleChoices and IsRoleEnabled.
            EnableAcrobat = configFile.Bind("Role", "Enable Acrobat", true,
                new ConfigDescription(
                    NexusLocalization.Text("Allows Acrobat to be selected or randomly assigned.", "Позволяет выбирать Акробата или получить эту роль случайно.", "Дозволяє обрати Акробата або отримати цю роль випадково.")));
            EnableSavior = configFile.Bind("Role", "Enable Savior", true,
                new ConfigDescription(
                    NexusLocalization.Text("Allows Savior to be selected or randomly assigned.", "Позволяет выбирать Спасителя или получить эту роль случайно.", "Дозволяє обрати Рятівника або отримати цю роль випадково.")));
            ToggleKey = configFile.Bind(
                "GUI",
                "GUI Toggle Key",
                KeyCode.R,
                new ConfigDescription("Key used to toggle the role information overlay.")
            );

            // Kept in the GUI section under its own key. Moving it to another section would orphan
            // existing bindings.
            ScoutKey = configFile.Bind(
                "GUI",
                "Activate Scout Ability",
                KeyCode.G,
                new ConfigDescription("Key used to activate the Scout enemy marker ability.")
            );

            ShowSpellsKey = configFile.Bind(
                "Mage",
                "Show Spells",
                KeyCode.M,
                new ConfigDescription("Key used to show or hide the Mage spell list.")
            );

            HealKey = configFile.Bind(
                "Mage",
                "Healing Spell",
                KeyCode.H,
                new ConfigDescription("Key used to cast Mage heal.")
            );

            SpeedKey = configFile.Bind(
                "Mage",
                "Speed Spell",
                KeyCode.J,
                new ConfigDescription("Key used to cast Mage speed boost.")
            );

            OverchargeKey = configFile.Bind(
                "Mage",
                "Overcharge Spell",
                KeyCode.O,
                new ConfigDescription("Key used to cast Mage overcharge.")
            );

            JumpKey = configFile.Bind(
                "Mage",
                "Jump Boost Spell",
                KeyCode.K,
                new ConfigDescription("Key used to cast Mage jump boost.")
            );

            StaminaKey = configFile.Bind(
                "Mage",
                "Stamina Refill Spell",
                KeyCode.N,
                new ConfigDescription("Key used to cast Mage stamina refill.")
            );

            ChargeItemKey = configFile.Bind(
                "Engineer",
                "Charge Held Item",
                KeyCode.C,
                new ConfigDescription("Key used by Engineer to charge the held item.")
            );

            // Savior's key has a localized description, unlike the plain English key descriptions
            // above it.
            SaviorKey = configFile.Bind("Savior", "Revive Ally", KeyCode.U,
                new ConfigDescription(
                    NexusLocalization.Text("Key used to revive the fallen ally whose head you are holding.", "Клавиша для воскрешения союзника, чью голову вы держите.", "Клавіша для воскресіння союзника, чию голову ви тримаєте."))
            );
            // A stored V binding is replaced by U on every Bind, so V cannot persist as the Savior
            // key. Any other stored key is kept.
            if (SaviorKey.Value == KeyCode.V)
            {
                SaviorKey.Value = KeyCode.U;
            }

            // Both the default and the acceptable list are localized when Bind runs, so the valid
            // texts depend on the language active at that moment.
            SaviorSacrificeMode = configFile.Bind("Savior", "Health Sacrifice", NexusLocalization.Text("Part", "Часть", "Частина"),
                new ConfigDescription(
                    NexusLocalization.Text("Choose whether to sacrifice part or all of your current health.", "Выберите, пожертвовать частью или всем текущим здоровьем.", "Оберіть, пожертвувати частиною чи всім поточним здоров’ям."),
                    new AcceptableValueList<string>(NexusLocalization.Text("Part", "Часть", "Частина"), NexusLocalization.Text("All", "Всё", "Усе"))));
            // Collapses the stored text to exactly one of the two current-language options. Text
            // that IsAllSacrifice accepts becomes All, and anything it rejects becomes Part.
            string normalizedSaviorMode = NexusLocalization.IsAllSacrifice(SaviorSacrificeMode.Value)
                ? NexusLocalization.Text("All", "Всё", "Усе")
                : NexusLocalization.Text("Part", "Часть", "Частина");
            // Writes back only when the text differs, so a value that already matches is left
            // untouched.
            if (SaviorSacrificeMode.Value != normalizedSaviorMode)
            {
                SaviorSacrificeMode.Value = normalizedSaviorMode;
            }
            // Held between 10 and 90. The description defines it as a percent of current health,
            // so the default 50 at 80 health means 40 is sacrificed.
            SaviorPartialCostPercent = configFile.Bind(
                "Savior", "Partial Health Cost Percent", 50,
                new ConfigDescription(NexusLocalization.Text("Percent of current health sacrificed in Part mode.", "Процент текущего здоровья, который тратится в режиме «Часть».", "Відсоток поточного здоров’я, що витрачається в режимі «Частина»."), new AcceptableValueRange<int>(10, 90))
            );

            // Held between 1 and 100. The description counts the 1 HP the game grants toward this
            // total, so the default 25 means 24 on top of that point.
            SaviorReviveHealth = configFile.Bind(
                "Savior", "Ally Revive Health", 25,
                new ConfigDescription(NexusLocalization.Text("Health restored to the revived ally, including the 1 HP granted by the game.", "Здоровье, которое получит воскресший союзник, включая 1 HP, восстанавливаемое игрой.", "Здоров’я, яке отримає воскреслий союзник, включно з 1 HP від гри."), new AcceptableValueRange<int>(1, 100))
            );

            // Because section and key together identify an entry, several roles can reuse keys
            // such as Speed Multiplier or Health Multiplier without clashing.
            RunnerSpeedMultiplier = configFile.Bind(
                "Runner",
                "Speed Multiplier",
                1.5f,
                new ConfigDescription("Multiplier applied to Runner crouch, walk, and sprint speed.", new AcceptableValueRange<float>(0.1f, 5f))
            );

            RunnerStaminaMultiplier = configFile.Bind(
                "Runner",
                "Stamina Multiplier",
                1.5f,
                new ConfigDescription("Multiplier applied to Runner max and current stamina.", new AcceptableValueRange<float>(0.1f, 5f))
            );

            // Tank health may go up to 10, while speed ranges across roles stop at 5 or lower.
            TankHealthMultiplier = configFile.Bind(
                "Tank",
                "Health Multiplier",
                2.0f,
                new ConfigDescription("Multiplier applied to Tank max and current health.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            TankSpeedMultiplier = configFile.Bind(
                "Tank",
                "Speed Multiplier",
                0.9f,
                new ConfigDescription("Multiplier applied to Tank crouch, walk, and sprint speed.", new AcceptableValueRange<float>(0.1f, 5f))
            );

            // Zero is allowed, which makes each regen tick restore nothing. The interval below
            // starts at 1 second, so it can never be zero.
            TankPassiveRegenAmount = configFile.Bind(
                "Tank",
                "Passive Regen Amount",
                1,
                new ConfigDescription("Health restored each Tank passive regeneration tick.", new AcceptableValueRange<int>(0, 100))
            );

            TankPassiveRegenIntervalSeconds = configFile.Bind(
                "Tank",
                "Passive Regen Interval Seconds",
                5,
                new ConfigDescription("Seconds between Tank passive regeneration ticks.", new AcceptableValueRange<int>(1, 300))
            );

            // Positive and negative Gambler multipliers use the same ranges. Negatives default
            // below 1 and positives above, but either side can be set anywhere from 0.1 up to the
            // cap.
            GamblerPositiveSpeedMultiplier = configFile.Bind(
                "Gambler",
                "Positive Speed Multiplier",
                1.3f,
                new ConfigDescription("Positive Gambler speed effect multiplier.", new AcceptableValueRange<float>(0.1f, 5f))
            );

            GamblerPositiveStaminaMultiplier = configFile.Bind(
                "Gambler",
                "Positive Stamina Multiplier",
                1.8f,
                new ConfigDescription("Positive Gambler stamina effect multiplier.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            GamblerPositiveHealthMultiplier = configFile.Bind(
                "Gambler",
                "Positive Health Multiplier",
                1.8f,
                new ConfigDescription("Positive Gambler health effect multiplier.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            GamblerPositiveStrengthMultiplier = configFile.Bind(
                "Gambler",
                "Positive Strength Multiplier",
                1.3f,
                new ConfigDescription("Positive Gambler grab strength effect multiplier.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            GamblerPositiveJumpMultiplier = configFile.Bind(
                "Gambler",
                "Positive Jump Multiplier",
                1.5f,
                new ConfigDescription("Positive Gambler jump force effect multiplier.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            GamblerNegativeSpeedMultiplier = configFile.Bind(
                "Gambler",
                "Negative Speed Multiplier",
                0.8f,
                new ConfigDescription("Negative Gambler speed effect multiplier.", new AcceptableValueRange<float>(0.1f, 5f))
            );

            GamblerNegativeStaminaMultiplier = configFile.Bind(
                "Gambler",
                "Negative Stamina Multiplier",
                0.8f,
                new ConfigDescription("Negative Gambler stamina effect multiplier.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            GamblerNegativeHealthMultiplier = configFile.Bind(
                "Gambler",
                "Negative Health Multiplier",
                0.8f,
                new ConfigDescription("Negative Gambler health effect multiplier.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            GamblerNegativeStrengthMultiplier = configFile.Bind(
                "Gambler",
                "Negative Strength Multiplier",
                0.8f,
                new ConfigDescription("Negative Gambler grab strength effect multiplier.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            GamblerNegativeJumpMultiplier = configFile.Bind(
                "Gambler",
                "Negative Jump Multiplier",
                0.7f,
                new ConfigDescription("Negative Gambler jump force effect multiplier.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            // The description applies this multiplier before the flat bonus below. With the
            // defaults, a base of 1 becomes 1 × 1.5 + 0.5 = 2.
            StrongmanStrengthMultiplier = configFile.Bind(
                "Strongman",
                "Strength Multiplier",
                1.5f,
                new ConfigDescription("Multiplier applied to Strongman grab strength before the flat bonus.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            StrongmanStrengthBonus = configFile.Bind(
                "Strongman",
                "Strength Bonus",
                0.5f,
                new ConfigDescription("Flat grab strength bonus added after the Strongman multiplier.", new AcceptableValueRange<float>(0f, 10f))
            );

            RangedLooterGrabRangeMultiplier = configFile.Bind(
                "Ranged Looter",
                "Grab Range Multiplier",
                2.5f,
                new ConfigDescription("Multiplier applied to Ranged Looter grab range.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            RangedLooterStrengthMultiplier = configFile.Bind(
                "Ranged Looter",
                "Strength Multiplier",
                1.2f,
                new ConfigDescription("Multiplier applied to Ranged Looter grab strength.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            AthleticStrengthMultiplier = configFile.Bind(
                "Athletic",
                "Strength Multiplier",
                1.4f,
                new ConfigDescription("Multiplier applied to Athletic grab strength.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            // A flat integer up to 300, unlike the Runner and Scout stamina settings, which are
            // multipliers.
            AthleticStaminaBonus = configFile.Bind(
                "Athletic",
                "Stamina Bonus",
                20,
                new ConfigDescription("Flat max and current stamina bonus applied to Athletic.", new AcceptableValueRange<int>(0, 300))
            );

            AthleticJumpForceBonus = configFile.Bind(
                "Athletic",
                "Jump Force Bonus",
                3.0f,
                new ConfigDescription("Flat jump force bonus applied to Athletic.", new AcceptableValueRange<float>(0f, 50f))
            );

            // Acrobat health and strength default below 1. Their ranges stop at 2, which is
            // narrower than most other roles' multipliers.
            AcrobatHealthMultiplier = configFile.Bind(
                "Acrobat",
                "Health Multiplier",
                0.75f,
                new ConfigDescription(NexusLocalization.Text("Multiplier applied to Acrobat max and current health.", "Множитель максимального и текущего здоровья Акробата.", "Множник максимального й поточного здоров’я Акробата."), new AcceptableValueRange<float>(0.1f, 2f)));
            AcrobatStrengthMultiplier = configFile.Bind(
                "Acrobat",
                "Strength Multiplier",
                0.75f,
                new ConfigDescription(NexusLocalization.Text("Multiplier applied to Acrobat grab strength.", "Множитель силы захвата Акробата.", "Множник сили захоплення Акробата."), new AcceptableValueRange<float>(0.1f, 2f)));
            AcrobatSpeedMultiplier = configFile.Bind(
                "Acrobat",
                "Speed Multiplier",
                1.1f,
                new ConfigDescription(NexusLocalization.Text("Multiplier applied to Acrobat movement speed.", "Множитель скорости передвижения Акробата.", "Множник швидкості руху Акробата."), new AcceptableValueRange<float>(0.1f, 3f)));
            AcrobatJumpForceBonus = configFile.Bind(
                "Acrobat",
                "Jump Force Bonus",
                3.0f,
                new ConfigDescription(NexusLocalization.Text("Flat jump force bonus applied to Acrobat.", "Бонус к силе прыжка Акробата.", "Бонус до сили стрибка Акробата."), new AcceptableValueRange<float>(0f, 50f)));

            // Applied once when the role is assigned. The two per-kill integers below are separate
            // flat amounts for each living Reaper.
            ReaperHealthMultiplier = configFile.Bind(
                "Reaper",
                "Health Multiplier",
                1.5f,
                new ConfigDescription("Multiplier applied to Reaper max and current health when the role is assigned.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            ReaperMaxHealthBonusPerKill = configFile.Bind(
                "Reaper",
                "Max Health Bonus Per Enemy",
                5,
                new ConfigDescription("Max health gained by each living Reaper when an enemy dies.", new AcceptableValueRange<int>(0, 1000))
            );

            ReaperHealAmountPerKill = configFile.Bind(
                "Reaper",
                "Heal Amount Per Enemy",
                30,
                new ConfigDescription("Health restored by each living Reaper when an enemy dies.", new AcceptableValueRange<int>(0, 1000))
            );

            // Counted in update frames rather than seconds, unlike the other timing entries in
            // this file.
            ReaperBuffCooldownFrames = configFile.Bind(
                "Reaper",
                "Buff Cooldown Frames",
                50,
                new ConfigDescription("Update frames a Reaper must wait before receiving another enemy-death buff.", new AcceptableValueRange<int>(0, 10000))
            );

            ScoutStaminaMultiplier = configFile.Bind(
                "Scout",
                "Stamina Multiplier",
                2.0f,
                new ConfigDescription("Multiplier applied to Scout max and current stamina.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            ScoutSprintRechargeMultiplier = configFile.Bind(
                "Scout",
                "Sprint Recharge Multiplier",
                2.0f,
                new ConfigDescription("Multiplier applied to Scout stamina recharge amount.", new AcceptableValueRange<float>(0.1f, 10f))
            );

            ScoutAbilityDurationSeconds = configFile.Bind(
                "Scout",
                "Ability Duration Seconds",
                5,
                new ConfigDescription("Duration of the Scout enemy marker ability.", new AcceptableValueRange<int>(1, 300))
            );

            // The cooldown may be 0, while the duration above must be at least 1 second.
            ScoutAbilityCooldownSeconds = configFile.Bind(
                "Scout",
                "Ability Cooldown Seconds",
                40,
                new ConfigDescription("Base cooldown of the Scout enemy marker ability before upgrade reductions.", new AcceptableValueRange<int>(0, 600))
            );

            MageMaxMana = configFile.Bind(
                "Mage",
                "Max Mana",
                8,
                new ConfigDescription("Maximum mana available to the Mage.", new AcceptableValueRange<int>(3, 12))
            );

            MageHealAmount = configFile.Bind(
                "Mage",
                "Heal Amount",
                5,
                new ConfigDescription("Health restored by the Mage heal spell before overcharge is applied.", new AcceptableValueRange<int>(1, 100))
            );

            MageSpeedMultiplier = configFile.Bind(
                "Mage",
                "Speed Multiplier",
                1.4f,
                new ConfigDescription("Movement speed multiplier applied by the Mage speed spell.", new AcceptableValueRange<float>(0.1f, 5f))
            );

            MageJumpForceBonus = configFile.Bind(
                "Mage",
                "Jump Force Bonus",
                3f,
                new ConfigDescription("Flat JumpForce bonus applied by the Mage jump spell.", new AcceptableValueRange<float>(0f, 50f))
            );

            // The range starts at 1, so overcharge can only keep or raise the values it scales.
            // With the defaults, heal 5 becomes 10 and a 30-second boost becomes 60 seconds.
            MageOverchargeMultiplier = configFile.Bind(
                "Mage",
                "Overcharge Multiplier",
                2f,
                new ConfigDescription("Multiplier applied by overcharge to heal amount and boost durations.", new AcceptableValueRange<float>(1f, 10f))
            );

            MageSpeedBoostDurationSeconds = configFile.Bind(
                "Mage",
                "Speed Boost Duration Seconds",
                30,
                new ConfigDescription("Base duration of the Mage speed spell in seconds.", new AcceptableValueRange<int>(1, 300))
            );

            MageJumpBoostDurationSeconds = configFile.Bind(
                "Mage",
                "Jump Boost Duration Seconds",
                30,
                new ConfigDescription("Base duration of the Mage jump spell in seconds.", new AcceptableValueRange<int>(1, 300))
            );

            MageOverchargeDurationSeconds = configFile.Bind(
                "Mage",
                "Overcharge Duration Seconds",
                20,
                new ConfigDescription("Duration of the Mage overcharge spell in seconds.", new AcceptableValueRange<int>(1, 300))
            );

            // The sacrificed stamina is paid back through the two entries below. With the defaults
            // (cost 10, 5 per tick, 15-second ticks), full payback takes two ticks, about 30
            // seconds.
            EngineerChargeStaminaCost = configFile.Bind(
                "Engineer",
                "Charge Stamina Cost",
                10,
                new ConfigDescription("Max stamina sacrificed when charging an item. The sacrificed stamina is restored over time.", new AcceptableValueRange<int>(0, 100))
            );

            EngineerStaminaRestoreAmount = configFile.Bind(
                "Engineer",
                "Stamina Restore Amount",
                5,
                new ConfigDescription("Amount of sacrificed max stamina restored each restore tick.", new AcceptableValueRange<int>(0, 100))
            );

            EngineerStaminaRestoreIntervalSeconds = configFile.Bind(
                "Engineer",
                "Stamina Restore Interval Seconds",
                15,
                new ConfigDescription("Seconds between Engineer stamina restore ticks.", new AcceptableValueRange<int>(1, 300))
            );

            // Defaults are taken from RoleName at bind time, so an entry the user never edits
            // holds a localized default name.
            CustomRoleNameRunner = configFile.Bind(
                "Role Names",
                "Runner Name",
                NexusLocalization.RoleName(1),
                new ConfigDescription("Display name for the Runner role.")
            );

            CustomRoleNameTank = configFile.Bind(
                "Role Names",
                "Tank Name",
                NexusLocalization.RoleName(2),
                new ConfigDescription("Display name for the Tank role.")
            );

            CustomRoleNameGambler = configFile.Bind(
                "Role Names",
                "Gambler Name",
                NexusLocalization.RoleName(3),
                new ConfigDescription("Display name for the Gambler role.")
            );

            CustomRoleNameStrongman = configFile.Bind(
                "Role Names",
                "Strongman Name",
                NexusLocalization.RoleName(4),
                new ConfigDescription("Display name for the Strongman role.")
            );

            CustomRoleNameRL = configFile.Bind(
                "Role Names",
                "Ranged Looter Name",
                NexusLocalization.RoleName(5),
                new ConfigDescription("Display name for the Ranged Looter role.")
            );

            CustomRoleNameAthletic = configFile.Bind(
                "Role Names",
                "Athletic Name",
                NexusLocalization.RoleName(6),
                new ConfigDescription("Display name for the Athletic role.")
            );

            CustomRoleNameMage = configFile.Bind(
                "Role Names",
                "Mage Name",
                NexusLocalization.RoleName(7),
                new ConfigDescription("Display name for the Mage role.")
            );

            CustomRoleNameReaper = configFile.Bind(
                "Role Names",
                "Reaper Name",
                NexusLocalization.RoleName(8),
                new ConfigDescription("Display name for the Reaper role.")
            );

            CustomRoleNameScout = configFile.Bind(
                "Role Names",
                "Scout Name",
                NexusLocalization.RoleName(9),
                new ConfigDescription("Display name for the Scout role.")
            );

            CustomRoleNameRegular = configFile.Bind(
                "Role Names",
                "Regular Name",
                NexusLocalization.RoleName(10),
                new ConfigDescription("Display name for the Regular role.")
            );

            CustomRoleNameEngineer = configFile.Bind(
                "Role Names",
                "Engineer Name",
                NexusLocalization.RoleName(11),
                new ConfigDescription("Display name for the Engineer role.")
            );

            // Defaults are taken from RoleDescription of the same id. GetRoleDescription swaps in
            // the live text whenever IsDefaultRoleDescription accepts the stored value.
            CustomRoleDecRunner = configFile.Bind(
                "Role Descriptions",
                "Runner Description",
                NexusLocalization.RoleDescription(1),
                new ConfigDescription("Role assignment text shown for Runner.")
            );

            CustomRoleDecTank = configFile.Bind(
                "Role Descriptions",
                "Tank Description",
                NexusLocalization.RoleDescription(2),
                new ConfigDescription("Role assignment text shown for Tank.")
            );

            CustomRoleDecGambler = configFile.Bind(
                "Role Descriptions",
                "Gambler Description",
                NexusLocalization.RoleDescription(3),
                new ConfigDescription("Role assignment text shown for Gambler before the rolled effects.")
            );

            CustomRoleDecStrongman = configFile.Bind(
                "Role Descriptions",
                "Strongman Description",
                NexusLocalization.RoleDescription(4),
                new ConfigDescription("Role assignment text shown for Strongman.")
            );

            CustomRoleDecRL = configFile.Bind(
                "Role Descriptions",
                "Ranged Looter Description",
                NexusLocalization.RoleDescription(5),
                new ConfigDescription("Role assignment text shown for Ranged Looter.")
            );

            CustomRoleDecAthletic = configFile.Bind(
                "Role Descriptions",
                "Athletic Description",
                NexusLocalization.RoleDescription(6),
                new ConfigDescription("Role assignment text shown for Athletic.")
            );

            CustomRoleDecMage = configFile.Bind(
                "Role Descriptions",
                "Mage Description",
                NexusLocalization.RoleDescription(7),
                new ConfigDescription("Role assignment text shown for Mage.")
            );

            CustomRoleDecReaper = configFile.Bind(
                "Role Descriptions",
                "Reaper Description",
                NexusLocalization.RoleDescription(8),
                new ConfigDescription("Role assignment text shown for Reaper.")
            );

            // Nothing in this class replaces the [G] placeholder; the entry only stores the text
            // as given.
            CustomRoleDecScout = configFile.Bind(
                "Role Descriptions",
                "Scout Description",
                NexusLocalization.RoleDescription(9),
                new ConfigDescription("Role assignment text shown for Scout. [G] is replaced with the configured Scout key.")
            );

            CustomRoleDecRegular = configFile.Bind(
                "Role Descriptions",
                "Regular Description",
                NexusLocalization.RoleDescription(10),
                new ConfigDescription("Role assignment text shown for Regular.")
            );

            CustomRoleDecEngineer = configFile.Bind(
                "Role Descriptions",
                "Engineer Description",
                NexusLocalization.RoleDescription(11),
                new ConfigDescription("Role assignment text shown for Engineer.")
            );

            // Runs after all bindings. It rewrites SavedRole and saves only when normalization
            // changed the stored text.
            ValidateSavedRole();
        }

        /// <summary>
        /// Stores the mana redraw callback, then adds one open button to the settings menu and
        /// another to the lobby menu. Both buttons refresh the slider and open the same cached
        /// page.
        /// </summary>
        public void RegisterMenu(Action updateManaDisplay)
        {
            // Stored before the menu hooks are added, so SetMageManaTop has it by the time any
            // toggle on the page can fire.
            this.updateManaDisplay = updateManaDisplay;

            MenuAPI.AddElementToSettingsMenu(parent =>
            {
                // Here the page is built as soon as this builder runs, before any click. The lobby
                // path below builds it only on the first click.
                configPage = EnsureConfigPage();

                buttonOpen = MenuAPI.CreateREPOButton(
                    NexusLocalization.Text("NexusRoles Settings", "Настройки NexusRoles", "Налаштування NexusRoles"),
                    () =>
                    {
                        // Refreshing before opening makes the slider reflect enable switches or
                        // SavedRole changes made since it was built. If the slider does not exist
                        // yet, this returns early and the page builder creates it from current
                        // values.
                        RefreshRoleSlider();
                        EnsureConfigPage().OpenPage(false);
                    },
                    parent,
                    new Vector2(500f, 10f)
                );
            });

            MenuAPI.AddElementToLobbyMenu(parent =>
            {
                // Same action as the settings button, placed at a different position in the lobby
                // menu.
                buttonOpenLobby = MenuAPI.CreateREPOButton(
                    NexusLocalization.Text("NexusRoles Settings", "Настройки NexusRoles", "Налаштування NexusRoles"),
                    () =>
                    {
                        RefreshRoleSlider();
                        EnsureConfigPage().OpenPage(false);
                    },
                    parent,
                    new Vector2(500f, 500f)
                );
            });
        }

        /// <summary>
        /// Returns a role id for the stored preference: a random enabled id when the preference
        /// resolves to Random, otherwise the preferred role's id. GetSelectableRoleName yields only
        /// Random or an enabled name, so the result is an enabled id, or -1 when every role is
        /// disabled.
        /// </summary>
        public int GetSelectedRoleId(System.Random random)
        {
            string selectedRole = GetSelectableRoleName(SavedRole.Value);

            // Example: a saved Tank name with Tank disabled resolves to Random here, so a random
            // enabled id is drawn instead.
            if (selectedRole == RandomRoleName)
            {
                return GetRandomEnabledRoleId(random);
            }

            // Reached only with an enabled name, which GetRoleId has already matched inside
            // IsRoleEnabled, so this lookup finds an id from 1 to 13.
            return GetRoleId(selectedRole);
        }

        /// <summary>
        /// Keeps roleId when its switch is on. Id 0, negative ids and ids above 13 count as
        /// disabled and are replaced by a random enabled id, which is -1 if none are enabled.
        /// </summary>
        public int ResolveEnabledRoleIdOrRandom(int roleId, System.Random random)
        {
            return IsRoleEnabled(roleId) ? roleId : GetRandomEnabledRoleId(random);
        }

        /// <summary>
        /// Creates the popup page and registers its builders only on the first call. Later calls
        /// return the cached page without adding elements again.
        /// </summary>
        private REPOPopupPage EnsureConfigPage()
        {
            if (configPage != null)
            {
                return configPage;
            }

            configPage = MenuAPI.CreateREPOPopupPage("NexusRoles", REPOPopupPage.PresetSide.Left, true, true, 1.5f);

            // Each builder reuses its widget if it already exists. A repeated build therefore
            // returns the same rect transform instead of creating a second widget.
            configPage.AddElementToScrollView(parent =>
            {
                // The options are Random plus the currently enabled roles, and the start value is
                // the selectable name, so a disabled saved role starts the slider on Random.
                if (roleSlider == null)
                {
                    roleSlider = MenuAPI.CreateREPOSlider(
                        NexusLocalization.Text("Role", "Роль", "Роль"),
                        NexusLocalization.Text("Choose your role", "Выберите роль", "Оберіть роль"),
                        SetSelectedRole,
                        parent,
                        GetAvailableRoleChoices(),
                        GetSelectableRoleName(SavedRole.Value)
                    );
                }

                return roleSlider.rectTransform;
            }, 0f);

            // Starts from the stored flag and writes each change through
            // SetReassignRoleAfterRevive.
            configPage.AddElementToScrollView(parent =>
            {
                if (afterDeathRoleToggle == null)
                {
                    afterDeathRoleToggle = MenuAPI.CreateREPOToggle(
                        NexusLocalization.Text("Change role after revive", "Менять роль после воскрешения", "Змінювати роль після воскресіння"),
                        SetReassignRoleAfterRevive,
                        parent,
                        new Vector2(0f, 0f),
                        NexusLocalization.Text("ON", "ДА", "ТАК"),
                        NexusLocalization.Text("OFF", "НЕТ", "НІ"),
                        AssignRoleAfterRevive.Value
                    );
                }

                return afterDeathRoleToggle.rectTransform;
            }, 0f);

            // Starts from the stored placement. Its setter saves and may redraw the mana display.
            configPage.AddElementToScrollView(parent =>
            {
                if (mageTopMana == null)
                {
                    mageTopMana = MenuAPI.CreateREPOToggle(
                        NexusLocalization.Text("Mage mana position", "Положение маны Мага", "Позиція мани Мага"),
                        SetMageManaTop,
                        parent,
                        new Vector2(0f, 0f),
                        NexusLocalization.Text("TOP", "СВЕРХУ", "ЗВЕРХУ"),
                        NexusLocalization.Text("LEFT", "СЛЕВА", "ЗЛІВА"),
                        MageTopManaConf.Value
                    );
                }

                return mageTopMana.rectTransform;
            }, 0f);

            // Uses AddElement instead of the scroll view and returns nothing. The button it
            // creates closes the cached page.
            configPage.AddElement(parent =>
            {
                if (buttonClose == null)
                {
                    buttonClose = MenuAPI.CreateREPOButton(
                        NexusLocalization.Text("Back", "Назад", "Назад"),
                        () => configPage.ClosePage(false),
                        parent,
                        Vector2.zero
                    );
                }
            });

            return configPage;
        }

        /// <summary>
        /// Slider callback. It normalizes the picked text, stores and saves it, then resyncs the
        /// slider so its options and position match what was stored.
        /// </summary>
        private void SetSelectedRole(string roleName)
        {
            // Blank or unrecognized text is stored as DefaultRoleName, not as given.
            string normalizedRoleName = NormalizeRoleName(roleName);

            SavedRole.Value = normalizedRoleName;
            // Saves right away, so the file holds the choice even if nothing else writes the file
            // later.
            configFile.Save();
            RefreshRoleSlider();
        }

        /// <summary>
        /// Stores the flag and saves the file; nothing else in this class reacts to the change.
        /// </summary>
        private void SetReassignRoleAfterRevive(bool enabled)
        {
            AssignRoleAfterRevive.Value = enabled;
            configFile.Save();
        }

        /// <summary>
        /// Saves the placement, then redraws the mana display only when
        /// Roles.Patches.guiManager.isMage is set. The call is skipped if RegisterMenu never
        /// supplied a callback.
        /// </summary>
        private void SetMageManaTop(bool enabled)
        {
            MageTopManaConf.Value = enabled;
            configFile.Save();

            if (Roles.Patches.guiManager.isMage)
            {
                updateManaDisplay?.Invoke();
            }
        }

        /// <summary>
        /// Rebuilds the slider's option list from the current enable switches and moves the slider
        /// to the stored role. Does nothing until the slider has been created.
        /// </summary>
        private void RefreshRoleSlider()
        {
            if (roleSlider == null)
            {
                return;
            }

            string[] choices = GetAvailableRoleChoices();
            string currentRole = GetSelectableRoleName(SavedRole.Value);
            // Example: with choices [Random, Runner, Mage] and Mage saved, the index is 2.
            int selectedIndex = Array.IndexOf(choices, currentRole);

            // A name missing from the list falls back to index 0, which GetAvailableRoleChoices
            // always fills with Random.
            if (selectedIndex < 0)
            {
                selectedIndex = 0;
            }

            // The options are replaced before SetValue, so the index refers to the new list rather
            // than the old one.
            roleSlider.stringOptions = choices;
            roleSlider.SetValue(selectedIndex, false);
        }

        /// <summary>
        /// Compares raw and normalized text ordinally. Any difference, such as a trailing space on
        /// an otherwise valid name, counts as invalid and triggers a warning, a rewrite and a save.
        /// </summary>
        private void ValidateSavedRole()
        {
            string savedRole = SavedRole.Value;
            string normalizedRole = NormalizeRoleName(savedRole);

            if (!string.Equals(savedRole, normalizedRole, StringComparison.Ordinal))
            {
                NexusRolesPlugin.Logger.LogWarning($"Saved NexusRoles role '{savedRole}' is invalid. Falling back to {normalizedRole}.");
                SavedRole.Value = normalizedRole;
                configFile.Save();
            }
        }

        /// <summary>
        /// Builds the slider options: Random first, then each enabled role in id order from 1 to
        /// 13. Disabled roles are left out, so positions in this array do not match role ids.
        /// </summary>
        private string[] GetAvailableRoleChoices()
        {
            List<string> choices = new List<string> { RandomRoleName };

            for (int roleId = 1; roleId < AllRoleChoices.Length; roleId++)
            {
                if (IsRoleEnabled(roleId))
                {
                    choices.Add(AllRoleChoices[roleId]);
                }
            }

            return choices.ToArray();
        }

        /// <summary>
        /// Returns the normalized name when it is Random or an enabled role, and Random otherwise.
        /// Nothing is written back, so re-enabling a role brings back the old preference.
        /// </summary>
        private string GetSelectableRoleName(string roleName)
        {
            string normalizedRoleName = NormalizeRoleName(roleName);

            if (normalizedRoleName == RandomRoleName || IsRoleEnabled(normalizedRoleName))
            {
                return normalizedRoleName;
            }

            return RandomRoleName;
        }

        /// <summary>
        /// Turns role text into a canonical name. Null or whitespace gives DefaultRoleName, trimmed
        /// text that TryGetRoleId recognizes gives RoleName for its id, and anything else also
        /// gives DefaultRoleName.
        /// </summary>
        private string NormalizeRoleName(string roleName)
        {
            if (string.IsNullOrWhiteSpace(roleName))
            {
                return DefaultRoleName;
            }

            string trimmedRoleName = roleName.Trim();

            // Returning RoleName instead of the trimmed input means any text TryGetRoleId accepts
            // is replaced by the current localized name for that id.
            if (NexusLocalization.TryGetRoleId(trimmedRoleName, out int roleId))
            {
                return NexusLocalization.RoleName(roleId);
            }

            return DefaultRoleName;
        }

        /// <summary>
        /// Picks uniformly among enabled ids using the caller's Random, so seeding and
        /// repeatability are up to the caller. Example: with ids {2, 5, 9} enabled and Next(3)
        /// returning 1, the result is 5.
        /// </summary>
        private int GetRandomEnabledRoleId(System.Random random)
        {
            List<int> enabledRoleIds = GetEnabledRoleIds();

            // Returns -1 when every role switch is off, before the empty list would be indexed.
            if (enabledRoleIds.Count == 0)
            {
                return -1;
            }

            return enabledRoleIds[random.Next(enabledRoleIds.Count)];
        }

        /// <summary>
        /// Id 0 (Random) is skipped because the loop starts at 1. The bound comes from
        /// AllRoleChoices.Length, so ids 1 to 13 are checked in ascending order.
        /// </summary>
        private List<int> GetEnabledRoleIds()
        {
            List<int> enabledRoleIds = new List<int>();

            for (int roleId = 1; roleId < AllRoleChoices.Length; roleId++)
            {
                if (IsRoleEnabled(roleId))
                {
                    enabledRoleIds.Add(roleId);
                }
            }

            return enabledRoleIds;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive string equality over ids 0 to 13. Random's name
        /// gives 0, and untrimmed or differently cased text gives -1, so callers pass normalized
        /// names.
        /// </summary>
        private int GetRoleId(string roleName)
        {
            for (int roleId = 0; roleId < AllRoleChoices.Length; roleId++)
            {
                if (AllRoleChoices[roleId] == roleName)
                {
                    return roleId;
                }
            }

            return -1;
        }

        /// <summary>
        /// Random's name maps to id 0 and unknown names to -1, and the integer overload reports
        /// both as disabled.
        /// </summary>
        private bool IsRoleEnabled(string roleName)
        {
            return IsRoleEnabled(GetRoleId(roleName));
        }

        /// <summary>
        /// The one mapping from role id to enable switch. Ids outside 1 to 13 are disabled, which
        /// keeps Random and failed lookups out of random draws and the slider options.
        /// </summary>
        private bool IsRoleEnabled(int roleId)
        {
            return roleId switch
            {
                1 => EnableRunner.Value,
                2 => EnableTank.Value,
                3 => EnableGambler.Value,
                4 => EnableStrongman.Value,
                5 => EnableRL.Value,
                6 => EnableAthletic.Value,
                7 => EnableMage.Value,
                8 => EnableReaper.Value,
                9 => EnableScout.Value,
                10 => EnableRegular.Value,
                11 => EnableEngineer.Value,
                12 => EnableAcrobat.Value,
                13 => EnableSavior.Value,
                _ => false
            };
        }
    }
}
