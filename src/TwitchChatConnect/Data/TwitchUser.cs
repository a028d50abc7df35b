/*
 * Holds a chat user's name, plus an id, display name and subscriber flag that SetData fills in
 * later; until then DisplayName falls back to the username.
 */
namespace TwitchChatConnect.Data
{
    public class TwitchUser
    {
        private string _displayName = null;

        public TwitchUser(string username)
        {
            Username = username;
        }

        public string Username { get; private set; }
        public string Id { get; private set; }
        public bool IsSub { get; private set; }

        public string DisplayName
        {
            get { return _displayName ?? Username; }
        }

        public void SetData(string id, string displayName, bool isSub)
        {
            // Passing a null display name restores the fallback to the username.
            _displayName = displayName;
            IsSub = isSub;
            Id = id;
        }
    }
}
