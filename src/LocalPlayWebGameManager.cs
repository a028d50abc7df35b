/*
 * Runs the host side of a networked party game: players in a Photon room type dubs for a video
 * clip and vote on them, and Twitch chat can optionally pick the next clip and cast votes. Control
 * moves in a chain. Awake or ConnectToServerAndPlayGame sets up the UI and connects. StartGame
 * copies the roster into GameDataHelper. StartNextRound then runs the coroutines PlayVideoToDub,
 * ServerWaitForDubs, DubPlaybackComplete (the playback callback), ServerWaitForVotes and
 * ShowRoundScores, and repeats until the last round leads to PlayTheEnd and ShowCredits.
 * UpdateState mirrors each phase into the room's "game_state" property, RaiseEvent tells other
 * clients, and OnEvent takes client submissions only when _state matches. The countdown fields are
 * shared between the wait loops and OnEvent, and the two disconnect flags must be set before
 * PhotonNetwork.Disconnect so OnDisconnected can route the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TwitchChatConnect.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class LocalPlayWebGameManager : PunCallbackSingleton<LocalPlayWebGameManager>, IOnEventCallback, ICanPauseChecker
{
    /// <summary>
    /// Moderator players who joined but have not yet sent a valid password. AutoModeratorLoginKick
    /// adds them, HandleModerationEvent removes them on success, and anyone still listed after the
    /// timeout gets a LoginFail moderation event.
    /// </summary>
    private List<Player> _waitingModerationLogin = new List<Player>();

    /// <summary>
    /// Seconds used for fades between round results, round cards, the Twitch vote panel and the
    /// credits.
    /// </summary>
    private const float ROUND_RESULTS_FADE_TIME = 0.3f;
    /// <summary>
    /// Targets every other client in the room except this host; RaiseEvent falls back to these
    /// options when none are passed.
    /// </summary>
    public static RaiseEventOptions DEFAULT_EVENT_OPTIONS = new RaiseEventOptions(){
        Receivers = ReceiverGroup.Others
    };

    /// <summary>
    /// Codes travel as a byte (see the casts in RaiseEvent), so every value must stay within 0-255.
    /// The first block is numbered implicitly from 0 (PlayingVideoToDub 0 up to QuitGame 23), so
    /// inserting a member mid-list renumbers every later code that clients match by number.
    /// </summary>
    public enum LocalPlayEventType : int
    {
        PlayingVideoToDub,
        EnterDubTime,
        DubSubmitted,
        PlayingBackDubs,
        VoteTime,
        VoteSubmitted,
        ShowingRoundScores,
        DisconnectGameOver,
        PlayerNameChange,
        GameOverWinner,
        AudienceNotEnabledKickUser,
        ClientTriggeredStartGame,
        ClientCancelledStartGame,
        ReadyForNextGameEvent,
        ClientTriggeredNewRoom,
        AlreadyJoinedFromBrowserKickPlayer,
        AudienceFullKickUser,
        PlayingInstructions,
        SkipIntro,
        ServerTriggeredStartGame,
        ServerCancelledStartGame,
        DisplayingIndividualRoundScore,
        NextRound,
        QuitGame,
        
        // 100+ client only event types
        KickPlayerFromGame = 100,
        /// <summary>
        /// Implicitly 101, following KickPlayerFromGame at 100; the next two members are 102 and
        /// 103.
        /// </summary>
        AudienceDidNotVoteKickFromGame,
        KickPlayerInvalidTwitchLogin,
        KickAudienceTwitchIntegrationEnabled,

        // 150+ moderation events
        ModerationEvent = 151,
    }
    
    /// <summary>
    /// Inactive is -2, so Connecting is -1, WaitingForPlayersToJoin 0, PlayingVideoToDub 1 and so
    /// on up to Quitting at 9. Only the states passed to UpdateState reach the room property as a
    /// byte; Inactive and Connecting are assigned to _state directly.
    /// </summary>
    public enum GameState
    {
        Inactive = -2,
        Connecting,
        WaitingForPlayersToJoin,
        PlayingVideoToDub,
        UserSubmittingDubs,
        PlayingBackSubmittedDubs,
        VotingOnDubs,
        DisplayingVotingResults,
        WaitingForNextGame,
        PlayingIntro,
        NextRound,
        Quitting,
    }

    /// <summary>
    /// Canvases and roots assigned in the inspector; InitPrefabs parents runtime UI under _gameUi,
    /// _postProcessingUi and _overlayCanvas.
    /// </summary>
    [SerializeField] private GameObject _mainUi = null;
    [SerializeField] private Canvas _gameUi = null;
    [SerializeField] private GameObject _postProcessingUi = null;
    [SerializeField] private Canvas _overlayCanvas = null;

    [SerializeField] private GameIntro _gameIntro = null;
    [SerializeField] private RoundCards _roundCards = null;
    [SerializeField] private LocalPlayVideoToDub _playVideoToDub = null;
    [SerializeField] private LocalPlayDubPlayback _submittedDubPlaybackUi = null;
    [SerializeField] private TheEndVideo _theEndVideo = null;
    [SerializeField] private LocalPlayWebNextGameUi _nextGameUi = null;
    [SerializeField] private SkipUi _skipUi = null;
    /// <summary>
    /// Filled from the scene's PrefabHolder in InitPrefabs rather than by the inspector, so they
    /// are null until SetupInitDisplay has run.
    /// </summary>
    private LocalPlayWebPauseGame _pauseGame;
    private RoundResultsUi _roundResultsUi;
    private TheaterTransitionAnimator _theaterTransitionAnimator;
    private LocalPlayWebWaitForPlayersToJoinProjectorUi _waitingToJoinUi;
    private CreditsUi _creditsUi;
    private TwitchVoteUi _twitchVoteUi;

    /// <summary>
    /// Current phase. Update, OnEvent, OnTwitchChatVote, KickPlayer and the room callbacks all
    /// branch on it.
    /// </summary>
    private GameState _state = GameState.Inactive;
    private VideoClipFinder _videoClipFinder;
    /// <summary>
    /// Clip chosen for the current round; it feeds the video player, SRTParser and dub playback.
    /// </summary>
    private string _currentClip;

    /// <summary>
    /// Read by OnDisconnected, and checked before _intentionalDisconnect, to decide whether to
    /// reconnect into a fresh room.
    /// </summary>
    private bool _createNewRoomOnDisconnect;
    /// <summary>
    /// Reset to null at the start of each round's video and passed to DubSubmitted for every dub;
    /// SetCurrentRoundDubGender sets it.
    /// </summary>
    private Crosstales.RTVoice.Model.Enum.Gender? _currentRoundDubGender;
    /// <summary>
    /// Used only when a moderator is present: OnEvent drops dub submissions once this is false,
    /// which happens when the moderation countdown begins.
    /// </summary>
    private bool _canSubmitRiffForModeration = true;
    
    /// <summary>
    /// Seconds left in the active dub or vote timer. OnEvent reads it for the last-second
    /// achievement, so it must be kept current each frame.
    /// </summary>
    private float _waitingForPlayerCountdown;
    /// <summary>
    /// Full length of the current timer cycle; OnEvent subtracts the remaining time from it to get
    /// elapsed seconds.
    /// </summary>
    private float _waitingForPlayerTimeAllotted;
    private bool _intentionalDisconnect;
    /// <summary>
    /// Set once a full dub timer ran out with the helper still waiting on everyone. It stops the
    /// quick-response achievement, because elapsed time is measured from the restarted timer.
    /// </summary>
    private bool _noDubSubmissionsFirstLoop;

    private GameDataHelper _gameDataHelper;

    /// <summary>
    /// The singleton instance is set first. SetupInitDisplay runs before the calls that follow
    /// because it creates _pauseGame and _waitingToJoinUi through InitPrefabs. Without a menu in
    /// the scene, the game connects immediately.
    /// </summary>
    private void Awake()
    {
        instance = this;
        SetupInitDisplay();
        _pauseGame.SetPauseChecker(this);
        ResetClipFinder();

        _waitingToJoinUi.SetStartGameCallback(StartGame);
        _submittedDubPlaybackUi.SetPlaybackCompleteCallback(DubPlaybackComplete);
        TheaterVideoOverlay.Instance.Hide();
        _submittedDubPlaybackUi.SetupStaticSource(_playVideoToDub.GetStaticAudioSource());
        
        if (LocalPlayWebMenu.Instance == null)
        {
            ConnectToServerAndPlayGame();
        }
    }

    /// <summary>
    /// Replaces the finder, so any clip usage recorded through SetClipRecentlyUsed is discarded.
    /// </summary>
    public void ResetClipFinder()
    {
        _videoClipFinder = new VideoClipFinder();
    }

    public VideoClipFinder GetVideoClipFinder()
    {
        return _videoClipFinder;
    }

    /// <summary>
    /// Resets all per-session fields before connecting. _gameDataHelper is created before
    /// SetupInitDisplay, and enabled is set back to true because Update disables the component
    /// while Inactive.
    /// </summary>
    public void ConnectToServerAndPlayGame(bool cameFromTitleScreen = true)
    {
        ResetClipFinder();
        ScreenDimmingManager.Instance.PreventSleep();

        _intentionalDisconnect = false;
        _currentRoundDubGender = null;
        _createNewRoomOnDisconnect = false;
        _currentClip = null;
        _gameDataHelper = new GameDataHelper();
        SetupInitDisplay();
        _state = GameState.Connecting;
        enabled = true;
        _mainUi.SetActive(true);
        _waitingToJoinUi.ConnectToServerAndWaitForPlayers(cameFromTitleScreen);
        SetupGameIntroVideoPlayer();

        // Start preparing video
        _roundCards.PrepareRoundVideo(1);
        
        TwitchManager.Instance.ConnectToChannel();
    }

    public void SetupGameIntroVideoPlayer()
    {
        _gameIntro.SetupVideoPlayer();
    }

    private bool _hasInitPrefabs;
    /// <summary>
    /// Builds the runtime UI from PrefabHolder. SetParent with worldPositionStays false keeps each
    /// prefab's local layout relative to its new canvas.
    /// </summary>
    private void InitPrefabs()
    {
        if (_hasInitPrefabs)
        {
            return;
        }

        PrefabHolder prefabHolder = FindObjectOfType<PrefabHolder>();
        
        // Team web player GUI
        _waitingToJoinUi = prefabHolder.GetWaitingForPlayersUi();
        _waitingToJoinUi.transform.SetParent(_gameUi.transform, false);
        
        // Animators
        _theaterTransitionAnimator = prefabHolder.GetTheaterTransitionAnimator();
        _theaterTransitionAnimator.transform.SetParent(_gameUi.transform, false);

        // Credits
        // Parented to the post processing area so it will fade in.
        _creditsUi = prefabHolder.GetCreditsUi();
        _creditsUi.transform.SetParent(_postProcessingUi.transform, false);
        // Makes the credits the last sibling, so they draw above round results in the same
        // post-processing parent.
        _creditsUi.transform.SetAsLastSibling();

        // Round results
        _roundResultsUi = prefabHolder.GetRoundResultsUi();
        _roundResultsUi.transform.SetParent(_postProcessingUi.transform, false);

        // Pause Screen
        _pauseGame = prefabHolder.GetPauseGame();
        _pauseGame.transform.SetParent(_overlayCanvas.transform, false);
        
        // Game intro
        _gameIntro.SetupCallBack(FadeOffCreditsNewGameSamePlayers);
        
        // Twitch clip selection UI
        _twitchVoteUi = prefabHolder.GetTwitchVoteUi();
        _twitchVoteUi.transform.SetParent(_gameUi.transform, false);
        _twitchVoteUi.Hide();

        TwoSecondCountdownAnimation twoSecondCountdownAnimation = prefabHolder.GetTwoSecondCountdown();
        twoSecondCountdownAnimation.transform.SetParent(_gameUi.transform, false);
        twoSecondCountdownAnimation.Hide();
    }

    /// <summary>
    /// With isSamePlayers true, the header stays visible and the credits stay active, so a replay
    /// starts over the end-of-game screen until the intro callback fades them.
    /// </summary>
    private void SetupInitDisplay(bool isSamePlayers = false)
    {
        InitPrefabs();
        // Pause
        _pauseGame.Reset();
        
        // Video Playback Subtitles
        VideoPlaybackSubtitles.Instance.SetText("", false);
        
        // HUD Room info
        if (!isSamePlayers)
        {
            HeaderRoomInfo.Instance.Hide();
        }
        else
        {
            HeaderRoomInfo.Instance.Show();
        }
        // Passing null clears any countdown or status text left from a previous game.
        HeaderRoomInfo.Instance.SetInfoText(null);
        
        // Set the gameobjects to their initial state
        _mainUi.SetActive(true);
        _playVideoToDub.gameObject.SetActive(false);
        _submittedDubPlaybackUi.gameObject.SetActive(false);
        _nextGameUi.gameObject.SetActive(false);
        if (!isSamePlayers)
        {
            _creditsUi.gameObject.SetActive(false);
        }
        _theEndVideo.Hide();
        _theaterTransitionAnimator.gameObject.SetActive(false);
    }

    private void FadeOffCreditsNewGameSamePlayers()
    {
        StartCoroutine(FadeOffCreditsNewGameSamePlayersRoutine());
    }

    /// <summary>
    /// Fades every graphic under the credits over 0.1 seconds, then deactivates the object so it no
    /// longer renders.
    /// </summary>
    private IEnumerator FadeOffCreditsNewGameSamePlayersRoutine()
    {
        yield return StartCoroutine(Utils.FadeAllGraphics(_creditsUi.gameObject, .1f));
        _creditsUi.gameObject.SetActive(false);
    }

    /// <summary>
    /// Inactive turns the component off, so Update stops until ConnectToServerAndPlayGame
    /// re-enables it. Other states not listed leave the waiting UI as it is.
    /// </summary>
    private void Update()
    {
        switch (_state)
        {
            case GameState.Inactive:
                enabled = false;
                _mainUi.SetActive(false);
                break;
            case GameState.Connecting:
            case GameState.WaitingForPlayersToJoin:
                _waitingToJoinUi.SetActive(true);
                break;
            case GameState.PlayingVideoToDub:
                _waitingToJoinUi.SetActive(false);
                break;
        }
    }

    #region Players Joining

    public void ConnectedToRoom()
    {
        UpdateState(GameState.WaitingForPlayersToJoin);
    }

    /// <summary>
    /// Updates state both locally and on the game server
    /// </summary>
    private void UpdateState(GameState state)
    {
        SetRoomProperty("game_state", (byte)state);
        
        _state = state;
    }

    /// <summary>
    /// Copies players, audience and their audio clips from the waiting UI into the helper, then
    /// publishes the player ids and allowed vote count. The existing game-manager id is re-sent
    /// only when the room already has one, and then round 1 starts.
    /// </summary>
    public void StartGame()
    {
        HeaderRoomInfo.Instance.Show();
        _gameDataHelper.SetPlayers(
            _waitingToJoinUi.GetPlayers(), 
            _waitingToJoinUi.GetAudience(), 
            _waitingToJoinUi.GetPlayerAudioClipMap());
        
        string gameManager = PhotonNetwork.CurrentRoom.GetLocalPlayGameManager();
        Dictionary<string, object> properties = new Dictionary<string, object>
        {
            {"player_ids", _gameDataHelper.GetPlayerUserIds().ToArray()},
            {"allowed_vote_count", _gameDataHelper.GetAllowedVoteCount()}
        };
        if (gameManager != null)
        {
            properties[GAME_MANAGER_ROOM_PROP] = gameManager;
        }
        SetRoomProperties(properties);

        _waitingToJoinUi.SetActive(false);
        StartNextRound();
    }

    #endregion

    #region Round Start

    /// <summary>
    /// Checks for game completion before playing, so the final call after the last round goes
    /// straight to credits.
    /// </summary>
    private void StartNextRound()
    {
        if (_gameDataHelper.NextRoundIsGameComplete())
        {
            // Game over
            StartCoroutine(ShowCredits(ROUND_RESULTS_FADE_TIME));
            return;
        }
        
        // Hide waiting display
        _waitingToJoinUi.SetActive(false);

        // Play the round
        StartCoroutine(PlayVideoToDub());
    }

    /// <summary>
    /// The round number goes out as a string in the event but as the helper's raw value in the room
    /// property.
    /// </summary>
    public void SetNextRoundState()
    {
        UpdateState(GameState.NextRound);
        Dictionary<string, string> eventContent = new Dictionary<string, string>
        {
            {"roundNumber", ""+_gameDataHelper.GetRoundCount()}
        };
        RaiseEvent(LocalPlayEventType.NextRound, eventContent);
        SetRoomProperty("current_round", _gameDataHelper.GetRoundCount());
    }

    /// <summary>
    /// On the first round with new players, the intro plays and the loop waits on
    /// CanStartFirstRound; the skip UI can cut it short. Same players get ShowIntro(false) with no
    /// wait. Later rounds instead announce NextRound.
    /// </summary>
    private IEnumerator PlayVideoToDub()
    {
        if (_gameDataHelper.IsFirstRound())
        {
            if (_gameDataHelper.IsSamePlayers())
            {
                _gameIntro.ShowIntro(false);
            }
            else
            {
                UpdateState(GameState.PlayingIntro);
                RaiseEvent(LocalPlayEventType.PlayingInstructions);

                _skipUi.SetOnSkipComplete(_gameIntro.SkipIntro);
                _gameIntro.ShowIntro();

                while (!_gameIntro.CanStartFirstRound())
                {
                    yield return null;
                }

                _skipUi.SetOnSkipComplete(null);
            }
        }
        else
        {
            SetNextRoundState();
        }
        
        // The clip is chosen before any waiting, so it is fixed for the whole round.
        _currentClip = _videoClipFinder.GetClip();

        JoinGameMusic.Instance.Stop();
        _gameIntro.Hide();

        TheaterVideoOverlay.Instance.Show();
        // The first round has no results screen to fade, so it waits 0.5 seconds; later rounds
        // wait 0.3 + 0.5 = 0.8 seconds.
        float roundCardFadeTime = _gameDataHelper.IsFirstRound() ? 0f : ROUND_RESULTS_FADE_TIME;
        _roundCards.PlayVideo(roundCardFadeTime);
        yield return Yielders.Get(roundCardFadeTime+0.5f);
        LocalPlayWebPlayerList.Instance.Clear();

        // Play audio clip
        AudioClip nextRoundAudioClip = AudioManager.Instance.GetNextRoundAudioClip(_gameDataHelper.GetRoundCount());
        yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(nextRoundAudioClip));

        // Stops the round music if still playing.
        ResultsMusic.Instance.Stop(0.75f);
        yield return Yielders.Get(1f);
        ResultsMusic.Instance.ForceStop();
        TwitchManager.Instance.CheckAndReconnect();

        UpdateState(GameState.PlayingVideoToDub);
        RaiseEvent(LocalPlayEventType.PlayingVideoToDub);

        LocalPlayWebPlayerList.Instance.Clear();

        _currentRoundDubGender = null;
        // Records the clip in the shared finder before it plays.
        _videoClipFinder.SetClipRecentlyUsed(_currentClip);
        _playVideoToDub.PlayVideo(_currentClip);
        // Round cards are hidden only once the clip shows its first frame, so the screen never
        // goes blank between them.
        while (!_playVideoToDub.HasPlayedFirstFrame())
        {
            yield return null;
        }
        _roundCards.Hide();
        
        // Wait for countdown to finish
        while (!_playVideoToDub.IsVideoComplete())
        {
            yield return null;
        }

        // The script goes both into a room property, which Photon keeps on the room, and into the
        // EnterDubTime event for clients listening now.
        string scriptHtml = new SRTParser(_currentClip).GetScriptHtml();
        SetRoomProperty("script", scriptHtml);
        Dictionary<string, object> eventContent = new Dictionary<string, object>
        {
            {"script", scriptHtml}
        };
        RaiseEvent(LocalPlayEventType.EnterDubTime, eventContent);

        UpdateState(GameState.UserSubmittingDubs);
        _playVideoToDub.gameObject.SetActive(false);

        // Dub collection runs as its own coroutine, and this one ends.
        StartCoroutine(ServerWaitForDubs());
    }

    public void SetCurrentRoundDubGender(Crosstales.RTVoice.Model.Enum.Gender? gender)
    {
        _currentRoundDubGender = gender;
    }

    /// <summary>
    /// Collects dubs under a timer, then an optional moderation window, then plays back approved
    /// dubs. Twitch chat may vote on the next clip during the same window.
    /// </summary>
    IEnumerator ServerWaitForDubs()
    {
        HeaderRoomInfo.Instance.SetInfoText(null);
        _canSubmitRiffForModeration = true;

        _gameDataHelper.InitWaitingForDubs();
        
        TwitchManager.Instance.CheckAndReconnect();
        LocalPlayWebPlayerList.Instance.Clear();

        bool useTwitchClipSelection = false;
        string theaterText = null;
        // When the helper allows it, chat votes on the next clip alongside dub entry, and the
        // countdown moves to the Twitch panel.
        if (_gameDataHelper.CanTwitchSelectNextClip())
        {
            useTwitchClipSelection = true;
            // twitch select notice
            List<string> nextClips = _gameDataHelper.GetTwitchVoteVideoClips();
            _twitchVoteUi.SetupClipSelectionDisplay(nextClips);
            _twitchVoteUi.Show(ROUND_RESULTS_FADE_TIME, 0.75f);
            theaterText = "Pick the next clip by entering " + _gameDataHelper.GetTwitchVoteNumbersDisplay() +" in the chat.";
            TwitchManager.Instance.SendMessage(theaterText);
        }
        _twitchVoteUi.UpdateCountdown("");
        _theaterTransitionAnimator.UpdateCountdown("");

        // Play audio clip
        StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetEnterDubClip()));

        // Publishes the helper's current voting dubs to the room before the wait begins.
        StoreCurrentRoundDubs();

        WaitMusic.Instance.Play();
        
        _theaterTransitionAnimator.StartTransition("EnterDub", _gameDataHelper.GetPlayers(), theaterText);

        // Keeps countdown sounds to one per whole second. At 9.7 seconds the ceiling is 10 and a
        // tick plays; at 9.4 it is still 10 and is skipped; at 8.99 it becomes 9 and plays.
        int lastTickCeiling = -1;
        int startTimerSoundEffectsCountdown = 10;
        _noDubSubmissionsFirstLoop = false;

        // Each time a full enterDubTime cycle expires while IsWaitingForAllPlayers still holds,
        // the timer restarts at full length and the no-dub clip plays. This can repeat any number
        // of times.
        while (_gameDataHelper.IsWaitingForAllPlayers())
        {
            _waitingForPlayerCountdown = SaveDataManager.Instance.GetGameSettings().enterDubTime;
            _waitingForPlayerTimeAllotted = _waitingForPlayerCountdown;
            bool playedTimeRunningOut = false;
            
            // The loop runs until the countdown passes -1, not 0, so the display holds at 0 for
            // about one second before closing.
            while (_waitingForPlayerCountdown > -1 && _gameDataHelper.IsWaitingForAPlayer())
            {
                // count down until all players submit
                _waitingForPlayerCountdown -= Time.deltaTime;

                int ceilVal = Mathf.CeilToInt(_waitingForPlayerCountdown);
                if (ceilVal < 0)
                {
                    ceilVal = 0;
                }
                
                if (ceilVal <= startTimerSoundEffectsCountdown && ceilVal >= 0 && lastTickCeiling != ceilVal)
                {
                    lastTickCeiling = ceilVal;
                    AudioManager.Instance.PlayCountdownSfx(lastTickCeiling);
                }
                
                if (useTwitchClipSelection)
                {
                    _twitchVoteUi.UpdateCountdown("" + ceilVal);
                }
                else
                {
                    _theaterTransitionAnimator.UpdateCountdown(""+ceilVal);
                }
                _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds());

                // The time-running-out voice-over plays once per timer cycle, as soon as fewer
                // than 10 seconds remain.
                if (!playedTimeRunningOut && _waitingForPlayerCountdown < startTimerSoundEffectsCountdown)
                {
                    // play the voice over clip to notify time is running out
                    AudioManager.Instance.PlayVoiceOver(AudioManager.Instance.GetTimeRunningOutDubClip());
                    playedTimeRunningOut = true;
                }
                yield return null;
            }

            // Play audio clip
            if (_gameDataHelper.IsWaitingForAllPlayers())
            {
                StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetNoDubEnteredClip()));
                _noDubSubmissionsFirstLoop = true;
            }
        }
        
        // Any submissions still awaiting moderation trigger an InputTimeExpired moderation event.
        if (_gameDataHelper.WaitingForModeration())
        {
            _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds());
            new ModerationEvent(ModerationEventType.InputTimeExpired, null).RaiseEvent();
        }

        // From here OnEvent rejects moderated dubs. Moderators get SUBMISSION_MODERATION_COUNTDOWN
        // seconds, ending early once nothing is waiting, or at -0.5 seconds.
        _canSubmitRiffForModeration = false;
        _waitingForPlayerCountdown = WtdConstants.SUBMISSION_MODERATION_COUNTDOWN;
        while (_gameDataHelper.WaitingForModeration() && _waitingForPlayerCountdown > -0.5f)
        {
            _waitingForPlayerCountdown -= Time.deltaTime;

            int ceilVal = Mathf.CeilToInt(_waitingForPlayerCountdown);
            if (ceilVal < 0)
            {
                ceilVal = 0;
            }
            
            _theaterTransitionAnimator.UpdateCountdown(""+ceilVal);
            _twitchVoteUi.UpdateCountdown(""+ceilVal);
            _theaterTransitionAnimator.ShowWaitingForModeratorText();
        
            yield return null;
        }

        if (useTwitchClipSelection)
        {
            TwitchManager.Instance.SendMessage("Voting for the next clip is now closed for this round.");
            // Closes chat voting for the next clip before the panel fades.
            _gameDataHelper.TwitchChatNextClipVotingComplete();
            _twitchVoteUi.FadeAway(ROUND_RESULTS_FADE_TIME);
        }
        _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds());
        _theaterTransitionAnimator.FadeCountdown();
        
        yield return Yielders.Get(1.0f);
        LocalPlayWebPlayerList.Instance.Clear();
        // The transition only ends once the game is unpaused.
        while (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            yield return null;
        }
        _theaterTransitionAnimator.EndTransition();
        while (!_theaterTransitionAnimator.IsAnimationComplete())
        {
            yield return null;
        }
        
        WaitMusic.Instance.Stop();
        RaiseEvent(LocalPlayEventType.PlayingBackDubs);
        
        UpdateState(GameState.PlayingBackSubmittedDubs);

        List<SubmittedDub> dubs = _gameDataHelper.GetApprovedDeduplicatedCurrentRoundDubs();

        // The next video is prepared here when scoring is skipped or there are no dubs. When
        // scoring runs, ShowRoundScores also prepares it after voting.
        if (_gameDataHelper.SkipScoreAndVoting() || dubs.Count == 0)
        {
            PrepareNextRoundVideo();
        }

        // If no content to display (ie) everyone got censored,
        // just display a blank message and immediately go to scores.
        if (dubs.Count == 0)
        {
            // Called directly, because no playback will fire the completion callback registered in
            // Awake.
            DubPlaybackComplete();
        }
        else
        {
            _submittedDubPlaybackUi.PlayDubs(_currentClip, dubs);
            TwitchManager.Instance.CheckAndReconnect();
        }
    }

    /// <summary>
    /// JSON shape of DubSubmitted payloads, read by JsonUtility; field names must match the keys
    /// clients send.
    /// </summary>
    [Serializable]
    public class LocalPlayDubSubmission
    {
        public string id;
        public string dub;
        public string playerID;
        public string languageCode;
    }

    /// <summary>
    /// JSON shape of VoteSubmitted payloads; votingPlayerID is checked against the Photon sender in
    /// OnEvent.
    /// </summary>
    [SerializeField]
    private class LocalPlayDubVote
    {
        public string dubID;
        public string votingPlayerID;
    }
    
    /// <summary>
    /// Reached from the playback callback or directly when there are no dubs. InitWaitingForVotes
    /// runs before branching, even when scoring is skipped.
    /// </summary>
    public void DubPlaybackComplete()
    {
        HeaderRoomInfo.Instance.SetInfoText(null);

        Dictionary<string, Dictionary<string, object>> eventContent = _gameDataHelper.InitWaitingForVotes();
        _submittedDubPlaybackUi.gameObject.SetActive(false);

        // With scoring skipped, the last round goes to the end video and any other round starts
        // the next one under results music.
        if (_gameDataHelper.SkipScoreAndVoting())
        {
            if (_gameDataHelper.IsLastRound())
            {
                StartCoroutine(PlayTheEnd(ROUND_RESULTS_FADE_TIME));
            }
            else
            {
                ResultsMusic.Instance.Play();
                StartNextRound();
            }
        }
        else if (eventContent == null)
        {
            DisplayVotingResults();
        }
        else
        {
            RaiseEvent(LocalPlayEventType.VoteTime, eventContent);

            // Republishes the dubs after InitWaitingForVotes has run.
            StoreCurrentRoundDubs();
            TwitchManager.Instance.CheckAndReconnect();
            UpdateState(GameState.VotingOnDubs);
            
            StartCoroutine(ServerWaitForVotes());
        }
    }
    
    /// <summary>
    /// Wraps a single key and value and sends it through SetRoomProperties.
    /// </summary>
    public void SetRoomProperty(string name, object value)
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties.Add(name, value);
        SetRoomProperties(properties);
    }
    
    /// <summary>
    /// Copies into Photon's Hashtable, the type SetCustomProperties accepts; needs a current room.
    /// </summary>
    private void SetRoomProperties(Dictionary<string, object> properties)
    {
        ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable();
        foreach (string key in properties.Keys)
        {
            hashtable.Add(key, properties[key]);
        }
        
        PhotonNetwork.CurrentRoom.SetCustomProperties(hashtable);
    }

    private void StoreCurrentRoundDubs()
    {
        SetRoomProperty("current_round_dubs", _gameDataHelper.GetVotingDubs());
    }

    /// <summary>
    /// Times player votes and optional chat votes, then shows results. With Twitch integration the
    /// loop ignores IsWaitingForAPlayer and always runs the full voteTime, since chat votes can
    /// arrive at any time.
    /// </summary>
    IEnumerator ServerWaitForVotes()
    {
        HeaderRoomInfo.Instance.SetInfoText(null);

        WaitMusic.Instance.Play();
        LocalPlayWebPlayerList.Instance.Clear();

        // This checks the Twitch setup flag from settings, not the helper's clip-selection rule
        // used for dubs.
        bool useTwitchVoteSelection = SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup();
        string theaterText = null;

        if (useTwitchVoteSelection)
        {
            List<SubmittedDub> selectionDubs = _gameDataHelper.GetApprovedDeduplicatedCurrentRoundDubs();

            _twitchVoteUi.Setup(selectionDubs);
            _twitchVoteUi.Show(ROUND_RESULTS_FADE_TIME, 0.75f);

            string voteDisplay = _gameDataHelper.GetTwitchSelectionNumberDisplay(selectionDubs.Count);
            theaterText = "Vote by entering "+voteDisplay +" in the chat.";
            TwitchManager.Instance.SendMessage("It's voting time! Vote for your favorite dub by entering "+voteDisplay+" in the chat.");
        }
        
        StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(AudioManager.Instance.GetVoteTimeClip()));
        
        // setup ui and text
        _theaterTransitionAnimator.StartTransition("Vote", _gameDataHelper.GetPlayers(), theaterText);
        _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), false, !useTwitchVoteSelection);
        _theaterTransitionAnimator.UpdateCountdown("");
        _twitchVoteUi.UpdateCountdown("");
        int lastTickCeiling = -1;

        List<string> audienceUserIds = null;
        _waitingForPlayerCountdown = SaveDataManager.Instance.GetGameSettings().voteTime;
        _waitingForPlayerTimeAllotted = _waitingForPlayerCountdown;
        bool playedTimeRunningOut = false;
        // Ticks and the voice-over start 5 seconds from the end here, against 10 seconds for dubs.
        int startTimerSoundEffectsCountdown = 5;
        while (_waitingForPlayerCountdown > -1 && (_gameDataHelper.IsWaitingForAPlayer() || useTwitchVoteSelection))
        {
            _waitingForPlayerCountdown -= Time.deltaTime;

            // Captures the audience once, when the countdown first reaches
            // MIN_VOTE_TIME_KICK_AUDIENCE. If every player votes before then, the snapshot stays
            // null when passed to CheckWaitingAudienceToKick.
            if (audienceUserIds == null && _waitingForPlayerCountdown <= WtdConstants.MIN_VOTE_TIME_KICK_AUDIENCE)
            {
                audienceUserIds = _gameDataHelper.GetAudienceUserIds();
            }

            int ceilVal = Mathf.CeilToInt(_waitingForPlayerCountdown);
            if (ceilVal < 0)
            {
                ceilVal = 0;
            }
            
            if (ceilVal <= startTimerSoundEffectsCountdown && ceilVal >= 0 && lastTickCeiling != ceilVal)
            {
                lastTickCeiling = ceilVal;
                AudioManager.Instance.PlayCountdownSfx(lastTickCeiling);
            }
            
            if (useTwitchVoteSelection)
            {
                _twitchVoteUi.UpdateCountdown(""+ceilVal);
            }
            else
            {
                _theaterTransitionAnimator.UpdateCountdown(""+ceilVal);
            }
            _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, !useTwitchVoteSelection);

            if (!playedTimeRunningOut && _waitingForPlayerCountdown < startTimerSoundEffectsCountdown)
            {
                // play the voice over clip to notify time is running out
                AudioManager.Instance.PlayVoiceOver(AudioManager.Instance.GetTimeRunningOutVoteClip());
                playedTimeRunningOut = true;
            }
            yield return null;
        }
        
        _theaterTransitionAnimator.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds());
        _theaterTransitionAnimator.FadeCountdown();
        if (useTwitchVoteSelection)
        {
            _twitchVoteUi.FadeAway(ROUND_RESULTS_FADE_TIME);
        }

        // The results video loads during the closing transition; passing IsLastRound lets it
        // prepare for the final-round case.
        _roundResultsUi.PrepareVideoPlayer(_gameDataHelper.IsLastRound());
        
        yield return Yielders.Get(1.0f);
        LocalPlayWebPlayerList.Instance.Clear();
        while (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            yield return null;
        }
        _theaterTransitionAnimator.EndTransition();
        while (!_theaterTransitionAnimator.IsAnimationComplete())
        {
            yield return null;
        }

        if (useTwitchVoteSelection)
        {
            TwitchManager.Instance.SendMessage("Voting is now closed for this round.");
        }
        else
        {
            // Audience members are checked for kicking only when voting is not done through Twitch
            // chat.
            _gameDataHelper.CheckWaitingAudienceToKick(audienceUserIds);
        }
        DisplayVotingResults();
    }

    /// <summary>
    /// Reached from ServerWaitForVotes, or from DubPlaybackComplete when no vote payload was
    /// produced.
    /// </summary>
    private void DisplayVotingResults()
    {
        UpdateState(GameState.DisplayingVotingResults);
        
        // compute scores
        StartCoroutine(ShowRoundScores());
    }

    #endregion

    #region Voting and Scores

    /// <summary>
    /// Scores are taken before the clients are told, then the next video loads while results
    /// display. The ShowingRoundScores event carries no payload.
    /// </summary>
    private IEnumerator ShowRoundScores()
    {
        // Stop the wait music
        WaitMusic.Instance.Stop();

        List<LeaderboardEntry> leaderboard = _gameDataHelper.GetRoundScores();
        
        PhotonNetwork.RaiseEvent((byte) LocalPlayEventType.ShowingRoundScores, null, DEFAULT_EVENT_OPTIONS,
            SendOptions.SendReliable);

        PrepareNextRoundVideo();
        
        yield return StartCoroutine(_roundResultsUi.DisplayResults(leaderboard, _gameDataHelper.GetRoundCount(), _gameDataHelper.IsLastRound()));

        // If it's not the last round, show the results until the next round starts
        if (!_gameDataHelper.IsLastRound())
        {
            StartNextRound();

            StartCoroutine(_roundResultsUi.FadeEverything(ROUND_RESULTS_FADE_TIME));
        }
        // Otherwise show the end of game video
        else
        {
            // On the last round, clearing results and starting the end video share one transition
            // time.
            float transitionTime = ROUND_RESULTS_FADE_TIME;
            StartCoroutine(_roundResultsUi.ClearResultsEndOfGame(transitionTime));
            StartCoroutine(PlayTheEnd(transitionTime));
        }
    }

    /// <summary>
    /// Round numbers go one ahead: after round 2, the round 3 card loads. On the last round, the
    /// end video loads instead.
    /// </summary>
    private void PrepareNextRoundVideo()
    {
        if (_gameDataHelper.IsLastRound())
        {
            _theEndVideo.PrepareVideo();
        }
        else
        {
            _roundCards.PrepareRoundVideo(_gameDataHelper.GetRoundCount()+1);
        }
    }

    #endregion

    #region End Game
    
    /// <summary>
    /// Waits for the end video, then frees its player before handing off to credits.
    /// </summary>
    private IEnumerator PlayTheEnd(float transitionTime = 0.3f)
    {
        _theEndVideo.PlayMovie(transitionTime);

        // Wait until the video is complete
        while (!_theEndVideo.IsVideoComplete())
        {
            yield return null;
        }

        _theEndVideo.Hide();
        _theEndVideo.DisposeVideoPlayer();

        yield return StartCoroutine(ShowCredits(transitionTime));
    }

    /// <summary>
    /// Scores appear in the credits unless scoring was skipped. After the voice-overs, the state
    /// becomes WaitingForNextGame, which blocks pausing, clients are told, and round 1's card is
    /// loaded for a possible replay.
    /// </summary>
    private IEnumerator ShowCredits(float fadeBgTime = 0.3f)
    {
        _creditsUi.DisplayCredits(_gameDataHelper.GetEndOfGameScores(), fadeBgTime, !_gameDataHelper.SkipScoreAndVoting());
        
        // Wait until all the voice overs play and the credits finish playing
        while (!_creditsUi.IsVoiceOverComplete())
        {
            yield return null;
        }

        UpdateState(GameState.WaitingForNextGame);
        PhotonNetwork.RaiseEvent((byte) LocalPlayEventType.ReadyForNextGameEvent, null, DEFAULT_EVENT_OPTIONS,
            SendOptions.SendReliable);

        _roundCards.PrepareRoundVideo(1);
        _nextGameUi.Raise(_creditsUi);
    }

    #endregion

    #region Players leaving or changing name

    /// <summary>
    /// Sends the player's internal id and new nickname to all other clients.
    /// </summary>
    public void PlayerNameChanged(Player player)
    {
        Dictionary<string, string> eventData = new Dictionary<string, string>();
        eventData["playerID"] = player.GetInternalPlayerID();
        eventData["name"] = player.NickName;
        PhotonNetwork.RaiseEvent((byte) LocalPlayEventType.PlayerNameChange, eventData,
            DEFAULT_EVENT_OPTIONS,
            SendOptions.SendReliable);
    }

    /// <summary>
    /// The flag is set before disconnecting so OnDisconnected routes to LoadMenu without logging an
    /// error. When not connected, LoadMenu is called directly.
    /// </summary>
    public void ReturnToMenu()
    {
        _intentionalDisconnect = true;
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
        }
        else
        {
            LoadMenu();
        }
    }

    #endregion

    #region Room Callbacks

    /// <summary>
    /// Reports user activity to the screen-dimming manager, then applies the full join checks,
    /// including Twitch login.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        ScreenDimmingManager.Instance.ReportUserActivity();
        OnPlayerEnteredRoom(newPlayer, true);
    }

    /// <summary>
    /// Checks run in order: moderator, then Twitch login (first pass only), then a normal player. A
    /// previously kicked id is kicked again. In the lobby, a second connection using an existing
    /// internal id is rejected; after the game starts, newcomers are offered to the audience.
    /// </summary>
    private void OnPlayerEnteredRoom(Player newPlayer, bool checkTwitchLogin)
    {
        if (newPlayer.IsModerator())
        {
            if (!SaveDataManager.Instance.GetGameSettings().AllowModerator())
            {
                ModerationEvent moderationEvent = new ModerationEvent(ModerationEventType.NotEnabled, null);
                moderationEvent.RaiseEvent();
            }
            else
            {
                StartCoroutine(AutoModeratorLoginKick(newPlayer));
            }
        }
        else if (checkTwitchLogin && SaveDataManager.Instance.GetGameSettings().requireTwitchLogin)
        {
            // CheckTwitchLogin calls back here with checkTwitchLogin false once the login
            // succeeds.
            StartCoroutine(CheckTwitchLogin(newPlayer, newPlayer.GetTwitchAccessToken()));
        }
        else
        {
            newPlayer.ClearTwitchAccessToken();
            string playerId = newPlayer.GetInternalPlayerID();
            if (_gameDataHelper.CheckNewPlayerWasPreviouslyKicked(playerId))
            {
                RaiseKickPlayerEvent(playerId);
                return;
            }

            if (_state == GameState.WaitingForPlayersToJoin)
            {
                foreach (var key in PhotonNetwork.CurrentRoom.Players.Keys)
                {
                    var player = PhotonNetwork.CurrentRoom.Players[key];
                    if (player.ActorNumber != newPlayer.ActorNumber &&
                        player.GetInternalPlayerID() == playerId)
                    {
                        // Already logged in from a difference spot, kick the player currently trying to login
                        PhotonNetwork.RaiseEvent(((byte)LocalPlayEventType.AlreadyJoinedFromBrowserKickPlayer), newPlayer.ActorNumber, DEFAULT_EVENT_OPTIONS,
                            SendOptions.SendReliable);
                        return;
                    }
                }
                _waitingToJoinUi.PlayerEnteredRoom(newPlayer);
            }
            else
            {
                _gameDataHelper.CheckAddAudienceMember(newPlayer);
            }
        }
    }

    /// <summary>
    /// Gives a moderator 5 seconds to verify a password before a LoginFail event names them.
    /// </summary>
    private IEnumerator AutoModeratorLoginKick(Player player)
    {
        _waitingModerationLogin.Add(player);
        yield return Yielders.Get(5f);
        if (_waitingModerationLogin.Contains(player))
        {
            _waitingModerationLogin.Remove(player);
            ModerationPlayerEvent moderationMessage = new ModerationPlayerEvent
            {
                playerId = player.GetInternalPlayerID()
            };
            ModerationEvent moderationEvent = new ModerationEvent(ModerationEventType.LoginFail, moderationMessage);
            moderationEvent.RaiseEvent();
        }
    }

    /// <summary>
    /// Deletes the twitch token if it is not valid.
    /// Otherwise, set the player ID to the twitch display name.
    /// </summary>
    private IEnumerator CheckTwitchLogin(Player player, string accessToken)
    {
        // The token is removed from the player before validation, whatever the outcome.
        player.ClearTwitchAccessToken();
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            RaiseRequireTwitchLoginEvent(player);
            yield break;
        }
        
        System.Collections.Hashtable headers = new System.Collections.Hashtable();
        headers.Add("Authorization", "Bearer "+accessToken);
        // Calls the Twitch Helix users endpoint with the player's bearer token and the game's
        // client id.
        headers.Add("Client-Id", WtdConstants.TWITCH_CLIENT_ID);
        using WWW www = new WWW("https://api.twitch.tv/helix/users/", null, headers);
        yield return www;

        if (www.error != null)
        {
            RaiseRequireTwitchLoginEvent(player);
            yield break;
        }
        
        try
        {
            // An empty data array or missing field throws here; the catch below turns that into a
            // login kick.
            TwitchUserData twitchUserData = JsonUtility.FromJson<TwitchUserData>(www.text);
            string twitchUsername = twitchUserData.data[0].display_name;
            // Names longer than MAX_PLAYER_NAME_LENGTH keep only their first
            // MAX_PLAYER_NAME_LENGTH characters.
            if (twitchUsername.Length > WtdConstants.MAX_PLAYER_NAME_LENGTH)
            {
                twitchUsername = twitchUsername.Substring(0, WtdConstants.MAX_PLAYER_NAME_LENGTH);
            }

            player.NickName = twitchUsername;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            RaiseRequireTwitchLoginEvent(player);
            yield break;
        }
        // The nickname is already set, so the rerun with false skips the Twitch check and takes
        // the normal join path.
        OnPlayerEnteredRoom(player, false);
    }

    /// <summary>
    /// Sent only to the affected player, using that player's targeted event options.
    /// </summary>
    private void RaiseRequireTwitchLoginEvent(Player player)
    {
        var eventType = LocalPlayEventType.KickPlayerInvalidTwitchLogin;
        var eventContent = new Dictionary<string, object> { {"id", player.GetInternalPlayerID()} };
        RaiseEvent(eventType, eventContent, player.GetTargetedEventOptions());
    }

    /// <summary>
    /// Routes the departure by role and phase: moderators first, then the lobby roster, otherwise
    /// audience removal.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        ScreenDimmingManager.Instance.ReportUserActivity();
        if (otherPlayer.IsModerator())
        {
            _gameDataHelper.CheckRemoveModerator(otherPlayer);
        }
        else if (_state == GameState.WaitingForPlayersToJoin)
        {
            _waitingToJoinUi.PlayerLeftRoom(otherPlayer);
        }
        else
        {
            _gameDataHelper.CheckRemoveAudienceMember(otherPlayer);
        }
    }
    
    /// <summary>
    /// Checked in priority order: a requested new room reconnects, an intentional quit returns to
    /// the menu, and a drop after connecting differs from never having connected. Text-to-speech is
    /// silenced in every case.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        if (!_intentionalDisconnect)
        {
            Debug.LogError("Disconnected from Photon - cause: "+cause);
        }
        
        WtdTtsManager.Instance.SilenceAll();

        if (_createNewRoomOnDisconnect)
        {
            // No menu, so we were probably debugging, and just reload the scene
            if (LocalPlayWebMenu.Instance == null)
            {
                SceneManager.LoadScene("LocalPlayWebMenu");
            }
            else
            {
                // false marks that this connection did not start from the title screen.
                ConnectToServerAndPlayGame(false);
            }
        }
        else if (_intentionalDisconnect)
        {
            LoadMenu();
        }
        else if (_waitingToJoinUi.HasConnected())
        {
            DisplayAlertMessage(AlertUi.AlertType.Disconnected);
        }
        else
        {
            DisplayCouldNotConnectMessage();
        }
    }

    public void DisplayCouldNotConnectMessage()
    {
        DisplayAlertMessage(AlertUi.AlertType.CouldNotConnect);
    }

    /// <summary>
    /// Closing the alert returns to the menu through LoadMenu.
    /// </summary>
    public void DisplayAlertMessage(AlertUi.AlertType alertType)
    {
        AlertUi.Instance.Open(alertType, LoadMenu);
    }
    
    /// <summary>
    /// Without a menu instance, the menu scene is loaded. Otherwise all video players are freed and
    /// every coroutine is stopped, including the wait loops. The state is set to Inactive directly,
    /// without the room property, since no room is needed.
    /// </summary>
    private void LoadMenu()
    {
        if (LocalPlayWebMenu.Instance == null)
        {
            SceneManager.LoadScene("LocalPlayWebMenu");
            return;
        }
        
        _gameIntro.DisposeVideoPlayer();
        _roundCards.DisposeVideoPlayer();
        _roundResultsUi.DisposeVideoPlayer();
        _theEndVideo.DisposeVideoPlayer();

        StopAllCoroutines();
        LocalPlayWebMenu.Instance.ReturnedToMenuFromGame();
        _state = GameState.Inactive;
        _mainUi.SetActive(false);
        
        AudioManager.Instance.CleanupAudioSources();
        LocalPlayWebPauseGame.Instance.Reset();
    }

    /// <summary>
    /// Chat votes count only while this GameObject is active: clip votes during dub entry, dub
    /// votes during voting, and anything else is ignored.
    /// </summary>
    public void OnTwitchChatVote(TwitchUser user, string votedFor)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        switch (_state)
        {
            case GameState.UserSubmittingDubs:
                _gameDataHelper.TwitchChatNextClipVoteSubmitted(user, votedFor);
                break;
            case GameState.VotingOnDubs:
                _gameDataHelper.TwitchChatVoteSubmitted(user, votedFor);
                break;
        }
    }

    #endregion

    /// <summary>
    /// Receives every Photon event and casts its code to the enum; codes not listed fall through.
    /// Client start, cancel, new-room and skip requests require allowClientManagement.
    /// </summary>
    public void OnEvent(EventData photonEvent)
    {
        var eventType = (LocalPlayEventType) photonEvent.Code;
        switch (eventType)
        {
            case LocalPlayEventType.DubSubmitted:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (_state != GameState.UserSubmittingDubs)
                {
                    break;
                }

                if (_gameDataHelper.HasModerator() && !_canSubmitRiffForModeration)
                {
                    break;
                }

                // Elapsed time is the allotted time minus the remaining time. For example, with 60
                // seconds allotted and a dub at 56 remaining, elapsed is 4, which is 5 or less, so
                // the achievement unlocks.
                if (!_noDubSubmissionsFirstLoop && _waitingForPlayerTimeAllotted - _waitingForPlayerCountdown <= 5)
                {
                    AchievementManager.UnlockAchievement(Achievement.QUICK_DUB_RESPONSE);
                }
                
                if (_waitingForPlayerCountdown <= 2)
                {
                    AchievementManager.UnlockAchievement(Achievement.LAST_SECOND_RESPONSE);
                }

                LocalPlayDubSubmission dubSubmission = JsonUtility.FromJson<LocalPlayDubSubmission>((string) photonEvent.CustomData);
                // A dub is recorded only when the sending actor's internal id matches the playerID
                // inside the payload.
                if (dubSubmission == null || !IsSentBy(photonEvent, dubSubmission.playerID))
                {
                    break;
                }
                _gameDataHelper.DubSubmitted(
                    dubSubmission.id,
                    dubSubmission.dub,
                    dubSubmission.playerID,
                    _currentRoundDubGender,
                    dubSubmission.languageCode);
                break;
            case LocalPlayEventType.VoteSubmitted:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (_state != GameState.VotingOnDubs)
                {
                    break;
                }

                if (_waitingForPlayerCountdown <= 2)
                {
                    AchievementManager.UnlockAchievement(Achievement.LAST_SECOND_RESPONSE);
                }

                LocalPlayDubVote vote = JsonUtility.FromJson<LocalPlayDubVote>((string) photonEvent.CustomData);
                if (vote == null || !IsSentBy(photonEvent, vote.votingPlayerID))
                {
                    break;
                }
                _gameDataHelper.VoteSubmitted(vote.dubID, vote.votingPlayerID);
                break;
            case LocalPlayEventType.ClientTriggeredStartGame:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    break;
                }
                switch (_state)
                {
                    case GameState.WaitingForPlayersToJoin:
                        _waitingToJoinUi.BeginStartGameCountdown();
                        break;
                    case GameState.WaitingForNextGame:
                        _nextGameUi.StartGameSamePlayers();
                        break;
                }
                break;
            case LocalPlayEventType.ClientCancelledStartGame:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    break;
                }
                switch (_state)
                {
                    case GameState.WaitingForPlayersToJoin:
                        _waitingToJoinUi.CancelStartGameCountdown();
                        break;
                    case GameState.WaitingForNextGame:
                        _nextGameUi.CancelStartGameCountdown();
                        break;
                }
                break;
            case LocalPlayEventType.ClientTriggeredNewRoom:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    break;
                }
                // A new room can only be requested from the end-of-game screen.
                if (_state != GameState.WaitingForNextGame)
                {
                    break;
                }
                StartNewGame(false);
                break;
            case LocalPlayEventType.SkipIntro:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    break;
                }
                if (_state != GameState.PlayingIntro)
                {
                    return;
                }
                // Skips only while the intro has not reached the point where the first round may
                // start.
                if (!_gameIntro.CanStartFirstRound())
                {
                    _gameIntro.SkipIntro();
                }
                break;
            case LocalPlayEventType.ModerationEvent:
                HandleModerationEvent(photonEvent);
                break;
            // This host sends this event and has nothing to do on receipt.
            case LocalPlayEventType.ReadyForNextGameEvent:
            {
                break;
            }
        }
    }

    /// <summary>
    /// Returns false when there is no room, the sender's actor number is not in the room, or the
    /// internal ids differ.
    /// </summary>
    private static bool IsSentBy(EventData photonEvent, string playerId)
    {
        Player sender;
        return PhotonNetwork.CurrentRoom != null
            && PhotonNetwork.CurrentRoom.Players.TryGetValue(photonEvent.Sender, out sender)
            && sender != null
            && sender.GetInternalPlayerID() == playerId;
    }

    private void HandleModerationEvent(EventData photonEvent)
    {
        // Moderation payloads are JSON strings, and their eventType is cast to
        // ModerationEventType.
        ModerationEvent moderationEvent = JsonUtility.FromJson<ModerationEvent>((String) photonEvent.CustomData);
        ModerationEventType eventType = (ModerationEventType) moderationEvent.eventType;
        switch (eventType)
        {
            case ModerationEventType.VerifyPassword:
                VerifyModerationPasswordEvent passwordEvent = moderationEvent.GetEventObject<VerifyModerationPasswordEvent>();
                if (!passwordEvent.IsPasswordValid())
                {
                    ModerationPlayerEvent fail = new ModerationPlayerEvent
                    {
                        playerId = passwordEvent.playerId
                    };
                    new ModerationEvent(ModerationEventType.LoginFail, fail).RaiseEvent();
                    return;
                }

                // On a valid password, the Photon sender becomes a moderator and leaves the
                // pending list, so the 5 second timeout no longer fails them.
                Player player = PhotonNetwork.CurrentRoom.Players[photonEvent.Sender];
                _gameDataHelper.CheckAddModerator(player);
                _waitingModerationLogin.Remove(player);
                break;
            case ModerationEventType.ApprovalSubmitted:
                // Approvals count only during dub entry and only when carrying a valid password.
                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }
            
                ModerationApprovalEvent approvalSubmission = moderationEvent.GetEventObject<ModerationApprovalEvent>();
                if (!approvalSubmission.IsPasswordValid())
                {
                    Debug.Log("Approval invalid password");
                    return;
                }
                _gameDataHelper.HandleModerationApprovalEvent(approvalSubmission);
                break;
        }
    }

    /// <summary>
    /// Lobby kicks go through the waiting UI and in-game kicks through the helper. The kick event
    /// is raised only if one of them reports removing the player.
    /// </summary>
    public void KickPlayer(string playerId)
    {
        if (!PhotonNetwork.IsConnected || PhotonNetwork.CurrentRoom == null)
        {
            return;
        }

        bool wasKicked = false;
        switch (_state)
        {
            case GameState.Inactive:
            case GameState.Connecting:
                return;
            case GameState.WaitingForPlayersToJoin:
                wasKicked = _waitingToJoinUi.KickedPlayer(playerId);
                break;
            default:
                wasKicked = _gameDataHelper.KickPlayer(playerId);
                break;
        }
        if (wasKicked)
        {
            RaiseKickPlayerEvent(playerId);
        }
    }

    /// <summary>
    /// The player is banned first, so ComputeGameManager can exclude banned ids when picking a
    /// replacement for a kicked game manager. Clients then get the kick event, and the connection
    /// closes after a delay.
    /// </summary>
    private void RaiseKickPlayerEvent(string playerId)
    {
        _gameDataHelper.BanPlayer(playerId);

        _theaterTransitionAnimator.PlayerKicked(playerId);
        if (PhotonNetwork.CurrentRoom.GetLocalPlayGameManager() == playerId)
        {
            string newGameManager = PhotonNetwork.CurrentRoom.ComputeGameManager(_gameDataHelper.GetBannedPlayers());
            if (newGameManager != null)
            {
                SetRoomProperty(GAME_MANAGER_ROOM_PROP, newGameManager);
            }
        }
        
        var eventType = LocalPlayEventType.KickPlayerFromGame;
        var eventContent = new Dictionary<string, string> { {"id", playerId} };
        RaiseEvent(eventType, eventContent);

        StartCoroutine(DelayKickPlayerClosedConnection(playerId));
    }

    /// <summary>
    /// Wraps one id in a list so both overloads send the same array payload.
    /// </summary>
    public void RaiseKickNonVotingAudienceMember(string playerId)
    {
        var playerIds = new List<string>();
        playerIds.Add(playerId);
        RaiseKickNonVotingAudienceMember(playerIds);
    } 

    public void RaiseKickNonVotingAudienceMember(List<string> playerIds)
    {
        var eventType = LocalPlayEventType.AudienceDidNotVoteKickFromGame;
        var eventContent = new Dictionary<string, object> { {"ids", playerIds.ToArray()} };
        RaiseEvent(eventType, eventContent);
    } 
    
    /// <summary>
    /// Room property key shared by StartGame and RaiseKickPlayerEvent.
    /// </summary>
    const string GAME_MANAGER_ROOM_PROP = "game_manager_id";
    
    /// <summary>
    /// Finds the room Player whose internal id matches, stops if none, waits delay seconds through
    /// Yielders.GetRealtime, then closes the connection. Any exception is logged.
    /// </summary>
    public IEnumerator DelayKickPlayerClosedConnection(string playerId, float delay = 1f)
    {
        Player kickedPlayer = null;
        // Get the Player that was kicked
        foreach (Player player in PhotonNetwork.CurrentRoom.Players.Values)
        {
            if (player.GetInternalPlayerID() == playerId)
            {
                kickedPlayer = player;
                break;
            }
        }
        if (kickedPlayer == null)
        {
            yield break;
        }
        yield return Yielders.GetRealtime(delay);
        try
        {
            PhotonNetwork.CloseConnection(kickedPlayer);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void Quit()
    {
        Quit(false);
    }

    /// <summary>
    /// Tells clients the game is over before disconnecting. newGame true leaves
    /// _intentionalDisconnect as it was, and OnDisconnected checks _createNewRoomOnDisconnect
    /// first.
    /// </summary>
    public void Quit(bool newGame = false)
    {
        PhotonNetwork.RaiseEvent((byte) LocalPlayEventType.DisconnectGameOver, null, DEFAULT_EVENT_OPTIONS,
            SendOptions.SendReliable);
        _createNewRoomOnDisconnect = newGame;
        if (!newGame)
        {
            _intentionalDisconnect = true;
        }
        PhotonNetwork.Disconnect();
    }

    public void QuitFromEndOfGameScreen()
    {
        StartCoroutine(QuitFromEndOfGameScreenRoutine());
    }

    /// <summary>
    /// The fade lasts the quit voice-over plus 0.5 seconds; a 3 second clip gives 3.5 seconds for
    /// both the credits and the music before Quit runs.
    /// </summary>
    private IEnumerator QuitFromEndOfGameScreenRoutine()
    {
        UpdateState(GameState.Quitting);
        RaiseEvent(LocalPlayEventType.DisconnectGameOver);
        
        _nextGameUi.Lower();

        var audioClip = AudioManager.Instance.GetQuitGameVoiceOver();
        var seconds = audioClip.length + .5f;
        AudioManager.Instance.PlayVoiceOver(audioClip);

        _creditsUi.StopAllCoroutines();
        CreditsMusic.Instance.FadeOut(seconds);
        yield return StartCoroutine(Utils.FadeAllGraphics(_creditsUi.gameObject, seconds));

        Quit();
    }

    /// <summary>
    /// New players means quitting and reconnecting into a fresh room. Same players keeps the room:
    /// _state is set directly, and the room property catches up when PlayVideoToDub calls
    /// UpdateState.
    /// </summary>
    public void StartNewGame(bool samePlayers)
    {
        if (!samePlayers)
        {
            Quit(true);
            return;
        }
        _state = GameState.PlayingVideoToDub;
        SetupInitDisplay(true);
        _gameDataHelper.StartingNewGameSamePlayers();
        
        StartNextRound();
    }

    /// <summary>
    /// Given to the pause screen through SetPauseChecker in Awake; pausing is blocked on the
    /// end-of-game screen.
    /// </summary>
    public bool CanPause()
    {
        return _state != GameState.WaitingForNextGame;
    }

    /// <summary>
    /// Unset arguments fall back to Others and reliable delivery.
    /// </summary>
    public static void RaiseEvent(LocalPlayEventType eventType,
        object eventContent = null,
        RaiseEventOptions raiseEventOptions = null,
        SendOptions? sendOptions = null)
    {
        PhotonNetwork.RaiseEvent((byte) eventType, eventContent, raiseEventOptions ?? DEFAULT_EVENT_OPTIONS, sendOptions ?? SendOptions.SendReliable);
    }

    /// <summary>
    /// Returns an empty list before a room exists. In the lobby, it lists room players found in the
    /// waiting roster, ordered by nickname and shown in white; later phases use the helper's active
    /// players.
    /// </summary>
    public List<PlayerAndColor> GetPlayersCanKick()
    {
        if (!PhotonNetwork.IsConnected || PhotonNetwork.CurrentRoom == null)
        {
            return new List<PlayerAndColor>();
        }

        List<PlayerAndColor> users;
        switch (_state)
        {
            case GameState.Inactive:
            case GameState.Connecting:
                return new List<PlayerAndColor>();
            case GameState.WaitingForPlayersToJoin:
            {
                var playerIds = _waitingToJoinUi.GetPlayerIds();
                users = new List<Player>(PhotonNetwork.CurrentRoom.Players.Values)
                    .Where(x => playerIds.Contains(x.GetInternalPlayerID()))
                    .OrderBy(x => x.NickName)
                    .Select(x => new PlayerAndColor(x.GetInternalPlayerID(), x.NickName, Color.white)).ToList();
                break;
            }
            default:
                users = _gameDataHelper.GetActivePlayers();
                break;
        }

        return users;
    }

    public List<string> GetWaitingOnPlayerIds()
    {
        return _gameDataHelper.GetWaitingInputForPlayerIds();
    }

    public GameState GetGameState()
    {
        return _state;
    }

    /// <summary>
    /// Sent only to the rejected player, carrying that player's internal id.
    /// </summary>
    public void RaiseAudienceNotEnabledKickUser(Player player)
    {
        RaiseEvent(LocalPlayEventType.AudienceNotEnabledKickUser,
            player.GetInternalPlayerID(),
            player.GetTargetedEventOptions());
    }

    /// <summary>
    /// Sent only to that player, with the same payload shape as the audience-not-enabled kick.
    /// </summary>
    public void RaiseKickAudienceTwitchIntegrationEnabled(Player player)
    {
        RaiseEvent(LocalPlayEventType.KickAudienceTwitchIntegrationEnabled, 
            player.GetInternalPlayerID(),
            player.GetTargetedEventOptions());
    }
}
