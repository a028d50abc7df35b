/*
 * Plays three-round games with three phones to check scoring, the results and final screens, what
 * follows the credits, pausing, kicking and leaving for the menu. StartThreeRounds uses Title to
 * reach the options, where it can change gameplay settings, then lowers the round count in the
 * loadout and waits for the first dub time. Round takes one dub and one vote from each phone, and
 * NextRound waits for the next dub time before doing the same. WaitFor polls the screen text, so
 * steps follow the game rather than fixed waits.
 */
using System.Collections;
using System.Linq;
using Photon.Pun;
using Xunit;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;

public class ScoresTests : StartTest
{
    private const byte VoteTime = (byte)EventType.VoteTime, VoteSubmitted = (byte)EventType.VoteSubmitted,
        DisconnectGameOver = (byte)EventType.DisconnectGameOver, KickPlayerFromGame = (byte)EventType.KickPlayerFromGame;

    private void StartThreeRounds(params string[] options)
    {
        Title("ShowGameplayMenu", options);
        // Two Previous presses take the loadout's round count from 5 to 3, the value the loadout
        // shows again after quitting.
        Type("call LocalPlayWebMenu OpenLoadout", "wait 2", "call roundLength Previous", "call roundLength Previous",
            "call OptionsMenuLoadout StartGame", "wait 3", "join ana", "join ben", "join cy", "wait 1", "press 1", "wait 8", "skip ana");
        WaitFor("Write your dub!");
    }

    private void WaitFor(string text)
    {
        // It takes at most 200 half-second steps, 100 s of game time; if the text never shows, it
        // returns anyway and the next assertion fails.
        for (int i = 0; i < 200 && !Program.Screen().Contains(text); i++)
        {
            Type("wait 0.5");
        }
    }

    private void Round(int round, params string[] votes)
    {
        // 30 s covers dub playback, then votes are cast and 7 s more reach the results.
        Type($"dub ana a{round}", $"dub ben b{round}", $"dub cy c{round}", "wait 30");
        Type(votes);
        Type("wait 7");
    }

    private void NextRound(int round, params string[] votes)
    {
        WaitFor("Write your dub!");
        Round(round, votes);
    }

    private void PlayThreeRounds()
    {
        StartThreeRounds();
        Round(1, "vote ana 1", "vote ben 1", "vote cy 1");
        NextRound(2, "vote ana 1", "vote ben 1", "vote cy 1");
        NextRound(3, "vote ana 1", "vote ben 1", "vote cy 1");
    }

    [Fact]
    public void ThreeRoundsOfVotesEndInCreditsAndANewGameWithTheSamePlayers()
    {
        StartThreeRounds();
        Round(1, "vote ana 1", "vote ben 1", "vote cy 1");
        // Ana's two votes earn +3000 and ben's one vote +1000; round 2 repeats this, giving totals
        // of 6000 and 2000.
        Assert.Contains("ana: \"a1\" - votes: ben, cy - +3000\nben: \"b1\" - votes: ana - +1000\ncy: \"c1\" - no votes - +0", Program.Screen());
        NextRound(2, "vote ana 1", "vote ben 1", "vote cy 1");
        Assert.Contains("Scores\n1. ana 6000\n2. ben 2000\n3. cy 0", Program.Screen());
        // In round 3, cy's dub gets two votes and ana's one, so cy reaches 3000 and passes ben.
        NextRound(3, "vote ana 2", "vote ben 2", "vote cy 1");
        Assert.Contains("Final scores\n1. ana 7000\n2. cy 3000\n3. ben 2000", Program.Screen());

        Type("wait 19");
        Assert.True(Logged("Video play TheEnd_"));
        Assert.Contains("namesText: ana - 7000\ncy - 3000\nben - 2000", Program.Screen());
        Assert.Contains("rolesText: Gana\n", Program.Screen());
        Type("wait 20");
        Assert.Contains("SamePlayers/Label: SamePlayers", Program.Screen());

        // press 1 picks SamePlayers, and its countdown shows 2 after 1.5 s.
        Type("press 1", "wait 1.5");
        Assert.Contains("countdownText: 2", Program.Screen());
        Type("wait 20");
        // roundClips0 plays once for each game's first round.
        Assert.Equal(2, Log.Count(line => line.Contains("[audio] roundClips0")));
        Assert.Contains("titleText: Write your dub!", Program.Screen());
    }

    [Fact]
    public void PauseStopsTheCountdownAndKickedPhoneIsKickedAgainUntilTheConnectionDrops()
    {
        StartThreeRounds();
        WaitFor("countdownText: 55");
        // press 7 pauses, and ten seconds later the countdown still shows 55.
        Type("press 7", "wait 10");
        Assert.Contains("countdownText: 55", Program.Screen());
        Assert.Contains("playersText: 1. ana\n2. ben\n3. cy", Program.Screen());
        // Kicks the second listed player, ben, then resumes; 2 s later the countdown reads 53.
        Type("call LocalPlayWebPauseGame KickPlayer 1", "press 7", "wait 2");
        Assert.Contains("countdownText: 53", Program.Screen());
        Assert.Contains("waitingText: Waiting for ana, cy", Program.Screen());
        Assert.Null(PhotonStandIn.Find("ben"));

        // Ben rejoins and is kicked again, and a second kick at index 1 also removes cy, who is
        // still there 0.7 s later but gone by 1.2 s: three kick events in all.
        Type("join ben", "wait 0.5", "press 7", "call LocalPlayWebPauseGame KickPlayer 1", "press 7", "wait 0.7");
        Assert.NotNull(PhotonStandIn.Find("cy"));
        Type("wait 0.5");
        Assert.Equal(3, PhotonStandIn.SentEvents.Count(e => e.Code == KickPlayerFromGame));
        Assert.Null(PhotonStandIn.Find("ben"));
        Assert.Null(PhotonStandIn.Find("cy"));

        // After the connection drops, press 1 dismisses the notice and returns to the main menu.
        Type("drop", "wait 1");
        Assert.Contains("headerText: Disconnected!", Program.Screen());
        Type("press 1", "wait 3");
        Assert.DoesNotContain("Disconnected!", Program.Screen());
        Assert.Contains("MenuOptions/Play/Label: Play", Program.Screen());
    }

