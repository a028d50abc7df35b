using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

/// <summary>
/// One part of a dub to play in turn: spoken text, or an inline sound effect written in
/// parentheses, with the audio clip made for it.
/// </summary>
public class DubPlaybackHelper
{
    public bool isSoundEffect;
    public AudioClip audioClip;

    public DubPlaybackHelper(string text, bool isSoundEffect, Gender? gender, string languageCode)
    {
        this.isSoundEffect = isSoundEffect;
        WtdTtsManager.Instance.GenerateAudioClip(text, gender, clip => audioClip = clip, languageCode);
    }
}
