/*
 * Connects to Photon and creates a fixed-name room, logging each step to an on-screen text.
 * _isConnecting marks that a room should be created at the next master-server or lobby callback.
 * CreateRoomInternal clears the flag, so only the first such callback acts. If the client is
 * already in a room, CreateRoom leaves it and sets the flag, so the room is created again once the
 * client is back on the master server.
 */
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using ExitGames.Client.Photon;

public class PunTest : MonoBehaviourPunCallbacks
{
    [SerializeField] private TMP_Text _text;
    
    private bool _isConnecting;
    private string _roomName = "SwitchTest";

    private void Start()
    {
        if (PhotonNetwork.IsConnected)
        {
            CreateRoom();
        }
        else
        {
            ConnectToPhoton();
        }
    }

    private void Log(string text)
    {
        _text.text += text + "\n";
    }

    private void ConnectToPhoton()
    {
        Log("Connecting to Photon");
        AppSettings appSettings = new AppSettings
        {
            AppIdRealtime = WtdConstants.APP_ID,
            AppVersion = WtdConstants.GAME_VERSION,
            FixedRegion = "us"
        };

        // The flag takes the result of ConnectUsingSettings, so a refused connect never leads to
        // room creation.
        _isConnecting = PhotonNetwork.ConnectUsingSettings(appSettings);
    }

    private void CreateRoom()
    {
        if (PhotonNetwork.InRoom)
        {
            _isConnecting = true;
            PhotonNetwork.LeaveRoom();
            return;
        }

        Log("Creating Room");

        // PublishUserId lets room members see each other's user ids.
        RoomOptions options = new RoomOptions { PublishUserId = true, MaxPlayers = 10 };
        PhotonNetwork.CreateRoom(_roomName, options);
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Log("OnCreateRoomFailed " + message);
    }
    
    public override void OnJoinedLobby()
    {
        Log("OnJoinedLobby");
        CreateRoomInternal();
    }

    public override void OnConnectedToMaster()
    {
        Log("OnConnectedToMaster");
        CreateRoomInternal();
    }

    private void CreateRoomInternal()
    {
        if (!_isConnecting)
        {
            return;
        }

        _isConnecting = false;
        CreateRoom();
    }

    public override void OnJoinedRoom()
    {
        Log($"Joined room {PhotonNetwork.CurrentRoom.Name}");

        // The room stores the minimum player count and, read from saved settings, whether clients
        // may manage the game.
        Hashtable props = new Hashtable();
        props.Add("min_players", WtdConstants.MIN_PLAYERS);
        props.Add("client_can_manage", SaveDataManager.Instance.GetGameSettings().allowClientManagement);

        PhotonNetwork.CurrentRoom.SetCustomProperties(props);
    }
}