    [Fact]
    public void VoteInAnotherPlayersNameIsIgnored()
    {
        StartThreeRounds();
        Type("dub ana a", "dub ben b", "dub cy c", "wait 30");
        var forBen = (IDictionary)((IDictionary)PhotonStandIn.SentEvents.Last(e => e.Code == VoteTime).Content)["ben"];
        string dubId = ((string[])forBen["dubIds"])[0];
        // Ana's phone sends a vote naming ben as voter; the waiting list does not change until ben
        // votes.
        PhotonStandIn.RaiseFromPlayer(PhotonStandIn.Find("ana"), VoteSubmitted, $"{{\"dubID\":\"{dubId}\",\"votingPlayerID\":\"ben\"}}");
        Type("wait 0.1");
        Assert.Contains("waitingText: Waiting for ana, ben, cy", Program.Screen());
        Type("vote ben 1", "wait 0.1");
        Assert.Contains("waitingText: Waiting for ana, cy", Program.Screen());
    }

    [Fact]
    public void RankedVotesCountInFullThenHalf()
    {
        StartThreeRounds("call rankedVoting Confirm");
        // An allowed_vote_count of 2 is logged once ranked voting is set.
        Assert.True(Logged("\"allowed_vote_count\":2"));
        Round(1, "vote ana 1 2", "vote ben 1 2", "vote cy 1 2");
        // Ben gets a first choice from ana and a second from cy, 1000 + 500 = 1500; cy gets two
        // second choices, 500 + 500.
        Assert.Contains("ana: \"a1\" - votes: ben, cy - +3000\nben: \"b1\" - votes: ana, cy - +1500\ncy: \"c1\" - votes: ana, ben - +1000", Program.Screen());
    }

    [Fact]
    public void ProgressiveScoringMultipliesByTheRound()
    {
        StartThreeRounds("call progressiveScoring Confirm");
        Round(1, "vote ana 1", "vote ben 1", "vote cy 1");
        NextRound(2, "vote ana 1", "vote ben 1", "vote cy 1");
        // Round 2 doubles round 1's 3000 to 6000, so ana totals 9000.
        Assert.Contains("ana: \"a2\" - votes: ben, cy - +6000", Program.Screen());
        Assert.Contains("1. ana 9000", Program.Screen());
    }

    [Fact]
    public void NoVotesGiveNoPointsAndNoWinner()
    {
        StartThreeRounds();
        Round(1);
        WaitFor("Scores\n");
        // With no votes, every dub scores +0.
        Assert.Contains("cy: \"c1\" - no votes - +0\nben: \"b1\" - no votes - +0\nana: \"a1\" - no votes - +0", Program.Screen());
    }

    [Fact]
    public void QuitFromTheNextGamePanelReturnsToTheMenu()
    {
        PlayThreeRounds();
        // After the credits, press 5 twice and press 1 choose Quit: phones are told, the room is
        // left and the menu returns.
        Type("wait 40", "press 5", "press 5", "press 1", "wait 5");
        Assert.Contains(PhotonStandIn.SentEvents, e => e.Code == DisconnectGameOver);
        Assert.False(PhotonNetwork.IsConnected);
        Assert.Contains("MenuOptions/Play/Label: Play", Program.Screen());
        Assert.DoesNotContain("NextGameOptions", Program.Screen());

        Type("press 1", "wait 2");
        // The loadout keeps the 3 rounds set before the game.
        Assert.Contains("OptionsMenuLoadout/roundLength/valueText: 3", Program.Screen());
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void NewPlayersFromTheNextGamePanelOpenANewRoom()
    {
        PlayThreeRounds();
        // One press 5 then press 1 opens a new room, giving the second "created room" line.
        Type("wait 40", "press 5", "press 1", "wait 5");
        Assert.Equal(2, Log.Count(line => line.Contains("created room")));
        Assert.Contains("Waiting for players...", Program.Screen());
    }

    [Theory]
    [InlineData("Quit", true)]
    [InlineData("ReturnToMenu", false)]
    public void PauseMenuLeavesTheGameForTheMenu(string button, bool phonesTold)
    {
        StartThreeRounds();
        Type("press 7", $"call LocalPlayWebPauseGame {button}", "wait 3");
        // Only Quit sends DisconnectGameOver, while both buttons disconnect.
        Assert.Equal(phonesTold, PhotonStandIn.SentEvents.Exists(e => e.Code == DisconnectGameOver));
        Assert.False(PhotonNetwork.IsConnected);
        Assert.DoesNotContain("Write your dub!", Program.Screen());
        Assert.Contains("MenuOptions/Play/Label: Play", Program.Screen());
    }
}
