/*
 * Runs the local-play scenes over RPCs. On the master scene three phones join, and their dubs and
 * votes are sent as RPCs from them. On the phone scene, RPCs from "host" drive the phone's
 * screens. Checks use recorded RPCs, the log and the screen. WaitForRpc waits until the master has
 * sent an RPC a given number of times, which keeps Round in step with the round number.
 */
using System.Linq;
using Photon.Pun;
using Xunit;

public class LocalPlayTests : StartTest
{
    private void Lobby()
    {
        Boot(Scenes.LOCAL_PLAY);
        Type("join ana", "join ben", "join cy", "wait 1", "call LocalPlayWaitForPlayersToJoinUi StartGame");
    }

    private void WaitForRpc(string method, int count)
    {
        // Counts are cumulative over the whole game, so waiting for round N means waiting for the
        // Nth send; at most 200 half-second waits.
        for (int i = 0; i < 200 && PhotonStandIn.SentRpcs.Count(r => r.Method == method) < count; i++)
        {
            Type("wait 0.5");
        }
    }

    private void Round(int round, params string[] votes)
    {
        WaitForRpc("EnterYourDub", round);
        // Each phone's line carries the round number, so a line can be traced to its round in the
        // log.
        Type($"rpc ana DubSubmittedRpc Line {round} ana", $"rpc ben DubSubmittedRpc Line {round} ben", $"rpc cy DubSubmittedRpc Line {round} cy");
        WaitForRpc("SetupVotingRpc", round);
        Type(votes);
        Type("wait 3");
    }

    [Fact]
    public void MasterRunsThreeRoundsByRpcThenServerMenu()
    {
        Lobby();
        Round(1, "rpc ana SubmitVoteRpc ben-3", "rpc ben SubmitVoteRpc ana-2", "rpc cy SubmitVoteRpc ana-2");
        string results = Program.Screen();
        Round(2, "rpc ana SubmitVoteRpc cy-4", "rpc ben SubmitVoteRpc ana-2", "rpc cy SubmitVoteRpc ana-2");
        Round(3, "rpc ana SubmitVoteRpc ben-3", "rpc ben SubmitVoteRpc ana-2", "rpc cy SubmitVoteRpc ana-2");
        WaitForRpc("DisconnectGameOverRpc", 1);
        string end = Program.Screen();
        Type("wait 5");

        Assert.Equal(3, PhotonStandIn.SentRpcs.Count(r => r.Method == "SetupVotingRpc"));
        Assert.True(Logged("[tts] Line 2 ben"));
        Assert.Contains("Resultados de la ronda 1", results);
        Assert.Contains("ana\n\"Line 1 ana\"\nTotal de votos: 2", results);
        Assert.True(Logged("[tts] Buen trabajo ana"));
        // A voiced line that names cy but is not one of the dubs.
        Assert.Contains(Log, line => line.StartsWith("[tts] ") && line.EndsWith(" cy") && !line.Contains("Line"));
        Assert.Contains("ana\nTotal score: 6", end);
        Assert.True(Logged("[tts] Congrats ana! You are the winner"));
        Assert.Contains("LocalPlayServerMenu", Program.Screen());
    }

    [Fact]
    public void PhoneGetsDubInputAndVotingFromMasterAndSendsBack()
    {
        Boot(Scenes.LOCAL_PLAY_PHONE);
        Type("rpc host StartNextRoundRpc", "rpc host EnterYourDub", "wait 1");
        string dubInput = Program.Screen();
        Type("call LocalPlayDubMovieUi SubmitDub Who goes there", "rpc host PlaybackDubsRpc",
            "rpc host SetupVotingRpc [phone-local;ana-3] | [Who goes there;Other line]", "wait 1");
        string voting = Program.Screen();
        Type("call LocalPlayVoteOnDubs SubmitVote 2", "rpc host ShowRoundScoresRpc", "rpc host DisconnectGameOverRpc", "wait 1");

        Assert.Contains("promptText: ¡Escribe tu doblaje!", dubInput);
        Assert.Contains("1. \"Who goes there\"\n2. \"Other line\"", voting);
        var sent = PhotonStandIn.SentRpcs.Where(r => r.Target == RpcTarget.MasterClient).Select(r => r.Method + " " + r.Args[0]);
        // Only these two RPCs go to the master, in this order.
        Assert.Equal(new[] { "DubSubmittedRpc Who goes there", "SubmitVoteRpc ana-3" }, sent);
        Assert.Contains("LocalPlayClientMenu", Program.Screen());
    }

    [Fact]
    public void PhoneShowsHostGoneWhenItBecomesMaster()
    {
        Boot(Scenes.LOCAL_PLAY_PHONE);
        // When the host leaves, this phone becomes master; it sends ServerGoneRpc, and the
        // hostGone text is all that stays on screen.
        Type("rpc host StartNextRoundRpc", "leave host", "wait 1");

        Assert.Contains(PhotonStandIn.SentRpcs, r => r.Method == "ServerGoneRpc");
        Assert.Equal("LocalPlayGame/LocalPlayGameManager/hostGone: El anfitrion se ha ido", Program.Screen());
    }

    [Fact]
    public void VotesCountOncePerVoterAndOnlyForDubsOfTheRound()
    {
        Lobby();
        // ben votes twice and cy's first vote names an id with no dub in this round. Only ben's
        // first vote and cy's second count, so ana gets 2 and cy gets 0.
        Round(1, "rpc ben SubmitVoteRpc ana-2", "rpc ben SubmitVoteRpc cy-4", "rpc cy SubmitVoteRpc nobody-9", "rpc cy SubmitVoteRpc ana-2",
            "rpc ana SubmitVoteRpc ben-3");

        string results = Program.Screen();
        Assert.Contains("ana\n\"Line 1 ana\"\nTotal de votos: 2", results);
        Assert.Contains("cy\n\"Line 1 cy\"\nTotal de votos: 0", results);
    }

    [Fact]
    public void NoDubsMeansAnotherWait()
    {
        Lobby();
        WaitForRpc("EnterYourDub", 1);
        // With no dubs after 46 s, the round is voiced again, no playback starts and the waiting
        // screen returns.
        Type("wait 46");

        Assert.True(Logged("[speech] Vamos, al menos uno de ustedes tiene que presentar algo. Intentemoslo de nuevo"));
        Assert.DoesNotContain(PhotonStandIn.SentRpcs, r => r.Method == "PlaybackDubsRpc");
        Assert.Contains("Esperando a:", Program.Screen());
    }
}
