/*
 * Runs a local-play dubbing party game in which one screen acts as host and the other players'
 * devices submit text. The master client that finds no host recorded in the room properties claims
 * the host role. It then drives three rounds: play a clip, collect dubs, play them back, collect
 * votes and show round results, followed by final scores and a disconnect. Phase changes are
 * broadcast as RPCs to every client, and each client's Update only adjusts panels and the info
 * text for the current phase. Timers, dubs, votes and scores live only on the host, which receives
 * submissions as RPCs addressed to the master client.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice.Model;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class LocalPlayGameManager : PunCallbackSingleton<LocalPlayGameManager>
{
    /// <summary>
    /// Phases of a round, in the order they occur. Every client sets the current phase from the
    /// broadcast RPCs, and Update reads it each frame.
    /// </summary>
    enum GameState
    {
        WaitingForPlayersToJoin,
        PlayingVideoToDub,
        UserSubmittingDubs,
        PlayingBackSubmittedDubs,
        VotingOnDubs,
        DisplayingVotingResults,
    }
    
    [SerializeField] private GameObject _hostGone;
    [SerializeField] private GameObject _mainUi;
    [SerializeField] private TMP_Text _infoText;
    
    [SerializeField] private LocalPlayWaitForPlayersToJoinUi _waitingToJoinUi;
    [SerializeField] private LocalPlayVideoToDub _playVideoToDub;
    [SerializeField] private LocalPlayDubMovieUi _enterDubUi;
    [SerializeField] private LocalPlayDubPlayback _submittedDubPlaybackUi;
    [SerializeField] private LocalPlayVoteOnDubs _dubVoteUi;

    private GameState _state;
    /// <summary>
    /// True only on the client that wrote SERVER_KEY in Awake; every host-only branch in this class
    /// tests it.
    /// </summary>
    private bool _isServer;
    /// <summary>
    /// Set by ServerGoneRpc; from then on Update does nothing, leaving the host-gone panel on
    /// screen.
    /// </summary>
    private bool _serverGone;

    /// <summary>
    /// Created only on the host, so GetClip is reached only through the host-only PlayVideoToDub
    /// coroutine.
    /// </summary>
    private VideoClipFinder _videoClipFinder;
    
    /// <summary>
    /// Incremented at the start of each StartNextRound, so rounds run as 1, 2 and 3, and reaching 4
    /// ends the game.
    /// </summary>
    private int _roundCount;
    private string _currentClip;
    
    /// <summary>
    /// Host-only snapshot taken in StartGame of every room member except the host; the voting,
    /// scoring and waiting lists are all built from it.
    /// </summary>
    List<string> _playerUserIds = new List<string>();
    private Dictionary<string, string> _playerNicknameLookup = new Dictionary<string, string>();
    private Dictionary<string, int> _gameScore = new Dictionary<string, int>();
    private Dictionary<string, int> _currentRoundVotes = new Dictionary<string, int>();
    private Dictionary<string, string> _currentRoundDubs = new Dictionary<string, string>();
    /// <summary>
    /// Players whose dub or vote is still awaited; submission RPCs remove the sender, and the
    /// host's wait loops end early once it is empty.
    /// </summary>
    private List<string> _waitingForInputPlayerIds = new List<string>();
    private const string SERVER_KEY = "server_player_id";

    void Awake()
    {
        // A master client that finds the key already set stays a plain client, as does every
        // non-master client.
        if (PhotonNetwork.IsMasterClient
            && !PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(SERVER_KEY))
        {
            Hashtable hash = new Hashtable();
            hash.Add(SERVER_KEY, PhotonNetwork.LocalPlayer.UserId);
            PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
            _isServer = true;

            _videoClipFinder = new VideoClipFinder();
        }

        _infoText.text = "";
        _hostGone.SetActive(false);
        _mainUi.SetActive(true);
        _playVideoToDub.gameObject.SetActive(false);
        _enterDubUi.gameObject.SetActive(false);
        _submittedDubPlaybackUi.gameObject.SetActive(false);
        _dubVoteUi.gameObject.SetActive(false);
    }

    public bool IsServer()
    {
        return _isServer;
    }

    void Update()
    {
        if (_serverGone)
        {
            return;
        }
        
        // Checked every frame before any phase logic, so a lost host is detected in any phase.
        if (CheckServerGone())
        {
            return;
        }

        switch(_state)
        {
            case GameState.WaitingForPlayersToJoin:
                _waitingToJoinUi.gameObject.SetActive(true);
                break;
            case GameState.PlayingVideoToDub:
                PlayingVideoToDubUpdate();
                break;
            case GameState.UserSubmittingDubs:
                _infoText.text = "";
                break;
            case GameState.PlayingBackSubmittedDubs:
            {
                if (!_isServer)
                {
                    _infoText.text = "¡Mira los videos doblados! ¡No esta pantalla!";
                }
                break;
            }
            case GameState.VotingOnDubs:
            {
                if (!_isServer)
                {
                    _infoText.text = "";
                }
                break;
            }
            case GameState.DisplayingVotingResults:
            {
                if (!_isServer)
                {
                    _infoText.text = "";
                }
                break;
            }
        }
    }

    private void PlayingVideoToDubUpdate()
    {
        _waitingToJoinUi.gameObject.SetActive(false);
        
        if (!_isServer)
        {
            _infoText.text = "Mira al anfitrion";
        }
    }

    /// <summary>
    /// Host only. The host's own id is skipped, so the host is never waited on, never voted for and
    /// never scored.
    /// </summary>
    public void StartGame()
    {
        if (!_isServer)
        {
            return;
        }

        _playerUserIds.Clear();
        foreach (int id in PhotonNetwork.CurrentRoom.Players.Keys)
        {
            var player = PhotonNetwork.CurrentRoom.Players[id];
            if (PhotonNetwork.LocalPlayer.UserId == player.UserId)
            {
                continue;
            }
            _playerUserIds.Add(player.UserId);
            _playerNicknameLookup[player.UserId] = player.NickName;
        }
        
        StartNextRound();
    }

    void StartNextRound()
    {
        // For example, after round 3's results _roundCount becomes 4, so the end-of-game scores
        // are shown instead of another round starting.
        _roundCount++;
        _infoText.text = "";
        if (_roundCount > 3)
        {
            StartCoroutine(ShowGameEndScores());
            return;
        }
        // RpcTarget.All includes the host itself, which is how the host reaches its own
        // PlayVideoToDub branch in StartNextRoundRpc.
        photonView.RPC("StartNextRoundRpc", RpcTarget.All);
    }
    
    [PunRPC]
    public void StartNextRoundRpc()
    {
        _state = GameState.PlayingVideoToDub;
        _waitingToJoinUi.gameObject.SetActive(false);
        
        if (!_isServer)
        {
            return;
        }

        StartCoroutine(PlayVideoToDub());
    }

    /// <summary>
    /// Host only: announces the round number, picks and plays a clip, waits for the clip to finish
    /// and then moves every client to dub entry.
    /// </summary>
    IEnumerator PlayVideoToDub()
    {
        yield return Yielders.Get(0.5f);
        yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait($"Ronda {_roundCount}"));
        
        yield return Yielders.Get(1.0f);
        _currentClip = _videoClipFinder.GetClip();
        _playVideoToDub.PlayVideo(_currentClip);
        
        // Polled once per frame until the player reports the video has ended.
        while(!_playVideoToDub.IsVideoComplete())
            yield return null;

        photonView.RPC("EnterYourDub", RpcTarget.All);
    }

    [PunRPC]
    public void EnterYourDub()
    {
        // Clients open their dub entry panel, while the host starts the timer that decides when
        // entry closes.
        _state = GameState.UserSubmittingDubs;
        _playVideoToDub.gameObject.SetActive(false);

        if (_isServer)
        {
            StartCoroutine(ServerWaitForDubs());
            return;
        }
        
        _enterDubUi.ReadyToSubmit();
    }

    /// <summary>
    /// Each pass of the outer loop is a 45-second window that ends early once everyone has
    /// submitted. With three players and no submissions the counts stay 3 and 3, so a nudge is
    /// spoken and the window restarts. One submission leaves 3 against 2, which ends the loop and
    /// starts playback.
    /// </summary>
    IEnumerator ServerWaitForDubs()
    {
        _currentRoundDubs.Clear();
        _waitingForInputPlayerIds = new List<string>(_playerUserIds);
        // id could have already been removed, so only return once we have confirmed no
        // id has left the lobby
        while (_playerUserIds.Count == _waitingForInputPlayerIds.Count)
        {
            // Reset on every pass, so a retried window gets the full time and a fresh warning.
            float timeRemaining = 45.0f;
            bool playedTimeRunningOut = false;
            while (timeRemaining > 0 && _waitingForInputPlayerIds.Count > 0)
            {
                timeRemaining -= Time.deltaTime;
                // Rounded up, so 44.2 seconds left shows as 45 and the display reaches 0 only when
                // time is out.
                _infoText.text = "Tiempo restante: " + Mathf.CeilToInt(timeRemaining) + "\n\n";
                _infoText.text += "Esperando a:\n";
                foreach (string id in _waitingForInputPlayerIds)
                {
                    _infoText.text += _playerNicknameLookup[id] + "\n";
                }

                // The warning is spoken once per window, the first frame under 10 seconds.
                if (!playedTimeRunningOut && timeRemaining < 10)
                {
                    Crosstales.RTVoice.Speaker.Instance.SpeakNative("¡Casi no te queda tiempo!");
                    playedTimeRunningOut = true;
                }
                
                yield return null;
            }
            
            if (_playerUserIds.Count == _waitingForInputPlayerIds.Count)
            {
                Crosstales.RTVoice.Speaker.Instance.SpeakNative("Vamos, al menos uno de ustedes tiene que presentar algo. Intentemoslo de nuevo");
            }
        }
        
        photonView.RPC("PlaybackDubsRpc", RpcTarget.All);
    }

    /// <summary>
    /// Host-side callback registered in PlaybackDubsRpc. It zeroes the vote count of every player
    /// and flattens the dubs into two parallel arrays, where the same index means the same
    /// submission, for the RPC. It then refills the waiting list so every player is awaited for a
    /// vote.
    /// </summary>
    public void DubPlaybackComplete()
    {
        _submittedDubPlaybackUi.gameObject.SetActive(false);
        
        // setup for voting
        _currentRoundVotes.Clear();
        foreach (string id in _playerUserIds)
        {
            _currentRoundVotes[id] = 0;
        }
        string[] userIds = new string[_currentRoundDubs.Count];
        string[] dubs = new string[_currentRoundDubs.Count];

        int i = 0;
        foreach (string userId in _currentRoundDubs.Keys)
        {
            userIds[i] = userId;
            dubs[i] = _currentRoundDubs[userId];
            i++;
        }

        _waitingForInputPlayerIds = new List<string>(_playerUserIds);
        photonView.RPC("SetupVotingRpc", RpcTarget.All, userIds, dubs);
    }

    [PunRPC]
    public void SetupVotingRpc(string[] userIDs, string[] dubs)
    {
        _state = GameState.VotingOnDubs;
        if (_isServer)
        {
            StartCoroutine(ServerWaitForVotes());
            return;
        }

        // Rebuilds the submitter-and-text pairs by index from the two arrays sent by the host.
        var dubInfos = new List<SubmittedDubOld>();
        for (int i = 0; i < userIDs.Length; i++)
        {
            dubInfos.Add(new SubmittedDubOld()
            {
                userId = userIDs[i],
                dub = dubs[i]
            });
        }
        _dubVoteUi.SetupVoting(dubInfos);
    }

    /// <summary>
    /// Unlike dub entry, there is a single 45-second window with no retry, so results follow even
    /// if nobody votes.
    /// </summary>
    IEnumerator ServerWaitForVotes()
    {
        float timeRemaining = 45.0f;
        bool playedTimeRunningOut = false;
        while (timeRemaining > 0 && _waitingForInputPlayerIds.Count > 0)
        {
            timeRemaining -= Time.deltaTime;
            _infoText.text = "Tiempo restante: " + Mathf.CeilToInt(timeRemaining) + "\n\n";
            _infoText.text += "Esperando a:\n";
            foreach (string id in _waitingForInputPlayerIds)
            {
                _infoText.text += _playerNicknameLookup[id] + "\n";
            }
            
            if (!playedTimeRunningOut && timeRemaining < 10)
            {
                Crosstales.RTVoice.Speaker.Instance.SpeakNative("¡Vota ya!");
                playedTimeRunningOut = true;
            }

            yield return null;
        }

        photonView.RPC("ShowRoundScoresRpc", RpcTarget.All);
    }

    [PunRPC]
    public void ShowRoundScoresRpc()
    {
        _state = GameState.DisplayingVotingResults;
        // Clients only hide the voting panel; the results are shown on the host screen.
        if (!_isServer)
        {
            _dubVoteUi.gameObject.SetActive(false);
            return;
        }
        
        StartCoroutine(ShowRoundScores());
    }

    /// <summary>
    /// Entries are sorted by votes, highest first, with ties ordered by nickname. For example, A
    /// with 2 votes, C with 0 and B with 0 list as A, B, C. Players who submitted nothing appear
    /// with a placeholder line. The top entry is praised only if it got a vote, and the last entry
    /// is always teased.
    /// </summary>
    IEnumerator ShowRoundScores()
    {
        var entries = new List<LeaderboardEntry>();
        foreach (string id in _playerUserIds)
        {
            int score = (_currentRoundVotes.ContainsKey(id)) ? _currentRoundVotes[id] : 0;
            var dub = (_currentRoundDubs.ContainsKey(id)) ? $"\"{_currentRoundDubs[id]}\"" : "No se presento nada";
            var nickname = _playerNicknameLookup[id];
            entries.Add(new LeaderboardEntry()
            {
                score = score,
                dub = dub,
                userId = id,
                nickname = nickname
            });
        }

        entries = entries.OrderByDescending(x => x.score)
                         .ThenBy(x => x.nickname).ToList();

        string textOut = $"Resultados de la ronda {_roundCount} \n\n";

        foreach (var entry in entries)
        {
            textOut += entry.nickname + "\n";
            textOut += entry.dub + "\n";
            textOut += "Total de votos: " + entry.score + "\n\n";
        }

        _infoText.text = textOut;

        float startTime = Time.time;
        yield return Yielders.Get(0.5f);
        if (entries[0].score > 0)
            yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait("Buen trabajo " + entries[0].nickname));
        yield return Yielders.Get(0.5f);
        string[] lines = new string[]
        {
            "Si que metiste la pata ",
            "Mejor suerte para la proxima ",
            "Vaya... que decepcion resultaste ser ",
            "Que paso aqui ",
            "Acaso estas intentandolo ",
            "La proxima vez intenta ser gracioso "
        };
        // Random.Range with integers excludes the upper bound, so the index falls between 0 and 5.
        string loserText = lines[Random.Range(0, lines.Length)] + " " + entries[entries.Count - 1].nickname;
        yield return Yielders.Get(1.0f);
        yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait(loserText));

        // Pads the results screen to 10 seconds from when it appeared; if the speech already took
        // longer, the next round starts immediately.
        while(Time.time - startTime < 10.0f)
            yield return null;
        
        StartNextRound();
    }

    /// <summary>
    /// Same layout as the round results but uses the cumulative _gameScore, which SubmitVoteRpc
    /// adds to across all rounds.
    /// </summary>
    IEnumerator ShowGameEndScores()
    {
        var entries = new List<LeaderboardEntry>();
        foreach (string id in _playerUserIds)
        {
            int score = (_gameScore.ContainsKey(id)) ? _gameScore[id] : 0;
            var nickname = _playerNicknameLookup[id];
            entries.Add(new LeaderboardEntry()
            {
                score = score,
                userId = id,
                nickname = nickname
            });
        }

        entries = entries.OrderByDescending(x => x.score)
                         .ThenBy(x => x.nickname).ToList();

        string textOut = "End of Game Results\n\n";

        foreach (var entry in entries)
        {
            textOut += entry.dub + "\n";
            textOut += entry.nickname + "\n";
            textOut += "Total score: " + entry.score + "\n\n";
        }

        _infoText.text = textOut;

        float startTime = Time.time;
        yield return Yielders.Get(0.5f);
        if (entries[0].score > 0)
            yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait("Congrats " + entries[0].nickname + "! You are the winner"));
        
        // Clients are told to disconnect at 8 seconds, and the host disconnects itself at 10,
        // after them.
        while(Time.time - startTime < 8f)
            yield return null;

        photonView.RPC("DisconnectGameOverRpc", RpcTarget.All);

        while (Time.time - startTime < 10f)
            yield return null;
        
        ReturnToMenu();
    }

    [PunRPC]
    public void DisconnectGameOverRpc()
    {
        // The host ignores its own copy of the broadcast, because ShowGameEndScores disconnects it
        // later.
        if (_isServer)
        {
            return;
        }
        
        ReturnToMenu();
    }

    public void SubmitDub(string dub)
    {
        // Sent to the master client, which is the host for as long as the host is present.
        photonView.RPC("DubSubmittedRpc", RpcTarget.MasterClient, dub);
    }

    [PunRPC]
    public void DubSubmittedRpc(string dub, PhotonMessageInfo info)
    {
        // Dubs arriving outside the entry phase are dropped. A second dub from the same player
        // overwrites the first, and Remove simply finds nothing to remove.
        if (_state != GameState.UserSubmittingDubs)
        {
            return;
        }

        Debug.Log("Submitted " + dub);
        _waitingForInputPlayerIds.Remove(info.Sender.UserId);
        _currentRoundDubs[info.Sender.UserId] = dub;
    }

    public void SubmitVote(string userId)
    {
        photonView.RPC("SubmitVoteRpc", RpcTarget.MasterClient, userId);
    }

    [PunRPC]
    public void SubmitVoteRpc(string userId, PhotonMessageInfo info)
    {
        if (_state != GameState.VotingOnDubs)
        {
            return;
        }

        // A vote must name a player who submitted a dub this round, so votes for null or for
        // non-submitters are ignored.
        if (userId == null || !_currentRoundDubs.ContainsKey(userId))
        {
            return;
        }

        // Allows one vote per sender per round. A repeat vote, or a sender not on the waiting
        // list, fails the removal and is not counted.
        if (!_waitingForInputPlayerIds.Remove(info.Sender.UserId))
        {
            return;
        }

        if (!_currentRoundVotes.ContainsKey(userId))
        {
            _currentRoundVotes[userId] = 0;
        }

        if (!_gameScore.ContainsKey(userId))
        {
            _gameScore[userId] = 0;
        }

        // Each vote counts toward this round's result and toward the running game total.
        _currentRoundVotes[userId]++;
        _gameScore[userId]++;
    }

    [PunRPC]
    public void PlaybackDubsRpc()
    {
        _enterDubUi.gameObject.SetActive(false);
        _state = GameState.PlayingBackSubmittedDubs;
        if (_isServer)
        {
            // Host only: playback reuses the clip player's static audio source and reports back
            // through DubPlaybackComplete, which starts voting.
            _submittedDubPlaybackUi.SetupStaticSource(_playVideoToDub.GetStaticAudioSource());
            _submittedDubPlaybackUi.SetPlaybackCompleteCallback(DubPlaybackComplete);
            _submittedDubPlaybackUi.PlayDubs(_currentClip, _currentRoundDubs.Select(x => new SubmittedDub(x.Key, x.Key, x.Value, null)).ToList());
        }
    }
    
    bool CheckServerGone()
    {
        // Photon hands the master-client role to another player when the current master leaves. A
        // client that is not the host but finds itself master therefore means the host is gone,
        // and it tells everyone.
        if (!_isServer && PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("ServerGoneRpc", RpcTarget.All);
            return true;
        }
        return false;
    }

    [PunRPC]
    public void ServerGoneRpc()
    {
        _hostGone.SetActive(true);
        _mainUi.SetActive(false);
        _serverGone = true;
    }

    public void ReturnToMenu()
    {
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Runs for any disconnect cause, not only game over, and sends each side to its own menu
    /// scene.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        if (_isServer)
        {
            SceneManager.LoadScene("Scenes/LocalPlay/LocalPlayServerMenu");
            return;
        }
        
        SceneManager.LoadScene("Scenes/LocalPlay/LocalPlayClientMenu");
    }

    /// <summary>
    /// Row of a results table; dub is left null in the end-of-game entries.
    /// </summary>
    private struct LeaderboardEntry
    {
        public string userId;
        public string nickname;
        public int score;
        public string dub;
    }
}
