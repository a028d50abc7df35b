/*
 * Speak and SpeakAndWait send a web request, wait for the reply and decode the base64 audio. They
 * then play the clip on an idle AudioSource from a pool that only grows. GenerateAudioClip hands
 * back the clip without playing it. IsSpeaking is true while a request is in flight or any pooled
 * source is playing. SilenceAll bumps a counter, zeroes the pending count and stops the coroutines
 * and sources. A request that finishes after a silence sees the changed counter and is dropped.
 * The trailing-silence table and the language list hold only en-US.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;
using UnityEngine.Networking;

// Speech from the cloud text-to-speech service: its LINEAR16 audio made into AudioClips.
public class WtdGoogleCloudTtsManager : MonoBehaviour
{
    /// <summary>
    /// Language code mapped to a display name for the front end.
    /// </summary>
    private static readonly Dictionary<string, string> LanguageOptions = new Dictionary<string, string>
    {
        { "en-US", "English (US)" }
    };

    // Seconds of trailing silence the service leaves at the end of its audio.
    private static readonly Dictionary<string, float> EndOfClipCutOffTimes = new Dictionary<string, float>
    {
        { "en-US", 0.1f }
    };

    private readonly List<AudioSource> _sources = new List<AudioSource>();
    /// <summary>
    /// Frequency used for bare PCM with no RIFF header; SetSampleRate changes it.
    /// </summary>
    private double _sampleRate = 24000;
    /// <summary>
    /// Requests still waiting for audio; SilenceAll resets this to 0.
    /// </summary>
    private int _pendingSpeeches;
    /// <summary>
    /// Goes up on every SilenceAll, so earlier requests can tell that they were silenced.
    /// </summary>
    private int _silenceCount;

    public bool IsSpeaking()
    {
        // The pending count covers the gap between sending a request and starting playback.
        return _pendingSpeeches > 0 || _sources.Exists(source => source.isPlaying);
    }

    public void SilenceAll()
    {
        _silenceCount++;
        _pendingSpeeches = 0;
        // StopAllCoroutines only stops coroutines that run on this object. A caller running
        // SpeakAndWait in its own coroutine keeps going, and it is the counter check that stops
        // that caller.
        StopAllCoroutines();
        foreach (AudioSource source in _sources)
        {
            source.Stop();
        }
    }

    public void Speak(string text, Gender? gender, string languageCode)
    {
        StartCoroutine(SpeakAndWait(text, gender, languageCode));
    }

    public IEnumerator SpeakAndWait(string text, Gender? gender, string languageCode)
    {
        Debug.Log("[tts] " + text);
        int silenceCount = _silenceCount;
        _pendingSpeeches++;

        AudioClip clip = null;
        yield return RequestAudioClip(text, gender, generated => clip = generated);
        // A silence happened during the request. The method leaves without decrementing, because
        // SilenceAll has already zeroed the count, which would otherwise fall below zero.
        if (silenceCount != _silenceCount)
        {
            yield break;
        }
        _pendingSpeeches--;

        if (clip == null)
        {
            // A failed request plays nothing, but it still left the pending count above.
            yield break;
        }

        AudioSource source = GetFreeSource();
        source.clip = clip;
        source.Play();
        // Waits until playback ends or the source is handed a different clip.
        while (source.isPlaying && source.clip == clip)
        {
            yield return null;
        }
    }

    public void GenerateAudioClip(string text, Gender? gender, Crosstales.RTVoice.AudioClipGenerated callback, string languageCode)
    {
        StartCoroutine(RequestAudioClip(text, gender, clip => callback(clip)));
    }

    public float? GetTtsEndOfClipCutOffTime(string languageCode)
    {
        // A null language code falls back to the default language; a code with no entry gives
        // null.
        if (EndOfClipCutOffTimes.TryGetValue(languageCode ?? WtdTtsManager.GetDefaultLanguage(), out float cutOff))
        {
            return cutOff;
        }
        return null;
    }

    public Dictionary<string, string> GetLanguageOptionsForFrontEnd()
    {
        return LanguageOptions;
    }

    public void SetSampleRate(double sampleRate)
    {
        _sampleRate = sampleRate;
    }

    private IEnumerator RequestAudioClip(string text, Gender? gender, Action<AudioClip> onGenerated)
    {
        // Passes true for every gender value except FEMALE, null included. The using block
        // disposes the request even when the method leaves early.
        using (UnityWebRequest request = GoogleCloudTextToSpeech.GetTTs(text, gender != Gender.FEMALE))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Text to speech failed: " + request.error);
                // Failures report null, which callers treat as no audio.
                onGenerated(null);
                yield break;
            }

            byte[] audio = Convert.FromBase64String(GoogleCloudTextToSpeech.GetAudio(request));
            onGenerated(CreateAudioClip(text, audio));
        }
    }

    // LINEAR16 comes as a WAV file (16-bit mono PCM after a RIFF header), or bare PCM at the set sample rate.
    private AudioClip CreateAudioClip(string name, byte[] audio)
    {
        int frequency = (int)_sampleRate;
        int dataStart = 0;
        int dataLength = audio.Length;

        // After the 12 bytes of "RIFF", the size and "WAVE", the method walks chunks of a 4-byte
        // id and a 4-byte size. In a standard 44-byte header, "fmt " sits at 12 with size 16, so
        // the rate is read at 24. The next chunk is at 12+8+16 = 36, and that "data" chunk's
        // samples start at 44.
        if (audio.Length >= 12 && Encoding.ASCII.GetString(audio, 0, 4) == "RIFF")
        {
            int pos = 12;
            while (pos + 8 <= audio.Length)
            {
                string chunk = Encoding.ASCII.GetString(audio, pos, 4);
                int size = BitConverter.ToInt32(audio, pos + 4);
                if (chunk == "fmt ")
                {
                    // The sample rate follows the 2-byte format tag and the 2-byte channel count,
                    // so it sits 12 bytes past the chunk start.
                    frequency = BitConverter.ToInt32(audio, pos + 12);
                }
                else if (chunk == "data")
                {
                    dataStart = pos + 8;
                    // Clamped to the bytes actually present, so a size larger than the payload
                    // cannot read past the array.
                    dataLength = Math.Min(size, audio.Length - dataStart);
                    break;
                }
                pos += 8 + size;
            }
        }

        // Two bytes make one sample, so an odd trailing byte is dropped. Dividing by 32768 maps
        // the samples into [-1, 1); for example, 16384 becomes 0.5.
        float[] samples = new float[dataLength / 2];
        for (int i = 0; i < samples.Length; i++)
        {
            samples[i] = BitConverter.ToInt16(audio, dataStart + i * 2) / 32768f;
        }

        // At least one sample, so an empty payload still makes a clip, one silent sample long.
        AudioClip clip = AudioClip.Create(name, Math.Max(1, samples.Length), 1, frequency, false);
        clip.SetData(samples, 0);
        return clip;
    }

    private AudioSource GetFreeSource()
    {
        // Reuses the first idle source; a new one is added only when all of them are playing.
        AudioSource source = _sources.Find(existing => !existing.isPlaying);
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            _sources.Add(source);
        }
        return source;
    }
}
