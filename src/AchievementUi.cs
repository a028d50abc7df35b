/*
 * Builds a vertical list of all 30 achievements on Awake and lets the player step through it with
 * two buttons, scrolling the content one row per press along a curve. The list opens and closes
 * through GameSettingsPanelTransition. Input is accepted only between the end of the open
 * transition and the start of Close, and the _canHide flag tracks that window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementUi : Singleton<AchievementUi>
{
    /// <summary>
    /// Rows are laid out from y = 65 downward in 135-unit steps, so row i sits at 65 - 135 * i; the
    /// last of the 30 rows is at -3850.
    /// </summary>
    private const float _startYPlacement = 65f;
    private const float _yPlacementOffset = 135f;
    /// <summary>
    /// Seconds to scroll one row; longer moves scale linearly with the number of rows covered.
    /// </summary>
    private const float _movementTime = 0.2f;

    [SerializeField] private GameObject _ui;
    [SerializeField] private RectTransform _scrollContent;
    [SerializeField] private AnimationCurve _scrollCurve;
    [SerializeField] private Transform _achievementEntryPrefab;

    private List<RectTransform> _children = new List<RectTransform>();
    private Achievement[] _achievements = new Achievement[]
    {
        Achievement.SUBMIT_FIRST_DUB,
        Achievement.COMPLETED_FIRST_GAME,
        Achievement.NO_VOTES,
        Achievement.ALL_VOTES,
        Achievement.WIN_EVERY_ROUND,
        Achievement.WIN_ROUND_LONG_RESPONSE,
        Achievement.ONE_WORD_WINNER,
        Achievement.INLINE_SFX,
        Achievement.MAX_PLAYERS,
        Achievement.MAX_AUDIENCE,
        Achievement.MAX_ROUNDS,
        Achievement.QUICK_DUB_RESPONSE,
        Achievement.LAST_SECOND_RESPONSE,
        Achievement.WIN_3_GAMES_IN_ROW,
        Achievement.BAD_WORD_FILTER,
        Achievement.NO_VOTES_ALL_GAME,
        Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE,
        Achievement.EVERY_WORD_STARTS_SAME_LETTER,
        Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE,
        Achievement.WIN_ROUND_TIE,
        Achievement.WIN_GAME_BY_2X,
        Achievement.WORST_TO_FIRST,
        Achievement.COMPLETED_8_GAMES,
        Achievement.COMPLETED_16_GAMES,
        Achievement.COMPLETED_35_GAMES,
        Achievement.COMPLETED_70_GAMES,
        Achievement.SAME_PLAYERS_2_GAMES,
        Achievement.SAME_PLAYERS_5_GAMES,
        Achievement.SAME_PLAYERS_10_GAMES,
        Achievement.USE_DEVS_NAME
    };

    private bool _canHide;
    private int _index;
    private bool _isMoving;
    private bool _movingUp;
    private bool _movingDown;

    private void Awake()
    {
        var position = new Vector2(0, _startYPlacement);
        for (int i = 0; i < _achievements.Length; i++)
        {
            var obj = Instantiate(_achievementEntryPrefab, _scrollContent.transform);
            var entry = obj.GetComponent<AchievementUiEntry>();
            entry.SetAchievement(_achievements[i]);
            var rect = entry.GetComponent<RectTransform>();
            rect.anchoredPosition = position;
            position.y -= _yPlacementOffset;
            _children.Add(rect);

            if (i == _achievements.Length - 1)
            {
                entry.HideSeparator();
            }
        }
    }

    private void Update()
    {
        if (!_canHide) return;

        // _movingDown blocks repeats until the current scroll finishes, so holding the button
        // steps one row per finished scroll.
        if (InputDeviceManager.Input.GetButton(InputDeviceManager.MENU_DOWN) && !_movingDown)
        {
            // With 30 achievements this stops the index at 26.
            if (_index >= _achievements.Length - 4) return;

            _movingDown = true;
            _index++;
            // Stopping any running scroll lets the new one start from the current position, which
            // may be partway between rows.
            StopAllCoroutines();
            StartCoroutine(LerpToIndex());
            return;
        }
        else if (InputDeviceManager.Input.GetButton(InputDeviceManager.MENU_UP) && !_movingUp)
        {
            if (_index == 0) return;

            _movingUp = true;
            _index--;
            StopAllCoroutines();
            StartCoroutine(LerpToIndex());
            return;
        }

        if (InputDeviceManager.MenuBackDown())
        {
            Close();
        }
    }

    public void Hide()
    {
        _ui.gameObject.SetActive(false);
    }

    public void Open()
    {
        // The content stays hidden until OpenTransitionComplete; the scroll position and index
        // reset so each opening starts at the top.
        _ui.SetActive(false);
        gameObject.SetActive(true);
        GameSettingsPanelTransition.Instance.Open(OpenTransitionComplete);
        _scrollContent.anchoredPosition = Vector2.zero;
        _index = 0;
    }

    public void Close()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
        // Clearing _canHide first stops Update from reading input during the close transition.
        _canHide = false;
        _ui.SetActive(false);
        GameSettingsPanelTransition.Instance.Close(CloseTransitionComplete);
    }

    private void OpenTransitionComplete()
    {
        _canHide = true;
        _ui.SetActive(true);
        FilmGrainAnimation.Instance.Show();
    }

    private void CloseTransitionComplete()
    {
        LocalPlayWebMenu.Instance.SettingsPanelClosed();
        gameObject.SetActive(false);
    }

    private IEnumerator LerpToIndex()
    {
        _isMoving = true;

        var start = _scrollContent.anchoredPosition;
        // The content moves up by 135 per index, e.g. index 3 targets y = 405, which lines row 3
        // up where row 0 started.
        var end = new Vector2(0, _index * _yPlacementOffset);
        var distance = Mathf.Abs(start.y - end.y);
        // Duration follows the remaining distance, e.g. a press at y = 67.5 that targets index 2
        // (y = 270) covers 202.5 units in 1.5 * 0.2 = 0.3 seconds.
        var time = (distance / _yPlacementOffset) * _movementTime;
        var elapsed = 0f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _scrollContent.anchoredPosition = Extensions.Lerp(_scrollCurve, start, end, elapsed / time);
            yield return null;
        }

        // These flags clear only here, so a coroutine that was stopped leaves them set until the
        // one that replaced it finishes.
        _isMoving = false;
        _movingUp = false;
        _movingDown = false;
    }
}
