/*
 * Serializable connection settings (username, token and channel). Unity edits and stores them
 * through the private serialized fields, while code reads them through read-only properties.
 */
using UnityEngine;

namespace TwitchChatConnect.Config
{
    [System.Serializable]
    public class TwitchConnectConfig
    {
        [SerializeField]
        private string username;

        [SerializeField]
        private string userToken;

        [SerializeField]
        private string channelName;

        public string Username => username;
        public string UserToken => userToken;
        public string ChannelName => channelName;

        public TwitchConnectConfig(string username, string userToken, string channelName)
        {
            this.username = username;
            this.userToken = userToken;
            this.channelName = channelName;
        }

        public bool IsValid()
        {
            // Valid only when all three values are non-null and non-empty.
            return !(string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(UserToken) || string.IsNullOrEmpty(ChannelName));
        }
    }
}
