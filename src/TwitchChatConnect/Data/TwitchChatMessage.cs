/*
 * Chat message holding its sender, text and bit count. Bits is a public field, so unlike the other
 * members it can be changed after creation.
 */
namespace TwitchChatConnect.Data
{
    public class TwitchChatMessage
    {
        public TwitchChatMessage(TwitchUser user, string message, int bits)
        {
            Message = message;
            User = user;
            Bits = bits;
        }

        public TwitchUser User { get; }
        public string Message { get; }
        public int Bits;
    }
}
