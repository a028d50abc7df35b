/*
 * Rewrites a TextMeshPro label to tell viewers where to join, choosing the wording by whether the
 * audience can join, with the site name highlighted by a rich-text color tag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WebsiteLabel : MonoBehaviour
{
    private static bool VISIBLE = true;
    
    private TMP_Text _text;
    private string _originalText;

    private void Awake()
    {
        _text = GetComponent<TMP_Text>();
        if (_text == null)
        {
            enabled = false;
            return;
        }

        _originalText = _text.text;

        // Widens the label's rect to 1000 units while keeping its height.
        RectTransform t = gameObject.GetComponent<RectTransform>();
        Vector2 size = t.sizeDelta;
        size.x = 1000;
        t.sizeDelta = size;
    }

    public void UpdateDisplay(bool canJoinAudience)
    {
        if (canJoinAudience)
        {
            _text.text =$"Unete al publico en <color=#FCBA19>partygame.example</color>";
        }
        else
        {
            _text.text =$"Unete en <color=#FCBA19>partygame.example</color>";
        }
    }
}
