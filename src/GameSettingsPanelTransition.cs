/*
 * Fades every Graphic under this object between alpha 0 and 1 over `_transitionTime` seconds, then
 * runs a completion action. Open and Close share one coroutine path, and starting either one stops
 * any transition in progress.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsPanelTransition : Singleton<GameSettingsPanelTransition>
{
    [SerializeField] private float _transitionTime = 0.4f;

    private Graphic[] _graphics;

    public void Open(Action onComplete)
    {
        StartTransition(0f, 1f, onComplete);
    }

    public void Close(Action onComplete)
    {
        StartTransition(1f, 0f, onComplete);
    }

    public void Hide()
    {
        StopAllCoroutines();
        GetGraphics().SetAlpha(0f);
    }

    /// <summary>
    /// Cached on first use and includes inactive children; graphics added later are not picked up.
    /// </summary>
    private Graphic[] GetGraphics()
    {
        if (_graphics == null)
        {
            _graphics = GetComponentsInChildren<Graphic>(true);
        }

        return _graphics;
    }

    private void StartTransition(float from, float to, Action onComplete)
    {
        // An interrupted transition never calls its onComplete.
        StopAllCoroutines();
        StartCoroutine(TransitionRoutine(from, to, onComplete));
    }

    private IEnumerator TransitionRoutine(float from, float to, Action onComplete)
    {
        float elapsed = 0f;
        while (elapsed < _transitionTime)
        {
            // Unscaled time keeps the fade running while Time.timeScale is 0.
            elapsed += Time.unscaledDeltaTime;
            // With 0.4 s and 0.1 s frames, alpha goes 0.25, 0.5, 0.75, 1.0; Lerp clamps any
            // overshoot. If `_transitionTime` is 0 or less, no alpha is set and onComplete runs at
            // once.
            GetGraphics().SetAlpha(Mathf.Lerp(from, to, elapsed / _transitionTime));
            yield return null;
        }

        onComplete?.Invoke();
    }
}
