using System.Collections.Generic;

namespace NexusRoles.Roles.Patches
{
    /// <summary>
    /// Reads and writes a player's upgrade level in the StatsManager's stat dictionaries.
    /// </summary>
    public static class Upgrader
    {
        public static void SetStat(int level, string steamId, string statKey)
        {
            NexusRolesPlugin.EnsureUpgradeDictionary(statKey)[steamId] = level;
        }

        /// <summary>
        /// A missing stat or player reads 0.
        /// </summary>
        public static int GetStat(string steamId, string statKey)
        {
            return StatsManager.instance.dictionaryOfDictionaries.TryGetValue(statKey, out Dictionary<string, int> stat) &&
                   stat.TryGetValue(steamId, out int level) ? level : 0;
        }
    }
}
