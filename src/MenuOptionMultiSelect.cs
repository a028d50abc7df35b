/*
 * A menu option that steps through value and label pairs with Previous and Next, shows the current
 * label, and hands the current value to separate callbacks on change, confirm and deselection.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MenuOptionMultiSelect : MenuOption
{
    [SerializeField] private TMP_Text _valueText;

    /// <summary>
    /// Each pair holds the value passed to callbacks and the text shown.
    /// </summary>
    private List<(object, string)> _options = new List<(object, string)>();
    private int _index;
    private Action<object> _onValueChanged;
    private Action<object> _onConfirmed;
    private Action<object> _onDeselected;

    public void SetOnValueChanged(Action<object> onValueChanged)
    {
        _onValueChanged = onValueChanged;
    }

    public void SetOnMenuConfirmed(Action<object> onConfirmed)
    {
        _onConfirmed = onConfirmed;
    }

    public void SetOnDeselected(Action<object> onDeselected)
    {
        _onDeselected = onDeselected;
    }

    /// <summary>
    /// selectedIndex must be a valid index into options; the list is kept by reference.
    /// </summary>
    public void SetOptions(List<(object, string)> options, int selectedIndex)
    {
        _options = options;
        _index = selectedIndex;
        _valueText.text = _options[_index].Item2;
    }

    public override void UpdateDisplay(bool selected)
    {
        base.UpdateDisplay(selected);
        _valueText.color = _label.color;
    }

    public override void Previous()
    {
        ChangeIndex(_index - 1);
    }

    public override void Next()
    {
        ChangeIndex(_index + 1);
    }

    public override void Confirm()
    {
        _onConfirmed?.Invoke(_options[_index].Item1);
    }

    public override void Deselected()
    {
        _onDeselected?.Invoke(_options[_index].Item1);
    }

    private void ChangeIndex(int index)
    {
        // Stepping stops at the ends instead of wrapping: Previous at index 0 clamps back to 0 and
        // returns, so no sound or callback.
        index = Mathf.Clamp(index, 0, _options.Count - 1);
        if (index == _index)
        {
            return;
        }

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _index = index;
        _valueText.text = _options[_index].Item2;
        _onValueChanged?.Invoke(_options[_index].Item1);
    }
}
