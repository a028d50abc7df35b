/*
 * Plays interface and countdown effects on one AudioSource and voice-overs on a second, both added
 * in Awake. It also plays clips a coroutine can wait on, each on its own temporary source kept in
 * a list so that CleanupAudioSources can stop and remove them all at once. Every playback goes
 * through Play, which stops the source first, so a new effect on a shared source cuts off the one
 * before it. The rest hands out the voice-over clips set in the inspector and passes integer
 * volume settings to AudioMixerManager under its named mixer parameters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
    public enum UiSfx
    {
        MenuSelect,
        MenuError
    }

    [SerializeField] private AudioClip _menuSelectClip;
    [SerializeField] private AudioClip _menuErrorClip;
    [SerializeField] private AudioClip _countdownTickClip;
    [SerializeField] private AudioClip _countdownEndClip;
    [SerializeField] private AudioClip _introClip;
    [SerializeField] private AudioClip _creditScrollClip;
    [SerializeField] private AudioClip[] _roundClips;
    [SerializeField] private AudioClip _finalRoundClip;
    [SerializeField] private AudioClip _enterDubClip;
    [SerializeField] private AudioClip _noDubEnteredClip;
    [SerializeField] private AudioClip _voteTimeClip;
    [SerializeField] private AudioClip _timeRunningOutDubClip;
    [SerializeField] private AudioClip _timeRunningOutVoteClip;
    [SerializeField] private AudioClip _quitGameVoiceOver;

    private AudioSource _sfxSource;
    private AudioSource _voiceOverSource;
    private readonly List<AudioSource> _clipSources = new List<AudioSource>();

    /// <summary>
    /// Both shared sources exist only after this runs, so any Play method called before Awake would
    /// find them null.
    /// </summary>
    private void Awake()
    {
        _sfxSource = gameObject.AddComponent<AudioSource>();
        _voiceOverSource = gameObject.AddComponent<AudioSource>();
    }

    public void PlayUiSfx(UiSfx sfx, float volume = 1f)
    {
        // Any value other than MenuSelect plays the error clip.
        Play(_sfxSource, sfx == UiSfx.MenuSelect ? _menuSelectClip : _menuErrorClip, volume);
    }

    public void PlayCountdownSfx(int seconds)
    {
        // A positive count plays the tick and zero or below plays the end sound, so a countdown of
        // 3, 2, 1, 0 gives three ticks and then the end clip.
        Play(_sfxSource, seconds > 0 ? _countdownTickClip : _countdownEndClip, 1f);
    }

    public void PlayVoiceOver(AudioClip clip)
    {
        Play(_voiceOverSource, clip, 1f);
    }

    /// <summary>
    /// Each call gets its own new source, so several waited-on clips can overlap without stopping
    /// one another or the shared sources.
    /// </summary>
    public IEnumerator PlayAudioClipAndWait(AudioClip clip)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        _clipSources.Add(source);
        Play(source, clip, 1f);
        // Unity's overloaded equality makes a destroyed component compare equal to null, so the
        // wait also ends when CleanupAudioSources destroys this source mid-clip, and the removal
        // below is then skipped.
        while (source != null && source.isPlaying)
        {
            yield return null;
        }

        if (source != null)
        {
            _clipSources.Remove(source);
            Destroy(source);
        }
    }

    /// <summary>
    /// Stops and destroys every waited-on source and empties the list. The voice-over source is
    /// only stopped and is kept for reuse, and the effects source is left playing.
    /// </summary>
    public void CleanupAudioSources()
    {
        foreach (AudioSource source in _clipSources)
        {
            source.Stop();
            Destroy(source);
        }

        _clipSources.Clear();
        _voiceOverSource.Stop();
    }

    /// <summary>
    /// Stopping before the clip is swapped makes every call restart from the beginning instead of
    /// carrying on with the old clip.
    /// </summary>
    private void Play(AudioSource source, AudioClip clip, float volume)
    {
        source.Stop();
        source.clip = clip;
        source.volume = volume;
        source.Play();
        Debug.Log("[audio] " + clip.name);
    }

    public AudioClip GetCreditScrollClip()
    {
        return _creditScrollClip;
    }

    /// <summary>
    /// With numberOfRounds at 5, round 5 or any later round gets the final-round clip. Round 2 gets
    /// _roundClips[1]. Round 7 of 10 with four clips is clamped to Min(7, 4) - 1 = 3, the last
    /// clip.
    /// </summary>
    public AudioClip GetNextRoundAudioClip(int round)
    {
        if (round >= SaveDataManager.Instance.GetGameSettings().numberOfRounds)
        {
            return _finalRoundClip;
        }

        return _roundClips[Mathf.Min(round, _roundClips.Length) - 1];
    }

    public AudioClip GetEnterDubClip()
    {
        return _enterDubClip;
    }

    public AudioClip GetNoDubEnteredClip()
    {
        return _noDubEnteredClip;
    }

    public AudioClip GetVoteTimeClip()
    {
        return _voteTimeClip;
    }

    public AudioClip GetTimeRunningOutDubClip()
    {
        return _timeRunningOutDubClip;
    }

    public AudioClip GetTimeRunningOutVoteClip()
    {
        return _timeRunningOutVoteClip;
    }

    public AudioClip GetQuitGameVoiceOver()
    {
        return _quitGameVoiceOver;
    }

    public AudioClip GetIntroClip()
    {
        return _introClip;
    }

    /// <summary>
    /// The integer is turned into decibels by AudioMixerManager.SetVolume, so all five setters
    /// share its scale.
    /// </summary>
    public void SetMasterVolume(int volume)
    {
        Singleton<AudioMixerManager>.Instance.SetVolume(AudioMixerManager.MASTER_VOLUME, volume);
    }

    public void SetMusicVolume(int volume)
    {
        Singleton<AudioMixerManager>.Instance.SetVolume(AudioMixerManager.MUSIC_VOLUME, volume);
    }

    public void SetVoiceOverVolume(int volume)
    {
        Singleton<AudioMixerManager>.Instance.SetVolume(AudioMixerManager.VOICE_OVER_VOLUME, volume);
    }

    public void SetSfxVolume(int volume)
    {
        Singleton<AudioMixerManager>.Instance.SetVolume(AudioMixerManager.SFX_VOLUME, volume);
    }

    public void SetVideoClipVolume(int volume)
    {
        Singleton<AudioMixerManager>.Instance.SetVolume(AudioMixerManager.VIDEO_VOLUME, volume);
    }
}
