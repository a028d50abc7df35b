/*
 * Covers the lobby that opens once a game is hosted. OpenLobby sets streaming options through
 * Title and starts a game; Join adds phones one at a time. The tests then read the screen, the
 * room's custom properties and the events PhotonStandIn recorded. Sent checks whether an event
 * code went out, optionally only to one actor. Phones join as actors 2, 3, 4 and so on, which the
 * actor numbers in the asserts rely on.
 */
using System;
using System.Linq;
using Photon.Pun;
using Xunit;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;

public class LobbyTests : StartTest
{
    /// <summary>
    /// Event codes cast to byte so they compare directly with the codes PhotonStandIn recorded.
    /// </summary>
    private const byte AUDIENCE_NOT_ENABLED = (byte)EventType.AudienceNotEnabledKickUser, ALREADY_JOINED = (byte)EventType.AlreadyJoinedFromBrowserKickPlayer,
        SERVER_STARTED = (byte)EventType.ServerTriggeredStartGame, SERVER_CANCELLED = (byte)EventType.ServerCancelledStartGame;

    private void OpenLobby(params string[] streamingOptions)
    {
        Title("ShowStreamingMenu", streamingOptions);
        Type("call LocalPlayWebMenu OpenLoadout", "wait 2", "call OptionsMenuLoadout StartGame", "wait 3");
    }

    private void Join(params string[] phones)
    {
        foreach (string phone in phones)
        {
            // Each phone gets a 0.1 s wait after joining instead of all joining in one step.
            Type("join " + phone, "wait 0.1");
        }
    }

    private static bool Sent(byte code, int actor = 0)
    {
        // Actor 0 means any target; otherwise the event's targets must be exactly that one actor.
        return PhotonStandIn.SentEvents.Exists(e => e.Code == code && (actor == 0 || e.TargetActors.SequenceEqual(new[] { actor })));
    }

    [Fact]
    public void RoomShowsItsCodeAndJoinAddress()
    {
        OpenLobby();

        string screen = Program.Screen();
        Assert.Contains("roomCodeLabel/code: " + PhotonNetwork.CurrentRoom.Name, screen);
        Assert.Contains("Unete al publico en <color=#FCBA19>partygame.example", screen);
        Assert.Equal(true, PhotonNetwork.CurrentRoom.CustomProperties["client_can_manage"]);
    }

    [Fact]
    public void LobbyListsPhonesTurnsAwaySecondBrowserAndHostStarts()
    {
        OpenLobby();
        // ana2 reuses ana's player_id from a second browser; as the fifth joiner it is actor 5,
        // which is the content of the one ALREADY_JOINED event.
        Join("ana", "ben", "cy", "ana2 player_id=ana");
        Type("leave ana2", "wait 0.1");

        // The list holds only the three distinct players; ana2 is not in it.
        Assert.Contains("namesText: ana\nben\ncy", Program.Screen());
        Assert.Equal(5, PhotonStandIn.SentEvents.Single(e => e.Code == ALREADY_JOINED).Content);

        // The first press 7 and press 1 must not start the game; only the second pair does, after
        // which the intro plays and player_ids holds the three phones.
        Type("press 7", "wait 0.1", "press 1", "wait 1");
        Assert.False(Sent(SERVER_STARTED));
        Type("press 7", "wait 0.1", "press 1", "wait 4");
        Assert.True(Logged("Playing the intro video"));
        Assert.Equal(new[] { "ana", "ben", "cy" }, (string[])PhotonNetwork.CurrentRoom.CustomProperties["player_ids"]);
    }

    [Fact]
    public void HiddenRoomCodeTogglesWithButtonAndClick()
    {
        OpenLobby("call hideRoomCodeToggle Confirm");
        string code = "roomCodeLabel/code: " + PhotonNetwork.CurrentRoom.Name;
        // With the hidden-code option on, the code shows as ????; press 8 reveals it and clicking
        // the label hides it again.
        Assert.Contains("roomCodeLabel/code: ????", Program.Screen());

        Type("press 8", "wait 0.1");
        Assert.Contains(code, Program.Screen());

        Type("call RoomCodeLabel OnPointerClick", "wait 0.1");
        Assert.DoesNotContain(code, Program.Screen());
    }

