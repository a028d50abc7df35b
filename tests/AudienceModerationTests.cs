/*
 * Hosts streamed games with chosen streaming options and drives phones, audience members and a
 * moderator through typed commands. The results are checked in the events PhotonStandIn recorded,
 * the log and the screen. Host switches options in the streaming menu. For moderation it also
 * copies the password shown in the modal into _password, which the modlogin commands need later.
 * StartRound joins the phones and skips with the first one, and WaitFor polls until a text
 * appears.
 */
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using UnityEngine;
using Xunit;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;

public class AudienceModerationTests : StartTest
{
    /// <summary>
    /// Set only when Host toggles "moderation"; until then it keeps its default.
    /// </summary>
    private string _password;

    // Switches streaming options from the menus (the moderation modal shows the password), then hosts a game.
    private void Host(params string[] toggles)
    {
        Title();
        Type("call LocalPlayWebMenu OpenOptionsPanel", "wait 3", "call OptionsMenu ShowStreamingMenu", "wait 2");
        foreach (string toggle in toggles)
        {
            // Each toggle name is called by name with Confirm, one second apart.
            Type("call " + toggle + " Confirm", "wait 1");
            if (toggle == "moderation")
            {
                // The password is the run of word characters after "passwordText: " on the screen
                // at the moment the modal is open.
                _password = Regex.Match(Program.Screen(), @"passwordText: (\w+)").Groups[1].Value;
                // Press 0 closes the password modal before the next toggle is confirmed.
                Type("press 0", "wait 1");
            }
        }
        Type("press 0", "wait 2", "press 0", "wait 3", "call LocalPlayWebMenu OpenLoadout", "wait 2",
            "call OptionsMenuLoadout StartGame", "wait 3");
    }

    private void StartRound(params string[] phones)
    {
        Type(phones.Select(x => "join " + x).ToArray());
        Type("wait 1", "press 1", "wait 8", "skip " + phones[0], "wait 10");
    }

    private void WaitFor(string text)
    {
        // Up to 120 one-second waits, ending early once the text is in the log or on screen; a
        // timeout is not an error here, so the assertions that follow report it.
        for (int i = 0; i < 120 && !Logged(text) && !Program.Screen().Contains(text); i++)
        {
            Type("wait 1");
        }
    }

    private IEnumerable SentTo(EventType type)
    {
        // ToList takes a snapshot, so events sent after this call are not in the result.
        return PhotonStandIn.SentEvents.Where(e => e.Code == (byte)type).Select(e => e.Content).ToList();
    }

    private string[] ModerationEvents()
    {
        // Each moderation event is a JSON string; its numeric eventType is cast to
        // ModerationEventType so the assertions compare names such as "LoginSuccess".
        return SentTo(EventType.ModerationEvent).Cast<string>()
            .Select(x => ((ModerationEventType)JsonUtility.FromJson<ModerationEvent>(x).eventType).ToString()).ToArray();
    }

    [Fact]
    public void AudienceVotesShowInResultsAndNonVoterIsKicked()
    {
        Host("kickInactiveAudience");
        string[] players = { "ana", "ben", "cy", "dan", "eve", "fay" };
        // gus is the seventh joiner, and hal and ivy come later still; these three are the
        // audience, while the six players dub.
        StartRound(players.Append("gus").ToArray());
        Type("join hal", "join ivy");
        Type(players.Select(x => "dub " + x + " line of " + x).ToArray());
        WaitFor("sent event 4 ");
        // gus and hal vote 2, the slot the results show for ben's line; ivy never votes.
        Type("vote gus 2", "vote hal 2", "vote ana 1", "vote ben 1", "vote cy 1", "vote dan 1", "vote eve 1");

        WaitFor("votes: ana, 2 audience");

        Assert.Contains("ben: \"line of ben\" - votes: ana, 2 audience - +2000", Program.Screen());
        var kicked = (IDictionary)SentTo(EventType.AudienceDidNotVoteKickFromGame).Cast<object>().Single();
        // The one kick event lists only ivy, the single audience member who did not vote.
        Assert.Equal(new[] { "ivy" }, kicked["ids"]);
    }

