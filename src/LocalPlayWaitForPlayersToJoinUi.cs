/*
 * Each frame, lists the other players in the current Photon room and shows the start button to the
 * server once one of them is present.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class LocalPlayWaitForPlayersToJoinUi : MonoBehaviour
{
    [SerializeField] private TMP_Text _playersText;
    [SerializeField] private GameObject _startButton;

    private void Update()
    {
        var text = "Jugadores:\n";
        var count = 0;
        // Assumes PhotonNetwork.CurrentRoom is set whenever this object is active.
        foreach (var player in PhotonNetwork.CurrentRoom.Players.Values)
        {
            // The local player is left out of both the list and the count.
            if (player.UserId == PhotonNetwork.LocalPlayer.UserId)
            {
                continue;
            }
            text += player.NickName + "\n";
            count++;
        }

        _playersText.text = text;
        // Hidden for non-servers, and for a server alone in the room.
        _startButton.SetActive(LocalPlayGameManager.Instance.IsServer() && count > 0);
    }

    public void StartGame()
    {
        LocalPlayGameManager.Instance.StartGame();
    }
}
