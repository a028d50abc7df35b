/*
 * Initializes the TTS manager, then speaks a male and a female test line forever, two seconds
 * apart. Each SpeakAndWait runs as a nested coroutine, so the pause starts only after the speech
 * ends.
 */
using System.Collections;
using System.Collections.Generic;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

public class TtsTest : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(TestSpeaking());
    }

    private IEnumerator TestSpeaking()
    {
        WtdTtsManager.Instance.Init();
        
        yield return new WaitForSeconds(0.05f);

        while (true)
        {
            yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait("This is a male voice \\r test", Gender.MALE));
            yield return new WaitForSeconds(2);
            yield return StartCoroutine(WtdTtsManager.Instance.SpeakAndWait("This is a female voice \\r test", Gender.FEMALE));
            yield return new WaitForSeconds(2);
        }
    }
}
