/*
 * Shows the dub prompt and input field, and forwards a typed dub to LocalPlayGameManager. The
 * field stays hidden after a submit until ReadyToSubmit runs again.
 */
using TMPro;
using UnityEngine;

public class LocalPlayDubMovieUi : MonoBehaviour
{
    [SerializeField] private TMP_Text _promptText;
    [SerializeField] private TMP_InputField _dubInput;

    public void ReadyToSubmit()
    {
        _promptText.text = "¡Escribe tu doblaje!";
        // Clears the previous round's text before showing the field.
        _dubInput.text = "";
        _dubInput.gameObject.SetActive(true);
        gameObject.SetActive(true);
    }

    public void SubmitDub(string dub)
    {
        // Null, empty or whitespace-only input is ignored and the field stays open.
        if (string.IsNullOrWhiteSpace(dub))
        {
            return;
        }

        // Surrounding whitespace is trimmed, so "  hi " is sent as "hi".
        LocalPlayGameManager.Instance.SubmitDub(dub.Trim());
        _promptText.text = "¡Doblaje enviado! Mira al anfitrion";
        _dubInput.gameObject.SetActive(false);
    }
}
