/*
 * Pauses a networked game by setting Time.timeScale to 0 and pausing the registered video players
 * that were actually advancing. Each unpaused LateUpdate samples every prepared player's playback
 * time and counts a player as playing when its time has moved since the last sample. Pause pauses
 * that set and remembers it; Resume plays them again and Reset clears the pause state. While
 * paused, the UI lists kickable players from LocalPlayWebGameManager.
 */
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;

public class LocalPlayWebPauseGame : MonoBehaviour
{
    /// <summary>
    /// Rewired action id read from player 0.
    /// </summary>
    private const int PAUSE_BUTTON = 7;

    private static LocalPlayWebPauseGame _instance;
    public static LocalPlayWebPauseGame Instance
    {
        get
        {
            // Cached after the first find; if none exists, the search repeats on every access.
            if (_instance == null)
            {
                _instance = FindObjectOfType<LocalPlayWebPauseGame>();
            }
            return _instance;
        }
    }

    [SerializeField] private GameObject _ui;
    [SerializeField] private TMP_Text _playersText;
    [SerializeField] private OptionsMenu _optionsMenu;

    private readonly List<IVideoPlayerWrapper> _videoPlayers = new List<IVideoPlayerWrapper>();
    private readonly List<IVideoPlayerWrapper> _pausedVideoPlayers = new List<IVideoPlayerWrapper>();
    /// <summary>
    /// Previous sample per player, used to detect movement.
    /// </summary>
    private readonly Dictionary<IVideoPlayerWrapper, float> _lastPlaybackTimes = new Dictionary<IVideoPlayerWrapper, float>();
    /// <summary>
    /// Rebuilt on every unpaused LateUpdate.
    /// </summary>
    private readonly HashSet<IVideoPlayerWrapper> _playingVideoPlayers = new HashSet<IVideoPlayerWrapper>();
    private ICanPauseChecker _pauseChecker;
    private List<PlayerAndColor> _playersCanKick = new List<PlayerAndColor>();
    private bool _isPaused;

    public static void CheckPause()
    {
        // Ignored when no instance exists or the game is already paused; Pause may still refuse.
        if (Instance != null && !Instance._isPaused)
        {
            Instance.Pause();
        }
    }

    public void SetPauseChecker(ICanPauseChecker checker)
    {
        _pauseChecker = checker;
    }

    public void AddVideoPlayer(IVideoPlayerWrapper videoPlayer)
    {
        // Duplicates are allowed, and RemoveVideoPlayer removes only one entry from
        // `_videoPlayers`.
        _videoPlayers.Add(videoPlayer);
    }

    public void RemoveVideoPlayer(IVideoPlayerWrapper videoPlayer)
    {
        // Removed from all four collections so a released player is neither sampled nor resumed.
        _videoPlayers.Remove(videoPlayer);
        _pausedVideoPlayers.Remove(videoPlayer);
        _lastPlaybackTimes.Remove(videoPlayer);
        _playingVideoPlayers.Remove(videoPlayer);
    }

    public void OpenOptions()
    {
        _optionsMenu.Open(null);
    }

    public bool IsPaused()
    {
        return _isPaused;
    }

    private void Update()
    {
        if (PhotonNetwork.InRoom && InputDeviceManager.Input.GetButtonDown(PAUSE_BUTTON))
        {
            TogglePause();
        }
    }

    private void LateUpdate()
    {
        // Sampling stops while paused, so the set captured before pausing stays intact.
        if (_isPaused)
        {
            return;
        }

        _playingVideoPlayers.Clear();
        foreach (IVideoPlayerWrapper videoPlayer in _videoPlayers)
        {
            if (!videoPlayer.IsPrepared())
            {
                continue;
            }

            // A player counts as playing only from its second sample on: 1.20 then 1.23 counts,
            // 1.23 then 1.23 does not, and the first sample only records.
            float time = videoPlayer.GetPlaybackTime();
            float lastTime;
            if (_lastPlaybackTimes.TryGetValue(videoPlayer, out lastTime) && time != lastTime)
            {
                _playingVideoPlayers.Add(videoPlayer);
            }
            _lastPlaybackTimes[videoPlayer] = time;
        }
    }

    public void TogglePause()
    {
        if (_isPaused)
        {
            Resume();
        }
        else
        {
            Pause();
        }
    }

    public void Pause()
    {
        // With no checker set, pausing is always allowed.
        if (_pauseChecker != null && !_pauseChecker.CanPause())
        {
            return;
        }

        _isPaused = true;
        Time.timeScale = 0f;
        // Built in the previous LateUpdate, because Update runs before LateUpdate. Players that
        // were already stopped stay stopped on resume.
        foreach (IVideoPlayerWrapper videoPlayer in _playingVideoPlayers)
        {
            videoPlayer.Pause();
            _pausedVideoPlayers.Add(videoPlayer);
        }

        _ui.SetActive(true);
        // The kick list is rebuilt on every pause.
        UpdatePlayersCanKick();
    }

    public void Resume()
    {
        foreach (IVideoPlayerWrapper videoPlayer in _pausedVideoPlayers)
        {
            // Players that are no longer prepared are skipped.
            if (videoPlayer.IsPrepared())
            {
                videoPlayer.Play(null);
            }
        }
        // Reset restores timeScale 1 and hides the UI.
        Reset();
    }

    private void UpdatePlayersCanKick()
    {
        // KickPlayer indexes into this snapshot.
        _playersCanKick = PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetPlayersCanKick();
        List<string> lines = new List<string>();
        for (int i = 0; i < _playersCanKick.Count; i++)
        {
            // Shown 1-based, while KickPlayer takes a 0-based index, so line "2. name" is
            // KickPlayer(1).
            lines.Add((i + 1) + ". " + _playersCanKick[i].name);
        }
        _playersText.text = string.Join("\n", lines);
    }

    public void KickPlayer(int index)
    {
        // Out-of-range indices are ignored.
        if (index < 0 || index >= _playersCanKick.Count)
        {
            return;
        }

        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.KickPlayer(_playersCanKick[index].userId);
        // Rebuilt so the numbers on screen match the indices again.
        UpdatePlayersCanKick();
    }

    public void ReturnToMenu()
    {
        // Reset first so Time.timeScale is back to 1 before leaving.
        Reset();
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.ReturnToMenu();
    }

    public void Quit()
    {
        Reset();
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.Quit();
    }

    /// <summary>
    /// Leaves `_videoPlayers`, `_lastPlaybackTimes` and the pause checker untouched.
    /// </summary>
    public void Reset()
    {
        _isPaused = false;
        Time.timeScale = 1f;
        _pausedVideoPlayers.Clear();
        _ui.SetActive(false);
    }
}
