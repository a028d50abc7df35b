/*
 * Shows or hides a header panel and sets its info line. The line is hidden when its text is empty.
 */
using TMPro;
using UnityEngine;

public class HeaderRoomInfo : Singleton<HeaderRoomInfo>
{
    [SerializeField] private GameObject _ui;
    [SerializeField] private TMP_Text _infoText;

    public void Show()
    {
        _ui.SetActive(true);
    }

    public void Hide()
    {
        _ui.SetActive(false);
    }

    public void SetInfoText(string text)
    {
        // Null becomes an empty string, and the text object is hidden for both null and empty.
        _infoText.text = text ?? "";
        _infoText.gameObject.SetActive(!string.IsNullOrEmpty(text));
    }
}
