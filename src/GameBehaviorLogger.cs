/*
 * Counts TTS requests and their characters on one shared static instance. SubmitData writes both
 * totals to the log and resets them to zero.
 */
using UnityEngine;

public class GameBehaviorLogger
{
    public static GameBehaviorLogger Instance { get; } = new GameBehaviorLogger();

    private int _ttsRequests;
    private int _ttsCharacters;

    public void IncrementTtsCharacters(string text)
    {
        _ttsRequests++;
        _ttsCharacters += text.Length;
    }

    public void SubmitData()
    {
        Debug.Log("[behavior] tts requests: " + _ttsRequests + ", tts characters: " + _ttsCharacters);
        _ttsRequests = 0;
        _ttsCharacters = 0;
    }
}
