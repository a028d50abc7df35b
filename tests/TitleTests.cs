/*
 * Drives the title scene with menu commands and controller presses and checks where each choice
 * lands. That covers the intro, the what's-new pages, the options sub-menus and the loadout,
 * through the save file, the audio mixer and the screen resolution. Title from the base class
 * boots on fresh save data and dismisses the pages. Restart boots again over the same save data,
 * so settings and the page flag must come back from the file Saved reads.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class TitleTests : StartTest
{
    /// <summary>
    /// Reads savedata.json from the per-case persistentDataPath that the base constructor creates.
    /// </summary>
    private string Saved => File.ReadAllText(Path.Combine(Application.persistentDataPath, "savedata.json"));

    private void Restart()
    {
        // The engine is reset but persistentDataPath is not, so the next boot reads the saved file
        // as a relaunch does.
        EngineLoop.Reset();
        Boot();
        Type("wait 9");
    }

    [Fact]
    public void TitleStartsWithIntroVoiceOverMenuAndFirstRunPages()
    {
        Boot();
        // press 1 during the intro, then 9 s to reach the menu with the first page up.
        Type("press 1", "wait 9");
        Assert.False(Logged("Exception"));
        Assert.True(Logged("Video play title.mp4"));
        Assert.True(Logged("[audio] introClip"));
        Assert.Contains("MenuOptions/Play/Label: Play", Program.Screen());
        Assert.Contains("whatsNewImage: [image 2_2_sprite]", Program.Screen());

        // press 5 then press 1 step through the pages; after the last one, the version seen, 3, is
        // saved.
        Type("press 5", "wait 1");
        Assert.Contains("whatsNewImage: [image steamWorkshopSprite]", Program.Screen());
        Type("press 1", "wait 1");
        Assert.Contains("whatsNewImage: [image 2_0_sprite]", Program.Screen());
        Type("press 1", "wait 1");
        Assert.DoesNotContain("[image", Program.Screen());
        Assert.Contains("\"lastSeenWhatsNewVersion\":3", Saved);

        // Menu presses reach the community link, which is opened, and then Quit.
        Type("press 5", "wait 0.1", "press 5", "wait 0.1", "press 1", "wait 0.1");
        Assert.True(Logged("OpenURL https://discord.gg/"));
        Type("press 5", "wait 0.1", "press 1", "wait 0.1");
        Assert.True(Application.isQuitting);
    }

    [Fact]
    public void OptionsReachSettingsAndMixerAndComeBackAfterRestart()
    {
        Title();
        Type("call LocalPlayWebMenu OpenOptionsPanel", "wait 1", "call OptionsMenu ShowAudioMenu", "wait 1",
            "call musicVolume Next", "call dubVolume Previous", "call useNativeTts Confirm", "call OptionsMenu CloseSubMenu", "wait 1",
            "call OptionsMenu ShowVideoMenu", "wait 1", "call showSubtitlesToggle Confirm", "call resolutionMenuOption Previous",
            "call resolutionMenuOption Confirm", "call OptionsMenu CloseSubMenu", "wait 1",
            "call OptionsMenu ShowGameplayMenu", "wait 1", "call roundLength Next", "call dubInputTime Next", "call voteTime Next",
            "call badWordFilterToggle Next", "call rankedVoting Confirm", "call OptionsMenu CloseSubMenu", "wait 1");
        // The mixer is a private field, read by reflection.
        var mixer = (AudioMixer)typeof(AudioMixerManager).GetField("_audioMixer", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(AudioMixerManager.Instance);
        mixer.GetFloat(AudioMixerManager.DUB_VOLUME, out float dub);
        mixer.GetFloat(AudioMixerManager.MUSIC_VOLUME, out float music);
        // Levels are decibels of the linear volume: 0.9 gives 20·log10(0.9) ≈ -0.915 and 0.8 gives
        // ≈ -1.938, compared to three decimals.
        Assert.Equal(20f * Mathf.Log10(0.9f), dub, 3);
        Assert.Equal(20f * Mathf.Log10(0.8f), music, 3);
        Assert.Equal(1600, UnityEngine.Screen.width);
        // Puts the resolution back to 1920x1080 after the check.
        UnityEngine.Screen.SetResolution(1920, 1080, true);
        Assert.Contains("\"useNativeTts\":true,\"showAllSubtitles\":true", Saved);

        Restart();
        Type("call LocalPlayWebMenu OpenOptionsPanel", "wait 1", "call OptionsMenu ShowGameplayMenu", "wait 1");
        string screen = Program.Screen();
        // Each gameplay change survives the restart, including the round count of 5 + 1 = 6.
        foreach (string value in new[] { "roundLength/valueText: 6", "dubInputTime/valueText: 75", "voteTime/valueText: 45",
            "badWordFilterToggle/valueText: ALL", "rankedVoting/valueText: ON" })
        {
            Assert.Contains(value, screen);
        }
    }

    [Fact]
    public void ControllerMovesThroughTheOptionsSubMenus()
    {
        Title();
        // Uses only controller presses to enter options and gameplay, change two settings and back
        // out; both the round count and the dub time are saved.
        Type("press 5", "wait 0.1", "press 1", "wait 3", "press 1", "wait 2", "press 5", "press 3", "press 5", "press 0", "wait 2");

        Assert.Contains("\"numberOfRounds\":6,\"enterDubTime\":75", Saved);
    }

    [Fact]
    public void StreamingOptionsAndModerationPassword()
    {
        Title();
        Type("call LocalPlayWebMenu OpenOptionsPanel", "wait 1", "call OptionsMenu ShowStreamingMenu", "wait 1",
            "call startFromAppOnlyToggle Confirm", "call hideRoomCodeToggle Confirm", "call kickInactiveAudience Confirm",
            "call allowAudience Confirm", "call requireTwitchLogin Confirm", "call moderation Confirm", "wait 1");
        // The password the modal shows before it is reset.
        string password = SaveDataManager.Instance.GetGameSettings().moderationPassword;
        Assert.Contains("moderationModal/passwordText: " + password, Program.Screen());
        Type("call ModerationModal ResetPassword", "call ModerationModal CloseMenu", "wait 1", "call OptionsMenu CloseSubMenu", "wait 1");
        // Twitch integration is switched on in the settings object directly, so the streaming menu
        // offers twitchPicksNextClip.
        SaveDataManager.Instance.GetGameSettings().useTwitchIntegration = true;
        SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel = "streamer";
        Type("call OptionsMenu ShowStreamingMenu", "wait 1");
        Assert.Contains("twitchPicksNextClip/valueText: OFF", Program.Screen());
        Type("call twitchPicksNextClip Confirm", "call OptionsMenu CloseSubMenu", "wait 1");

        string saved = Saved;
        // After ResetPassword, the old password is not saved but the new one is.
        Assert.DoesNotContain(password, saved);
        Assert.Contains($"\"moderationPassword\":\"{SaveDataManager.Instance.GetGameSettings().moderationPassword}\"", saved);
        foreach (string value in new[] { "\"allowClientManagement\":false", "\"hideRoomCode\":true", "\"kickInactiveAudienceMembers\":true",
            "\"allowAudience\":false", "\"requireTwitchLogin\":true", "\"twitchSelectsNextClip\":true", "\"moderationEnabled\":true" })
        {
            Assert.Contains(value, saved);
        }
    }

    [Fact]
    public void LoadoutChangesRoundsAndStartsGame()
    {
        Title();
        Type("call LocalPlayWebMenu OpenLoadout", "wait 1");
        // The default is 5 rounds; the changes below save as 6 rounds, 45 s dub time and 45 s vote
        // time.
        Assert.Contains("OptionsMenuLoadout/roundLength/valueText: 5", Program.Screen());
        Type("call OptionsMenuLoadout/roundLength Next", "call OptionsMenuLoadout/dubInputTime Previous", "call OptionsMenuLoadout/voteTime Next",
            "call OptionsMenu ShowMoreOptionsFromLoadout", "wait 1");
        Assert.Contains("OptionsMenuTopLevel/", Program.Screen());
        Type("call OptionsMenu CloseSubMenu", "wait 1", "call OptionsMenuLoadout StartGame", "wait 1");

        Assert.True(Logged("[photon] connecting"));
        Assert.Contains("\"numberOfRounds\":6,\"enterDubTime\":45,\"voteTime\":45", Saved);
        // Three phones join and the game starts, closing the loadout; no coroutine error is logged
        // on the way.
        Type("wait 3", "join ana", "join ben", "join cy", "wait 1", "press 0", "wait 1", "press 1", "wait 1");
        Assert.DoesNotContain("OptionsMenuLoadout", Program.Screen());
        Assert.False(Logged("Error: Coroutine"));
    }

    [Theory]
    [InlineData("ShowGameplayMenu", "OptionsMenuGameplay")]
    [InlineData("ShowStreamingMenu", "OptionsMenuStreaming")]
    [InlineData("ShowWorkshopMenu", "OptionsMenuWorkshop")]
    public void PauseMenuCopyAnswersGatedMenusWithErrorSfx(string show, string menu)
    {
        Title();
        Type("call LocalPlayWebMenu OpenLoadout", "wait 2", "call OptionsMenuLoadout StartGame", "wait 3", "join ana", "wait 0.1",
            "press 7", "wait 0.1", "call LocalPlayWebPauseGame OpenOptions", "wait 1", "call PauseOptionsMenu " + show, "wait 1");

        // In a game's pause options, the gameplay, streaming and workshop sub-menus refuse with
        // the error sound and do not open, while audio opens.
        Assert.True(Logged("[audio] menuErrorClip"));
        Assert.DoesNotContain("PauseOptionsMenu/" + menu + "/", Program.Screen());
        Type("call PauseOptionsMenu ShowAudioMenu", "wait 1");
        Assert.Contains("PauseOptionsMenu/OptionsMenuAudio/", Program.Screen());
    }

    [Fact]
    public void VolumeStaysWithinItsRangeAtTheEnds()
    {
        Title();
        Type("call LocalPlayWebMenu OpenOptionsPanel", "wait 1", "call OptionsMenu ShowAudioMenu", "wait 1");
        // Clears the log so only sounds from the next press are checked.
        Log.Clear();
        Type("call masterVolume Next", "wait 0.1");

        // Master volume starts at its top, 10; Next leaves it there and plays no select sound.
        Assert.Contains("masterVolume/valueText: 10", Program.Screen());
        Assert.False(Logged("menuSelectClip"));
    }

    [Fact]
    public void MenuTakesNoInputUntilPagesAreDismissedAndAgainAfterOptions()
    {
        Boot();
        Type("wait 9", "call LocalPlayWebMenu OpenLoadout", "wait 1");
        // With the pages still up, the menu ignores OpenLoadout.
        Assert.DoesNotContain("OptionsMenuLoadout/", Program.Screen());

        // Three presses dismiss the pages, options are opened and left, and the loadout then
        // opens.
        Type("press 1", "wait 1", "press 1", "wait 1", "press 1", "wait 1", "call LocalPlayWebMenu OpenOptionsPanel", "wait 1",
            "call OptionsMenu ExitMenu", "wait 2", "call LocalPlayWebMenu OpenLoadout", "wait 1");
        Assert.Contains("OptionsMenuLoadout/roundLength/valueText: 5", Program.Screen());
    }

    [Fact]
    public void PagesShowOnlyOnTheFirstRun()
    {
        Title();
        // A second boot over the same save data shows no pages, and the menu takes input at once.
        Restart();

        Assert.DoesNotContain("[image", Program.Screen());
        Type("call LocalPlayWebMenu OpenLoadout", "wait 1");
        Assert.Contains("OptionsMenuLoadout/", Program.Screen());
    }
}
