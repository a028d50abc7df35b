/*
 * Lists the dubs as numbered choices and sends the chosen dub's user id as the vote. The list is
 * kept by reference, not copied.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LocalPlayVoteOnDubs : MonoBehaviour
{
    [SerializeField] private TMP_Text _dubsText;

    private List<SubmittedDubOld> _dubs = new List<SubmittedDubOld>();

    public void SetupVoting(List<SubmittedDubOld> dubs)
    {
        _dubs = dubs;
        var text = "Vota por tu doblaje favorito:\n\n";
        for (var i = 0; i < dubs.Count; i++)
        {
            // Numbering is 1-based; with dubs "a" and "b" the text reads 1. "a" then 2. "b".
            text += $"{i + 1}. \"{dubs[i].dub}\"\n";
        }

        _dubsText.text = text;
        gameObject.SetActive(true);
    }

    public void SubmitVote(int number)
    {
        // `number` is 1-based, so SubmitVote(2) votes for `_dubs[1]`.
        LocalPlayGameManager.Instance.SubmitVote(_dubs[number - 1].userId);
        _dubsText.text = "¡Voto enviado!";
    }
}
