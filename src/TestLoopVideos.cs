/*
 * Lets a tester step through video clips with menu buttons while looping the current clip by hand.
 * _clips holds the clip names and _index the current one. Update moves the index on previous or
 * next and calls PlayNext, which disposes the old player and builds one for the clip at _index.
 * Because looping is off, the loop-point callback rewinds to zero and plays again.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TestLoopVideos : MonoBehaviour
{
    /// <summary>
    /// Action ids passed to InputDeviceManager.Input.GetButtonDown.
    /// </summary>
    private const int MenuPreviousAction = 4;
    private const int MenuNextAction = 5;
    private const int MenuSelectAction = 1;

    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private TMP_Text _text;
    private List<string> _clips;
    private List<string> _theEndClips;
    private int _index;

    private IVideoPlayerWrapper _videoPlayer;
    
    private void Awake()
    {
        _clips = Utils.GetClipsFromStreamingAssetsFolder("VideoClips");
        _theEndClips = Utils.GetClipsFromStreamingAssetsFolder("TheEndClips");
        // With the end-clip list cleared, AddRange adds nothing and every clip resolves to the
        // VideoClips folder.
        _theEndClips.Clear();

        _clips.AddRange(_theEndClips);
        PlayNext();
    }

    private void Update()
    {
        if (InputDeviceManager.Input.GetButtonDown(MenuPreviousAction))
        {
            // The index wraps around: with three clips, previous from 0 goes to 2 and next from 2
            // goes to 0.
            _index--;
            if (_index < 0)
            {
                _index = _clips.Count - 1;
            }
        }
        else if (InputDeviceManager.Input.GetButtonDown(MenuNextAction))
        {
            _index++;
            if (_index >= _clips.Count)
            {
                _index = 0;
            }
        }
        else
        {
            // Select stops playback by disposing the player without loading another; on frames
            // with none of the three buttons, the method returns before PlayNext.
            if (InputDeviceManager.Input.GetButtonDown(MenuSelectAction))
            {
                DisposeVideoPlayer();
            }

            return;
        }

        PlayNext();
    }

    private void DisposeVideoPlayer()
    {
        _videoPlayer?.Dispose();
        _videoPlayer = null;
    }

    private void PlayNext()
    {
        DisposeVideoPlayer();
        _text.text = _clips[_index];

        string folder = _theEndClips.Contains(_clips[_index]) ? "TheEndClips" : "VideoClips";
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _clips[_index], folder, 1658, 892);
        _videoPlayer.SetLooping(false);
        _videoPlayer.Prepare(PrepareComplete);
    }

    private void PrepareComplete(IVideoPlayerWrapper vp)
    {
        _videoPlayer.Play(_playbackTarget);
        // The callback is set after Play and set again on each rewind, because LoopPointReached
        // calls back into this method.
        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
    }

    private void LoopPointReached(IVideoPlayerWrapper vp)
    {
        _videoPlayer.SetPlaybackTime(0);
        PrepareComplete(_videoPlayer);
    }
}
