/*
 * Chooses the player-facing text of the mod in English, Russian or Ukrainian from Unity's
 * Application.systemLanguage, and uses English for any other system language. Public helpers pass
 * all three translations of a role name, role description, gambler effect, revive message or
 * prompt to Text, which works out the current language again on every call. A private path
 * (RoleNameInLanguage, RoleDescriptionInLanguage and Select) takes the language as an argument
 * instead. IsDefaultRoleName, IsDefaultRoleDescription and TryGetRoleId use that path to compare a
 * string against every translation at once, whatever the system language is. The class keeps no
 * state, so its methods can be called in any order.
 */
using UnityEngine;

namespace NexusRoles
{
    // Локализация интерфейса Nexus.
    // Вся видимая текстом английская, русская и украинская пользовательская часть
    // выбирается по системному языку.
    internal static class NexusLocalization
    {
        /// <summary>
        /// The three supported languages. Any value that is not Russian or Ukrainian is treated as
        /// English by both CurrentLanguage and Select.
        /// </summary>
        private enum Language
        {
            English,
            Russian,
            Ukrainian
        }

        /// <summary>
        /// Worked out on each read rather than cached, so every Text call sees the live system
        /// language. For example, SystemLanguage.German falls to the default branch and gives
        /// English.
        /// </summary>
        private static Language CurrentLanguage
        {
            get
            {
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Russian:
                        return Language.Russian;
                    case SystemLanguage.Ukrainian:
                        return Language.Ukrainian;
                    default:
                        return Language.English;
                }
            }
        }

        /// <summary>
        /// The caller supplies all three translations, and one of them is returned unchanged
        /// according to CurrentLanguage. No argument is checked, so a null passed for the chosen
        /// language comes back as null.
        /// </summary>
        public static string Text(string english, string russian, string ukrainian)
        {
            switch (CurrentLanguage)
            {
                case Language.Russian:
                    return russian;
                case Language.Ukrainian:
                    return ukrainian;
                default:
                    return english;
            }
        }

        /// <summary>
        /// Role ids 0 to 13 have names. Any other id, such as -1 or 14, falls to the default and
        /// gets the same "Random" text as id 0. The table is repeated in RoleNameInLanguage and the
        /// two must stay identical, or the lookups below stop recognising names produced here.
        /// </summary>
        public static string RoleName(int roleId)
        {
            switch (roleId)
            {
                case 0: return Text("Random", "Случайная", "Випадкова");
                case 1: return Text("Runner", "Бегун", "Бігун");
                case 2: return Text("Tank", "Танк", "Танк");
                case 3: return Text("Gambler", "Игрок", "Гравець");
                case 4: return Text("Strongman", "Силач", "Силач");
                case 5: return Text("Ranged Looter", "Дальнобойщик", "Далекобійник");
                case 6: return Text("Athletic", "Атлет", "Атлет");
                case 7: return Text("Mage", "Маг", "Маг");
                case 8: return Text("Reaper", "Жнец", "Жнець");
                case 9: return Text("Scout", "Разведчик", "Розвідник");
                case 10: return Text("Regular", "Обычный", "Звичайний");
                case 11: return Text("Engineer", "Инженер", "Інженер");
                case 12: return Text("Acrobat", "Акробат", "Акробат");
                case 13: return Text("Savior", "Спаситель", "Рятівник");
                default: return Text("Random", "Случайная", "Випадкова");
            }
        }

        /// <summary>
        /// Returns true for null, empty or whitespace, or for an exact, case-sensitive match with
        /// any of the three translations for roleId. Since unknown ids fall back to the id 0 names,
        /// IsDefaultRoleName(99, "Random") is also true.
        /// </summary>
        public static bool IsDefaultRoleName(int roleId, string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return true;
            return value == RoleNameInLanguage(roleId, Language.English) ||
                   value == RoleNameInLanguage(roleId, Language.Russian) ||
                   value == RoleNameInLanguage(roleId, Language.Ukrainian);
        }

