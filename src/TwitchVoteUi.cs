/*
 * Shows the audience voting panel: up to six cards, a countdown label, and fades of the whole
 * panel. Callers fill the cards either with clip thumbnails through SetupClipSelectionDisplay or
 * with submitted dubs through Setup. They then call Show to fade in after a delay, and FadeAway to
 * fade out. Every fade sets the alpha on one cached list of text and image graphics. Any fade that
 * ends at zero runs Hide, as does disabling the component, and Hide clears the countdown and
 * disposes each card's video player.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TwitchVoteUi : MonoBehaviour
{
    [SerializeField]
    private GameObject _ui;

    [SerializeField]
    private TMP_Text _countdown;

    [SerializeField]
    private TwitchVoteCard[] _cards = null;

    /// <summary>
    /// Cached once in Awake, including inactive children, so fades also reach cards that are
    /// switched on later; graphics added after Awake are not faded.
    /// </summary>
    private List<Graphic> _graphics;

    private const float CARD_HORIZONTAL_OFFSET = 523;
    private const float CARD_TOP_ROW = 275;
    private const float CARD_BOTTOM_ROW = 15;

    private const float CARD_SINGLE_ROW = 145;

    /// <summary>
    /// Card centres keyed by how many cards are shown, with entries only for 1 to 6. 261.5 is half
    /// of 523, so a two-card row keeps the same centre spacing as a three-card row. Example: 3
    /// cards put two at x ±261.5 on the top row (y 275) and one centred on the bottom row (y 15).
    /// </summary>
    private Dictionary<int, Vector2[]> _cardPositions = new Dictionary<int, Vector2[]>
    {
        { 1, new Vector2[] { new Vector2(0, CARD_SINGLE_ROW) } },
        { 2, new Vector2[] { new Vector2(-261.5f, CARD_SINGLE_ROW), new Vector2(261.5f, CARD_SINGLE_ROW) } },
        { 3, new Vector2[] { new Vector2(-261.5f, CARD_TOP_ROW), new Vector2(261.5f, CARD_TOP_ROW),  new Vector2(0, CARD_BOTTOM_ROW) } },
        { 4, new Vector2[] { new Vector2(-261.5f, CARD_TOP_ROW), new Vector2(261.5f, CARD_TOP_ROW), new Vector2(-261.5f, CARD_BOTTOM_ROW), new Vector2(261.5f, CARD_BOTTOM_ROW) } },
        { 5, new Vector2[] { new Vector2(-CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW), new Vector2(0, CARD_TOP_ROW), new Vector2(CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW), new Vector2(-261.5f, CARD_BOTTOM_ROW), new Vector2(261.5f, CARD_BOTTOM_ROW) } },
        { 6, new Vector2[] { new Vector2(-CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW), new Vector2(0, CARD_TOP_ROW), new Vector2(CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW), new Vector2(-CARD_HORIZONTAL_OFFSET, CARD_BOTTOM_ROW), new Vector2(0, CARD_BOTTOM_ROW), new Vector2(CARD_HORIZONTAL_OFFSET, CARD_BOTTOM_ROW) } },
    };

    private void Awake()
    {
        // Graphics must be cached before Hide or any fade uses them.
        StoreAlphaChangingGraphics();
        Hide();
    }

    private void OnDisable()
    {
        Hide();
    }

    private void StoreAlphaChangingGraphics()
    {
        _graphics = new List<Graphic>(gameObject.GetComponentsInChildren<TMP_Text>(true));
        _graphics.AddRange(gameObject.GetComponentsInChildren<Image>(true));
        _graphics.AddRange(gameObject.GetComponentsInChildren<RawImage>(true));
    }

    public void Show(float fadeTime, float delay)
    {
        StartCoroutine(Fade(0, 1, fadeTime, delay));
    }

    public void FadeAway(float fadeTime = 0.3f)
    {
        StartCoroutine(Fade(1, 0, fadeTime));
    }

    /// <summary>
    /// Waits the optional delay and snaps to the start alpha. Only when fading in from 0 does it
    /// activate the panel, so the panel never appears at a stale alpha. Mathf.Lerp clamps its
    /// factor, so the last frame lands exactly on the end value: with time 0.3 and 0.35 elapsed the
    /// factor is 1.17, clamped to 1.
    /// </summary>
    private IEnumerator Fade(float start, float end, float time, float initialDelay = 0)
    {
        if (initialDelay > 0)
        {
            yield return Yielders.Get(initialDelay);
        }

        _graphics.SetAlpha(start);

        if (Mathf.Approximately(start, 0))
        {
            _ui.SetActive(true);
        }

        float elapsed = 0;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _graphics.SetAlpha(Mathf.Lerp(start, end, elapsed/ time));
            yield return null;
        }

        // A fade-out finishes by hiding the panel and releasing the card video players.
        if (Mathf.Approximately(end, 0))
        {
            Hide();
        }
    }

    public void Hide()
    {
        _ui.gameObject.SetActive(false);
        UpdateCountdown("");
        for(int i = 0; i < _cards.Length; i++)
        {
            _cards[i].DisposeVideoPlayer();
        }
    }

    public void UpdateCountdown(string text = "")
    {
        _countdown.text = text;
    }

    public void SetupClipSelectionDisplay(List<string> clips)
    {
        for (int i = 0; i < _cards.Length; i++)
        {
            // Cards beyond the clip count are hidden. The position lookup uses the clip count, so
            // that count must be 1 to 6 whenever any card is shown.
            if (i >= clips.Count)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }

            _cards[i].SetSize(new Vector2(450, 197));
            _cards[i].SetText("");
            _cards[i].SetVoteLabel($"Vote {i + 1}");
            _cards[i].SetPosition(_cardPositions[clips.Count][i]);

            // A cached sprite is shown directly; otherwise the card is activated before
            // SetVideoForThumbnail is given the clip.
            var cachedSprite = VideoClipThumbnailHelper.Instance.GetSpriteForClip(clips[i]);

            if (cachedSprite != null)
            {
                _cards[i].SetSprite(cachedSprite);
            }
            else
            {
                _cards[i].gameObject.SetActive(true);

                _cards[i].SetVideoForThumbnail(clips[i]);
            }

            _cards[i].gameObject.SetActive(true);
        }
    }

    public void Setup(List<SubmittedDub> dubs)
    {
        for (int i = 0; i < _cards.Length; i++)
        {
            if (i >= dubs.Count)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }

            _cards[i].SetDub(dubs[i]);
            // Positions come from the dub count, under the same 1 to 6 rule as clips.
            _cards[i].SetPosition(_cardPositions[dubs.Count][i]);
            _cards[i].gameObject.SetActive(true);
        }
    }
}
