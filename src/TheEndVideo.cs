/*
 * Plays one randomly chosen clip from the StreamingAssets TheEndClips folder. PrepareVideo must
 * run first: it disposes any previous player, builds a new 1658×892 player that fits the video
 * inside, and starts preparing it. PlayMovie shows the object, waits for preparation, plays the
 * clip and fades the image in. Callers poll IsVideoComplete, which turns true when the clip
 * reaches its end. Hide and DisposeVideoPlayer undo these steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TheEndVideo : MonoBehaviour
{
    private const string THE_END_FOLDER = "TheEndClips";

    [SerializeField] private RawImage _videoPlaybackTarget;

    private IVideoPlayerWrapper _videoPlayer;
    private bool _videoComplete;

    public void PrepareVideo()
    {
        DisposeVideoPlayer();
        List<string> clips = Utils.GetClipsFromStreamingAssetsFolder(THE_END_FOLDER);
        // The integer Random.Range excludes its maximum, so every clip in the list can be chosen.
        string clip = clips[Random.Range(0, clips.Count)];
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject, clip,
            THE_END_FOLDER, 1658, 892, false, VideoAspectRatio.FitInside);
        _videoPlayer.Prepare();
    }

    public void PlayMovie(float transitionTime)
    {
        // Resets the flag so a completion from an earlier play does not carry over.
        _videoComplete = false;
        gameObject.SetActive(true);
        StartCoroutine(PlayMovieRoutine(transitionTime));
    }

    private IEnumerator PlayMovieRoutine(float transitionTime)
    {
        // Keeps the image invisible while the player is still preparing.
        _videoPlaybackTarget.SetAlpha(0f);
        while (!_videoPlayer.IsPrepared())
        {
            yield return null;
        }

        Debug.Log("Playing the end video");
        // The clip ends when the loop point is reached, so this marks completion.
        _videoPlayer.SetLoopPointReachedCallback(VideoComplete);
        _videoPlayer.Play(_videoPlaybackTarget);

        float elapsed = 0f;
        // Lerp clamps to 1, so the last frame is fully opaque; with a transition time of zero it
        // still runs one frame and ends at alpha 1.
        while (elapsed <= transitionTime)
        {
            elapsed += Time.deltaTime;
            _videoPlaybackTarget.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / transitionTime));
            yield return null;
        }
    }

    private void VideoComplete(IVideoPlayerWrapper videoPlayer)
    {
        _videoComplete = true;
    }

    public bool IsVideoComplete()
    {
        return _videoComplete;
    }

    public void Hide()
    {
        // Stops a fade that is still running, so it cannot raise the alpha again after the image
        // is hidden.
        StopAllCoroutines();
        _videoPlaybackTarget.SetAlpha(0f);
        gameObject.SetActive(false);
    }

    public void DisposeVideoPlayer()
    {
        if (_videoPlayer == null)
        {
            return;
        }

        _videoPlayer.Dispose();
        // Clears the field so a second call does nothing.
        _videoPlayer = null;
    }
}
