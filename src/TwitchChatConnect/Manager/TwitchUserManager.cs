/*
 * Keeps one shared TwitchUser per chat name, keyed by the upper-cased name, so "Alice" and "ALICE"
 * map to the same entry.
 */
using System.Collections.Generic;
using System.Linq;
using TwitchChatConnect.Data;

namespace TwitchChatConnect.Manager
{
    public static class TwitchUserManager
    {
        private static Dictionary<string, TwitchUser> users = new Dictionary<string, TwitchUser>();

        /// <summary>
        /// Returns a new list on each read, so later changes to the registry do not show in a list
        /// already taken.
        /// </summary>
        public static List<TwitchUser> Users => users.Values.ToList();

        public static TwitchUser AddUser(string username)
        {
            TwitchUser user = new TwitchUser(username);
            // The user keeps the name as given, and only the key is upper-cased. A repeated add
            // returns the existing user and discards the newly built one.
            username = user.Username.ToUpper();

            if (HasUser(username))
                return users[username];

            users.Add(username, user);
            return user;
        }

        public static void RemoveUser(string username)
        {
            username = username.ToUpper();

            if (!HasUser(username)) return;

            users.Remove(username);
        }

        public static bool HasUser(string username)
        {
            username = username.ToUpper();
            return users.ContainsKey(username);
        }

        public static TwitchUser GetUser(string username)
        {
            // Never returns null, because an unknown name is registered first.
            if (!HasUser(username)) return AddUser(username);

            username = username.ToUpper();
            return users[username];
        }
    }
}
