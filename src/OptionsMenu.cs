/*
 * Runs a stack of option pages. Open seeds the stack with either the top-level page or the loadout
 * page, each Show method pushes a page and cross-fades to it, and back input pops and cross-fades
 * to the page beneath. When the last page goes, ExitMenu fades it out, hides the UI and
 * deactivates the object, calling the close callback either at once or after the fade, depending
 * on the flag passed to Open. Every fade coroutine sets _isCrossFading, which makes Update ignore
 * back input while a fade runs. All fades use unscaled time, so they run while the game's time
 * scale is zero.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/**
 * Top level menu that manages lower level menus such as gameplay or audio settings.
 */
public class OptionsMenu : MonoBehaviour
{
	public delegate void OptionsMenuClosed();

	/*********************************************************************************************
	 * Components
	 *********************************************************************************************/

	private OptionsMenuClosed _onClosed;
	/// <summary>
	/// When true, the close callback is deferred until FadeOffTopLevelMenu has finished fading the
	/// last page out.
	/// </summary>
	private bool _waitForCloseComplete;
	/// <summary>
	/// The bottom entry is the page Open chose, and the top entry is the page currently shown.
	/// </summary>
	private Stack<OptionsSubMenu> _menuStack = new Stack<OptionsSubMenu>();

	#pragma warning disable 0649

	[SerializeField]
	private Color _normalColor = Color.white;

	[SerializeField]
	private Color _highlightedColor = Color.white;

	[SerializeField]
	private Color _disabledColor = Color.white;

	[SerializeField]
	private GameObject _uiElements;

	[SerializeField]
	private TMP_Text _videoMenuLabel;

	/* Menu screens that can holding other menu items */
	[SerializeField]
	private OptionsMenuTopLevel _topLevelMenu;
	[SerializeField]
	private OptionsSubMenu _gameplayMenu;
	[SerializeField]
	private OptionsSubMenu _streamingMenu;
	[SerializeField]
	private OptionsSubMenu _audioMenu;
	[SerializeField]
	private OptionsSubMenu _videoMenu;
	[SerializeField]
	private OptionsSubMenu _workshopMenu;
	[SerializeField]
	private OptionsSubMenu _clipPacksMenu;
	[SerializeField]
	private OptionsSubMenu _addNewClickPackMenu;
	[SerializeField]
	private OptionsSubMenu _updateClipPackList;
	[SerializeField]
	private OptionsSubMenu _updateClipPackMenu;
	[SerializeField]
	private OptionsSubMenu _loadoutMenu;

	#pragma warning restore 0649

	private bool _isCrossFading;
	private const float _crossFadeTime = 0.2f;
	private const float _loadoutFadeTime = 0.5f;
	/// <summary>
	/// Covers opening and closing for every page except the loadout page, which uses the fixed 0.5
	/// s. Unlike the other times it can be changed at run time.
	/// </summary>
	private float _enterExitFadeTime = 0.1f;

	private void Awake()
	{
		UpdateVideoOptionsHeading(_videoMenuLabel);
		SetColors();
	}

	public void SetEnterExitCrossFadeTime(float time)
	{
		_enterExitFadeTime = time;
	}

	private void SetColors()
	{
		// Passing true includes inactive pages and options, which matters because HideAllMenus
		// leaves most pages inactive.
		MenuOption[] options = gameObject.GetComponentsInChildren<MenuOption>(true);
		foreach (MenuOption o in options)
		{
			o.SetColors(_normalColor, _highlightedColor);
		}

		OptionsSubMenu[] subMenus = gameObject.GetComponentsInChildren<OptionsSubMenu>(true);
		foreach (OptionsSubMenu menu in subMenus)
		{
			menu.SetHeaderColor(_normalColor);
		}
	}

	private void Update()
	{
		if (_isCrossFading)
		{
			return;
		}

		// Back is ignored when the stack is empty, which is the state after ExitMenu has popped
		// the last page.
		if (InputDeviceManager.Input.GetButtonDown(InputDeviceManager.MENU_BACK) &&
			_menuStack.Count > 0)
		{
			CloseSubMenu();
		}
	}

