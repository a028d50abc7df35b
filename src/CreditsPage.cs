/*
 * Base for one credits page, which fades all of its graphics together and reports how long it
 * should stay on screen. Reset must run before any fade, because it caches the graphics that
 * SetAlpha walks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CreditsPage : MonoBehaviour
{
    [SerializeField]
    private float _holdTime = 4;

    protected Graphic[] _graphics;

    public void Reset()
    {
        if(_graphics == null)
        {
            StoreText();
        }

        SetAlpha(0);
        gameObject.SetActive(true);
    }

    protected virtual void StoreText()
    {
        _graphics = GetComponentsInChildren<Graphic>();
    }

    /// <summary>
    /// Mathf.Lerp clamps its factor, so the final frame lands exactly on end.
    /// </summary>
    public IEnumerator FadeText(float start, float end, float time)
    {
        float elapsed = 0;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;

            SetAlpha(Mathf.Lerp(start, end, elapsed / time));
            
            yield return null;
        }
    }

    protected void SetAlpha(float alpha)
    {
        for(int i = 0; i < _graphics.Length; i++)
        {
            _graphics[i].SetAlpha(alpha);
        }
    }

    public float GetWaitTime()
    {
        return _holdTime;
    }
}
