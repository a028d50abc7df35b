/*
 * PlayVideo resets the round state, parses the clip's subtitles, reports the dub gender to the web
 * manager, and prepares a new player. PrepareComplete starts playback and a per-frame
 * PlaybackRoutine. That routine blanks dub-marked subtitles and switches static on and off at the
 * dub's boundaries. The end-of-clip callback sets the flags that callers poll through
 * HasPlayedFirstFrame and IsVideoComplete.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Plays the round's clip before the players write their dubs, with static over the part they will dub.
public class LocalPlayVideoToDub : MonoBehaviour
{
    private const float MaxStaticVolume = 0.3f;

    [SerializeField] private RawImage _videoPlaybackTarget;
    [SerializeField] private AudioSource _videoAudioSource;
    [SerializeField] private AudioSource _staticAudioSource;

    private IVideoPlayerWrapper _videoPlayer;
    private SRTParser _subtitles;
    private bool _hasPlayedFirstFrame;
    private bool _isVideoComplete;

    /// <summary>
    /// Exposes the static source so other objects can play the same sound.
    /// </summary>
    public AudioSource GetStaticAudioSource()
    {
        return _staticAudioSource;
    }

    public void PlayVideo(string clip)
    {
        gameObject.SetActive(true);
        // Calling PlayVideo again drops the earlier player and restarts from the beginning.
        DisposeVideoPlayer();
        _hasPlayedFirstFrame = false;
        _isVideoComplete = false;

        _subtitles = new SRTParser(clip);
        LocalPlayWebGameManager manager = LocalPlayWebGameManager.Instance;
        // The web manager instance may be absent; the gender is then not reported.
        if (manager != null)
        {
            manager.SetCurrentRoundDubGender(_subtitles.GetDubGender());
        }

        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, clip, loops: false);
        _videoPlayer.SetLoopPointReachedCallback(VideoComplete);
        // Playback starts from the callback rather than by polling IsPrepared.
        _videoPlayer.Prepare(PrepareComplete);
    }

    public bool HasPlayedFirstFrame()
    {
        return _hasPlayedFirstFrame;
    }

    public bool IsVideoComplete()
    {
        return _isVideoComplete;
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        _videoAudioSource.volume = 1f;
        videoPlayer.Play(_videoPlaybackTarget, _videoAudioSource);
        StartCoroutine(PlaybackRoutine(videoPlayer));
    }

    private IEnumerator PlaybackRoutine(IVideoPlayerWrapper videoPlayer)
    {
        bool staticOn = false;
        while (!_isVideoComplete)
        {
            // OR-assignment latches the flag: once a frame index above 0 is seen, it stays true
            // for this video.
            _hasPlayedFirstFrame |= videoPlayer.GetCurrentFrame() > 0;

            SRTParser.SubtitleItem item = _subtitles.GetSubtitleAt(videoPlayer.GetPlaybackTime());
            bool inDub = item != null && item.IsDub();
            // Dub-marked text is never shown; only non-dub items appear.
            VideoPlaybackSubtitles.Instance.SetText(item == null || inDub ? "" : item.text, false);

            // Static is toggled only on a change, so the static source is not restarted every
            // frame.
            if (inDub != staticOn)
            {
                staticOn = inDub;
                SetStatic(staticOn);
            }
            yield return null;
        }
    }

    private void SetStatic(bool on)
    {
        _videoAudioSource.volume = on ? 0f : 1f;
        _staticAudioSource.volume = MaxStaticVolume;
        if (on)
        {
            _staticAudioSource.Play();
        }
        else
        {
            _staticAudioSource.Stop();
        }
    }

    private void VideoComplete(IVideoPlayerWrapper videoPlayer)
    {
        // Forced true so a caller waiting on the first frame still proceeds even if no frame above
        // 0 was ever sampled.
        _hasPlayedFirstFrame = true;
        _isVideoComplete = true;
        // Restores the video audio and clears subtitles; PlaybackRoutine exits on its next check.
        SetStatic(false);
        VideoPlaybackSubtitles.Instance.SetText("", false);
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        DisposeVideoPlayer();
    }

    private void DisposeVideoPlayer()
    {
        _videoPlayer?.Dispose();
        _videoPlayer = null;
    }
}
