/*
 * Runs the title menu. On Awake it starts ShowMenuAfterSplash itself when no splash instance
 * exists; otherwise it hides the UI and disables itself until ShowMenuAfterSplash is run. That
 * coroutine prepares and plays the intro video, sets up local-play networking, and then hands off
 * to SyncRaiseMenuToIntroVideo, which plays the voice-over and raises the menu panel at fixed
 * video frames. The raise and lower coroutines gate input through _canTakeInput and
 * _menuOptions.enabled, and each raise ends with a one-time what's-new check. The options and
 * loadout screens open by lowering the panel, and their close paths call RaiseUpMenuPanel again.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Photon;
using ControlsUi.UI;
using I2.Loc;
using Photon.Pun;
using Rewired;
using Sony.Np;
using TMPro;
using UI;
using UI.Animation;
using UI.FullscreenMenu;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

public class LocalPlayWebMenu : Singleton<LocalPlayWebMenu>
{
    [SerializeField]
    private GameObject _uiHolder;

    [SerializeField]
    private OptionsMenu _optionsMenu;

    [SerializeField]
    private MenuButtonGroup _menuOptions;

    [SerializeField]
    private GameObject _pressA;

    [SerializeField]
    private AnimationCurve _menuPanelCurve;

    [SerializeField]
    private RectTransform _menuPanel;

    [SerializeField]
    private GameObject _discordButton;

    [SerializeField]
    private GameObject _quitButton;

    [SerializeField]
    private GameObject _achievementButton;

    [SerializeField]
    private RawImage _videoPlaybackTarget;

    [SerializeField]
    private GameObject _menuBg;

    [SerializeField]
    private XboxUsernameMenuPanel _usernamePanel;

    [SerializeField]
    private GameObject _updatedOptionsMenuLabel;

    [SerializeField]
    private LoadoutMenu _loadoutMenu;
    
    /// <summary>
    /// Created lazily by SetupVideoPlayer and set back to null by DisposeVideoPlayer. Null is what
    /// ends the loop in SyncRaiseMenuToIntroVideo, and it makes ReturnedToMenuFromGame skip the
    /// intro.
    /// </summary>
    private IVideoPlayerWrapper _videoPlayer;

    private AchievementUi _achievementUi;

    /// <summary>
    /// Turned on during the second half of each panel raise. OpeningMenuPanel and the what's-new
    /// alert turn it off, and OpenLoadout and OpeningMenuPanel do nothing while it is false.
    /// </summary>
    private bool _canTakeInput;

    private bool _canSkipIntro;

    /// <summary>
    /// Set by SkipIntro so that SyncRaiseMenuToIntroVideo does not raise the panel a second time
    /// after the player has been disposed.
    /// </summary>
    private bool _skippedIntro;

    /// <summary>
    /// Makes the what's-new check run once per component lifetime, even though every panel raise
    /// calls CheckShowWhatsNew.
    /// </summary>
    private bool _hasCheckedWhatsNew;

    private void Awake()
    {
        Singleton<LocalPlayWebMenu>.instance = this;
        // When there is no splash, the menu starts its own intro. Otherwise it stays hidden and
        // disabled, and ShowMenuAfterSplash re-enables it later.
        if (Splash.Instance == null)
        {
            StartCoroutine(ShowMenuAfterSplash());
        }
        else
        {
            _uiHolder.SetActive(value: false);
            enabled = false;
            FixAspectRatioCamera.UpdateCanvasScaling(false);
            _loadoutMenu.gameObject.SetActive(value: false);
            _menuOptions.enabled = false;
        }
    }

    public void SetupVideoPlayer()
    {
        // Repeated calls reuse the existing player instead of creating a second one.
        if (_videoPlayer != null)
        {
            return;
        }
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject, "title.mp4",
            "UiVideo", 1920, 1080, null, VideoAspectRatio.FitInside);

        // Starts loading the video; ShowMenuAfterSplash polls IsPrepared before it plays.
        _videoPlayer.Prepare();
    }

    private void DisposeVideoPlayer()
    {
        if (_videoPlayer == null)
        {
            return;
        }
        _videoPlaybackTarget.enabled = false;
        _videoPlayer.Dispose();
        _videoPlayer = null;
    }

    public IEnumerator ShowMenuAfterSplash()
    {
        
        var userId = SaveDataManager.Instance.GetGameSettings().userId;
        CrashReportHandler.SetUserMetadata("user_id", userId);
        Debug.Log("User Id:" + userId);
  
        RichPresenceHelper.UpdatePresence();

        SetupVideoPlayer();
        // Waits frame by frame until the video is prepared, with no timeout.
        while (!_videoPlayer.IsPrepared())
        {
            yield return null;
        }

        // Re-enabling the component runs OnEnable, which restarts the title music.
        enabled = true;
        InitPrefabs();
        _menuBg.SetActive(value: false);
        InitForPlatform();
        // _videoPlayer is not null at this point, so ReturnedToMenuFromGame does not skip the
        // intro here.
        ReturnedToMenuFromGame();
        PhotonNetwork.GameVersion = WtdConstants.GAME_VERSION;
        PhotonNetwork.LocalPlayer.SetIsLocalPlayServer();
        _uiHolder.SetActive(value: true);
        // When the video reaches its end, VideoComplete disposes the player and shows the static
        // background.
        _videoPlayer.SetLoopPointReachedCallback(VideoComplete);
        

        _videoPlayer.Play(_videoPlaybackTarget);

        _canSkipIntro = true;

        float elapsed = 0f;
        // Waits up to 2 seconds for playback to actually start, so the frame checks that follow
        // run against a moving video. The wait also ends early if the player is disposed.
        while(_videoPlayer != null && _videoPlayer.GetPlaybackTime() <= 0f && elapsed < 2.0f) {
            elapsed += Time.deltaTime;
            yield return null;
        }

        StartCoroutine(SyncRaiseMenuToIntroVideo());
    }

    private IEnumerator SyncRaiseMenuToIntroVideo()
    {
        // Each cue fires once. The >= test means a dropped frame still triggers it on the next
        // frame checked.
        const int INTRO_VOICE_OVER_START_FRAME = 87;
        const int INTRO_MENU_RAISE_FRAME = 192;

        bool playedVoiceOver = false;
        bool raisedMenu = false;

        // The loop ends through yield break once both cues have fired, or when VideoComplete,
        // SkipIntro or OnDisable sets the player to null.
        while(_videoPlayer != null)
        {
            if(!playedVoiceOver && _videoPlayer.GetCurrentFrame() >= INTRO_VOICE_OVER_START_FRAME)
            {
                playedVoiceOver = true;
                StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetIntroClip()));
            }
            if(!raisedMenu && _videoPlayer.GetCurrentFrame() >= INTRO_MENU_RAISE_FRAME)
            {
                raisedMenu = true;
                RaiseUpMenuPanel();
            }

            if(raisedMenu && playedVoiceOver)
            {
                yield break;
            }

            yield return null;
        }

        if (!raisedMenu && !_skippedIntro)
        {
            // Edge case where video player stopped running.  Just show the menu immediately
            RaiseUpMenuPanel();
        }
    }

    private void InitPrefabs()
    {
        // The options transition is hidden, reparented under the UI holder without keeping its
        // world position, and made the first sibling, so it draws behind the holder's other
        // children.
        var prefabs = FindObjectOfType<PrefabHolder>();

        var mainMenuOptions = prefabs.GetMainMenuOptionsTransition();
        mainMenuOptions.Hide();
        mainMenuOptions.transform.SetParent(_uiHolder.transform, false);
        mainMenuOptions.transform.SetAsFirstSibling();

    }

    private void OnEnable()
    {
        // Calling Stop before Play restarts the title music from the beginning every time the
        // component is enabled.
        Singleton<TitleScreenMusic>.Instance.Stop();
        Singleton<TitleScreenMusic>.Instance.Play();
        Singleton<JoinGameMusic>.Instance.Stop();
        Singleton<TwitchManager>.Instance.Disconnect();
    }

    private void OnDisable()
    {
        // Deactivating the object, as StartGameRoutine does, releases the video player.
        DisposeVideoPlayer();
    }

    public void ReturnedToMenuFromGame()
    {
        _pressA.SetActive(value: false);
        Singleton<WtdPostProcessingCamera>.Instance.Reset();
        Singleton<WaitMusic>.Instance.Stop();
        Singleton<ResultsMusic>.Instance.Stop();
        Singleton<JoinGameMusic>.Instance.Stop();
        _menuOptions.UpdateDisplay();
        _menuOptions.enabled = false;
        gameObject.SetActive(value: true);
        // When the intro video is already gone, the menu goes straight to the static background
        // and the raised panel.
        if (_videoPlayer == null)
        {
            SkipIntro();
        }

        _optionsMenu.gameObject.SetActive(value: false);
        GameBehaviorLogger.Instance.SubmitData();
    }

    private IEnumerator PlayIntro()
    {
        yield return Yielders.Get(0.05f);
    }

    private void Update()
    {

    }

    private void OnDestroy()
    {
        
    }

    private void InitForPlatform()
    {
        _discordButton.SetActive(value: true);
        _quitButton.SetActive(value: true);
        _achievementButton.SetActive(value: false);
        _menuOptions.AutoLayout(true);
    }

    /// <summary>
    /// The flag is set first so the sync coroutine won't raise the panel again. VideoComplete then
    /// nulls the player, which ends that coroutine's loop, and the panel is raised directly.
    /// </summary>
    private void SkipIntro()
    {
        _skippedIntro = true;
        VideoComplete();
        RaiseUpMenuPanel();
    }

    /// <summary>
    /// The unused parameter lets this method serve as the video's loop-point callback.
    /// </summary>
    private void VideoComplete(IVideoPlayerWrapper vp = null)
    {
        DisposeVideoPlayer();
        _menuBg.SetActive(value: true);
        _canSkipIntro = false;
    }

    public void RaiseUpMenuPanel()
    {
        ScreenDimmingManager.Instance.AllowSleep();
        _menuOptions.AutoLayout(true);
        StartCoroutine(RaiseUpMenuPanelRoutine());
    }

    private IEnumerator RaiseUpMenuPanelRoutine()
    {
        _updatedOptionsMenuLabel.gameObject.SetActive(false);
        // The panel slides from y -130 to 0 over 0.5 s along the curve. Input opens once elapsed
        // passes 0.25 s, but menu options are enabled only after the loop ends.
        float total = 0.5f;
        float elapsed = 0f;
        Vector2 start = new Vector2(0f, -130f);
        Vector2 end = new Vector2(0f, 0f);
        _menuPanel.anchoredPosition = start;
        _menuPanel.gameObject.SetActive(value: true);
        while (elapsed <= total)
        {
            elapsed += Time.deltaTime;
            if (elapsed > total / 2f)
            {
                _canTakeInput = true;
            }

            _menuPanel.anchoredPosition = _menuPanelCurve.Lerp(start, end, elapsed / total);
            yield return null;
        }

        _canTakeInput = true;
        _menuOptions.enabled = true;
        CheckShowWhatsNew();
    }

    private void LowerMenuPanel()
    {
        StartCoroutine(LowerMenuPanelRoutine());
    }

    private IEnumerator LowerMenuPanelRoutine(float total = 0.5f)
    {
        _menuOptions.enabled = false;
        // Counting elapsed down makes t run from 1 to 0, so the panel moves from the raised
        // position (0) back toward -130.
        float elapsed = total;
        Vector2 start = new Vector2(0f, -130f);
        Vector2 end = new Vector2(0f, 0f);
        _menuPanel.anchoredPosition = start;
        _menuPanel.gameObject.SetActive(value: true);
        while (elapsed >= 0f)
        {
            elapsed -= Time.deltaTime;
            _menuPanel.anchoredPosition = _menuPanelCurve.Lerp(start, end, elapsed / total);
            yield return null;
        }
    }

    public void OpenLoadout()
    {
        if (!_canTakeInput)
        {
            return;
        }

        // A loadout that is already open ignores repeat presses.
        if (!_loadoutMenu.gameObject.activeSelf)
        {
            StartCoroutine(ShowGameLoadout());
        }
    }

    public void StartGame()  
    {
        StartCoroutine(StartGameRoutine());
    }

    public void BackFromLoadoutMenu()
    {
        RaiseUpMenuPanel();
        SaveDataManager.Instance.Save();
    }

    private IEnumerator ShowGameLoadout()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        _loadoutMenu.ShowLoadout();
        // Waits for the lowering animation to finish. The panel routine already disabled the
        // options when it started.
        yield return StartCoroutine(LowerMenuPanelRoutine());
        _menuOptions.enabled = false;
    }

    private IEnumerator StartGameRoutine()  
    {
        _loadoutMenu.gameObject.SetActive(false);
        Singleton<TitleScreenMusic>.Instance.FadeOutMusic();
        _menuOptions.enabled = false;

        // With no game manager present, the game scene is loaded. Otherwise the existing manager
        // connects and plays, and this menu deactivates, which disposes its video through
        // OnDisable.
        if(PunCallbackSingleton<LocalPlayWebGameManager>.Instance == null) {
            SceneManager.LoadScene("LocalPlayWebGame");
        } else {
            AudioManager.Instance.CleanupAudioSources();
            PunCallbackSingleton<LocalPlayWebGameManager>.Instance.ConnectToServerAndPlayGame(true);

            gameObject.SetActive(false);
        }  
        SaveDataManager.Instance.Save();
        yield break;
    }

    public void OpenDiscord()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        Application.OpenURL(WtdConstants.DISCORD_LINK);
    }

    /// <summary>
    /// Returns true only when input was allowed. It clears input so that a second press before the
    /// panel returns is ignored.
    /// </summary>
    private bool OpeningMenuPanel()
    {
        if (!_canTakeInput)
        {
            return false;
        }

        _canTakeInput = false;
        _menuBg.SetActive(value: false);
        LowerMenuPanel();
        return true;
    }

    public void OpenOptionsPanel()
    {
        if (OpeningMenuPanel())
        {
            FilmGrainAnimation.Instance.PrepareVideoPlayer();
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
            // The chain runs in this order: the transition opens, OptionsTransitionComplete opens
            // the options menu, closing it runs CloseOptionsMenuTransition, and
            // SettingsPanelClosed then restores the background and raises the panel.
            Singleton<GameSettingsPanelTransition>.Instance.Open(OptionsTransitionComplete);
        }
    }

    private void OptionsTransitionComplete()
    {
        FilmGrainAnimation.Instance.Show();
        _optionsMenu.Open(CloseOptionsMenuTransition, true, false);
    }

    private void CloseOptionsMenuTransition()
    {
        Singleton<GameSettingsPanelTransition>.Instance.Close(SettingsPanelClosed);
    }

    public void SettingsPanelClosed()
    {
        _menuBg.SetActive(value: true);
        RaiseUpMenuPanel();
    }

    public void OpenAchievementsPanel()
    {
    }

    public void Quit()
    {
        Application.Quit();
    }

    private void CheckShowWhatsNew()
    {
        if (_hasCheckedWhatsNew)
        {
            return;
        }

        // Returns whether the alert is showing. If it is, input stays locked until the alert calls
        // WhatsNewAlertClosed; if not, that same unlock path runs immediately.
        var showing = Singleton<WhatsNewUi>.Instance.CheckDisplayWhatsNew(WhatsNewAlertClosed);
        _hasCheckedWhatsNew =  true;
        if (!showing)
        {
            WhatsNewAlertClosed();
        }
        else
        {
            _menuOptions.enabled = false;
            _canTakeInput = false;
        }
    }

    private void WhatsNewAlertClosed()
    {
        // Runs whether or not the alert was actually shown.
        Singleton<WhatsNewUi>.Instance.Destroy();
        _menuOptions.enabled = true;
        _canTakeInput = true;
    }
}
