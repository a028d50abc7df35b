/*
 * Checks at startup whether the chat token stored in the serialized connect data still
 * authenticates. It initialises the chat client against a fixed sample channel and logs the
 * outcome. If that attempt reports an error, it downloads a token over HTTP and tries once more
 * with it, logging success or failure. Unlike TwitchManager, it neither saves the downloaded token
 * nor retries any further.
 */
using System.Collections;
using TwitchChatConnect.Client;
using TwitchChatConnect.Config;
using UnityEngine;
using UnityEngine.Networking;

public class TwitchTokenVerificationTest : MonoBehaviour
{
    [SerializeField] private TwitchConnectData _initTwitchConnectData;

    private void Start()
    {
        var config = new TwitchConnectConfig(_initTwitchConnectData.TwitchConnectConfig.Username, "oauth:" + _initTwitchConnectData.TwitchConnectConfig.UserToken, "samplechannel");
        TwitchChatClient.instance.Init(config, StoredTokenConnected, StoredTokenError);
    }

    private void StoredTokenConnected()
    {
        Debug.Log("Connected with prefab token");
    }
    
    private void StoredTokenError(string message)
    {
        Debug.Log("Prefab Token Failed - " + message);
        StartCoroutine(PullTwitchTokenFromS3());
    }
    
    private IEnumerator PullTwitchTokenFromS3()
    {
        Debug.Log("Checking for updated token");
        using var webRequest = UnityWebRequest.Get("https://twitch-access.example/bot-access-token.txt");
        yield return webRequest.SendWebRequest();

        // A request error or a blank body ends the check after logging, with no second connection
        // attempt.
        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(webRequest.error);
            yield break;
        }

        var result = webRequest.downloadHandler.text;
        if (!string.IsNullOrWhiteSpace(result))
        {
            Debug.Log("Got S3 Token");
            // The downloaded text is trimmed and given the oauth: prefix, the same form used for
            // the stored token.
            var config = new TwitchConnectConfig(_initTwitchConnectData.TwitchConnectConfig.Username, "oauth:" + result.Trim(), "samplechannel");
            TwitchChatClient.instance.Init(config, S3TokenConnected, S3TokenError);
        }
    }
    
    private void S3TokenConnected()
    {
        Debug.Log("Connected with S3 token");
    }
    
    private void S3TokenError(string message)
    {
        Debug.Log("S3 Token Failed - " + message);
    }
}
