using System.IO;
using TwitchChatConnect.Config;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using WebServices;

// The developer test scenes: each is named after its test script and holds it, wired, with what it looks up and reads.
public static partial class Scenes
{
    private const string DevClip = "HorrorExpress_0_06_03-m-1.70-3.8.mp4";

    private static readonly string[] DevScenes =
    {
        "AssetBundleTest", "LoadAssetBundleTest", "PlayAllVideos", "PunTest", "SinglePlaybackTest", "SwitchVideoProjectorTest",
        "TestCreditsScene", "TestLoopVideos", "TestRoundResultsScene", "TestTwitchDisconnect", "TheaterUiTest", "TtsAudioClipTest",
        "TtsTest", "TwitchChatTest", "TwitchTokenVerificationTest", "VideoLoadTimeTest", "VideoPlaybackTest",
    };

    private static void RegisterDevScenes()
    {
        foreach (string name in DevScenes)
        {
            SceneManager.RegisterScene(name, () => BuildDevScene(name));
        }
    }

    private static void BuildDevScene(string name)
    {
        BuildPersistent();
        var scene = new SceneBuilder(name);
        if (name == "TestCreditsScene" || name == "TestRoundResultsScene")
        {
            AddPrefabs(scene);
            AddPauseOptions(scene);
            scene.Root.GetComponentInChildren<RoundResultsUi>(true).gameObject.SetActive(true);
        }
        Component test = scene.Add(typeof(OptionsMenu).Assembly.GetType(name));
        test.gameObject.AddComponent<AudioSource>();
        test.gameObject.AddComponent<RawImage>();
        scene.Wire(test, 0);
        foreach (VideoPlayer player in scene.Root.GetComponentsInChildren<VideoPlayer>(true))
        {
            player.playOnAwake = false;
            player.url = Path.Combine(Application.streamingAssetsPath, "VideoClips", DevClip);
        }
        switch (test)
        {
            case VideoPlaybackTest _:
                scene.Set(test, "_movieName", DevClip);
                break;
            case SinglePlaybackTest _:
                scene.Get<AudioSource>(test, "_staticAudioSource").clip = SceneBuilder.BlankClip("static", 10f);
                break;
            case TwitchTokenVerificationTest _:
                var data = ScriptableObject.CreateInstance<TwitchConnectData>();
                JsonUtility.FromJsonOverwrite($"{{\"twitchConnectConfig\":{{\"username\":\"{TwitchService.BotLogin}\",\"userToken\":\"expired-token\",\"channelName\":\"\"}}}}", data);
                scene.Set(test, "_initTwitchConnectData", data);
                break;
        }
        scene.Finish();
    }
}
