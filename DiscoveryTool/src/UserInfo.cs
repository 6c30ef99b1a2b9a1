using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DiscoveryTool
{
    /// <summary>
    /// A user account on a device. Level is the ONVIF user level as a number (tt:UserLevel:
    /// Administrator = 0, Operator = 1, User = 2, Anonymous = 3, Extended = 4), the form the
    /// library's user calls take.
    /// </summary>
    public class UserInfo
    {
        private static readonly ReadOnlyCollection<string> levelList = new List<string>
        {
            "Administrator", "Operator", "User", "Anonymous", "Extended"
        }.AsReadOnly();

        /// <summary>
        /// Only these levels may be given to a new user; the last one is the default.
        /// </summary>
        private static readonly ReadOnlyCollection<string> levelListForCreation = new List<string>
        {
            "Administrator", "Operator", "User"
        }.AsReadOnly();

        public string Name { get; set; }
        public string Password { get; set; }
        public int Level { get; set; }

        public static IEnumerable<string> LevelList
        {
            get { return levelList; }
        }

        public static IList<string> LevelListForCreation
        {
            get { return levelListForCreation; }
        }

        /// <summary>
        /// The name of a level, e.g. 0 gives "Administrator"; a number outside the list gives
        /// the number itself.
        /// </summary>
        public static string LevelString(int level)
        {
            return (0 <= level && level < levelList.Count) ? levelList[level] : level.ToString();
        }

        /// <summary>
        /// The level of a name (ignoring case) or of a number; anything else gives the default
        /// level for creation.
        /// </summary>
        public static int FromString(string level)
        {
            for (int i = 0; i < levelList.Count; i++)
            {
                if (string.Equals(levelList[i], level, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            int number;
            if (int.TryParse(level, out number))
            {
                return number;
            }
            return levelList.IndexOf(levelListForCreation[levelListForCreation.Count - 1]);
        }
    }
}
