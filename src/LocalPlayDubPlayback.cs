/*
 * PlayDubs runs one coroutine that calls PlayClipWithDub for each pass, waiting for each pass to
 * finish before the next. Each pass creates, prepares and plays a fresh video player. Every frame
 * it reads the playback time to switch the subtitles and static. It starts a nested SpeakDub
 * coroutine at the dub's start time. SetupStaticSource must be called before playback, because
 * SetStatic uses that source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Plays the round's clip once for each dub (twice with repeat clip on): static over the dub's part with the dub spoken in it.
public class LocalPlayDubPlayback : MonoBehaviour
{
    private const float MaxStaticVolume = 0.3f;
    /// <summary>
    /// Applied only between different dubs, and only when the delayBetweenDubs setting is on.
    /// </summary>
    private const float DelayBetweenDubsSeconds = 2f;

    [SerializeField] private RawImage _videoPlaybackTarget;
    [SerializeField] private AudioSource _videoAudioSource;
    [SerializeField] private AudioSource _dubAudioSource;

    private AudioSource _staticAudioSource;
    private Action _onPlaybackComplete;
    private IVideoPlayerWrapper _videoPlayer;
    /// <summary>
    /// Reset at the start of each pass and set by the end-of-clip callback.
    /// </summary>
    private bool _isVideoComplete;

    public void SetPlaybackCompleteCallback(Action callback)
    {
        _onPlaybackComplete = callback;
    }

    public void SetupStaticSource(AudioSource staticSource)
    {
        _staticAudioSource = staticSource;
    }

    public void PlayDubs(string clip, List<SubmittedDub> dubs)
    {
        gameObject.SetActive(true);
        StartCoroutine(PlayDubsRoutine(clip, dubs));
    }

    private IEnumerator PlayDubsRoutine(string clip, List<SubmittedDub> dubs)
    {
        SRTParser subtitles = new SRTParser(clip);
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        // For example, three dubs with repeatClip on give six passes in total.
        int timesPerDub = settings.repeatClip ? 2 : 1;

        // An empty list plays nothing; the subtitles are cleared and the callback runs straight
        // away.
        for (int i = 0; i < dubs.Count; i++)
        {
            for (int repeat = 0; repeat < timesPerDub; repeat++)
            {
                // Yielding the nested coroutine makes the passes run strictly one after another.
                yield return StartCoroutine(PlayClipWithDub(clip, subtitles, dubs[i]));
            }

            // With three dubs, the pause comes after the first and second dubs only.
            if (settings.delayBetweenDubs && i < dubs.Count - 1)
            {
                yield return Yielders.Get(DelayBetweenDubsSeconds);
            }
        }

        VideoPlaybackSubtitles.Instance.SetText("", false);
        _onPlaybackComplete?.Invoke();
    }

    private IEnumerator PlayClipWithDub(string clip, SRTParser subtitles, SubmittedDub dub)
    {
        // Reset before the new player exists, so a flag left over from the previous pass cannot
        // end this one.
        _isVideoComplete = false;
        // A fresh player per pass; the previous one was disposed at the end of its pass.
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, clip, loops: false);
        _videoPlayer.SetLoopPointReachedCallback(VideoComplete);
        _videoPlayer.Prepare();
        while (!_videoPlayer.IsPrepared())
        {
            yield return null;
        }

        _videoAudioSource.volume = 1f;
        _videoPlayer.Play(_videoPlaybackTarget, _videoAudioSource);

        // May be null; the whole clip then plays with ordinary subtitles, static never starts and
        // nothing is spoken.
        SRTParser.SubtitleItem dubItem = subtitles.GetDub();
        bool dubStarted = false;
        bool speaking = false;
        // Three phases run, keyed on time. Before the dub start, the subtitle at the current time
        // is shown. At the start, the video audio switches to static, the dub text is shown and
        // speech begins. Once speech has finished and the dub's end time has passed, the normal
        // audio and subtitles return. While speech runs past the end time, the static and dub text
        // stay.
        while (!_isVideoComplete)
        {
            float time = _videoPlayer.GetPlaybackTime();
            // `dubStarted` ensures speech starts only once per pass.
            if (!dubStarted && dubItem != null && time >= dubItem.startTime)
            {
                dubStarted = true;
                SetStatic(true);
                VideoPlaybackSubtitles.Instance.SetText(dub.displayText, true);
                speaking = true;
                StartCoroutine(SpeakDub(dub));
            }
            else if (!dubStarted)
            {
                SRTParser.SubtitleItem item = subtitles.GetSubtitleAt(time);
                VideoPlaybackSubtitles.Instance.SetText(item != null ? item.text : "", false);
            }
            else if (!speaking && time >= dubItem.endTime)
            {
                // This branch repeats every frame after the end time, setting the volumes and
                // subtitle again each time.
                SetStatic(false);
                SRTParser.SubtitleItem item = subtitles.GetSubtitleAt(time);
                // Items marked as the dub are blanked, so the original line does not reappear
                // after the spoken dub.
                VideoPlaybackSubtitles.Instance.SetText(item != null && !item.IsDub() ? item.text : "", false);
            }
            yield return null;
        }

        // If the clip ends before speech does, the static keeps playing until speech finishes.
        while (speaking)
        {
            yield return null;
        }
        SetStatic(false);
        // Disposed here so the next pass starts with a new player.
        DisposeVideoPlayer();

        // Captures `dubItem` and `speaking`; it is only started once `dubItem` is known to be
        // non-null.
        IEnumerator SpeakDub(SubmittedDub submittedDub)
        {
            // Trimmed from the end of every part; null counts as 0.
            float? cutOff = WtdTtsManager.Instance.GetTtsEndOfClipCutOffTime(null);
            foreach (var part in submittedDub.toPlayback)
            {
                float waited = 0f;
                // Each part may wait up to the dub's duration for its clip. For a dub from 2.5 s
                // to 5.0 s, that is up to 2.5 s per part, and parts still missing after that are
                // skipped. Time.deltaTime is 0 while Time.timeScale is 0, so the wait does not
                // advance during a pause.
                while (part.audioClip == null && waited < dubItem.endTime - dubItem.startTime)
                {
                    waited += Time.deltaTime;
                    yield return null;
                }
                if (part.audioClip == null)
                {
                    continue;
                }

                Debug.Log("[tts] " + part.audioClip.name);
                _dubAudioSource.clip = part.audioClip;
                _dubAudioSource.Play();
                // A 3.2 s clip with a 0.2 s cut-off stops at 3.0 s. If the cut-off is longer than
                // the clip, the loop below ends at once.
                float playTime = part.audioClip.length - (cutOff ?? 0f);
                // Also stops early if the source finishes on its own.
                while (_dubAudioSource.isPlaying && _dubAudioSource.time < playTime)
                {
                    yield return null;
                }
                _dubAudioSource.Stop();
            }
            // Clearing this releases both the restore phase and the wait after the clip ends.
            speaking = false;
        }
    }

    private void SetStatic(bool on)
    {
        // The video is silenced while static plays, and static volume is reset to the maximum
        // every time.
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
        _isVideoComplete = true;
    }

    /// <summary>
    /// Disabling mid-playback stops all passes; the completion callback is then never invoked.
    /// </summary>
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
