/*
 * Shows a "Press to skip" prompt while a skip callback is set and runs that callback once when the
 * menu-select button is pressed or Skip is called. Setting null hides the prompt and stops Update
 * from listening.
 */
using System;
using TMPro;
using UnityEngine;

public class SkipUi : MonoBehaviour
{
    private const int SKIP_BUTTON = InputDeviceManager.MENU_SELECT;

    [SerializeField] private GameObject _ui;
    [SerializeField] private TMP_Text _skipText;

    private Action _onSkipComplete;

    public void SetOnSkipComplete(Action onSkipComplete)
    {
        _onSkipComplete = onSkipComplete;
        _skipText.text = "Press to skip";
        _ui.SetActive(onSkipComplete != null);
    }

    private void Update()
    {
        if (_onSkipComplete != null && InputDeviceManager.Input.GetButtonDown(SKIP_BUTTON))
        {
            Skip();
        }
    }

    public void Skip()
    {
        // Clears the stored callback before it is invoked, so the callback can set a new one and a
        // second press cannot run it twice.
        Action onSkipComplete = _onSkipComplete;
        SetOnSkipComplete(null);
        onSkipComplete?.Invoke();
    }
}
