using System;
using TMPro;
using TwitchChatConnect.Config;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using WebServices;

// The scenes' contents: what the title scene, the game scene and the persistent managers hold.
public static class Scenes
{
    public const string TITLE = "LocalPlayWebMenu";
    public const string GAME = "LocalPlayWebGame";

    public static string BotToken = TwitchService.Users[0].Token;

    private static GameObject s_persistent;

    public static void Register()
    {
        SceneManager.RegisterScene(TITLE, BuildTitle);
        SceneManager.RegisterScene(GAME, BuildGame);
    }

    private static void BuildPersistent()
    {
        if (s_persistent)
        {
            return;
        }
        var scene = new SceneBuilder("Persistent");
        s_persistent = scene.Add<AudioManager>().gameObject;
        scene.ListCount("_roundClips", 10);
        scene.Set(scene.Add<AudioMixerManager>(), "_audioMixer", new AudioMixer());
        foreach (Type music in new[] { typeof(TitleScreenMusic), typeof(JoinGameMusic), typeof(WaitMusic), typeof(ResultsMusic), typeof(CreditsMusic) })
        {
            scene.Add(music);
        }
        scene.Add<WtdPostProcessingCamera>();
        var twitchData = ScriptableObject.CreateInstance<TwitchConnectData>();
        JsonUtility.FromJsonOverwrite($"{{\"twitchConnectConfig\":{{\"username\":\"{TwitchService.BotLogin}\",\"userToken\":\"{BotToken}\",\"channelName\":\"\"}}}}", twitchData);
        scene.Set(scene.Add<TwitchManager>(), "_initTwitchConnectData", twitchData);
        scene.Add<WhatsNewUi>();
        scene.Add<AlertUi>();
        scene.Add<AchievementPopup>();
        scene.ListCount("_unlockedImages", Enum.GetValues(typeof(Achievement)).Length);
        scene.Add<AchievementIconHolder>();
        scene.Add<VideoClipThumbnailHelper>();
        scene.Add<Canvas>(null, scene.Add<FilmGrainAnimation>().gameObject);
        scene.Add<FilmGrainBgVideo>();
        scene.Add<HeaderRoomInfo>();
        scene.Add<VideoPlaybackSubtitles>();
        scene.Add<TheaterVideoOverlay>();
        scene.Add<LocalPlayWebPlayerList>();
        scene.Add<SteamManager>();
        scene.Finish(true);
    }

    private static void AddPrefabs(SceneBuilder scene)
    {
        GameObject holder = scene.Add<PrefabHolder>().gameObject;
        scene.Add<GameSettingsPanelTransition>(null, holder);
        AchievementUi achievements = scene.Add<AchievementUi>(null, holder);
        achievements.gameObject.SetActive(false);
        GameObject entry = EngineLoop.CreatePrefab("AchievementEntry");
        scene.Wire(entry.AddComponent<AchievementUiEntry>(), 0);
        scene.Set(achievements, "_achievementEntryPrefab", entry.transform);
        scene.Add<LocalPlayWebWaitForPlayersToJoinProjectorUi>(null, holder);
        scene.Add<TheaterTransitionAnimator>(null, holder).gameObject.SetActive(false);
        scene.Add<RoundResultsUi>(null, holder).gameObject.SetActive(false);
        scene.Add<LocalPlayWebPauseGame>(null, holder);
        scene.Add<CreditsUi>(null, holder).gameObject.SetActive(false);
        scene.ListCount("_cards", 6);
        scene.Add<TwitchVoteUi>(null, holder);
        scene.Add<TwoSecondCountdownAnimation>(null, holder).gameObject.SetActive(false);
    }

    private static void BuildTitle()
    {
        BuildPersistent();
        var scene = new SceneBuilder(TITLE);
        AddPrefabs(scene);
        OptionsMenu options = scene.Add<OptionsMenu>();
        foreach (var (field, type) in new[]
        {
            ("_topLevelMenu", typeof(OptionsMenuTopLevel)), ("_gameplayMenu", typeof(OptionsMenuGameplay)),
            ("_streamingMenu", typeof(OptionsMenuStreaming)), ("_audioMenu", typeof(OptionsMenuAudio)),
            ("_videoMenu", typeof(OptionsMenuVideo)), ("_workshopMenu", typeof(OptionsMenuWorkshop)),
            ("_clipPacksMenu", typeof(OptionsMenuSelectClipPacks)), ("_addNewClickPackMenu", typeof(OptionsMenuAddNewClipPack)),
            ("_updateClipPackList", typeof(OptionsMenuUpdateClipPackList)), ("_updateClipPackMenu", typeof(OptionsMenuUpdateClipPack)),
            ("_loadoutMenu", typeof(OptionsMenuLoadout)),
        })
        {
            scene.Set(options, field, scene.Add(type, null, options.gameObject));
        }
        scene.Add<LoadoutMenu>().gameObject.SetActive(false);
        LocalPlayWebMenu menu = scene.Add<LocalPlayWebMenu>();
        MenuButtonGroup buttons = scene.Add<MenuButtonGroup>("MenuOptions");
        scene.Set(buttons, "_horizontal", true);
        scene.Set(menu, "_menuOptions", buttons);
        MenuButton(scene, buttons, "Play", menu.OpenLoadout);
        MenuButton(scene, buttons, "Options", menu.OpenOptionsPanel);
        scene.Set(menu, "_achievementButton", MenuButton(scene, buttons, "Achievements", menu.OpenAchievementsPanel));
        scene.Set(menu, "_discordButton", MenuButton(scene, buttons, "Discord", menu.OpenDiscord));
        scene.Set(menu, "_quitButton", MenuButton(scene, buttons, "Quit", menu.Quit));
        scene.Finish();
    }

    private static GameObject MenuButton(SceneBuilder scene, MenuButtonGroup group, string name, UnityAction action)
    {
        MenuButton button = scene.Add<MenuButton>(name, group.gameObject);
        scene.Set(button, "_label", scene.Add<TextMeshProUGUI>("Label", button.gameObject));
        scene.Get<TMP_Text>(button, "_label").text = name;
        scene.Get<UnityEvent>(button, "_onClick").AddListener(action);
        return button.gameObject;
    }

    private static void BuildGame()
    {
        BuildPersistent();
        var scene = new SceneBuilder(GAME);
        AddPrefabs(scene);
        scene.Add<LocalPlayWebGameManager>();
        scene.Finish();
    }
}
