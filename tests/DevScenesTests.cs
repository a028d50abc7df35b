/*
 * Boots each development scene, types its commands, and checks that the expected texts appear in
 * order across the log followed by the final screen. It also checks that no options-menu object is
 * on screen. Two separate facts check objects that one scene plays or creates.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DevScenesTests : StartTest
{
    [Theory]
    [InlineData("AssetBundleTest", "wait 1", "AssetBundleTest Awake", "AssetBundleTest OnEnable", "AssetBundleTest start")]
    [InlineData("PlayAllVideos", "wait 8", "Video play TheEnd_0_00_01.mp4", "Preparing VideoClips - DesertRoad", "Video play DesertRoad")]
    [InlineData("PunTest", "wait 1", "[photon] created room SwitchTest", "room properties {\"min_players\":3", "text: Connecting to Photon\nOnConnectedToMaster\nCreating Room\nJoined room SwitchTest")]
    [InlineData("SinglePlaybackTest", "call freeformInput set_text VideoClips/NightTrain_0_01_10-f-2.00-4.5.mp4|call submitButton OnPointerClick|wait 1", "Video play NightTrain", "clipNameText: VideoClips/NightTrain")]
    [InlineData("SwitchVideoProjectorTest", "wait 1", "PREPARING", "PREPARE COMPLETE", "Video play HorrorExpress")]
    [InlineData("TestLoopVideos", "wait 1|press 5|wait 1|press 4|wait 1", "Video play", "Video play", "Video play")]
    [InlineData("TheaterUiTest", "wait 1|call TheaterUiTest StartGame|wait 2", "Video play HorrorExpress")]
    [InlineData("TtsAudioClipTest", "wait 2", "\"text\":\"This is female\"", "\"text\":\"This is male\"", "\"text\":\"farts\"")]
    [InlineData("TtsTest", "wait 12", "[tts] This is a male voice", "[tts] This is a female voice", "[tts] This is a male voice")]
    [InlineData("TwitchChatTest", "wait 1", "Error connecting to twitch - Inicio de sesion: autenticacion fallida")]
    [InlineData("TwitchTokenVerificationTest", "wait 1", "Prefab Token Failed", "Got S3 Token", "Connected with S3 token")]
    [InlineData("VideoLoadTimeTest", "wait 4", "Video play HorrorExpress", "clip  prepared in")]
    [InlineData("VideoPlaybackTest", "wait 1", "Video play HorrorExpress")]
    [InlineData("TestRoundResultsScene", "wait 20", "Video play Results.mp4", "totalsText: Scores\n1. Charlie 5400")]
    [InlineData("TestCreditsScene", "wait 5", "namesText: Rowan - 10000")]
    public void SceneDoesWhatItsScriptSays(string scene, string commands, params string[] expected)
    {
        Boot(scene);
        // Commands come as one '|'-joined attribute string and are split back into separate
        // commands here.
        Type(commands.Split('|'));

        // The screen dump is added as the last entry, so text from the screen can only match after
        // every log line.
        var lines = Log.Append(Program.Screen()).ToList();
        int at = -1;
        foreach (string line in expected)
        {
            // Each search starts after the previous match, so order is enforced; a repeated text
            // such as "Video play" needs as many distinct lines as it is listed.
            at = lines.FindIndex(at + 1, l => l.Contains(line));
            Assert.True(at >= 0, $"{scene}: no \"{line}\" in order");
        }
        // Compared in lower case, so no object path under an options menu may be visible, whatever
        // its capitals.
        Assert.DoesNotContain("optionsmenu/", Program.Screen().ToLowerInvariant());
    }

    [Fact]
    public void SinglePlaybackTestPlaysStaticOverTheDub()
    {
        Boot("SinglePlaybackTest");
        Type("call freeformInput set_text VideoClips/NightTrain_0_01_10-f-2.00-4.5.mp4", "call submitButton OnPointerClick", "wait 3");

        // Three seconds after submitting the clip, the static audio source must be playing.
        Assert.True(GameObject.Find("staticAudioSource").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void LoadAssetBundleTestInstantiatesTheBundlesObject()
    {
        Boot("LoadAssetBundleTest");

        // Unity names an instantiated copy after its source with a "(Clone)" suffix, which is what
        // this looks for.
        Assert.NotNull(GameObject.Find("AssetBundleObject(Clone)"));
    }
}
