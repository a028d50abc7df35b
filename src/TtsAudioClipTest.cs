/*
 * Initializes the TTS manager, builds three dubs, and plays each dub's audio clips in order
 * through this object's AudioSource.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Crosstales.RTVoice.Model.Enum;

public class TtsAudioClipTest : MonoBehaviour
{
    private List<SubmittedDub> dubs = new List<SubmittedDub>();
    
    private void Awake()
    {
        WtdTtsManager.Instance.Init();
        StartCoroutine(WaitAndPlay());
    }

    private IEnumerator WaitAndPlay()
    {
        yield return Yielders.Get(1f);
        dubs.Add(new SubmittedDub("", "", "This is female", Gender.FEMALE));
        dubs.Add(new SubmittedDub("", "", "This is male", Gender.MALE));
        dubs.Add(new SubmittedDub("", "", "This is (farts) a farter", Gender.MALE));

        // The toPlayback clips are read only after this second wait.
        yield return Yielders.Get(2f);
        
        AudioSource source = GetComponent<AudioSource>();
        foreach (SubmittedDub dub in dubs)
        {
            foreach (var playbackHelper in dub.toPlayback)
            {
                source.clip = playbackHelper.audioClip;
                source.Play();
                // Skipping a frame after Play lets isPlaying turn true before the loop checks it,
                // so each clip runs to its end before the next starts.
                yield return null;

                while (source.isPlaying)
                {
                    yield return null;
                }
            }

            // One second separates consecutive dubs.
            yield return Yielders.Get(1f);
        }
    }
}
