using System;
using System.Linq;
using TMPro;
using TwitchChatConnect.Config;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Photon.Pun;
using WebServices;

// The scenes' contents: what the title scene, the game scene and the persistent managers hold.
public static partial class Scenes
{
    public const string TITLE = "LocalPlayWebMenu";
    public const string GAME = "LocalPlayWebGame";
    public const string LOCAL_PLAY = "LocalPlayGame";
    public const string LOCAL_PLAY_PHONE = "LocalPlayGamePhone";

    /// <summary>
    /// Read once, at type initialization, from the first TwitchService user. BuildPersistent writes
    /// it into the Twitch config, and TwitchChatClient.Init accepts a connection only for a token
    /// that TwitchService finds.
    /// </summary>
    public static string BotToken = TwitchService.Users[0].Token;

    /// <summary>
    /// Holds the AudioManager's GameObject, set by the first BuildPersistent and tested by every
    /// later call.
    /// </summary>
    private static GameObject s_persistent;

    public static void Register()
    {
        SceneManager.RegisterScene(TITLE, BuildTitle);
        SceneManager.RegisterScene(GAME, BuildGame);
        SceneManager.RegisterScene(LOCAL_PLAY, () => BuildLocalPlay(true));
        SceneManager.RegisterScene(LOCAL_PLAY_PHONE, () => BuildLocalPlay(false));
        // A foreach variable is fresh on each pass, so each lambda keeps its own path, and loading
        // the client-menu path builds a scene titled with that same path.
        foreach (string menu in new[] { "Scenes/LocalPlay/LocalPlayServerMenu", "Scenes/LocalPlay/LocalPlayClientMenu" })
        {
            SceneManager.RegisterScene(menu, () => BuildLocalPlayMenu(menu));
        }
        RegisterDevScenes();
    }

    private static void BuildPersistent()
    {
        // A second call, such as loading the game after the title, stops here while s_persistent
        // still holds the AudioManager object, so no second set of managers is built.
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
        // Double braces are literal braces in the interpolated string, so with login L and token T
        // this gives {"twitchConnectConfig":{"username":"L","userToken":"T","channelName":""}}.
        // FromJsonOverwrite writes those values into the new TwitchConnectData and leaves the
        // channel name empty.
        JsonUtility.FromJsonOverwrite($"{{\"twitchConnectConfig\":{{\"username\":\"{TwitchService.BotLogin}\",\"userToken\":\"{BotToken}\",\"channelName\":\"\"}}}}", twitchData);
        scene.Set(scene.Add<TwitchManager>(), "_initTwitchConnectData", twitchData);
        scene.Add<WhatsNewUi>();
        AlertUi alert = scene.Add<AlertUi>();
        scene.Wire(alert, 0);
        // Confirm goes into the button group read back from the alert's _confirmButtonGroup after
        // Wire(alert, 0), and a click calls alert.Confirmed.
        MenuButton(scene, scene.Get<MenuButtonGroup>(alert, "_confirmButtonGroup"), "Confirm", alert.Confirmed);
        scene.Add<AchievementPopup>();
        // Each image list gets one slot per Achievement value, counted from the enum. With 20
        // values, both lists are sized 20, the same length as the _achievements array set two
        // lines below.
        scene.ListCount("_unlockedImages", Enum.GetValues(typeof(Achievement)).Length);
        scene.ListCount("_lockedImages", Enum.GetValues(typeof(Achievement)).Length);
        scene.Set(scene.Add<AchievementIconHolder>(), "_achievements", Enum.GetValues<Achievement>());
        scene.Add<VideoClipThumbnailHelper>();
        // The argument is evaluated first, so the FilmGrainAnimation is added and its GameObject
        // becomes the Canvas's parent argument.
        scene.Add<Canvas>(null, scene.Add<FilmGrainAnimation>().gameObject);
        scene.Add<FilmGrainBgVideo>();
        scene.Add<HeaderRoomInfo>();
        scene.Add<VideoPlaybackSubtitles>();
        scene.Add<TheaterVideoOverlay>();
        scene.Add<LocalPlayWebPlayerList>();
        scene.Add<SteamManager>();
        scene.Add<SteamAchievementManager>();
        // Only this builder passes true to Finish; every other builder here calls it with no
        // argument.
        scene.Finish(true);
    }