    [Fact]
    public void RefusedConnectionAlertReturnsToMenu()
    {
        // The "refuse" option makes the connection fail, so the alert is shown instead of a lobby.
        OpenLobby("refuse");
        Assert.Contains("Could not connect to server", Program.Screen());

        Type("call AlertUi Confirmed", "wait 3");
        Assert.Contains("MenuOptions/Play/Label: Play", Program.Screen());
        Assert.Null(PhotonNetwork.CurrentRoom);

        // Start, confirm, start again: a retry from the menu brings the same alert back.
        Type("call LocalPlayWebMenu StartGame", "wait 1", "call AlertUi Confirmed", "call LocalPlayWebMenu StartGame", "wait 1");
        Assert.Contains("Could not connect to server", Program.Screen());
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 50)]
    public void TakenRoomCodeIsRetriedUpToTheLimit(bool freedAfterFirstTry, int failures)
    {
        const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        // Marks all 26^4 = 456,976 four-letter names as taken, so every room-code attempt fails
        // until the set is cleared.
        PhotonStandIn.TakenRoomNames.UnionWith(from a in letters from b in letters from c in letters from d in letters select $"{a}{b}{c}{d}");
        Action<string> free = line =>
        {
            if (freedAfterFirstTry && line.Contains("failed: taken"))
            {
                PhotonStandIn.TakenRoomNames.Clear();
            }
        };
        // The handler listens to a static event, so it is removed right after OpenLobby so that it
        // cannot affect later tests. In the freed row it clears the set on the first failure, so
        // one failure is logged and the room opens; otherwise 50 failures end in the alert.
        UnityEngine.Debug.Logged += free;
        OpenLobby();
        UnityEngine.Debug.Logged -= free;

        Assert.Equal(failures, Log.Count(line => line.Contains("failed: taken")));
        Assert.Equal(freedAfterFirstTry, PhotonNetwork.InRoom);
        Assert.Equal(!freedAfterFirstTry, Program.Screen().Contains("Could not connect to server"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PlayerBeyondMaximumBecomesAudienceOrIsTurnedAway(bool allowAudience)
    {
        // "wait 0" is a no-op that leaves the audience on; confirming allowAudience turns it off.
        OpenLobby(allowAudience ? "wait 0" : "call allowAudience Confirm");
        // a7 is the seventh phone and actor 8: it becomes "+1 audience" below a6, or is told the
        // audience is not enabled.
        Join("a1", "a2", "a3", "a4", "a5", "a6", "a7");

        Assert.Equal(allowAudience, Program.Screen().Contains("a6\n+1 audience"));
        Assert.Equal(!allowAudience, Sent(AUDIENCE_NOT_ENABLED, 8));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PhoneStartsAndCancelsCountdownOnlyWithClientManagement(bool clientManagement)
    {
        // startFromAppOnlyToggle takes away phone control; "wait 0" keeps it.
        OpenLobby(clientManagement ? "wait 0" : "call startFromAppOnlyToggle Confirm");
        Join("ana", "ben", "cy");
        Type("start ana", "wait 1.5");

        Assert.Equal(clientManagement, Sent(SERVER_STARTED));
        // 1.5 s after the phone starts, the countdown reads 2 only when phones may manage the
        // game.
        Assert.Equal(clientManagement, Program.Screen().Contains("countdownText: 2"));

        Type("cancel ana", "wait 4");
        Assert.Equal(clientManagement, Sent(SERVER_CANCELLED));
        // In both rows the 4 s after cancelling pass without the intro playing.
        Assert.False(Logged("Playing the intro video"));
    }

    [Fact]
    public void RenameReachesPhonesAndListWhileLeaverIsRemoved()
    {
        OpenLobby();
        Join("ana", "ben", "cy");
        Type("rename ana zed", "leave ben", "wait 1");

        Assert.Contains("namesText: zed\ncy", Program.Screen());
        // The rename goes to actors 2, 3 and 4, ben among them, because it comes before ben's
        // leave in the same batch.
        Assert.True(Logged("sent event 8 to [2,3,4]: {\"playerID\":\"ana\",\"name\":\"zed\"}"));
    }
}