        /// <summary>
        /// Reverse lookup from a typed name to a role id. The input is trimmed and compared with
        /// OrdinalIgnoreCase against every id's three names, from 0 up to 13, and the first match
        /// wins. For example, "  tank " becomes "tank", which matches "Tank", so roleId is set to 2
        /// and the method returns true.
        /// </summary>
        public static bool TryGetRoleId(string value, out int roleId)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                string trimmed = value.Trim();
                // The upper bound 13 matches the highest id with its own name, so names reached
                // only through the default branch are never searched separately.
                for (int id = 0; id <= 13; id++)
                {
                    if (string.Equals(trimmed, RoleNameInLanguage(id, Language.English), System.StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(trimmed, RoleNameInLanguage(id, Language.Russian), System.StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(trimmed, RoleNameInLanguage(id, Language.Ukrainian), System.StringComparison.OrdinalIgnoreCase))
                    {
                        roleId = id;
                        return true;
                    }
                }
            }
            // Blank or unmatched input yields -1, which lies outside 0 to 13. Passed on to
            // RoleName, it would give the "Random" text.
            roleId = -1;
            return false;
        }

        /// <summary>
        /// Only ids 1 to 13 have descriptions. Id 0 and any unknown id get an empty string, unlike
        /// RoleName, where unknown ids get the id 0 name. The texts are repeated in
        /// RoleDescriptionInLanguage and must match it word for word for IsDefaultRoleDescription
        /// to recognise them.
        /// </summary>
        public static string RoleDescription(int roleId)
        {
            switch (roleId)
            {
                case 1: return Text("You have more stamina and run much faster than everyone else!", "У тебя больше выносливости, и ты бегаешь значительно быстрее остальных!", "Маєш більше витривалості й бігаєш значно швидше за інших!");
                case 2: return Text("You move slower, but have double health!", "Ты двигаешься медленнее, зато у тебя вдвое больше здоровья!", "Ти рухаєшся повільніше, зате маєш удвічі більше здоров’я!");
                case 3: return Text("You rolled random effects:", "Тебе выпали случайные эффекты:", "Випали випадкові ефекти:");
                case 4: return Text("You're incredibly strong!", "Ты невероятно силён!", "Ти неймовірно сильний!");
                case 5: return Text("You can reach objects from far away!", "Ты можешь доставать предметы издалека!", "Ти можеш діставати предмети здалеку!");
                case 6: return Text("You have more stamina and strength, and can jump higher!", "У тебя больше выносливости и силы, и ты выше прыгаешь!", "У тебе більше витривалості й сили, а стрибаєш ти вище!");
                case 7: return Text("Use mana to become incredibly powerful!", "Используй ману, чтобы обрести невероятную силу!", "Використовуй ману, щоб отримати неймовірну силу!");
                case 8: return Text("You grow stronger for every enemy you and your friends kill!", "За каждого врага, убитого тобой или твоими друзьями, ты становишься сильнее!", "За кожного ворога, якого вбиваєш ти або друзі, ти стаєш сильнішим!");
                case 9: return Text("Your stamina is more efficient. Press [G] to reveal nearby enemies.", "Трать выносливость эффективнее. Нажми [G], чтобы увидеть врагов поблизости.", "Витривалість витрачається ефективніше. Натисни [G], щоб побачити ворогів поблизу.");
                case 10: return Text("You're just a regular Semibot. Nothing special.", "Ты обычный полубот. Ничего особенного.", "Ти звичайний напівбот. Нічого особливого.");
                case 11: return Text("Recharge items by spending stamina.", "Заряжай предметы ценой выносливости.", "Заряджай предмети ціною витривалості.");
                case 12: return Text("Move faster and jump higher, but have less health and strength!", "Ты быстрее и выше прыгаешь, но у тебя меньше здоровья и силы!", "Рухайся швидше й стрибай вище, але маєш менше здоров’я та сили!");
                case 13: return Text("Hold a fallen ally's head and sacrifice part or all of your health to revive them. Cooldown: 120 seconds.", "Держи голову павшего союзника и пожертвуй частью или всем здоровьем, чтобы воскресить его. Перезарядка: 120 секунд.", "Тримай голову загиблого союзника та пожертвуй частиною або всім здоров’ям, щоб воскресити його. Перезарядка: 120 секунд.");
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Treats a blank value as default. Otherwise the value must exactly match one of the
        /// current translations or a known legacy English text. For id 0 or unknown ids, all
        /// translations are empty, so a non-blank value can match only through the legacy checks,
        /// and those cover just ids 2, 6, 9 and 11.
        /// </summary>
        public static bool IsDefaultRoleDescription(int roleId, string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return true;
            string english = RoleDescriptionInLanguage(roleId, Language.English);
            string russian = RoleDescriptionInLanguage(roleId, Language.Russian);
            string ukrainian = RoleDescriptionInLanguage(roleId, Language.Ukrainian);
            if (value == english || value == russian || value == ukrainian) return true;

            // Совместимость со старыми английскими описаниями ролей.
            if (roleId == 2 && value == "You walk slower but your hp is doubled!") return true;
            // Each legacy text counts only for its own role id and must match exactly, including
            // case and punctuation. The older Tank wording passed with roleId 6 therefore returns
            // false.
            if (roleId == 6 && value == "You have more stamina, strength and can jump higher") return true;
            if (roleId == 9 && value == "Your stamina is more efficient and by pressing [G] you can see all enemies around you.") return true;
            if (roleId == 11 && value == "You can recharge Items with on charge but you lose Stamina") return true;
            return false;
        }

        /// <summary>
        /// The key is inserted through KeyCode's enum name, so KeyCode.Space gives "Press [Space]
        /// to continue". That name stays in English in all three languages.
        /// </summary>
        public static string ContinuePrompt(KeyCode key)
        {
            return Text("Press [" + key + "] to continue", "Нажми [" + key + "], чтобы продолжить", "Натисни [" + key + "], щоб продовжити");
        }

        /// <summary>
        /// When sacrificeAll is true, the full-health wording is returned and partialPercent is
        /// ignored. Otherwise the integer is written before a percent sign, so 50 gives "sacrifice
        /// 50% of your health". The 120-second cooldown is fixed text and does not come from any
        /// value here.
        /// </summary>
        public static string SaviorPrompt(KeyCode key, bool sacrificeAll, int partialPercent)
        {
            if (sacrificeAll)
            {
                return Text("Hold a fallen ally's head and press [" + key + "] to sacrifice all your health and revive them. Cooldown: 120 seconds.",
                            "Держи голову павшего союзника и нажми [" + key + "], чтобы пожертвовать всем здоровьем и воскресить его. Перезарядка: 120 секунд.",
                            "Тримай голову загиблого союзника й натисни [" + key + "], щоб пожертвувати всім здоров’ям і воскресити його. Перезарядка: 120 секунд.");
            }

            return Text("Hold a fallen ally's head and press [" + key + "] to sacrifice " + partialPercent + "% of your health and revive them. Cooldown: 120 seconds.",
                        "Держи голову павшего союзника и нажми [" + key + "], чтобы пожертвовать " + partialPercent + "% здоровья и воскресить его. Перезарядка: 120 секунд.",
                        "Тримай голову загиблого союзника й натисни [" + key + "], щоб пожертвувати " + partialPercent + "% здоров’я та воскресити його. Перезарядка: 120 секунд.");
        }

        /// <summary>
        /// Accepts the word for "all" in any of the three languages, whatever the system language,
        /// and ignores case. The input is not trimmed, so " All" does not match. A null value
        /// returns false. The Russian form must be spelled with ё to match.
        /// </summary>
        public static bool IsAllSacrifice(string value)
        {
            return string.Equals(value, "All", System.StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "Всё", System.StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "Усе", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Each revive message is a property that calls Text on every read, so it follows the
        /// current system language.
        /// </summary>
        public static string ReviveNoTarget
        {
            get { return Text("Hold a fallen ally's head to revive them.", "Возьми в руки голову павшего союзника, чтобы воскресить его.", "Візьми в руки голову загиблого союзника, щоб воскресити його."); }
        }

        public static string ReviveNotEnoughHealth
        {
            get { return Text("Not enough health to make the sacrifice.", "Недостаточно здоровья для жертвы.", "Недостатньо здоров’я для жертви."); }
        }

        public static string ReviveCooldown
        {
            get { return Text("The revive ability is recharging.", "Способность воскрешения перезаряжается.", "Здібність воскресіння перезаряджається."); }
        }

        /// <summary>
        /// Meant to be joined as prefix, amount, then ReviveSuccessSuffix. In English that gives
        /// "Ally revived. You sacrificed 25 health.", and in Russian "Союзник воскрешён.
        /// Пожертвовано здоровья: 25 HP.". The two parts only read correctly together.
        /// </summary>
        public static string ReviveSuccess
        {
            get { return Text("Ally revived. You sacrificed ", "Союзник воскрешён. Пожертвовано здоровья: ", "Союзника воскресили. Пожертвувано здоров’я: "); }
        }

        public static string ReviveSuccessSuffix
        {
            get { return Text(" health.", " HP.", " HP."); }
        }

        /// <summary>
        /// Index 0 to 3 names speed, stamina, health or strength, and any other index, including
        /// negative values or 4 and above, names jumping. The positive and negative lists use the
        /// same index for the same stat, so one index can describe either a gain or a loss.
        /// </summary>
        public static string GamblerEffect(int index, bool positive)
        {
            if (positive)
            {
                switch (index)
                {
                    case 0: return Text("you move faster", "ты двигаешься быстрее", "ти рухаєшся швидше");
                    case 1: return Text("you have more stamina", "у тебя больше выносливости", "у тебе більше витривалості");
                    case 2: return Text("you have more health", "у тебя больше здоровья", "у тебе більше здоров’я");
                    case 3: return Text("you are stronger", "ты сильнее", "ти сильніший");
                    default: return Text("you jump higher", "ты выше прыгаешь", "ти стрибаєш вище");
                }
            }
            else
            {
                switch (index)
                {
                    case 0: return Text("you move slower", "ты двигаешься медленнее", "ти рухаєшся повільніше");
                    case 1: return Text("you have less stamina", "у тебя меньше выносливости", "у тебе менше витривалості");
                    case 2: return Text("you have less health", "у тебя меньше здоровья", "у тебе менше здоров’я");
                    case 3: return Text("you are weaker", "ты слабее", "ти слабший");
                    default: return Text("you jump lower", "ты ниже прыгаешь", "ти стрибаєш нижче");
                }
            }
        }

        /// <summary>
        /// The same name table as RoleName, but the language is given explicitly through Select.
        /// This lets the comparison methods test every translation no matter what the system
        /// language is.
        /// </summary>
        private static string RoleNameInLanguage(int roleId, Language language)
        {
            switch (roleId)
            {
                case 0: return Select(language, "Random", "Случайная", "Випадкова");
                case 1: return Select(language, "Runner", "Бегун", "Бігун");
                case 2: return Select(language, "Tank", "Танк", "Танк");
                case 3: return Select(language, "Gambler", "Игрок", "Гравець");
                case 4: return Select(language, "Strongman", "Силач", "Силач");
                case 5: return Select(language, "Ranged Looter", "Дальнобойщик", "Далекобійник");
                case 6: return Select(language, "Athletic", "Атлет", "Атлет");
                case 7: return Select(language, "Mage", "Маг", "Маг");
                case 8: return Select(language, "Reaper", "Жнец", "Жнець");
                case 9: return Select(language, "Scout", "Разведчик", "Розвідник");
                case 10: return Select(language, "Regular", "Обычный", "Звичайний");
                case 11: return Select(language, "Engineer", "Инженер", "Інженер");
                case 12: return Select(language, "Acrobat", "Акробат", "Акробат");
                case 13: return Select(language, "Savior", "Спаситель", "Рятівник");
                default: return Select(language, "Random", "Случайная", "Випадкова");
            }
        }

        /// <summary>
        /// The same texts as RoleDescription, with the language given explicitly. Id 0 and unknown
        /// ids return an empty string in every language.
        /// </summary>
        private static string RoleDescriptionInLanguage(int roleId, Language language)
        {
            switch (roleId)
            {
                case 1: return Select(language, "You have more stamina and run much faster than everyone else!", "У тебя больше выносливости, и ты бегаешь значительно быстрее остальных!", "Маєш більше витривалості й бігаєш значно швидше за інших!");
                case 2: return Select(language, "You move slower, but have double health!", "Ты двигаешься медленнее, зато у тебя вдвое больше здоровья!", "Ти рухаєшся повільніше, зате маєш удвічі більше здоров’я!");
                case 3: return Select(language, "You rolled random effects:", "Тебе выпали случайные эффекты:", "Випали випадкові ефекти:");
                case 4: return Select(language, "You're incredibly strong!", "Ты невероятно силён!", "Ти неймовірно сильний!");
                case 5: return Select(language, "You can reach objects from far away!", "Ты можешь доставать предметы издалека!", "Ти можеш діставати предмети здалеку!");
                case 6: return Select(language, "You have more stamina and strength, and can jump higher!", "У тебя больше выносливости и силы, и ты выше прыгаешь!", "У тебе більше витривалості й сили, а стрибаєш ти вище!");
                case 7: return Select(language, "Use mana to become incredibly powerful!", "Используй ману, чтобы обрести невероятную силу!", "Використовуй ману, щоб отримати неймовірну силу!");
                case 8: return Select(language, "You grow stronger for every enemy you and your friends kill!", "За каждого врага, убитого тобой или твоими друзьями, ты становишься сильнее!", "За кожного ворога, якого вбиваєш ти або друзі, ти стаєш сильнішим!");
                case 9: return Select(language, "Your stamina is more efficient. Press [G] to reveal nearby enemies.", "Трать выносливость эффективнее. Нажми [G], чтобы увидеть врагов поблизости.", "Витривалість витрачається ефективніше. Натисни [G], щоб побачити ворогів поблизу.");
                case 10: return Select(language, "You're just a regular Semibot. Nothing special.", "Ты обычный полубот. Ничего особенного.", "Ти звичайний напівбот. Нічого особливого.");
                case 11: return Select(language, "Recharge items by spending stamina.", "Заряжай предметы ценой выносливости.", "Заряджай предмети ціною витривалості.");
                case 12: return Select(language, "Move faster and jump higher, but have less health and strength!", "Ты быстрее и выше прыгаешь, но у тебя меньше здоровья и силы!", "Рухайся швидше й стрибай вище, але маєш менше здоров’я та сили!");
                case 13: return Select(language, "Hold a fallen ally's head and sacrifice part or all of your health to revive them. Cooldown: 120 seconds.", "Держи голову павшего союзника и пожертвуй частью или всем здоровьем, чтобы воскресить его. Перезарядка: 120 секунд.", "Тримай голову загиблого союзника та пожертвуй частиною або всім здоров’ям, щоб воскресити його. Перезарядка: 120 секунд.");
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The same mapping as Text, but with the language as a parameter instead of read from the
        /// system. Any value other than Russian or Ukrainian returns the English string.
        /// </summary>
        private static string Select(Language language, string english, string russian, string ukrainian)
        {
            switch (language)
            {
                case Language.Russian: return russian;
                case Language.Ukrainian: return ukrainian;
                default: return english;
            }
        }
    }
}