	private void OpenSubMenu(OptionsSubMenu targetMenu)
	{
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
		// Peek needs a non-empty stack, so the Show methods work only after Open has pushed the
		// first page.
		OptionsSubMenu oldMenu = _menuStack.Peek();
		_menuStack.Push(targetMenu);
		targetMenu.PrepareForOpening();
		StartCoroutine(CrossFadeToMenu(targetMenu, oldMenu));
	}

	public void CloseSubMenu()
	{
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
		// With only the first page left, back closes the whole menu instead of popping it.
		if (_menuStack.Count <= 1)
		{
			ExitMenu();
			return;
		}

		// Settings are saved on each step back from a page, not each time a value changes.
		SaveDataManager.Instance.Save();
		OptionsSubMenu oldMenu = _menuStack.Pop();
		OptionsSubMenu newMenu = _menuStack.Peek();
		StartCoroutine(CrossFadeToMenu(newMenu, oldMenu));
	}

	public void Open(OptionsMenuClosed optionsMenuClosed, bool waitForCompleteClose = false, bool showLoadoutMenu = false)
	{
		OptionsSubMenu menuToOpen = showLoadoutMenu ? _loadoutMenu : _topLevelMenu;

		// Clearing the stack and hiding every page lets Open be called again while the menu is
		// already showing. The fade flag is reset because deactivating the object stops a running
		// fade before it can clear the flag.
		_menuStack.Clear();
		_menuStack.Push(menuToOpen);
		enabled = true;
		_onClosed = optionsMenuClosed;
		_waitForCloseComplete = waitForCompleteClose;
		_uiElements.SetActive(true);
		gameObject.SetActive(true);
		_isCrossFading = false;
		HideAllMenus();

		menuToOpen.PrepareForOpening();
		StartCoroutine(FadeOnTopLevelMenu(menuToOpen));
	}

	public void ExitMenu()
	{
		AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
		// With the flag false, the callback runs now and the fade still plays. With it true, the
		// callback waits for FadeOffTopLevelMenu. If the stack is already empty, no fade can run,
		// so the callback runs now in either case.
		if (!_waitForCloseComplete || _menuStack.Count == 0)
		{
			_onClosed?.Invoke();
		}

		if (_menuStack.Count > 0)
		{
			// Only the top page is faded out, and the whole object is deactivated when that fade
			// ends.
			StartCoroutine(FadeOffTopLevelMenu(_menuStack.Pop()));
		}
	}

	private void HideAllMenus()
	{
		_topLevelMenu.gameObject.SetActive(false);
		_audioMenu.gameObject.SetActive(false);
		_videoMenu.gameObject.SetActive(false);
		_gameplayMenu.gameObject.SetActive(false);
		_streamingMenu.gameObject.SetActive(false);
		_workshopMenu.gameObject.SetActive(false);
		_clipPacksMenu.gameObject.SetActive(false);
		_addNewClickPackMenu.gameObject.SetActive(false);
		_updateClipPackList.gameObject.SetActive(false);
		_updateClipPackMenu.gameObject.SetActive(false);
		_loadoutMenu.gameObject.SetActive(false);
	}

	/*********************************************************************************************
	 * Called from various menu classes
	 *********************************************************************************************/

	public void ShowMoreOptionsFromLoadout()
	{
		// Pushes the top-level page above the loadout page, so backing out returns to loadout
		// rather than closing the menu.
		OpenSubMenu(_topLevelMenu);
	}

	public void ShowAddClipbackMenu()
	{
		OpenSubMenu(_addNewClickPackMenu);
	}

	public void ShowUpdateClipPackListMenu()
	{
		OpenSubMenu(_updateClipPackList);
	}

	public void ShowUpdateClipPackMenu()
	{
		OpenSubMenu(_updateClipPackMenu);
	}

