/*
 * Wraps a video player behind one interface covering preparation, playback, looping, an
 * end-of-clip callback, seeking and timing queries. Callers in these files prepare the player,
 * then either poll IsPrepared or pass an onPrepared callback before calling Play.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public interface IVideoPlayerWrapper : IDisposable
{
    void Prepare(Action<IVideoPlayerWrapper> onPrepared = null);
    bool IsPrepared();
    /// <summary>
    /// LocalPlayWebPauseGame resumes players by calling this with a null target.
    /// </summary>
    void Play(RawImage target, AudioSource audioTarget = null);
    void Pause();
    void SetLooping(bool loop);
    void SetLoopPointReachedCallback(Action<IVideoPlayerWrapper> callback);
    void SetPlaybackTime(float time);
    float GetPlaybackTime();
    long GetCurrentFrame();
    float GetClipLength();
}
