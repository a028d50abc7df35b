/*
 * A menu option carrying a TextMeshPro input field whose text callers set and read directly.
 */
using TMPro;
using UnityEngine;

public class MenuOptionInput : MenuOption
{
    [SerializeField] private TMP_InputField _input;

    public void SetInputText(string text)
    {
        _input.text = text;
    }

    public string GetInputText()
    {
        return _input.text;
    }
}
