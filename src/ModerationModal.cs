/*
 * Shows the stored moderation password, lets the player regenerate it or open a web page, and
 * fades the panel in and out. The fades use unscaled time, so they still animate while the game's
 * time scale is zero. Display records the two close callbacks, caches the child graphics on first
 * use and starts the fade-in, and input stays disabled until that fade finishes. Closing, whether
 * from the back button or CloseMenu, fires the closing callback before fading out and the close
 * callback after, then deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModerationModal : MonoBehaviour
{
	public delegate void OnClose();

	private const float _fadeTime = 0.15f;

	private const float _bgAlpha = 0.75f;

	[SerializeField]
	private Color _normalColor;

	[SerializeField]
	private Color _highlightedColor;

	[SerializeField]
	private Image _background;

	[SerializeField]
	private TMP_Text _passwordText;

	[SerializeField]
	private MenuButtonGroup _menuGroup;

	private OnClose _onCloseEvent;

	private OnClose _onClosingEvent;

	private List<Graphic> _graphics;

	private void StoreAlphaChangingGraphics()
	{
		// The cache is built only once, so graphics added as children after the first Display are
		// not faded.
		if (_graphics != null)
		{
			return;
		}

		_graphics = new List<Graphic>(gameObject.GetComponentsInChildren<TMP_Text>(true));
		_graphics.AddRange(gameObject.GetComponentsInChildren<Image>(true));
		// Fully transparent graphics are dropped because every kept graphic is driven to full
		// alpha, which would reveal elements that start hidden.
		_graphics = _graphics.Where(x => !Mathf.Approximately(x.color.a, 0f)).ToList();

		SetColors();
	}

	private void SetColors()
	{
		MenuOption[] options = gameObject.GetComponentsInChildren<MenuOption>(true);
		foreach (MenuOption o in options)
		{
			o.SetColors(_normalColor, _highlightedColor);
		}
	}

	private void Update ()
	{
		if (InputDeviceManager.MenuBackDown())
		{
			CloseMenu();
		}
	}

	public void ResetPassword()
	{
		// Writes the new password to the shared settings object, then refreshes the label from
		// that object so the display matches the stored value.
		SaveDataManager.Instance.GetGameSettings().moderationPassword = Utils.GetRandomModerationPassword(5);
		UpdatePasswordDisplay();
	}

	public void CloseMenu()
	{
		// Disabling this component stops Update, so a second back press during the fade cannot
		// start another FadeOff. Disabling the button group blocks selection.
		enabled = false;
		_menuGroup.enabled = false;
		StartCoroutine(FadeOff());
	}

	public void OpenWebsite()
	{
		Application.OpenURL("https://moderation.example/mod");
	}

	public void Display(OnClose onClosing, OnClose onClose)
	{
		UpdatePasswordDisplay();
		_menuGroup.enabled = false;
		// Selection resets to the first option every time the modal is displayed.
		_menuGroup.UpdateSelected(0);
		_onClosingEvent = onClosing;
		_onCloseEvent = onClose;

		StoreAlphaChangingGraphics();
		// Update stays off until FadeOn completes, so the back button is ignored during the
		// fade-in.
		enabled = false;
		_graphics.SetAlpha(0f);
		gameObject.SetActive(true);
		StartCoroutine(FadeOn());
	}

	private void UpdatePasswordDisplay()
	{
		_passwordText.text = SaveDataManager.Instance.GetGameSettings().moderationPassword;
	}

	private IEnumerator FadeOn()
	{
		float elapsed = 0f;
		while (elapsed <= _fadeTime)
		{
			elapsed += Time.unscaledDeltaTime;
			// Mathf.Lerp clamps t, so the last pass, where elapsed has gone past 0.15, lands
			// exactly on full alpha. The background instead stops at 0.75.
			_graphics.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / _fadeTime));
			_background.SetAlpha(Mathf.Lerp(0f, _bgAlpha, elapsed / _fadeTime));
			yield return null;
		}
		enabled = true;
		_menuGroup.enabled = true;
	}

	private IEnumerator FadeOff()
	{
		enabled = false;
		float elapsed = 0f;

		// The closing callback fires before the fade starts, and the close callback only after the
		// fade ends.
		_onClosingEvent?.Invoke();

		while (elapsed <= _fadeTime)
		{
			elapsed += Time.unscaledDeltaTime;
			_graphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _fadeTime));
			_background.SetAlpha(Mathf.Lerp(_bgAlpha, 0f, elapsed / _fadeTime));
			yield return null;
		}
		_onCloseEvent?.Invoke();
		gameObject.SetActive(false);
	}
}