	public void ShowWorkshopMenu()
	{
		// When the top-level page is in its pause form, this page is refused with an error sound
		// instead of opening.
		if (_topLevelMenu.IsPauseMenu())
		{
			AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
		}
		else
		{
			OpenSubMenu(_workshopMenu);
		}
	}

	public void ShowClipPackMenu()
	{
		OpenSubMenu(_clipPacksMenu);
	}

	public void ShowAudioMenu()
	{
		OpenSubMenu(_audioMenu);
	}

	public void ShowVideoMenu()
	{
		OpenSubMenu(_videoMenu);
	}

	public void ShowGameplayMenu()
	{
		if (_topLevelMenu.IsPauseMenu())
		{
			AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
		}
		else
		{
			OpenSubMenu(_gameplayMenu);
		}
	}

	public void ShowStreamingMenu()
	{
		if (_topLevelMenu.IsPauseMenu())
		{
			AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
		}
		else
		{
			OpenSubMenu(_streamingMenu);
		}
	}

	/*********************************************************************************************
	 * Animations
	 *********************************************************************************************/

	private IEnumerator CrossFadeToMenu(OptionsSubMenu fadeTo, OptionsSubMenu fadeFrom)
	{
		_isCrossFading = true;
		// The incoming page starts transparent, and both pages ignore input until the fade ends,
		// so nothing can be selected on a half-visible page.
		fadeTo.SetAlpha(0f);
		fadeTo.SetMenuEnabled(false);
		fadeFrom.SetMenuEnabled(false);
		fadeTo.gameObject.SetActive(true);
		fadeFrom.gameObject.SetActive(true);

		float elapsed = 0f;
		while (elapsed <= _crossFadeTime)
		{
			elapsed += Time.unscaledDeltaTime;
			fadeTo.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / _crossFadeTime));
			fadeFrom.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _crossFadeTime));
			yield return null;
		}

		// Only the outgoing page is deactivated. A page returned to later is set back to alpha 0
		// at the start of its next fade.
		fadeFrom.gameObject.SetActive(false);
		fadeTo.SetMenuEnabled(true);
		_isCrossFading = false;
	}

	private IEnumerator FadeOffTopLevelMenu(OptionsSubMenu menu)
	{
		_isCrossFading = true;
		menu.SetMenuEnabled(false);
		menu.gameObject.SetActive(true);
		// For example, the loadout page takes 0.5 s, and any other page takes the settable time,
		// 0.1 s by default.
		float duration = menu == _loadoutMenu ? _loadoutFadeTime : _enterExitFadeTime;

		float elapsed = 0f;
		while (elapsed <= duration)
		{
			elapsed += Time.unscaledDeltaTime;
			menu.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / duration));
			yield return null;
		}

		_isCrossFading = false;
		_uiElements.SetActive(false);
		// The deferred callback runs only after the UI elements are hidden, and before the object
		// itself is deactivated.
		if (_waitForCloseComplete)
		{
			  /* For games that have multiple menus (pause menu), wait until returning to main before
			marking complete - exiting will have reset pause menu positions. */
			_onClosed?.Invoke();
		}
		gameObject.SetActive(false);
	}

	private IEnumerator FadeOnTopLevelMenu(OptionsSubMenu menu)
	{
		float duration = menu == _loadoutMenu ? _loadoutFadeTime : _enterExitFadeTime;
		_isCrossFading = true;
		menu.SetMenuEnabled(false);
		menu.gameObject.SetActive(true);
		menu.SetAlpha(0f);

		float elapsed = 0f;
		while (elapsed <= duration)
		{
			elapsed += Time.unscaledDeltaTime;
			menu.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / duration));
			yield return null;
		}

		_isCrossFading = false;
		menu.SetMenuEnabled(true);
	}

	/*********************************************************************************************
	 * Utils
	 *********************************************************************************************/

	public static void UpdateVideoOptionsHeading(TMP_Text text)
	{
		// Static, so callers can set this fixed heading on any label without an instance.
		text.text = "PANTALLA/SUBTITULOS";
	}
}
