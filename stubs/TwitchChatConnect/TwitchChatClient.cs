// Stand-in for the TwitchChatConnect asset's client: TwitchChatClient (joins a channel when the Twitch stand-in knows the token; chat lines typed into the start come in through ReceiveChatLine).
using TwitchChatConnect.Config;
using TwitchChatConnect.Data;
using TwitchChatConnect.Manager;
using UnityEngine;
using WebServices;

namespace TwitchChatConnect.Client
{
    public partial class TwitchChatClient
    {
        public delegate void OnSuccess();

        public delegate void OnError(string message);

        public delegate void OnChatMessageReceived(TwitchChatMessage chatMessage);

        public delegate void OnChatCommandReceived(TwitchChatCommand chatCommand);

        public OnChatMessageReceived onChatMessageReceived;
        public OnChatCommandReceived onChatCommandReceived;

        private bool _connected;
        private bool _authenticated;
        private string _channel;

        public static TwitchChatClient instance { get; } = new TwitchChatClient();

        /// <summary>
        /// Unlike the asset's client, which connects to Twitch chat over the network, this stub
        /// only looks the token up in TwitchService, with any oauth: prefix cut off, and calls
        /// onSuccess or onError at once.
        /// </summary>
        public void Init(TwitchConnectConfig config, OnSuccess onSuccess, OnError onError)
        {
            if (!config.IsValid())
            {
                onError("Configuracion de Twitch no valida");
                return;
            }

            var token = config.UserToken.StartsWith("oauth:") ? config.UserToken.Substring(6) : config.UserToken;
            var bot = TwitchService.FindByToken(token);
            if (bot == null)
            {
                _connected = false;
                _authenticated = false;
                onError("Inicio de sesion: autenticacion fallida");
                return;
            }

            _connected = true;
            _authenticated = true;
            _channel = config.ChannelName;
            Debug.Log($"[twitch chat] {bot.Login} joined #{_channel}");
            onSuccess();
        }

        public bool IsConnected()
        {
            return _connected;
        }

        public bool IsAuthenticated()
        {
            return _authenticated;
        }

        /// <summary>
        /// Sends nothing, unlike the real client; it logs the line and returns true while
        /// connected.
        /// </summary>
        public bool SendChatMessage(string message)
        {
            if (!_connected)
            {
                return false;
            }

            Debug.Log("[twitch chat] " + message);
            return true;
        }

        public void Disconnect()
        {
            _connected = false;
            _authenticated = false;
        }

        public static void SimulateConnectionLost()
        {
            instance.Disconnect();
            Debug.Log("[twitch chat] connection lost");
        }

        // A line a chatter typed in the joined channel; lines starting with "!" are commands.
        public static void ReceiveChatLine(string user, string text)
        {
            if (!instance._connected)
            {
                return;
            }

            var account = TwitchService.GetOrAddUser(user);
            var chatter = TwitchUserManager.GetUser(account.Login);
            chatter.SetData(account.Id, account.DisplayName, false);
            if (text.StartsWith("!"))
            {
                instance.onChatCommandReceived?.Invoke(new TwitchChatCommand(chatter, text, 0));
            }
            else
            {
                instance.onChatMessageReceived?.Invoke(new TwitchChatMessage(chatter, text, 0));
            }
        }
    }
}
