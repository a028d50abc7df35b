/*
 * A menu option that flips a boolean on confirm, shows it as on or off text beside its label, and
 * reports the new value to one registered callback.
 */
using System;
using TMPro;
using UnityEngine;

public class MenuButtonToggle : MenuOption
{
    [SerializeField] private TMP_Text _valueText;
    [SerializeField] private string _onText = "ON";
    [SerializeField] private string _offText = "OFF";

    private bool _value;
    private Action<bool> _onValueChanged;

    public void SetOnValueChanged(Action<bool> onValueChanged)
    {
        _onValueChanged = onValueChanged;
    }

    public void SetValue(bool value)
    {
        _value = value;
        UpdateValueText();
    }

    public void SetOnText(string text)
    {
        _onText = text;
        UpdateValueText();
    }

    public void SetTitleText(string text)
    {
        _label.text = text;
    }

    public override void UpdateDisplay(bool selected)
    {
        base.UpdateDisplay(selected);
        // Gives the value text the same highlight colour the base class just set on the label.
        _valueText.color = _label.color;
    }

    public override void Confirm()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        // The value is flipped and redrawn before the callback runs, so the callback receives the
        // new value.
        SetValue(!_value);
        _onValueChanged?.Invoke(_value);
    }

    private void UpdateValueText()
    {
        _valueText.text = _value ? _onText : _offText;
    }
}
