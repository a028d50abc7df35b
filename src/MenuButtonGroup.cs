/*
 * Moves a selection cursor over the active MenuOption children whose nearest MenuButtonGroup is
 * this one, reading menu input each frame. Up/down, or left/right when horizontal, step the cursor
 * with wraparound; vertical groups pass left/right to the selected option's Previous/Next, and
 * select confirms it. The list is gathered lazily through Buttons and must be rebuilt with
 * StoreButtons when children change, and every selection change repaints all options.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuButtonGroup : MonoBehaviour
{
    [SerializeField] private bool _horizontal;
    [SerializeField] private float _spacing = 80f;

    private List<MenuOption> _buttons;
    private int _selected;

    private List<MenuOption> Buttons
    {
        get
        {
            if (_buttons == null)
            {
                StoreButtons();
            }

            return _buttons;
        }
    }

    private void Update()
    {
        var input = InputDeviceManager.Input;
        if (input.GetButtonDown(_horizontal ? InputDeviceManager.MENU_LEFT : InputDeviceManager.MENU_UP))
        {
            Move(-1);
        }
        else if (input.GetButtonDown(_horizontal ? InputDeviceManager.MENU_RIGHT : InputDeviceManager.MENU_DOWN))
        {
            Move(1);
        }
        else if (_selected < 0 || _selected >= Buttons.Count)
        {
            return;
        }
        else if (!_horizontal && input.GetButtonDown(InputDeviceManager.MENU_LEFT))
        {
            _buttons[_selected].Previous();
        }
        else if (!_horizontal && input.GetButtonDown(InputDeviceManager.MENU_RIGHT))
        {
            _buttons[_selected].Next();
        }
        else if (input.GetButtonDown(InputDeviceManager.MENU_SELECT))
        {
            _buttons[_selected].Confirm();
        }
    }

    public void StoreButtons(bool keepSelection = false)
    {
        MenuOption selected = _buttons != null && _selected >= 0 && _selected < _buttons.Count ? _buttons[_selected] : null;
        _buttons = GetComponentsInChildren<MenuOption>(true)
            .Where(b => b.gameObject.activeSelf && b.GetComponentInParent<MenuButtonGroup>() == this)
            .ToList();
        // The old selection is found again by reference; if it is gone, IndexOf gives -1 and Max
        // turns that into 0.
        _selected = keepSelection && selected != null ? Mathf.Max(0, _buttons.IndexOf(selected)) : 0;
        UpdateDisplay();
    }

    public void UpdateSelected(int index = 0)
    {
        _selected = index;
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        for (int i = 0; i < Buttons.Count; i++)
        {
            _buttons[i].UpdateDisplay(i == _selected);
        }
    }

    public void AutoLayout(bool resetSelection)
    {
        StoreButtons(!resetSelection);
        // Centres the options on the origin: 3 options at spacing 80 give offsets -80, 0 and 80;
        // vertical groups negate them so the first option sits highest.
        float start = -_spacing * (_buttons.Count - 1) / 2f;
        for (int i = 0; i < _buttons.Count; i++)
        {
            float offset = start + _spacing * i;
            var rect = (RectTransform)_buttons[i].transform;
            rect.anchoredPosition = _horizontal ? new Vector2(offset, rect.anchoredPosition.y) : new Vector2(rect.anchoredPosition.x, -offset);
        }
    }

    public void Select(MenuOption option)
    {
        if (!Buttons.Contains(option))
        {
            StoreButtons();
        }

        SetSelected(_buttons.IndexOf(option));
    }

    private void Move(int direction)
    {
        if (Buttons.Count == 0)
        {
            return;
        }

        // Adding Count before the modulo keeps the index non-negative: moving -1 from index 0 in 4
        // options gives (0-1+4)%4 = 3.
        SetSelected(_selected < 0 ? 0 : (_selected + direction + _buttons.Count) % _buttons.Count);
    }

    private void SetSelected(int index)
    {
        if (_selected >= 0 && _selected < _buttons.Count && _selected != index)
        {
            _buttons[_selected].Deselected();
        }

        _selected = index;
        UpdateDisplay();
    }
}
