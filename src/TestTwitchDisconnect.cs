/*
 * Connects TwitchManager to its channel on Awake and, on each OnClick call, sends the input
 * field's current text as a chat message.
 */
using TMPro;
using UnityEngine;

public class TestTwitchDisconnect : MonoBehaviour
{
    [SerializeField] private TMP_InputField _input;

    private void Awake()
    {
        Singleton<TwitchManager>.Instance.ConnectToChannel();
    }

    public void OnClick()
    {
        string text = _input.text;
        Singleton<TwitchManager>.Instance.SendMessage(text);
    }
}
