/*
 * Splits a chat message on single spaces into a command word and its parameters. Parameters are
 * lower-cased with every "@" removed, while the command keeps its case.
 */
using System.Text.RegularExpressions;

namespace TwitchChatConnect.Data
{
    public class TwitchChatCommand : TwitchChatMessage
    {
        public TwitchChatCommand(TwitchUser user, string message, int bits) : base(user, message, bits)
        {
            // Example: "!vote @Bob" gives Command "!vote" and Parameters ["bob"]. "!a  b", with
            // two spaces, gives Parameters ["", "b"], and an empty message gives an empty Command
            // and no parameters.
            string[] words = message.Split(' ');
            Parameters = new string[words.Length - 1];
            Command = words[0];

            for (int i = 1; i < words.Length; i++)
            {
                Parameters[i - 1] = Regex.Replace(words[i].ToLower(), "@", "");
            }
        }

        public string Command { get; }
        public string[] Parameters { get; }
    }
}
