/*
 * Base class for entries in a MenuButtonGroup: it colours its label by selection state and gives
 * subclasses empty Confirm, Previous, Next and Deselected hooks. A pointer click goes through the
 * nearest parent group, so it both moves that group's selection here and confirms the option.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class MenuOption : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] protected TMP_Text _label;

    private Color _normalColor = Color.white;
    private Color _highlightedColor = Color.white;
    private bool _selected;

    public void SetColors(Color normal, Color highlighted)
    {
        _normalColor = normal;
        _highlightedColor = highlighted;
        // Re-applies the stored selection state so the new colours show at once.
        UpdateDisplay(_selected);
    }

    public virtual void UpdateDisplay(bool selected)
    {
        _selected = selected;
        _label.color = selected ? _highlightedColor : _normalColor;
    }

    public virtual void Confirm()
    {
    }

    public virtual void Previous()
    {
    }

    public virtual void Next()
    {
    }

    public virtual void Deselected()
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Click();
    }

    public void Click()
    {
        MenuButtonGroup group = GetComponentInParent<MenuButtonGroup>();
        if (!group.isActiveAndEnabled)
        {
            return;
        }

        group.Select(this);
        Confirm();
    }
}
