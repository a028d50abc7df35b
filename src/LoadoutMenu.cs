/*
 * Shows a loadout screen by opening the options menu directly on its loadout page while a ticket
 * graphic fades in and grows. When the options menu reports that it is closing, the ticket fades
 * and shrinks back and the object deactivates. ShowLoadout passes OptionsMenuClosing as the close
 * callback, and that call is the only link back from the options menu.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadoutMenu : MonoBehaviour
{
	[SerializeField]
	private OptionsMenu _options;

	[SerializeField]
	private RectTransform _ticket;

	[SerializeField]
	private Image _ticketUi;

	[SerializeField]
	private AnimationCurve _onCurve;

	[SerializeField]
	private AnimationCurve _offCurve;

	private const float END_SCALE = 1.65f;

	public void ShowLoadout()
	{
		gameObject.SetActive(true);
		// Resetting the scale means the grow animation starts from 1 whatever scale an earlier,
		// interrupted animation left behind.
		_ticket.localScale = Vector3.one;
		_ticket.gameObject.SetActive(true);
		// The third argument makes the options menu open on its loadout page. The second argument
		// asks it to report closing at once rather than after its fade.
		_options.Open(OptionsMenuClosing, false, true);
		// The fade and the resize run side by side over the same fixed half second, so the ticket
		// reaches full opacity and 1.65x scale together.
		StartCoroutine(FadeOnTicket(0f, 1f, _onCurve));
		StartCoroutine(ResizeTicket(Vector3.one, Vector3.one * END_SCALE, _onCurve));
	}

	/*******************************************************
	 * ANIMATION
	 *******************************************************/

	private IEnumerator FadeOnTicket(float start, float end, AnimationCurve curve)
	{
		_ticketUi.SetAlpha(0.0f);
		float elapsed = 0f;
		float duration = 0.5f;
		while (elapsed <= duration)
		{
			elapsed += Time.deltaTime;
			_ticketUi.SetAlpha(curve.Lerp(start, end, elapsed / duration));
			yield return null;
		}
	}

	private IEnumerator ResizeTicket(Vector3 start, Vector3 end, AnimationCurve curve)
	{
		float elapsed = 0f;
		float duration = 0.5f;
		while (elapsed <= duration)
		{
			elapsed += Time.deltaTime;
			_ticket.localScale = curve.Lerp(start, end, elapsed / duration);
			yield return null;
		}
	}

	/*******************************************************
	 * CLOSE MENU
	 *******************************************************/

	/* Called from OptionsMenu */
	public void OptionsMenuClosing()
	{
		Singleton<LocalPlayWebMenu>.Instance.BackFromLoadoutMenu();
		StartCoroutine(HideLoadoutMenu());
	}

	private IEnumerator HideLoadoutMenu()
	{
		StartCoroutine(FadeOnTicket(1f, 0f, _offCurve));
		// Only the resize is awaited, because the fade runs the same 0.5 s alongside it before the
		// object is deactivated.
		yield return StartCoroutine(ResizeTicket(Vector3.one * END_SCALE, Vector3.one, _offCurve));
		gameObject.SetActive(false);
	}
}