    [Fact]
    public void ModeratorRejectsOneDubAndOnlyApprovedArePlayed()
    {
        Host("moderation");
        // The moderator joins with the flag set and logs in with the password Host captured.
        Type("join mod is_moderator=true", "modlogin mod " + _password);
        StartRound("ana", "ben", "cy");
        // Rejecting slot 2 takes out ben's dub, as the tts asserts show; "approve mod" then clears
        // the rest.
        Type("dub ana hello there", "dub ben good bye", "dub cy what now", "wait 2", "reject mod 2", "approve mod");

        WaitFor("sent event 4 ");

        Assert.Equal(new[] { "LoginSuccess", "DubSubmitted", "DubSubmitted", "DubSubmitted", "InputTimeExpired" }, ModerationEvents());
        Assert.True(Logged("[tts] hello there") && Logged("[tts] what now"));
        Assert.False(Logged("[tts] good bye"));
    }

    [Theory]
    [InlineData(true, "modlogin mod WRONG", true, "LoginFail")]
    [InlineData(true, "wait 4.5", false, "LoginFail")]
    [InlineData(false, "wait 0.1", true, "NotEnabled")]
    public void ModeratorIsRefused(bool moderation, string command, bool atOnce, string answer)
    {
        // Rows: a wrong password fails at once. A moderator who sends nothing fails later: the
        // join, the 0.1 s wait and the 4.5 s wait make 4.6 s with no event yet, and the extra
        // second brings it by 5.6 s. With moderation off, NotEnabled comes at once.
        Host(moderation ? new[] { "moderation" } : new string[0]);
        Type("join mod is_moderator=true", "wait 0.1", command);
        bool answeredAtOnce = ModerationEvents().Contains(answer);
        Type("wait 1");

        Assert.Equal(atOnce, answeredAtOnce);
        // After the extra second there is exactly one answer and nothing else.
        Assert.Equal(new[] { answer }, ModerationEvents());
    }

    [Theory]
    [InlineData(false, 1, EventType.AudienceNotEnabledKickUser)]
    [InlineData(true, 13, EventType.AudienceFullKickUser)]
    public void LateJoinerIsToldWhenAudienceIsOffOrFull(bool allowAudience, int lateJoiners, EventType answer)
    {
        // Confirming allowAudience switches the audience off, so it is toggled only for the row
        // where the audience is not allowed.
        Host(allowAudience ? new string[0] : new[] { "allowAudience" });
        StartRound("ana", "ben", "cy");
        // With the audience off, one late joiner is enough; with it on, the 13th late joiner finds
        // it full, and Single checks that only that joiner was told.
        Type(Enumerable.Range(1, lateJoiners).Select(x => "join late" + x).ToArray());
        Type("wait 0.1");

        PhotonStandIn.SentEvent told = PhotonStandIn.SentEvents.Single(e => e.Code == (byte)answer);
        Assert.Equal("late" + lateJoiners, told.Content);
        // The refusal targets only the refused joiner's actor number.
        Assert.Equal(new[] { PhotonStandIn.Find("late" + lateJoiners).ActorNumber }, told.TargetActors);
    }

    [Fact]
    public void ModeratorWhoLeavesIsNotWaitedFor()
    {
        Host("moderation");
        Type("join mod is_moderator=true", "modlogin mod " + _password);
        StartRound("ana", "ben", "cy");
        // The moderator leaves after the first dub; all three dubs are still read out and no
        // InputTimeExpired is sent.
        Type("dub ana hello there", "leave mod", "dub ben good bye", "dub cy what now");

        WaitFor("sent event 4 ");

        Assert.DoesNotContain("InputTimeExpired", ModerationEvents());
        Assert.True(Logged("[tts] hello there") && Logged("[tts] good bye") && Logged("[tts] what now"));
    }
}
