using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Shows right-to-left text in the Text beside it, its characters in display order.
public class ArabicText : MonoBehaviour
{
    private string _text = "";

    public string Text
    {
        get { return _text; }
        set
        {
            _text = value ?? "";
            Text target = GetComponent<Text>();
            if (target != null)
            {
                target.text = new string(_text.Reverse().ToArray());
            }
        }
    }

    public static bool ContainsArabic(string text)
    {
        return text != null && text.Any(c => c >= '\u0600' && c <= '\u06FF');
    }
}
