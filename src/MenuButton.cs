/*
 * A menu entry that invokes its inspector-assigned UnityEvent when confirmed; SetDisabled only
 * changes drawing, so a disabled entry never shows as highlighted.
 */
using UnityEngine;
using UnityEngine.Events;

public class MenuButton : MenuOption
{
    [SerializeField] private UnityEvent _onClick = new UnityEvent();

    private bool _disabled;

    public void SetDisabled(bool disabled)
    {
        _disabled = disabled;
    }

    public override void UpdateDisplay(bool selected)
    {
        base.UpdateDisplay(selected && !_disabled);
    }

    public override void Confirm()
    {
        _onClick.Invoke();
    }
}
