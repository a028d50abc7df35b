/*
 * Connects to Photon, creates a room with a random code, publishes room settings and admits
 * entrants. PlayerEnteredRoom puts entrants into player slots, the audience, or kicks them. A name
 * clip is generated for each player and regenerated after a rename. A start press or
 * BeginStartGameCountdown runs a countdown that ends in the start-game callback. `_connecting`
 * gates the Photon callbacks, so only a connect or join this object requested is handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class LocalPlayWebWaitForPlayersToJoinProjectorUi : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// 24 letters and 4 characters give 331,776 codes; a clash is retried through
    /// OnCreateRoomFailed.
    /// </summary>
    private const string ROOM_CODE_LETTERS = "ABCDEFGHJKLMNPQRSTUVWXYZ";
    private const int ROOM_CODE_LENGTH = 4;
    private const int START_BUTTON = InputDeviceManager.MENU_SELECT;

    [SerializeField] private GameObject _ui;
    [SerializeField] private TMP_Text _statusText;
    [SerializeField] private TMP_Text _countdownText;
    [SerializeField] private RoomCodeLabel _roomCodeLabel;
    [SerializeField] private WebsiteLabel _websiteLabel;

    private Action _startGameCallback;
    private readonly List<Player> _players = new List<Player>();
    private readonly List<Player> _audience = new List<Player>();
    /// <summary>
    /// Keyed by internal player id and filled asynchronously when each clip is generated.
    /// </summary>
    private readonly Dictionary<string, AudioClip> _playerAudioClipMap = new Dictionary<string, AudioClip>();
    /// <summary>
    /// The nickname each clip was made from, used to spot renames.
    /// </summary>
    private readonly Dictionary<string, string> _spokenNames = new Dictionary<string, string>();
    private bool _connecting;
    private bool _hasConnected;
    /// <summary>
    /// Counted per ConnectToServerAndWaitForPlayers call.
    /// </summary>
    private int _createRoomAttempts;
    /// <summary>
    /// Non-null while a countdown runs, which blocks a second start.
    /// </summary>
    private Coroutine _countdown;

    public void SetStartGameCallback(Action callback)
    {
        _startGameCallback = callback;
    }

    public void ConnectToServerAndWaitForPlayers(bool cameFromTitleScreen)
    {
        if (cameFromTitleScreen)
        {
            RoomCodeLabel.Reset();
        }

        // Clears all earlier state so every connect starts from an empty room.
        _players.Clear();
        _audience.Clear();
        _playerAudioClipMap.Clear();
        _spokenNames.Clear();
        _hasConnected = false;
        _createRoomAttempts = 0;
        StopCountdown();
        SetActive(true);
        _roomCodeLabel.gameObject.SetActive(false);
        _websiteLabel.UpdateDisplay(SaveDataManager.Instance.GetGameSettings().allowAudience);
        _statusText.text = "Connecting...";
        UpdatePlayerList();

        _connecting = true;
        // An existing connection is reused, and a room is created right away.
        if (PhotonNetwork.IsConnected)
        {
            CreateRoom();
            return;
        }

        AppSettings appSettings = new AppSettings
        {
            AppIdRealtime = WtdConstants.APP_ID,
            AppVersion = WtdConstants.GAME_VERSION,
            FixedRegion = "us"
        };
        // A false return means connecting never started; success arrives later in
        // OnConnectedToMaster.
        if (!PhotonNetwork.ConnectUsingSettings(appSettings))
        {
            _connecting = false;
            PunCallbackSingleton<LocalPlayWebGameManager>.Instance.DisplayCouldNotConnectMessage();
        }
    }

    public override void OnConnectedToMaster()
    {
        if (_connecting)
        {
            CreateRoom();
        }
    }

    private void CreateRoom()
    {
        // Counted before the request, so the first attempt is 1.
        _createRoomAttempts++;
        string code = "";
        for (int i = 0; i < ROOM_CODE_LENGTH; i++)
        {
            code += ROOM_CODE_LETTERS[UnityEngine.Random.Range(0, ROOM_CODE_LETTERS.Length)];
        }

        RoomOptions options = new RoomOptions
        {
            PublishUserId = true,
            MaxPlayers = WtdConstants.MAX_LOCAL_PLAYERS + WtdConstants.MAX_AUDIENCE + 2
        };
        PhotonNetwork.CreateRoom(code, options);
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        // With a limit of 3, the first two failures retry and the third gives up with an error, so
        // at most 3 codes are tried.
        if (_createRoomAttempts < WtdConstants.MAX_CREATE_ROOM_ATTEMPTS)
        {
            CreateRoom();
            return;
        }

        _connecting = false;
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.DisplayCouldNotConnectMessage();
    }

    public override void OnJoinedRoom()
    {
        // Joins this object did not start are ignored.
        if (!_connecting)
        {
            return;
        }

        _connecting = false;
        _hasConnected = true;

        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        Hashtable properties = new Hashtable();
        properties.Add("min_players", WtdConstants.MIN_PLAYERS);
        properties.Add("max_players", WtdConstants.MAX_LOCAL_PLAYERS);
        properties.Add("client_can_manage", settings.allowClientManagement);
        properties.Add("allow_audience", settings.allowAudience);
        properties.Add("require_twitch_login", settings.requireTwitchLogin);
        properties.Add("max_dub_length", WtdConstants.MAX_DUB_LENGTH_CHARACTERS);
        properties.Add("js_version", WtdConstants.JAVASCRIPT_VERSION);
        properties.Add("language_options", WtdTtsManager.Instance.GetLanguageOptionsForFrontEnd());
        // Room properties are published before the manager is told the room is ready.
        PhotonNetwork.CurrentRoom.SetCustomProperties(properties);

        _roomCodeLabel.gameObject.SetActive(true);
        _statusText.text = "Waiting for players...";
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.ConnectedToRoom();
    }

    public void PlayerEnteredRoom(Player player)
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        // Checks run in order: open player slots first, then the TwitchIntegrationSetup kick, then
        // the audience-disabled kick, then the audience-full kick, otherwise the audience. With
        // all player slots full, the audience allowed and no integration, a newcomer joins the
        // audience.
        if (_players.Count < WtdConstants.MAX_LOCAL_PLAYERS)
        {
            _players.Add(player);
            GeneratePlayerNameClip(player);
        }
        else if (settings.TwitchIntegrationSetup())
        {
            PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseKickAudienceTwitchIntegrationEnabled(player);
        }
        else if (!settings.allowAudience)
        {
            PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseAudienceNotEnabledKickUser(player);
        }
        else if (_audience.Count >= WtdConstants.MAX_AUDIENCE)
        {
            LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.AudienceFullKickUser,
                player.GetInternalPlayerID(), player.GetTargetedEventOptions());
        }
        else
        {
            _audience.Add(player);
        }

        // Refreshed even when the entrant was kicked.
        UpdatePlayerList();
    }

    public void PlayerLeftRoom(Player player)
    {
        // Entrants kicked on arrival were never tracked, so their leaving does nothing.
        if (_players.Contains(player) || _audience.Contains(player))
        {
            RemovePlayer(player.GetInternalPlayerID());
        }
    }

    public bool KickedPlayer(string playerId)
    {
        return RemovePlayer(playerId);
    }

    private bool RemovePlayer(string playerId)
    {
        // Removes the id from both lists and returns true if either had it; the clip and spoken
        // name are dropped regardless.
        int removed = _players.RemoveAll(x => x.GetInternalPlayerID() == playerId)
            + _audience.RemoveAll(x => x.GetInternalPlayerID() == playerId);
        _playerAudioClipMap.Remove(playerId);
        _spokenNames.Remove(playerId);
        UpdatePlayerList();
        return removed > 0;
    }

    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        string playerId = targetPlayer.GetInternalPlayerID();
        // Audience members and property changes that keep the same nickname are skipped.
        if (!_players.Contains(targetPlayer) || _spokenNames.GetOrElse(playerId, null) == targetPlayer.NickName)
        {
            return;
        }

        GeneratePlayerNameClip(targetPlayer);
        UpdatePlayerList();
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.PlayerNameChanged(targetPlayer);
    }

    private void GeneratePlayerNameClip(Player player)
    {
        string playerId = player.GetInternalPlayerID();
        // Recorded before the asynchronous call, so repeated updates with the same name do not
        // regenerate the clip.
        _spokenNames[playerId] = player.NickName;
        WtdTtsManager.Instance.GenerateAudioClip(player.NickName, null, clip =>
        {
            // A clip arriving after the player left is discarded.
            if (_players.Contains(player))
            {
                _playerAudioClipMap[playerId] = clip;
            }
        });
    }

    private void UpdatePlayerList()
    {
        List<string> names = _players.Select(x => x.NickName).ToList();
        if (_audience.Count > 0)
        {
            // For example, three audience members add the line "+3 audience".
            names.Add("+" + _audience.Count + " audience");
        }
        LocalPlayWebPlayerList.Instance.SetPlayers(names);
    }

    private void Update()
    {
        // The start button works only after connecting, while the UI is visible and the game is
        // not paused.
        if (_hasConnected && _ui.activeSelf && !LocalPlayWebPauseGame.Instance.IsPaused()
            && InputDeviceManager.Input.GetButtonDown(START_BUTTON))
        {
            BeginStartGameCountdown();
        }
    }

    public void BeginStartGameCountdown()
    {
        if (_countdown != null || !_hasConnected)
        {
            return;
        }

        // The audience alone cannot start a game; zero players plays an error sound.
        if (_players.Count == 0)
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }

        _countdown = StartCoroutine(StartGameCountdown());
    }

    private IEnumerator StartGameCountdown()
    {
        LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.ServerTriggeredStartGame);
        float countdownTime = WtdConstants.START_GAME_COUNTDOWN_TIME;
        // This sentinel makes the first second always display.
        int lastSecond = int.MaxValue;
        while (countdownTime > 0f)
        {
            // From 3.0 s, values 3.0 and 2.4 show 3, 1.9 shows 2 and 0.5 shows 1, so each number
            // appears once. Time.deltaTime is 0 while Time.timeScale is 0, so a pause freezes the
            // countdown.
            int seconds = Mathf.CeilToInt(countdownTime);
            if (seconds != lastSecond)
            {
                lastSecond = seconds;
                AudioManager.Instance.PlayCountdownSfx(seconds);
                _countdownText.text = "" + seconds;
            }

            countdownTime -= Time.deltaTime;
            yield return null;
        }

        AudioManager.Instance.PlayCountdownSfx(0);
        // Cleared before the callback so a later countdown can start.
        _countdown = null;
        _countdownText.text = "";
        _startGameCallback();
    }

    public void CancelStartGameCountdown()
    {
        if (_countdown == null)
        {
            // With no countdown running, no cancel event is sent.
            return;
        }

        StopCountdown();
        LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.ServerCancelledStartGame);
    }

    private void StopCountdown()
    {
        if (_countdown != null)
        {
            StopCoroutine(_countdown);
            _countdown = null;
        }
        // Clears the text even when no countdown was running.
        _countdownText.text = "";
    }

    public List<Player> GetPlayers()
    {
        // Copies are returned so callers cannot change the internal lists.
        return new List<Player>(_players);
    }

    public List<Player> GetAudience()
    {
        return new List<Player>(_audience);
    }

    public Dictionary<string, AudioClip> GetPlayerAudioClipMap()
    {
        return new Dictionary<string, AudioClip>(_playerAudioClipMap);
    }

    public List<string> GetPlayerIds()
    {
        // Player ids come first, then audience ids.
        return _players.Concat(_audience).Select(x => x.GetInternalPlayerID()).ToList();
    }

    public bool HasConnected()
    {
        return _hasConnected;
    }

    public void SetActive(bool active)
    {
        _ui.SetActive(active);
    }
}
