/*
 * Connects the game to a Twitch channel's chat and turns chat lines into votes. ConnectToChannel
 * reads the saved channel and calls ConnectToChannelInternal. On success, the connect callback
 * subscribes the message and command handlers and sends either a greeting or a message held from a
 * send attempted while disconnected. On failure, the error callback either fetches a replacement
 * token once over HTTP or retries after a short wait, up to twenty times. SendMessage reconnects
 * first when the client is disconnected, otherwise it retries the send, and two Helix API routines
 * look up the user for a token and send a follow request for a newly set channel.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using Photon.Pun;
using TwitchChatConnect.Client;
using TwitchChatConnect.Config;
using TwitchChatConnect.Data;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class TwitchManager : Singleton<TwitchManager>
{
    public delegate void OnRetrieveTwitchUser(TwitchUserInfo userData);

    /// <summary>
    /// Caps both the connection retries in TwitchChatConnectionError and the send attempts in
    /// SendMessageRoutine.
    /// </summary>
    private const int MAX_CONNECTION_ATTEMPTS = 20;
    private const float RECONNECT_WAIT = 0.1f;

    /// <summary>
    /// Failed connection attempts since the last reset; ConnectToChannel and
    /// ReconnectAfterDisconnect set it back to zero.
    /// </summary>
    private int _connectRetryCount;
    private string _channelName;
    private string _userToken;
    /// <summary>
    /// Set when the token download starts and never reset, so that fallback runs at most once per
    /// manager instance.
    /// </summary>
    private bool _checkedS3Token = false;
    /// <summary>
    /// Sent instead of the greeting once connected; filled when SendMessage finds the client
    /// disconnected.
    /// </summary>
    private string _disconnectedSendMessage;
    [SerializeField] private TwitchConnectData _initTwitchConnectData;

    private void Start()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        // A saved token overrides the serialized default, so a token downloaded in an earlier run
        // is reused.
        _userToken = _initTwitchConnectData.TwitchConnectConfig.UserToken;
        var saveTwitchToken = SaveDataManager.Instance.GetSaveData().twitchChatAccessToken;
        if (!string.IsNullOrWhiteSpace(saveTwitchToken))
        {
            _userToken = saveTwitchToken;
        }
    }

    public void SetTwitchChannel(string channelName)
    {
        // An unchanged channel returns early, so the setting is neither saved again nor followed
        // again.
        if (SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel == channelName)
        {
            return;
        }

        SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel = channelName;
        SaveDataManager.Instance.Save();
        StartCoroutine(FollowChannel(channelName));
    }

    public void ConnectToChannel()
    {
        _disconnectedSendMessage = null;
        _connectRetryCount = 0;
        _channelName = SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel;
        if (string.IsNullOrWhiteSpace(_channelName))
        {
            return;
        }

        if (!SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup())
        {
            return;
        }

        ConnectToChannelInternal();
    }

    private void ConnectToChannelInternal()
    {
        Debug.Log("Conectando al canal de Twitch: " + _channelName);
        try
        {
            // The chat client gets the token with an oauth: prefix and the channel in lower case;
            // an exception from Init goes down the same error path as a failed connect and so
            // counts toward the retries.
            var config = new TwitchConnectConfig(_initTwitchConnectData.TwitchConnectConfig.Username, "oauth:" + _userToken, _channelName.ToLower());
            TwitchChatClient.instance.Init(config, TwitchChatConnected, TwitchChatConnectionError);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            TwitchChatConnectionError("Exception in Init");
        }
    }

    private IEnumerator ConnectToChannelDelayed()
    {
        yield return Yielders.Get(RECONNECT_WAIT);
        ConnectToChannelInternal();
    }

    private void TwitchChatConnected()
    {
        Debug.Log("Conectado al chat de Twitch");
        // Removing before adding keeps exactly one subscription of each handler when this callback
        // fires again after a reconnect.
        TwitchChatClient.instance.onChatMessageReceived -= MessageReceived;
        TwitchChatClient.instance.onChatCommandReceived -= CommandReceived;
        TwitchChatClient.instance.onChatMessageReceived += MessageReceived;
        TwitchChatClient.instance.onChatCommandReceived += CommandReceived;
        if (_disconnectedSendMessage != null)
        {
            SendMessage(_disconnectedSendMessage);
        }
        else
        {
            SendMessage("Bienvenidos a What The Dub?!");
        }
    }

    private void TwitchChatConnectionError(string message)
    {
        Debug.LogError("No se puede conectar al chat de Twitch: " + message);
        
        // Only an error whose text contains the authentication-failure phrase starts the one-time
        // token download, and that path does not count as a retry.
        if (!_checkedS3Token && message != null && message.ToLower().Contains("autenticacion fallida"))
        {
            StartCoroutine(PullTwitchTokenFromS3());
            return;
        }
        
        // Example: with the cap of 20, failures 1 to 20 each schedule a retry 0.1 s later, and the
        // 21st stops retrying.
        _connectRetryCount += 1;
        if (_connectRetryCount > MAX_CONNECTION_ATTEMPTS)
        {
            return;
        }

        StartCoroutine(ConnectToChannelDelayed());
    }

    private IEnumerator PullTwitchTokenFromS3()
    {
        Debug.Log("Comprobando token actualizado");
        _checkedS3Token = true;
        // On success the trimmed body becomes the token, is saved so Start loads it next run, and
        // a connect is attempted; a failed request or blank body ends with no further attempt.
        using var webRequest = UnityWebRequest.Get("https://twitch-access.example/bot-access-token.txt");
        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(webRequest.error);
            yield break;
        }
        
        var result = webRequest.downloadHandler.text;
        if (!string.IsNullOrWhiteSpace(result))
        {
            _userToken = result.Trim();
            SaveDataManager.Instance.GetSaveData().twitchChatAccessToken = _userToken;
            SaveDataManager.Instance.Save();
            ConnectToChannelInternal();
        }
    }

    public void CheckAndReconnect()
    {
        try
        {
            if (!SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup())
            {
                return;
            }

            // Reconnects only when the client is not connected or not authenticated; any exception
            // is logged and swallowed.
            if (TwitchChatClient.instance.IsConnected() && TwitchChatClient.instance.IsAuthenticated())
            {
                return;
            }

            StartCoroutine(DelayedReconnect());
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private IEnumerator DelayedReconnect()
    {
        // Disconnect clears the chat handlers, and after one second ConnectToChannel starts fresh
        // with the retry count and held message reset.
        Disconnect();
        yield return Yielders.Get(1.0f);
        ConnectToChannel();
    }

    public void SendMessage(string message)
    {
        if (!SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup())
        {
            return;
        }

        // When disconnected, the message is held and sent from TwitchChatConnected after the
        // reconnect instead of being retried here.
        if (ReconnectAfterDisconnect(message))
        {
            return;
        }

        StartCoroutine(SendMessageRoutine(message));
    }

    /// <summary>
    /// Returns false when connected so the caller sends directly; otherwise resets the retry count,
    /// holds the message and starts a connection, returning true. Called with no argument it clears
    /// any held message.
    /// </summary>
    private bool ReconnectAfterDisconnect(string resendMessage = null)
    {
        if (TwitchChatClient.instance.IsConnected())
        {
            return false;
        }
        _connectRetryCount = 0;
        _disconnectedSendMessage = resendMessage;
        ConnectToChannelInternal();
        return true;
    }

    private IEnumerator SendMessageRoutine(string message)
    {
        bool wasSent = false;
        // Tries up to 20 sends 0.1 s apart and stops at the first one SendChatMessage reports as
        // sent; an exception counts as a failed attempt. If all fail, ReconnectAfterDisconnect
        // runs with no message held, so this message is not resent.
        for (var i = 0; i < MAX_CONNECTION_ATTEMPTS; i++)
        {
            try
            {
                wasSent = TwitchChatClient.instance.SendChatMessage(message);
                if (wasSent)
                {
                    yield break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            yield return Yielders.Get(RECONNECT_WAIT);
        }
        if (!wasSent)
        {
            ReconnectAfterDisconnect();
        }
    }

    public void Disconnect()
    {
        TwitchChatClient.instance.Disconnect();
        // Assigning null drops every subscriber of these events, not only this manager's handlers.
        TwitchChatClient.instance.onChatMessageReceived = null;
        TwitchChatClient.instance.onChatCommandReceived = null;
    }

    private void MessageReceived(TwitchChatMessage chatMessage)
    {
        // Example: 'Vote #3' becomes 'vote #3', loses the 'vote' prefix to give '#3', then loses
        // '#' to give '3'. Every plain chat line is passed on as a vote, not only those that start
        // with vote.
        string msg = chatMessage.Message.ToLower().Trim();
        if (msg.StartsWith("vote"))
        {
            msg = msg.Substring(4).Trim();
        }

        msg = msg.Replace("#", "").Trim();
        LocalPlayWebGameManager.Instance.OnTwitchChatVote(chatMessage.User, msg);
    }

    private void CommandReceived(TwitchChatCommand chatCommand)
    {
        string msg = chatCommand.Message.ToLower().Trim();
        // Only commands beginning with '!vote' count; Substring(5) drops those five characters, so
        // '!vote 2' yields '2'.
        if (!msg.StartsWith("!vote"))
        {
            return;
        }

        string choice = msg.Substring(5).Trim();
        LocalPlayWebGameManager.Instance.OnTwitchChatVote(chatCommand.User, choice);
    }

    public void GetChannelForToken(string token, OnRetrieveTwitchUser callback)
    {
        StartCoroutine(GetChannelForTokenRoutine(token, callback));
    }

    private IEnumerator GetChannelForTokenRoutine(string token, OnRetrieveTwitchUser callback)
    {
        // Reports null for a blank token, a request error, or a response that fails to parse or
        // holds no users; otherwise it reports the first user. The token is lowercased before
        // being sent as the bearer token.
        if (string.IsNullOrWhiteSpace(token))
        {
            callback(null);
            yield break;
        }

        var headers = new Hashtable();
        headers.Add("Authorization", $"Bearer {token.ToLower()}");
        headers.Add("Client-Id", WtdConstants.TWITCH_CLIENT_ID);
        using var www = new WWW("https://api.twitch.tv/helix/users/", null, headers);
        yield return www;

        if (www.error != null)
        {
            callback(null);
            yield break;
        }

        try
        {
            var user = JsonUtility.FromJson<TwitchUserData>(www.text);
            callback(user.data[0]);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            callback(null);
        }
    }

    private IEnumerator FollowChannel(string channelName)
    {
        // Looks up the channel's user id with the configured token, then posts a JSON follow
        // request with that id as to_id; a lookup error ends the routine, and the follow response
        // is not inspected.
        var headers = new Hashtable();
        headers.Add("Authorization", $"Bearer {_initTwitchConnectData.TwitchConnectConfig.UserToken}");
        headers.Add("Client-Id", WtdConstants.TWITCH_CLIENT_ID);
        using var www = new WWW($"https://api.twitch.tv/helix/users/?login={channelName}", null, headers);
        yield return www;

        if (www.error != null)
        {
            yield break;
        }
        var user = JsonUtility.FromJson<TwitchUserData>(www.text);
        var followReq = new FollowRequest
        {
            to_id = user.data[0].id,
            from_id = "YOUR_TWITCH_BOT_USER_ID"
        };

        using var follow = new UnityWebRequest("https://api.twitch.tv/helix/users/follows", "POST");
        var jsonPayload = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(followReq));
        follow.uploadHandler = new UploadHandlerRaw(jsonPayload);
        follow.downloadHandler = new DownloadHandlerBuffer();
        follow.SetRequestHeader("Content-Type", "application/json");
        follow.SetRequestHeader("Authorization", "Bearer " + _initTwitchConnectData.TwitchConnectConfig.UserToken);
        follow.SetRequestHeader("Client-Id", WtdConstants.TWITCH_CLIENT_ID);
        
        yield return follow.SendWebRequest();
    }

    /// <summary>
    /// Serialized with JsonUtility, so the public field names become the JSON keys of the follow
    /// body.
    /// </summary>
    [Serializable]
    private class FollowRequest
    {
        public string to_id;
        public string from_id;
    }
}
