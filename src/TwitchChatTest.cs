/*
 * Connects to Twitch chat with a fixed config and logs each incoming message as display name and
 * text. The message handler is attached only in the success callback, so nothing is logged if Init
 * reports an error.
 */
using UnityEngine;

public class TwitchChatTest : MonoBehaviour
{
    private void Start()
    {
        Debug.Log("Calling Init");
        TwitchChatConnect.Config.TwitchConnectConfig config = new TwitchChatConnect.Config.TwitchConnectConfig("example_user", "oauth:YOUR_TWITCH_OAUTH_TOKEN", "example_channel");
        TwitchChatConnect.Client.TwitchChatClient.instance.Init(config, OnSuccess, OnError);
    }

    private void OnSuccess()
    {
        Debug.Log("Connected to twitch");
        TwitchChatConnect.Client.TwitchChatClient.instance.onChatMessageReceived += MessageReceived;
    }

    private void OnError(string message)
    {
        Debug.Log("Error connecting to twitch - " + message);
    }

    private void MessageReceived(TwitchChatConnect.Data.TwitchChatMessage message)
    {
        Debug.Log($"{message.User.DisplayName}: {message.Message}");
    }
}
