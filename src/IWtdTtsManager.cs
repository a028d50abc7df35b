using System.Collections;
using System.Collections.Generic;
using Crosstales.RTVoice.Model.Enum;

public interface IWtdTtsManager
{
    void Init();
    bool IsSpeaking();
    void SilenceAll();
    void Speak(string text, Gender? gender = null, string languageCode = null);
    IEnumerator SpeakAndWait(string text, Gender? gender = null, string languageCode = null);
    void GenerateAudioClip(string text, Gender? gender, Crosstales.RTVoice.AudioClipGenerated callback, string languageCode = null);
    float? GetTtsEndOfClipCutOffTime(string languageCode);
    Dictionary<string, string> GetLanguageOptionsForFrontEnd();
    void SetSampleRate(double sampleRate);
}