    /// <summary>
    /// Puts the UI that both the title and game scenes need under one PrefabHolder object. The
    /// achievements, theater transition, round results and two-second countdown start inactive.
    /// </summary>
    private static void AddPrefabs(SceneBuilder scene)
    {
        GameObject holder = scene.Add<PrefabHolder>().gameObject;
        scene.Add<GameSettingsPanelTransition>(null, holder);
        AchievementUi achievements = scene.Add<AchievementUi>(null, holder);
        achievements.gameObject.SetActive(false);
        // The achievement entry template is a separate object from EngineLoop.CreatePrefab. It is
        // given an AchievementUiEntry and wired, then handed to the achievement UI by its
        // Transform.
        GameObject entry = EngineLoop.CreatePrefab("AchievementEntry");
        scene.Wire(entry.AddComponent<AchievementUiEntry>(), 0);
        scene.Set(achievements, "_achievementEntryPrefab", entry.transform);
        scene.Add<LocalPlayWebWaitForPlayersToJoinProjectorUi>(null, holder);
        scene.Add<TheaterTransitionAnimator>(null, holder).gameObject.SetActive(false);
        scene.Add<RoundResultsUi>(null, holder).gameObject.SetActive(false);
        scene.Add<LocalPlayWebPauseGame>(null, holder);
        CreditsUi credits = scene.Add<CreditsUi>(null, holder);
        scene.Wire(credits, 0);
        // The cast object moves under the pages holder, and the false argument keeps its local
        // position, rotation and scale rather than its world placement.
        scene.Get<CreditsCast>(credits, "_cast").transform.SetParent(scene.Get<GameObject>(credits, "_pagesHolder").transform, false);
        scene.Get<GameObject>(credits, "_nextGameCountdownHolder").AddComponent<TextMeshProUGUI>().text = "Next game in";
        scene.ListCount("_cards", 6);
        scene.Add<TwitchVoteUi>(null, holder);
        scene.Add<TwoSecondCountdownAnimation>(null, holder).gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the title scene: persistent managers, shared prefabs, the menu with its options
    /// panel, the Twitch and moderation modals and the loadout menu. It also gets everything
    /// AddGame builds, the same objects BuildGame adds.
    /// </summary>
    private static void BuildTitle()
    {
        BuildPersistent();
        var scene = new SceneBuilder(TITLE);
        AddPrefabs(scene);
        LocalPlayWebMenu menu = scene.Add<LocalPlayWebMenu>();
        OptionsMenu options = AddOptions(scene, "OptionsMenu", menu.gameObject);
        options.gameObject.SetActive(false);
        var streaming = scene.Get<OptionsMenuStreaming>(options, "_streamingMenu");
        // Both modals hang under the streaming sub-menu's GameObject, which sits inside the
        // options panel switched off above.
        var twitchModal = scene.Add<TwitchIntegrationModal>("twitchIntegrationModal", streaming.gameObject);
        scene.Set(streaming, "_twitchIntegrationModal", twitchModal);
        scene.Set(twitchModal, "_errorText", scene.Add<TextMeshProUGUI>("errorText", twitchModal.gameObject));
        scene.Get<TMP_Text>(twitchModal, "_errorText").text = "Código de acceso no válido";
        MenuButtonGroup twitchButtons = scene.Add<MenuButtonGroup>("menuGroup", twitchModal.gameObject);
        scene.Set(twitchModal, "_menuGroup", twitchButtons);
        // MenuButton returns the button's GameObject, and these three fields hold it. Close is
        // made the same way but kept in no field.
        scene.Set(twitchModal, "_authorizeButton", MenuButton(scene, twitchButtons, "Authorize", twitchModal.Authorize));
        scene.Set(twitchModal, "_switchChannelButton", MenuButton(scene, twitchButtons, "SwitchChannel", twitchModal.SwitchChannel));
        scene.Set(twitchModal, "_websiteButton", MenuButton(scene, twitchButtons, "Website", twitchModal.OpenWebsite));
        MenuButton(scene, twitchButtons, "Close", twitchModal.CloseMenu);
        var moderation = scene.Add<ModerationModal>("moderationModal", streaming.gameObject);
        scene.Set(streaming, "_moderationModal", moderation);
        MenuButtonGroup moderationButtons = scene.Add<MenuButtonGroup>("menuGroup", moderation.gameObject);
        scene.Set(moderation, "_menuGroup", moderationButtons);
        MenuButton(scene, moderationButtons, "ResetPassword", moderation.ResetPassword);
        MenuButton(scene, moderationButtons, "Website", moderation.OpenWebsite);
        MenuButton(scene, moderationButtons, "Close", moderation.CloseMenu);
        scene.Add<LoadoutMenu>().gameObject.SetActive(false);
        AddGame(scene);
        MenuButtonGroup buttons = scene.Add<MenuButtonGroup>("MenuOptions", menu.gameObject);
        scene.Set(buttons, "_horizontal", true);
        scene.Set(menu, "_menuOptions", buttons);
        MenuButton(scene, buttons, "Play", menu.OpenLoadout);
        MenuButton(scene, buttons, "Options", menu.OpenOptionsPanel);
        scene.Set(menu, "_achievementButton", MenuButton(scene, buttons, "Achievements", menu.OpenAchievementsPanel));
        scene.Set(menu, "_discordButton", MenuButton(scene, buttons, "Discord", menu.OpenDiscord));
        scene.Set(menu, "_quitButton", MenuButton(scene, buttons, "Quit", menu.Quit));
        scene.Finish();
    }

    /// <summary>
    /// Builds an options panel with eleven sub-menus under parent, then gives each sub-menu the
    /// buttons it expects. The title calls this once directly and once more through
    /// AddPauseOptions, so a title scene holds two panels.
    /// </summary>
    private static OptionsMenu AddOptions(SceneBuilder scene, string name, GameObject parent)
    {
        OptionsMenu options = scene.Add<OptionsMenu>(name, parent);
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
            // Every listed type must derive from OptionsSubMenu, or this cast throws
            // InvalidCastException. Each sub-menu gets its own MenuButtonGroup as _menuGroup
            // before the panel's field is set.
            var menu = (OptionsSubMenu)scene.Add(type, null, options.gameObject);
            scene.Set(menu, "_menuGroup", menu.gameObject.AddComponent<MenuButtonGroup>());
            scene.Set(options, field, menu);
        }
        OptionButtons(scene, scene.Get<OptionsSubMenu>(options, "_topLevelMenu"), ("_gameSettingsButton", options.ShowGameplayMenu),
            ("_streamingSettingsButton", options.ShowStreamingMenu), ("_steamWorkshopButton", options.ShowWorkshopMenu),
            ("_audioButton", options.ShowAudioMenu), ("_videoButton", options.ShowVideoMenu), ("_backButton", options.CloseSubMenu));
        var loadout = scene.Get<OptionsMenuLoadout>(options, "_loadoutMenu");
        // startGameButton has no leading underscore, so OptionButtons hooks up its click but
        // stores it in no field. The three names ending in Rect are stored as whatever type their
        // fields declare.
        OptionButtons(scene, loadout, ("startGameButton", loadout.StartGame), ("_selectClipPacksRect", options.ShowClipPackMenu),
            ("_moreOptionsRect", options.ShowMoreOptionsFromLoadout), ("_backRect", options.CloseSubMenu));
        var workshop = scene.Get<OptionsMenuWorkshop>(options, "_workshopMenu");
        var terms = scene.Add<WorkshopTermsModal>("workshopTermsModal", workshop.gameObject);
        scene.Set(workshop, "_termsModal", terms);
        // Wire(terms, 0) comes before the next two lines, which read the modal's _menuGroup to
        // hold AcceptTerms and Close.
        scene.Wire(terms, 0);
        MenuButton(scene, scene.Get<MenuButtonGroup>(terms, "_menuGroup"), "AcceptTerms", terms.AcceptTerms);
        MenuButton(scene, scene.Get<MenuButtonGroup>(terms, "_menuGroup"), "Close", terms.CloseMenu);
        OptionButtons(scene, workshop, ("addClipPackButton", workshop.AddClipPackSelected), ("updateClipPackButton", workshop.UpdateClipPackSelected),
            ("selectClipPacksButton", options.ShowClipPackMenu), ("viewSteamWorkshopButton", workshop.ViewSteamWorkshop));
        foreach (var (field, prefix) in new[] { ("_clipPacksMenu", "pack"), ("_updateClipPackList", "myPack") })
        {
            // i runs from 1 to 8, so each of the two list menus gets eight toggles, pack1 to pack8
            // and myPack1 to myPack8.
            for (int i = 1; i < 9; i++)
            {
                scene.Add<MenuButtonToggle>(prefix + i, scene.Get<OptionsSubMenu>(options, field).gameObject);
            }
        }
        var packs = scene.Get<OptionsMenuSelectClipPacks>(options, "_clipPacksMenu");
        OptionButtons(scene, packs, ("_nextButton", packs.NextPage), ("_backButton", options.CloseSubMenu),
            ("_noClipsBackButton", options.CloseSubMenu), ("_viewSteamWorkshopButton", workshop.ViewSteamWorkshop));
        var myPacks = scene.Get<OptionsMenuUpdateClipPackList>(options, "_updateClipPackList");
        OptionButtons(scene, myPacks, ("_nextButton", myPacks.NextPage), ("_backButton", options.CloseSubMenu), ("_noClipsBackButton", options.CloseSubMenu));
        foreach (string field in new[] { "_addNewClickPackMenu", "_updateClipPackMenu" })
        {
            var pack = scene.Get<OptionsMenuClipPackBase>(options, field);
            // None of these three names starts with an underscore, so both clip-pack sub-menus get
            // the buttons and their click actions but no button fields.
            OptionButtons(scene, pack, ("selectFolderButton", pack.OpenFileBrowser), ("uploadButton", pack.Upload), ("instructionsButton", pack.ViewInstructions));
        }
        return options;
    }

