/*
 * Each time the object is enabled, shows 2 and then 1, one second apart, and then deactivates
 * itself. Deactivation stops the coroutine, so the next enable starts again from 2.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TwoSecondCountdownAnimation : MonoBehaviour
{
    [SerializeField] private TMP_Text _countdownText;

    private void OnEnable()
    {
        StartCoroutine(Countdown());
    }

    private IEnumerator Countdown()
    {
        for (int seconds = 2; seconds > 0; seconds--)
        {
            _countdownText.text = "" + seconds;
            yield return Yielders.Get(1f);
        }

        Hide();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
