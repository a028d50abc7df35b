/*
 * Shows a list of names, one per line, on a single text field.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LocalPlayWebPlayerList : Singleton<LocalPlayWebPlayerList>
{
    [SerializeField] private TMP_Text _namesText;

    public void SetPlayers(List<string> names)
    {
        // An empty list gives empty text.
        _namesText.text = string.Join("\n", names);
    }

    public void Clear()
    {
        _namesText.text = "";
    }
}
