/*
 * Implements IVideoPlayerWrapper over Unity's VideoPlayer. The constructor adds a VideoPlayer to
 * the given object and renders into the wrapper's own RenderTexture of the given size. When the
 * object has an AudioSource, sound goes through it. The usual order is Prepare, then waiting for
 * the callback or IsPrepared, then Play with a RawImage that shows the texture. Dispose unhooks
 * the events, stops and destroys the component and releases the texture. After that, Play, Pause,
 * IsPrepared and the getters fall back to doing nothing or returning zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class UnityVideoPlayerWrapper : IVideoPlayerWrapper
{
    private VideoPlayer _videoPlayer;
    private RenderTexture _renderTexture;
    /// <summary>
    /// There is only one callback of each kind; Prepare and SetLoopPointReachedCallback replace the
    /// stored one.
    /// </summary>
    private Action<IVideoPlayerWrapper> _onPrepared;
    private Action<IVideoPlayerWrapper> _onLoopPointReached;

    public UnityVideoPlayerWrapper(GameObject gameObject, string filePath, int width, int height, VideoAspectRatio aspectRatio)
    {
        // A depth of 0 means the texture has no depth buffer, only color.
        _renderTexture = new RenderTexture(width, height, 0);
        _renderTexture.Create();

        _videoPlayer = gameObject.AddComponent<VideoPlayer>();
        // Off so that nothing plays until Play is called.
        _videoPlayer.playOnAwake = false;
        _videoPlayer.url = filePath;
        _videoPlayer.renderMode = VideoRenderMode.RenderTexture;
        _videoPlayer.targetTexture = _renderTexture;
        _videoPlayer.aspectRatio = aspectRatio;

        // The video's sound goes through the object's AudioSource when it has one, so its volume can be faded.
        AudioSource audioSource = gameObject.GetComponent<AudioSource>();
        if (audioSource != null)
        {
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            _videoPlayer.SetTargetAudioSource(0, audioSource);
        }

        // Unity events are forwarded to the stored callbacks; Dispose removes these handlers.
        _videoPlayer.prepareCompleted += PrepareCompleted;
        _videoPlayer.loopPointReached += LoopPointReached;
    }

    public void Prepare(Action<IVideoPlayerWrapper> onPrepared = null)
    {
        // A null callback is allowed; callers then poll IsPrepared.
        _onPrepared = onPrepared;
        _videoPlayer.Prepare();
    }

    public bool IsPrepared()
    {
        return _videoPlayer != null && _videoPlayer.isPrepared;
    }

    public void Play(RawImage target, AudioSource audioTarget = null)
    {
        if (_videoPlayer == null)
        {
            return;
        }

        if (target != null)
        {
            target.texture = _renderTexture;
        }

        // An audio target given here overrides the routing chosen in the constructor.
        if (audioTarget != null)
        {
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            _videoPlayer.SetTargetAudioSource(0, audioTarget);
        }

        _videoPlayer.Play();
    }

    public void Pause()
    {
        _videoPlayer?.Pause();
    }

    public void SetLooping(bool loop)
    {
        _videoPlayer.isLooping = loop;
    }

    public void SetLoopPointReachedCallback(Action<IVideoPlayerWrapper> callback)
    {
        _onLoopPointReached = callback;
    }

    public void SetPlaybackTime(float time)
    {
        _videoPlayer.time = time;
    }

    public float GetPlaybackTime()
    {
        // VideoPlayer reports time and length as doubles, so they are narrowed to float.
        return _videoPlayer == null ? 0f : (float)_videoPlayer.time;
    }

    public long GetCurrentFrame()
    {
        return _videoPlayer == null ? 0 : _videoPlayer.frame;
    }

    public float GetClipLength()
    {
        return _videoPlayer == null ? 0f : (float)_videoPlayer.length;
    }

    public void Dispose()
    {
        if (_videoPlayer == null)
        {
            return;
        }

        // The handlers are unhooked first, so no callback can fire for a wrapper that has been
        // disposed.
        _videoPlayer.prepareCompleted -= PrepareCompleted;
        _videoPlayer.loopPointReached -= LoopPointReached;
        _videoPlayer.Stop();
        // Object.Destroy removes the component at the end of the current frame.
        UnityEngine.Object.Destroy(_videoPlayer);
        _videoPlayer = null;

        // Frees the texture's GPU memory. A second Dispose returns early because the player is
        // already null, so the texture is released only once.
        _renderTexture.Release();
        _onPrepared = null;
        _onLoopPointReached = null;
    }

    private void PrepareCompleted(VideoPlayer source)
    {
        _onPrepared?.Invoke(this);
    }

    private void LoopPointReached(VideoPlayer source)
    {
        _onLoopPointReached?.Invoke(this);
    }
}
