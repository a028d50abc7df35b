/*
 * Turns integer volume settings into decibels and writes them to the named exposed parameters of
 * one AudioMixer. Start applies every saved volume from the game settings once, and the public
 * setters change a single parameter later.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerManager : Singleton<AudioMixerManager>
{
    public const string MASTER_VOLUME = "MasterVolume";
    public const string MUSIC_VOLUME = "MusicVolume";
    public const string VOICE_OVER_VOLUME = "VoiceOverVolume";
    public const string SFX_VOLUME = "SfxVolume";
    public const string VIDEO_VOLUME = "VideoVolume";
    public const string DUB_VOLUME = "DubVolume";
    public const string DUB_SFX_VOLUME = "DubSfxVolume";

    /// <summary>
    /// Used for a volume of zero or below, where the logarithm below would give negative infinity.
    /// </summary>
    private const float MIN_DECIBELS = -80f;

    [SerializeField] private AudioMixer _audioMixer;

    private void Start()
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        SetVolume(MASTER_VOLUME, settings.masterVolume);
        SetVolume(MUSIC_VOLUME, settings.musicVolume);
        SetVolume(VOICE_OVER_VOLUME, settings.voiceOverVolume);
        SetVolume(SFX_VOLUME, settings.sfxVolume);
        SetVolume(VIDEO_VOLUME, settings.videoVolume);
        SetDubVolume(settings.dubVolume);
        SetDubSfxVolume(settings.dubSfxVolume);
    }

    public void SetDubVolume(int volume)
    {
        SetVolume(DUB_VOLUME, volume);
    }

    public void SetDubSfxVolume(int volume)
    {
        SetVolume(DUB_SFX_VOLUME, volume);
    }

    public void SetVolume(string parameter, int volume)
    {
        // Dividing by 10 makes 10 the 0 dB point: 5 gives about -6 dB, 1 gives -20 dB, and 20
        // boosts by about +6 dB.
        float decibels = volume <= 0 ? MIN_DECIBELS : Mathf.Log10(volume / 10f) * 20f;
        _audioMixer.SetFloat(parameter, decibels);
    }
}
