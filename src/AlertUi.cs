/*
 * Displays one modal alert at a time. Open fills the header and body from the alert type, picks
 * either the single confirm button or the yes/no pair, and slides the panel down from y 870 while
 * the overlay fades toward 0.85 alpha. Input is accepted only after the slide-in finishes.
 * Confirmed runs the stored callback and then Close, while yes and no act only for the controller
 * pairing alert. Alerts for a signed-out profile or a changed controller pairing also hand pause
 * control to LocalPlayWebPauseGame while open.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlertUi : MonoBehaviour
{
    public delegate void OnConfirmCallback();

    public const int WHATS_NEW_VERSION = 1;

    public enum AlertType
    {
        None,
        Disconnected,
        CouldNotConnect,
        SwitchAccountProblem,
        SwitchTokenError,
        ProfileSignedOut,
        ControllerPairingChanged,
        WhatsNew
    }

    private const float OVERLAY_MAX_ALPHA = 0.85f;

    private OnConfirmCallback _onConfirm;

    private const float _onScreenY = 0f;
    private const float _offScreenY = 870;
    private const float _animationTime = 0.3f;

    private static AlertUi _instance;
    /// <summary>
    /// Falls back to a scene search when accessed before any Awake has registered an instance.
    /// </summary>
    public static AlertUi Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<AlertUi>();
            }
            return _instance;
        }
    }

    [SerializeField]
    private GameObject _ui = null;

    [SerializeField]
    private Image _overlay = null;

    [SerializeField]
    private RectTransform _alert = null;

    [SerializeField]
    private TMP_Text _headerText = null;

    [SerializeField]
    private TMP_Text _alertText = null;

    [SerializeField]
    private MenuButtonGroup _confirmButtonGroup = null;

    [SerializeField]
    private MenuButtonGroup _yesNoButtonGroup = null;

    private bool _canConfirm;
    private AlertType _currentAlertType;
    private bool _isOpen;

    private void Awake()
    {
        // A second copy destroys itself so Instance always refers to a single panel.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;

        _ui.SetActive(false);
    }

    private void Update()
    {
        if (!_canConfirm)
        {
            return;
        }
    }

    private string GetHeaderMessage(AlertType type)
    {
        switch (type)
        {
            case AlertType.CouldNotConnect:
                return "Unable to Connect!";

            case AlertType.Disconnected:
                return "Disconnected!";

            case AlertType.SwitchAccountProblem:
                return "Account Issue!";

            case AlertType.ProfileSignedOut:
                return "Profile Signed Out!";

            case AlertType.ControllerPairingChanged:
                return "Controller Pairing Changed!";

            case AlertType.WhatsNew:
                return "What's New - Version 1.4!";

            default:
                return "Error!";
        }
    }

    /// <summary>
    /// ProfileSignedOut, SwitchTokenError and None all fall to the default body text.
    /// </summary>
    private string GetBodyMessage(AlertType type)
    {
        switch (type)
        {
            case AlertType.CouldNotConnect:
                return "Could not connect to server. Please check your internet settings and try again.";

            case AlertType.Disconnected:
                return "Lost connection to server. Please check your internet settings and try again.";

            case AlertType.SwitchAccountProblem:
                return "There is a problem with your account and it could not connect to the server. Please check your account settings and try again.";

            case AlertType.ControllerPairingChanged:
                return "Your controller has been paired with another profile. Continue playing with the previous profile?";

            case AlertType.WhatsNew:
                return "- Twitch Audience Voting Option\n- Single & Two Player Modes\n-Additional TTS Language Options\n- Now up to 12 Audience Members";

            default:
                return "Error!";
        }
    }

    private void UpdateDisplayedButtonGroup(AlertType type)
    {
        // Only the pairing alert asks a question, so it shows yes/no with the first option
        // preselected; every other type shows the single confirm button.
        if(type == AlertType.ControllerPairingChanged)
        {
            _confirmButtonGroup.gameObject.SetActive(false);
            _yesNoButtonGroup.gameObject.SetActive(true);
            _yesNoButtonGroup.UpdateSelected(0);

            return;
        }

        _confirmButtonGroup.gameObject.SetActive(true);
        _yesNoButtonGroup.gameObject.SetActive(false);
    }

    public void Open(AlertType type, OnConfirmCallback callback)
    {
        // Reopening the alert already showing is ignored, so the animation does not restart. A
        // different type replaces the text, callback and button group, then slides in again.
        if (_isOpen && _currentAlertType == type)
        {
            return;
        }

        _isOpen = true;
        _currentAlertType = type;
        _onConfirm = callback;

        _headerText.text = GetHeaderMessage(type);
        _alertText.text = GetBodyMessage(type);
        UpdateDisplayedButtonGroup(type);

        StopAllCoroutines();
        StartCoroutine(OpenRoutine());

        CheckNeedPause();
    }

    /// <summary>
    /// For pausing alert types, CheckPause runs first and then the LocalPlayWebPauseGame object is
    /// deactivated; Close or CloseRoutine turns it back on.
    /// </summary>
    private void CheckNeedPause()
    {
        if (!CurrentAlertPausesGame())
        {
            return;
        }

        LocalPlayWebPauseGame.CheckPause();
        LocalPlayWebPauseGame.Instance.gameObject.SetActive(false);
    }

    private bool CurrentAlertPausesGame()
    {
        return _currentAlertType == AlertType.ProfileSignedOut
            || _currentAlertType == AlertType.ControllerPairingChanged;
    }

    private IEnumerator OpenRoutine()
    {
        float elapsed = 0;

        Vector2 start = new Vector2(0, _offScreenY);
        Vector2 end = new Vector2(0, _onScreenY);

        _alert.anchoredPosition = start;
        _overlay.SetAlpha(0);
        _ui.SetActive(true);

        // Uses unscaled time so the slide still plays when the time scale is zero.
        while (elapsed <= _animationTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _alert.anchoredPosition = Vector2.Lerp(start, end, elapsed / _animationTime);
            _overlay.SetAlpha(Mathf.Lerp(0, OVERLAY_MAX_ALPHA, elapsed / _animationTime));

            yield return null;
        }

        // Only now may the buttons act, so input during the slide-in is dropped.
        _canConfirm = true;
    }

    public void Confirmed()
    {
        if (!_canConfirm)
        {
            return;
        }

        // A signed-out profile alert cannot be dismissed through confirm, so it stays open.
        if(_currentAlertType == AlertType.ProfileSignedOut)
        {
            return;
        }

        _onConfirm?.Invoke();

        Close();
    }

    /// <summary>
    /// Both answers close the alert without invoking the stored callback.
    /// </summary>
    public void YesButtonClicked()
    {
        if (!_canConfirm || _currentAlertType != AlertType.ControllerPairingChanged)
        {
            return;
        }

        Close();
    }

    public void NoButtonClicked()
    {
        if (!_canConfirm || _currentAlertType != AlertType.ControllerPairingChanged)
        {
            return;
        }

        Close();
    }

    public void Close()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        _isOpen = false;
        _canConfirm = false;

        // Pausing alerts vanish at once and restore the pause object right away. They return early
        // and keep their alert type.
        if (CurrentAlertPausesGame())
        {
            _ui.SetActive(false);
            _overlay.SetAlpha(0);
            _alert.anchoredPosition = new Vector2(0, _offScreenY);

            LocalPlayWebPauseGame.Instance.gameObject.SetActive(true);
            return;
        }

        StartCoroutine(CloseRoutine());

        // Cleared after the slide-out starts, so later checks no longer treat this alert as
        // pausing.
        _currentAlertType = AlertType.None;
    }

    private IEnumerator CloseRoutine()
    {
        float elapsed = 0;

        Vector2 end = new Vector2(0, _offScreenY);
        Vector2 start = new Vector2(0, _onScreenY);

        _alert.anchoredPosition = start;
        _overlay.SetAlpha(1);
        _ui.SetActive(true);

        while (elapsed <= _animationTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _alert.anchoredPosition = Vector2.Lerp(start, end, elapsed / _animationTime);
            _overlay.SetAlpha(Mathf.Lerp(OVERLAY_MAX_ALPHA, 0, elapsed / _animationTime));

            yield return null;
        }

        _ui.SetActive(false);
        LocalPlayWebPauseGame.Instance.gameObject.SetActive(true);
    }
}
