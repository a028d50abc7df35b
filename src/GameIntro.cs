/*
 * Plays an intro video on a shared video player and tracks when the first round may start.
 * SetupVideoPlayer builds and prepares the player in advance. ShowIntro either starts a coroutine
 * that waits for preparation and then plays, or, with no video, allows the round at once. The
 * `_canStartFirstRound` flag is set by the video's end callback or by SkipIntro, and callers poll
 * it through CanStartFirstRound.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class GameIntro : MonoBehaviour
{
    private const string INTRO_VIDEO = "Intro.mp4";

    [SerializeField] private RawImage _videoPlaybackTarget;

    private IVideoPlayerWrapper _videoPlayer;
    /// <summary>
    /// Invoked once on every ShowIntro call, before playback starts.
    /// </summary>
    private Action _callback;
    private bool _canStartFirstRound;

    public void SetupVideoPlayer()
    {
        // Disposes any earlier player first, so calling this twice keeps only one player alive.
        DisposeVideoPlayer();
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject, INTRO_VIDEO,
            "UiVideo", 1920, 1080, false, VideoAspectRatio.FitInside);
        _videoPlayer.Prepare();
    }

    public void SetupCallBack(Action callback)
    {
        _callback = callback;
    }

    public void ShowIntro(bool playVideo = true)
    {
        gameObject.SetActive(true);
        _callback?.Invoke();
        // With playVideo false the round may start at once and no coroutine runs.
        _canStartFirstRound = !playVideo;
        if (playVideo)
        {
            StartCoroutine(PlayIntro());
        }
    }

    private IEnumerator PlayIntro()
    {
        // Needs SetupVideoPlayer to have run since the last dispose, because `_videoPlayer` is
        // dereferenced here.
        while (!_videoPlayer.IsPrepared())
        {
            yield return null;
        }

        Debug.Log("Playing the intro video");
        // Registered before Play so the end of the clip always flips `_canStartFirstRound`.
        _videoPlayer.SetLoopPointReachedCallback(IntroComplete);
        _videoPlayer.Play(_videoPlaybackTarget);
        _videoPlaybackTarget.SetAlpha(1f);
    }

    private void IntroComplete(IVideoPlayerWrapper videoPlayer)
    {
        _canStartFirstRound = true;
    }

    public void SkipIntro()
    {
        // A second skip, or a skip after the video ended, does nothing.
        if (_canStartFirstRound)
        {
            return;
        }

        Debug.Log("Intro skipped");
        StopAllCoroutines();
        // The player may be null if Hide or DisposeVideoPlayer ran earlier.
        _videoPlayer?.Pause();
        _videoPlaybackTarget.SetAlpha(0f);
        _canStartFirstRound = true;
    }

    public bool CanStartFirstRound()
    {
        return _canStartFirstRound;
    }

    public void Hide()
    {
        StopAllCoroutines();
        // Hide releases the player, so SetupVideoPlayer must run again before the next video
        // intro.
        DisposeVideoPlayer();
        gameObject.SetActive(false);
    }

    public void DisposeVideoPlayer()
    {
        _videoPlaybackTarget.SetAlpha(0f);
        if (_videoPlayer == null)
        {
            return;
        }

        _videoPlayer.Dispose();
        _videoPlayer = null;
    }
}