    // The sub-menus' buttons with the click events the scene gives them (the code holds some as RectTransforms or GameObjects).
    private static void OptionButtons(SceneBuilder scene, OptionsSubMenu menu, params (string name, UnityAction action)[] buttons)
    {
        foreach (var (name, action) in buttons)
        {
            var button = (MenuButton)scene.Make(typeof(MenuButton), name, menu.gameObject, 1);
            scene.Get<UnityEvent>(button, "_onClick").AddListener(action);
            // Only names with a leading underscore are stored back into the sub-menu, and the
            // value follows the field's declared type. A GameObject field gets the button's
            // GameObject, a RectTransform field gets its RectTransform, and any other field gets
            // the MenuButton itself.
            if (name.StartsWith("_"))
            {
                Type type = SceneBuilder.FieldOf(menu.GetType(), name).FieldType;
                scene.Set(menu, name, type == typeof(GameObject) ? button.gameObject : type == typeof(RectTransform) ? button.GetComponent<RectTransform>() : button);
            }
        }
        // Wire runs only after all the given buttons exist and the underscored ones are stored.
        scene.Wire(menu, 0);
        // After wiring, each MenuButton, inactive ones included, whose object name equals a given
        // name with its leading underscores trimmed (backButton for _backButton) moves to the end
        // of its parent's children, in the order the search finds them.
        foreach (MenuButton button in menu.GetComponentsInChildren<MenuButton>(true).Where(b => buttons.Any(x => x.name.TrimStart('_') == b.name)))
        {
            button.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Makes a labelled button in group whose label text is the name itself, such as Play; a click
    /// runs action. It returns the GameObject so callers can store it in fields such as
    /// _quitButton.
    /// </summary>
    private static GameObject MenuButton(SceneBuilder scene, MenuButtonGroup group, string name, UnityAction action)
    {
        MenuButton button = scene.Add<MenuButton>(name, group.gameObject);
        scene.Set(button, "_label", scene.Add<TextMeshProUGUI>("Label", button.gameObject));
        scene.Get<TMP_Text>(button, "_label").text = name;
        scene.Get<UnityEvent>(button, "_onClick").AddListener(action);
        return button.gameObject;
    }

    /// <summary>
    /// Builds the game scene from the title's shared parts without the menu: persistent managers,
    /// prefabs and AddGame.
    /// </summary>
    private static void BuildGame()
    {
        BuildPersistent();
        var scene = new SceneBuilder(GAME);
        AddPrefabs(scene);
        AddGame(scene);
        scene.Finish();
    }

    private static void AddGame(SceneBuilder scene)
    {
        LocalPlayWebGameManager manager = scene.Add<LocalPlayWebGameManager>();
        // _mainUi is a plain GameObject under the manager's object, and the next-game UI with its
        // button groups goes under it.
        var main = (GameObject)scene.Make(typeof(GameObject), "_mainUi", manager.gameObject, 0);
        scene.Set(manager, "_mainUi", main);
        LocalPlayWebNextGameUi nextGame = scene.Add<LocalPlayWebNextGameUi>(null, main);
        MenuButtonGroup nextButtons = scene.Add<MenuButtonGroup>("NextGameOptions", nextGame.gameObject);
        scene.Set(nextButtons, "_horizontal", true);
        scene.Set(nextGame, "_nextGameButtons", nextButtons);
        MenuButton(scene, nextButtons, "SamePlayers", nextGame.StartGameSamePlayers);
        MenuButton(scene, nextButtons, "NewPlayers", nextGame.StartGameNewPlayers);
        MenuButton(scene, nextButtons, "Quit", nextGame.Quit);
        MenuButtonGroup cancel = scene.Add<MenuButtonGroup>("CancelOptions", nextGame.gameObject);
        // The cancel group is stored by its GameObject, not as a MenuButtonGroup.
        scene.Set(nextGame, "_cancelButtonGroup", cancel.gameObject);
        MenuButton(scene, cancel, "Cancel", nextGame.CancelStartGameCountdown);
        AddPauseOptions(scene);
    }

    // The pause screen's copy of the options menu, hidden until the pause menu opens it.
    private static void AddPauseOptions(SceneBuilder scene)
    {
        // The search runs under the scene root with inactive objects included, so AddPrefabs must
        // have run first, as it does in BuildTitle and BuildGame; otherwise pause is null.
        LocalPlayWebPauseGame pause = scene.Root.GetComponentInChildren<LocalPlayWebPauseGame>(true);
        OptionsMenu pauseOptions = AddOptions(scene, "PauseOptionsMenu", null);
        // Only this copy's top-level menu gets _isPauseMenu set to true; the title's own panel is
        // left without it.
        scene.Set(scene.Get<OptionsMenuTopLevel>(pauseOptions, "_topLevelMenu"), "_isPauseMenu", true);
        scene.Set(pause, "_optionsMenu", pauseOptions);
        pauseOptions.gameObject.SetActive(false);
    }

    // The older local-play mode: this app as the room's master (the TV) or as a phone that joined the master's room.
    private static void BuildLocalPlay(bool master)
    {
        if (master)
        {
            PhotonStandIn.MakeLocalMaster("OLDPLAY", "host");
        }
        else
        {
            PhotonStandIn.JoinAsClient("OLDPLAY", "phone", "host");
        }
        BuildPersistent();
        // The builder is named LOCAL_PLAY for both roles, and unlike the web builders this one
        // adds no shared prefabs.
        var scene = new SceneBuilder(LOCAL_PLAY);
        LocalPlayGameManager manager = scene.Add<LocalPlayGameManager>();
        GameObject main = scene.Add<Canvas>("mainUi", manager.gameObject).gameObject;
        scene.Set(manager, "_mainUi", main);
        scene.Set(manager, "_infoText", scene.Add<TextMeshProUGUI>("infoText", main));
        foreach (var (field, type) in new[]
        {
            ("_waitingToJoinUi", typeof(LocalPlayWaitForPlayersToJoinUi)), ("_playVideoToDub", typeof(LocalPlayVideoToDub)),
            ("_enterDubUi", typeof(LocalPlayDubMovieUi)), ("_submittedDubPlaybackUi", typeof(LocalPlayDubPlayback)), ("_dubVoteUi", typeof(LocalPlayVoteOnDubs)),
        })
        {
            // Each of the five UI types is added under the main Canvas and stored in the manager
            // field paired with it.
            scene.Set(manager, field, scene.Add(type, null, main));
        }
        // The host-gone text sits on the manager's own object, outside the main Canvas, and the
        // manager keeps its GameObject.
        TextMeshProUGUI hostGone = scene.Add<TextMeshProUGUI>("hostGone", manager.gameObject);
        hostGone.text = "El anfitrion se ha ido";
        scene.Set(manager, "_hostGone", hostGone.gameObject);
        scene.Finish();
    }

    /// <summary>
    /// Builds a bare scene with one text showing the scene's own name, such as the server-menu
    /// path, and skips BuildPersistent.
    /// </summary>
    private static void BuildLocalPlayMenu(string name)
    {
        var scene = new SceneBuilder(name);
        scene.Add<TextMeshProUGUI>("title").text = name;
        scene.Finish();
    }
}
