/*
 * Runs the end-of-game panel. Raise slides it up and allows input only once it is fully raised;
 * Lower slides it back down and blocks input. The same-players choice runs a countdown that halts
 * while the game is paused, writes whole seconds to the credits text and plays a sound per second,
 * then starts a new game. UpdateUi shows either the next-game buttons or the cancel group,
 * depending on _countingDownToPlay.
 */
using System.Collections;
using UnityEngine;

public class LocalPlayWebNextGameUi : MonoBehaviour
{
    /// <summary>
    /// Every button handler returns early while this is false; it is true only between the end of a
    /// raise and the next Lower.
    /// </summary>
    private bool _canAcceptInput;

    [SerializeField]
    private RectTransform _rect;

    [SerializeField]
    private AnimationCurve _raiseCurve;

    [SerializeField]
    private MenuButtonGroup _nextGameButtons;

    [SerializeField]
    private GameObject _cancelButtonGroup;

    private Vector2 _loweredPosition = new Vector2(0f, -135f);

    private Vector2 _raisedPosition = new Vector2(0f, 0f);

    private CreditsUi _creditsUi;

    private bool _countingDownToPlay;

    public void Raise(CreditsUi creditsUi)
    {
        _creditsUi = creditsUi;
        _countingDownToPlay = false;
        _canAcceptInput = false;
        _nextGameButtons.UpdateSelected();
        // Snapping to -135 first makes every raise animate the full distance.
        _rect.anchoredPosition = _loweredPosition;
        UpdateUi();
        gameObject.SetActive(value: true);
        StartCoroutine(RaiseUpRoutine());
    }

    private void UpdateUi()
    {
        _nextGameButtons.gameObject.SetActive(!_countingDownToPlay);
        _cancelButtonGroup.SetActive(_countingDownToPlay);
    }

    private IEnumerator RaiseUpRoutine()
    {
        float elapsed = 0f;
        float totalTime = 0.5f;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;
            _rect.anchoredPosition = _raiseCurve.Lerp(_loweredPosition, _raisedPosition, elapsed / totalTime);
            yield return null;
        }

        _canAcceptInput = true;
    }

    public void Lower()
    {
        _canAcceptInput = false;
        StartCoroutine(LowerRoutine());
    }

    private IEnumerator LowerRoutine()
    {
        float elapsed = 0f;
        float totalTime = 0.5f;
        // Lowers from the current position, so calling Lower in the middle of a raise does not
        // jump.
        Vector2 startPosition = _rect.anchoredPosition;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;
            _rect.anchoredPosition = _raiseCurve.Lerp(startPosition, _loweredPosition, elapsed / totalTime);
            yield return null;
        }

        _canAcceptInput = false;
    }

    public void StartGameNewPlayers()
    {
        if (!_canAcceptInput)
        {
            return;
        }

        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.StartNewGame(false);
    }

    public void StartGameSamePlayers()
    {
        if (!_canAcceptInput)
        {
            return;
        }

        StartCoroutine(StartGameCountdown());
    }

    public void Quit()
    {
        if (!_canAcceptInput)
        {
            return;
        }

        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.QuitFromEndOfGameScreen();
    }

    private IEnumerator StartGameCountdown()
    {
        while (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            yield return null;
        }

        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.SetupGameIntroVideoPlayer();
        _countingDownToPlay = true;
        UpdateUi();
        float countdownTime = WtdConstants.START_GAME_COUNTDOWN_TIME;
        // Shows whole seconds rounded up; for example, 4.2 is displayed as "5".
        _creditsUi.UpdateCountdownText(Mathf.CeilToInt(countdownTime) + "");

        // Starting at int.MaxValue guarantees that the first computed second is spoken.
        int lastSpoke = int.MaxValue;
        // Because ceiling is used, values in (-1, 0] show "0", so zero holds for about a second
        // before the game starts. With 3 s, the display runs 3, 2, 1, 0, and each value is spoken
        // once.
        while (countdownTime > -1f)
        {
            // Paused frames subtract no time from the countdown.
            while (LocalPlayWebPauseGame.Instance.IsPaused())
            {
                yield return null;
            }

            countdownTime -= Time.deltaTime;
            int seconds = Mathf.CeilToInt(countdownTime);
            if (seconds < 0)
            {
                seconds = 0;
            }

            if (lastSpoke != seconds && seconds >= 0)
            {
                AudioManager.Instance.PlayCountdownSfx(seconds);
                lastSpoke = seconds;
            }

            _creditsUi.UpdateCountdownText(seconds + "");
            yield return null;
        }

        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.StartNewGame(true);
    }

    public void CancelStartGameCountdown()
    {
        // Also stops any raise or lower animation running on this component. StopCountdown waits
        // until the game is unpaused, then clears the text and brings the buttons back.
        StopAllCoroutines();
        StartCoroutine(StopCountdown());
    }

    private IEnumerator StopCountdown()
    {
        while (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            yield return null;
        }

        _countingDownToPlay = false;
        _creditsUi.UpdateCountdownText("");
        UpdateUi();
    }
}
