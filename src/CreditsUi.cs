/*
 * Runs the end-of-game credits. DisplayCredits resets every page to transparent, fills the cast,
 * starts the music and starts a coroutine. That coroutine applies the camera's credits effects,
 * fades the background in, then crossfades the pages one after another, holding each for its own
 * time. The first page can carry the winner voice-over, after which IsVoiceOverComplete reports
 * true. A non-blank countdown text swaps the pages for the next-game countdown, and disabling the
 * object stops the sequence, fades the music and resets the camera.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreditsUi : MonoBehaviour
{
    [SerializeField]
    private GameObject _uiHolder;

    [SerializeField]
    private Image _background;

    [SerializeField]
    private Image _backgroundFrame;

    [SerializeField]
    private CreditsCast _cast;

    [SerializeField]
    private GameObject _pagesHolder;

    [SerializeField]
    private GameObject _nextGameCountdownHolder;

    [SerializeField]
    private TMP_Text _countdownText;

    private CreditsPage[] _pages;

    private bool _voiceOverComplete;

    private bool _countingDown;
    private Graphic[] _countingDownGraphics;

    private void Awake()
    {
        _uiHolder.SetActive(false);

        // Includes inactive pages and resets each one, so they all start invisible before the
        // first run.
        _pages = GetComponentsInChildren<CreditsPage>(true);
        for(int i = 0; i < _pages.Length; i++)
        {
            _pages[i].Reset();
        }

        _countingDownGraphics = new Graphic[2];
        // The countdown graphics are the holder's own label and the number text; both are forced
        // opaque when a countdown starts.
        _countingDownGraphics[0] = _nextGameCountdownHolder.GetComponent<TMP_Text>();
        _countingDownGraphics[1] = _countdownText;
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        Singleton<CreditsMusic>.Instance.FadeOut(0.5f);
        Singleton<WtdPostProcessingCamera>.Instance.Reset();
    }

    public void DisplayCredits(List<LeaderboardEntry> entries, float fadeBgTime = 0.3f, bool displayScores = true)
    {
        UpdateCountdownText("");
        _voiceOverComplete = false;

        _uiHolder.SetActive(true);

        for (int i = 0; i < _pages.Length; i++)
        {
            _pages[i].Reset();
        }

        _background.SetAlpha(0);
        _backgroundFrame.SetAlpha(0);
        gameObject.SetActive(true);
        _cast.UpdateDisplay(entries, displayScores);

        StartCoroutine(DisplayCredits(fadeBgTime, displayScores));
        Singleton<CreditsMusic>.Instance.Play();
    }

    private IEnumerator FadeOnBackground(float fadeTime)
    {
        float elapsed = 0;

        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;

            _background.SetAlpha(Mathf.Lerp(0, 1, elapsed / fadeTime));
            _backgroundFrame.SetAlpha(Mathf.Lerp(0, 1, elapsed / fadeTime));

            yield return null;
        }
    }

    private IEnumerator DisplayCredits(float fadeBgTime, bool playWinnerVo)
    {
        Singleton<WtdPostProcessingCamera>.Instance.ResetSaturation();
        Singleton<WtdPostProcessingCamera>.Instance.SetCreditsEffects();

        yield return StartCoroutine(FadeOnBackground(fadeBgTime));

        yield return Yielders.Get(0.5f);

        float pageSwapTime = 0.5f;

        // Each page fades in while the previous one fades out over the same 0.5 s, and the last
        // page is left visible.
        for (int i = 0; i < _pages.Length; i++)
        {
            if(i != 0)
            {
                StartCoroutine(_pages[i - 1].FadeText(1, 0, pageSwapTime));
            }
            StartCoroutine(_pages[i].FadeText(0, 1, pageSwapTime));
            float waitTime = _pages[i].GetWaitTime() + pageSwapTime;

            // The voice-over time comes out of the page's hold. Example: hold 4 gives 4.5, a 2.5 s
            // clip leaves 2, and subtracting the 1 passed to the following Yielders.Get leaves 1
            // still to wait. A clip longer than the hold makes waitTime negative, and the wait
            // loop is skipped.
            if (i == 0 && playWinnerVo)
            {
                yield return Yielders.Get(0.5f);

                AudioClip clip = AudioManager.Instance.GetCreditScrollClip();
                waitTime -= clip.length;
                yield return AudioManager.Instance.PlayAudioClipAndWait(clip);
                waitTime -= 1;

                yield return Yielders.Get(1);
            }

            // Set after the first page even when no voice-over plays.
            _voiceOverComplete = true;
            
            float elapsed = 0;
            while(elapsed <= waitTime)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
        }
    }

    public bool IsVoiceOverComplete()
    {
        return _voiceOverComplete;
    }

    public void UpdateCountdownText(string text)
    {
        _countdownText.text = text;
        // Null, empty or whitespace text ends the countdown and brings the pages back.
        _countingDown = !string.IsNullOrWhiteSpace(text);

        _pagesHolder.gameObject.SetActive(!_countingDown);
        _nextGameCountdownHolder.gameObject.SetActive(_countingDown);
        if (_countingDown)
        {
            _countingDownGraphics.SetAlpha(1f);
        }       
    }
}
