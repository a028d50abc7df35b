/*
 * Offers the same speaking methods as the cloud-based manager but hands each one to RTVoice's
 * Speaker singleton: SpeakNative to speak aloud, Silence to stop, isSpeaking for status and
 * Generate for clips. SpeakAndWait checks isSpeaking once per frame until it turns false.
 */
using System.Collections;
using Crosstales.RTVoice;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

// Speech from the machine's own voice (RTVoice's Speaker): it speaks aloud and makes audio clips.
public class WtdNativeTtsManager : MonoBehaviour
{
    public bool IsSpeaking()
    {
        return Speaker.Instance.isSpeaking;
    }

    public void SilenceAll()
    {
        Speaker.Instance.Silence();
    }

    public void Speak(string text, Gender? gender, string languageCode)
    {
        Debug.Log("[tts] " + text);
        Speaker.Instance.SpeakNative(text);
    }

    public IEnumerator SpeakAndWait(string text, Gender? gender, string languageCode)
    {
        Speak(text, gender, languageCode);
        while (IsSpeaking())
        {
            yield return null;
        }
    }

    public void GenerateAudioClip(string text, Gender? gender, AudioClipGenerated callback, string languageCode)
    {
        // The callback runs at once, with whatever Generate returns.
        callback(Speaker.Instance.Generate(text));
    }

    public float? GetTtsEndOfClipCutOffTime(string languageCode)
    {
        // Always null: this manager reports no trailing silence to trim.
        return null;
    }
}
