/*
 * Shows a queue of full-screen "what's new" pages after an update and calls back once all of them
 * are dismissed. CheckDisplayWhatsNew builds the queue from saved settings and fades in the first
 * page, then enables the component so Update polls for any button. Each press cross-fades to the
 * next queued page through the second image pair. When the queue is empty, a press saves the
 * settings, fades out and invokes the callback. The crossfade flag and the component's enabled
 * state keep input from being read during a fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WhatsNewUi : Singleton<WhatsNewUi>
{
    /// <summary>
    /// Stored as the last-seen version when the pages are dismissed, which makes Init's version
    /// &lt; 3 check fail on later runs.
    /// </summary>
    public const int WHATS_NEW_VERSION = 3;

    private const float FADE_TIME = 0.25f;
    private const float FADE_PRESS_ANY_BUTTON_TIME = 0.15f;
    
    public delegate void OnComplete();
    private OnComplete _onComplete;
    
    // UI
    [SerializeField] private Canvas _canvas;
    [SerializeField] private Image _whatsNewImage;
    [SerializeField] private Image _pressAnyButtonImage;
    [SerializeField] private Image _whatsNewImage2;
    [SerializeField] private Image _pressAnyButtonImage2;
    
    // Art
    // VERSION 1.3.1
    [SerializeField] private Sprite _2_2_sprite;
    [SerializeField] private Sprite _2_2_anyButton;
    
    // STEAMWORKSHOP
    [SerializeField] private Sprite _steamWorkshopSprite;
    [SerializeField] private Sprite _steamWorkshopAnyButton;
    
    // VERSION 1.3
    [SerializeField] private Sprite _2_0_sprite;
    [SerializeField] private Sprite _2_0_anyButton;
    
    // Controls
    private Dictionary<int, Sprite> _spriteVersionLookup;
    private bool _crossFading;

    /// <summary>
    /// Queue of (page, press-any-button prompt) pairs; index 0 is the next page to show, and null
    /// means Init has not run yet.
    /// </summary>
    private List<(Sprite, Sprite)> _spritesToDisplay;

    private void Awake()
    {
        _canvas.gameObject.SetActive(false);
        // Disabled until the first page has faded in, so Update never reads input before then.
        enabled = false;
    }
    
    private void Update()
    {
        CheckPressAnyButton();
    }

    private void Init()
    {
        // Runs only once; later calls keep whatever remains of the queue, so after every page has
        // been shown a second CheckDisplayWhatsNew returns false.
        if (_spritesToDisplay != null)
        {
            return;
        }

        _spritesToDisplay = new List<(Sprite, Sprite)>();
        
        // Example: a saved version of 1 with the workshop flag set queues three pages in order,
        // the newest, the workshop page, then the oldest; a saved version of 3 with the flag
        // cleared queues none.
        int version = SaveDataManager.Instance.GetGameSettings().lastSeenWhatsNewVersion;
        if (version < 3)
        {
            _spritesToDisplay.Add((_2_2_sprite, _2_2_anyButton));
        }

        if (SaveDataManager.Instance.GetGameSettings().showSteamworkshopWhatsNew)
        {
            Debug.LogError("Move to #if UNITY_STANDALONE!");
            _spritesToDisplay.Add((_steamWorkshopSprite, _steamWorkshopAnyButton));
        }

        // Only for people with 2.0 way back in the day
        if (version < 2)
        {
            _spritesToDisplay.Add((_2_0_sprite, _2_0_anyButton));
        }

    }

    private void CheckPressAnyButton()
    {
        // Ignoring presses during a crossfade and its 0.5 second lockout keeps a press from
        // starting a second, overlapping fade.
        if (_crossFading)
        {
            return;
        }
        
        if (!InputDeviceManager.GetAnyButton())
        {
            return;
        }
        
        if (_spritesToDisplay.Count > 0)
        {
            StartCoroutine(CrossFadeImages());
            return;
        }

        // FadeOffDisplay disables the component before its first yield, so Update does not start
        // it a second time.
        StartCoroutine(FadeOffDisplay()); 
    }
   
    // Returns true if we will display the whats new UI
    public bool CheckDisplayWhatsNew(OnComplete onComplete)
    {
        Init();

        if (_spritesToDisplay == null || _spritesToDisplay.Count == 0)
        {
            return false;
        }

        // The callback is kept only when pages will be shown; on a false return it is never
        // called, so the caller must carry on by itself.
        _onComplete = onComplete;
        StartCoroutine(FadeOnDisplay());
        return true;
    }

    private IEnumerator FadeOnDisplay()
    {
        (Sprite sprite, Sprite anyButton) = _spritesToDisplay[0];
        // The first page is removed here, so the queue holds only the pages still to cross-fade
        // to.
        _spritesToDisplay.RemoveAt(0);

        _whatsNewImage.sprite = sprite;
        _pressAnyButtonImage.sprite = anyButton;
        _whatsNewImage.SetAlpha(0f);
        _pressAnyButtonImage.SetAlpha(0f);

        // The second image pair is used only during crossfades and must start hidden.
        _whatsNewImage2.SetAlpha(0f);
        _pressAnyButtonImage2.SetAlpha(0f);

        _canvas.gameObject.SetActive(true);

        float elapsed = 0;
        
        // Mathf.Lerp clamps its factor, so the last step, which pushes elapsed past FADE_TIME,
        // still ends at full alpha.
        while (elapsed <= FADE_TIME)
        {
            elapsed +=Time.deltaTime;
            _whatsNewImage.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / FADE_TIME));
            yield return null;
        }

        // This is the delay before we show "press any button" to give people a chance to read the previous frame
        yield return Yielders.Get(0.5f);

        elapsed = 0;
        while (elapsed <= FADE_PRESS_ANY_BUTTON_TIME)
        {
            elapsed +=Time.deltaTime;
            _pressAnyButtonImage.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / FADE_PRESS_ANY_BUTTON_TIME));
            yield return null;
        }

        // Turning the component on starts Update's input polling only after the prompt is fully
        // visible.
        enabled = true;
    }
    
    private IEnumerator CrossFadeImages()
    {
        _crossFading = true;
        (Sprite sprite, Sprite anyButton) = _spritesToDisplay[0];

        // The incoming page goes into the second pair so both pages can be blended at the same
        // time.
        _whatsNewImage2.sprite = sprite;
        _pressAnyButtonImage2.sprite = anyButton;
        _spritesToDisplay.RemoveAt(0);

        float elapsed = 0;
        float time = 0.3f;

        while (elapsed <= time)
        {
            elapsed +=Time.deltaTime;
            _whatsNewImage.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / time));
            _pressAnyButtonImage.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / time));
            _whatsNewImage2.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / time));
            _pressAnyButtonImage2.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / time));
            yield return null;
        }

        // Copies the new page into the primary pair and hides the second pair again, so the next
        // crossfade or the fade-out always starts from the primary images.
        _whatsNewImage.sprite = _whatsNewImage2.sprite;
        _pressAnyButtonImage.sprite = _pressAnyButtonImage2.sprite;
        _whatsNewImage.SetAlpha(1f);
        _pressAnyButtonImage.SetAlpha(1f);
        _whatsNewImage2.SetAlpha(0f);
        _pressAnyButtonImage2.SetAlpha(0f);

        // Short lockout after each crossfade before presses are accepted again.
        yield return Yielders.Get(0.5f);
        _crossFading = false;
    }

    private IEnumerator FadeOffDisplay()
    {
        enabled = false;
        _whatsNewImage2.SetAlpha(0f);
        _pressAnyButtonImage2.SetAlpha(0f);

        // Settings are saved before the fade-out begins, so the pages count as seen from this
        // point on.
        SaveDataManager.Instance.GetGameSettings().lastSeenWhatsNewVersion = WHATS_NEW_VERSION;
        SaveDataManager.Instance.GetGameSettings().showSteamworkshopWhatsNew = false;
        SaveDataManager.Instance.Save();
        
        float elapsed = 0;

        while (elapsed <= FADE_TIME)
        {
            elapsed +=Time.deltaTime;
            _whatsNewImage.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / FADE_TIME));
            _pressAnyButtonImage.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / FADE_TIME));
            yield return null;
        }

        _canvas.gameObject.SetActive(false);
        // Null-conditional because only CheckDisplayWhatsNew sets the callback.
        _onComplete?.Invoke();
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
