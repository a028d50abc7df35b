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
            string[] command = message.Split(' ');
            Parameters = new string[command.Length - 1];
            Command = command[0];

            for (int i = 1; i < command.Length; i++)
            {
                Parameters[i - 1] = Regex.Replace(command[i].ToLower(), "@", "");
            }
        }

        public string Command { get; }
        public string[] Parameters { get; }
    }
}
