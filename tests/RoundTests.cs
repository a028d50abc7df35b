/*
 * Plays the first rounds of a three-phone game from the title and checks what the host logs, shows
 * and sends to the phones. Each case calls StartFirstRound, which boots, can change the game
 * settings, starts a game and stops a few seconds into dub time. Typed commands then submit dubs
 * and advance time. A second log handler stamps every line with the engine time, so Times can
 * compare when lines were spoken. PhotonStandIn.SentEvents holds the events sent to phones,
 * matched by LocalPlayEventType codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;

public class RoundTests : StartTest
{
    private const byte DubSubmitted = (byte)EventType.DubSubmitted;
    /// <summary>
    /// Each logged line with Time.time at the moment it was logged, filled in log order by the
    /// handler the constructor adds.
    /// </summary>
    private readonly List<(string Line, float Time)> _timeline = new List<(string, float)>();
    private string _screenDuringClip;

    public RoundTests()
    {
        Debug.Logged += line => _timeline.Add((line, Time.time));
    }

    private float[] Times(Func<string, bool> match)
    {
        return _timeline.Where(x => match(x.Line)).Select(x => x.Time).ToArray();
    }

    // Three phones start a game from the title, a phone skips the intro: a few seconds into the first dub time.
    private void StartFirstRound(Action<SaveDataGameSettings> settings = null)
    {
        Boot();
        // The caller's change goes to the settings object between Boot and the loadout's
        // StartGame, so the round that starts runs with it.
        settings?.Invoke(SaveDataManager.Instance.GetGameSettings());
        Type("wait 9", "call LocalPlayWebMenu OpenLoadout", "wait 2", "call OptionsMenuLoadout StartGame", "wait 3",
            "join ana", "join ben", "join cy", "wait 1", "press 1", "wait 5", "skip ana", "wait 3.5");
        // Taken 3.5 s after the skip, while the first clip plays; the last 8.5 s bring the game
        // into dub time, 12 s after the skip in all.
        _screenDuringClip = Program.Screen();
        Type("wait 8.5");
    }

    private string Script()
    {
        // The last EnterDubTime event carries a dictionary whose "script" entry is the markup sent
        // to the phones; the casts throw if its shape differs.
        return (string)((IDictionary)PhotonStandIn.SentEvents.Last(e => e.Code == (byte)EventType.EnterDubTime).Content)["script"];
    }

    private static bool IsClipPlay(string line)
    {
        // Only clip file names hold "-m-" or "-f-", so title, intro and Round_ videos are left
        // out; the letter matches the male or female dub class in the script.
        return line.StartsWith("Video play ") && (line.Contains("-m-") || line.Contains("-f-"));
    }

    private IEnumerable<string> PlayedClips()
    {
        // "Video play " is 11 characters, so Substring(11) leaves the file name.
        return Log.Where(IsClipPlay).Select(l => l.Substring(11));
    }

    [Fact]
    public void RoundPlaysIntroCardAndClipThenTakesOneDubFromEachSender()
    {
        StartFirstRound();
        // Single throws unless exactly one clip has played by the start of dub time.
        string clip = PlayedClips().Single();

        Assert.True(Logged("Playing the intro video") && Logged("Intro skipped") && Logged("Video play Round_1.mp4"));
        Assert.Contains(clip.Contains("-m-") ? "class=\"dub male\"" : "class=\"dub female\"", Script());
        // Only actors 2, 3 and 4, the three joined phones, are sent dub time.
        Assert.Equal(new[] { 2, 3, 4 }, PhotonStandIn.SentEvents.Last(e => e.Code == (byte)EventType.EnterDubTime).TargetActors);

        // Ana's second dub is dropped; only the first from each phone is spoken.
        Type("dub ana hello there", "dub ana second try");
        // Ben's phone claims cy's playerID; the waiting text still lists both, and the spoofed
        // text is never spoken.
        PhotonStandIn.RaiseFromPlayer(PhotonStandIn.Find("ben"), DubSubmitted, "{\"id\":\"x\",\"dub\":\"spoof\",\"playerID\":\"cy\"}");
        Type("wait 1");
        Assert.Contains("waitingText: Waiting for ben, cy", Program.Screen());

        Type("dub ben hi", "dub cy yo", "wait 30");
        Assert.True(Logged("[tts] hello there") && Logged("[tts] hi") && Logged("[tts] yo"));
        Assert.False(Logged("[tts] second try") || Logged("[tts] spoof"));
    }

    [Fact]
    public void DubsAreSpokenInTurnOverTheClipWithSubtitlesThenVotingStarts()
    {
        StartFirstRound();
        // The parenthesised part of a dub is spoken as its own line and set in italics in the
        // subtitles.
        Type("dub ana (farts) oh no", "dub ben (one two three four five six seven) go", "dub cy hi", "wait 4");
        Assert.Contains("VideoPlaybackSubtitles/text: <i>(farts)</i> oh no", Program.Screen());

        Type("wait 25");
        // For each text, the time of its first "[tts]" line.
        float[] at = new[] { "farts", "oh no", "one two three four five six seven", "go", "hi" }.Select(t => Times(l => l == "[tts] " + t)[0]).ToArray();
        Assert.True(at.SequenceEqual(at.OrderBy(t => t)));
        Assert.InRange(at[1] - at[0], 0.3f, 1.5f);
        // The gap after a seven-word parenthesis is over a second longer than the gap after a
        // one-word one, so the pause grows with its length.
        Assert.True(at[3] - at[2] > at[1] - at[0] + 1f);
        // One play before dub time and one per dub: 1 + 3 = 4.
        Assert.Equal(4, PlayedClips().Count());
        Assert.Contains(PhotonStandIn.SentEvents, e => e.Code == (byte)EventType.VoteTime);
        Assert.Contains("Vote for your favorite dub!", Program.Screen());
    }

    [Fact]
    public void NobodySubmittingPlaysTheNoDubCueAndWaitsAgain()
    {
        StartFirstRound();
        // After 61 s with no dub, the cue plays, the countdown starts again in the fifties and no
        // PlayingBackDubs is sent.
        Type("wait 61");

        Assert.True(Logged("[audio] noDubEnteredClip"));
        Assert.Matches("countdownText: 5\\d", Program.Screen());
        Assert.DoesNotContain(PhotonStandIn.SentEvents, e => e.Code == (byte)EventType.PlayingBackDubs);

        // A dub sent during the second wait is still played.
        Type("dub cy late", "wait 65");
        Assert.True(Logged("[tts] late"));
    }

    [Theory]
    [InlineData(ProfanityFilterType.None, "what the fuck damn")]
    [InlineData(ProfanityFilterType.Moderate, "what the bleep damn")]
    [InlineData(ProfanityFilterType.Strict, "what the bleep bleep")]
    public void BadWordFilterMasksWhatItsSettingNames(ProfanityFilterType filter, string spoken)
    {
        StartFirstRound(s => s.profanityFilterType = filter);
        Type("dub ana what the fuck damn", "wait 1");

        // The text-to-speech request is logged as JSON; Moderate masks only the first word, Strict
        // both.
        Assert.True(Logged("{\"input\":{\"text\":\"" + spoken + "\"}"));
    }

    [Fact]
    public void OverlongDubIsCutToTheMaximumLength()
    {
        StartFirstRound();
        Type("dub ana " + new string('a', 200), "wait 1");

        // 200 characters go in and MAX_DUB_LENGTH_CHARACTERS come out.
        Assert.True(Logged("{\"input\":{\"text\":\"" + new string('a', WtdConstants.MAX_DUB_LENGTH_CHARACTERS) + "\"}"));
    }

    [Fact]
    public void SameDubFromTwoPhonesIsPlayedOnceAndNeitherAuthorGetsItToVoteOn()
    {
        StartFirstRound();
        // Ana's and cy's dubs differ only in case and punctuation and count as one, so only two
        // lines are spoken and each voter has one dub to choose.
        Type("dub ana hello there my friend", "dub cy Hello there, my friend!", "dub ben other", "wait 20");

        Assert.Equal(2, Log.Count(l => l.StartsWith("[tts] ")));
        var voting = (IDictionary)PhotonStandIn.SentEvents.Single(e => e.Code == (byte)EventType.VoteTime).Content;
        Assert.All(new[] { "ana", "cy" }, p => Assert.Single((string[])((IDictionary)voting[p])["dubIds"]));
        Assert.Single((string[])((IDictionary)voting["ben"])["dubIds"]);
    }

    [Fact]
    public void RepeatClipPlaysEachDubTwiceAndDelayWaitsBetweenDubs()
    {
        StartFirstRound(s => { s.repeatClip = true; s.delayBetweenDubs = true; });
        Type("dub ana one", "dub ben two", "dub cy three", "wait 45");

        float[] plays = Times(IsClipPlay);
        // One play before dub time and, with repeatClip, two per dub: 1 + 2 × 3 = 7.
        Assert.Equal(7, plays.Length);
        Assert.Equal(6, Log.Count(l => l.StartsWith("[tts] ")));
        // plays[1] and plays[2] are the first dub's two plays and plays[3] starts the next dub, so
        // subtracting the two gaps leaves the added delay, about 2 s.
        Assert.InRange(plays[3] - plays[2] - (plays[2] - plays[1]), 1.8f, 2.2f);
    }

    [Fact]
    public void SubtitleSettingsShowTheClipsLinesAndHideTheDubs()
    {
        StartFirstRound(s => { s.showAllSubtitles = true; s.showDubSubtitles = false; });
        // With showAllSubtitles, the clip's own lines show while it plays before dub time.
        Assert.Matches("VideoPlaybackSubtitles/text: \\w", _screenDuringClip);

        Type("dub ana unseen", "dub ben unseen too", "dub cy also unseen", "wait 4");
        Assert.DoesNotContain("unseen", Program.Screen());
    }

    [Fact]
    public void EachRoundPlaysAClipNotUsedRecently()
    {
        StartFirstRound();
        for (int round = 2; round <= 4; round++)
        {
            Type("dub ana line " + round);
            // Steps until this round's dub time has been sent; only ana dubs each round.
            while (PhotonStandIn.SentEvents.Count(e => e.Code == (byte)EventType.EnterDubTime) < round)
            {
                Type("wait 1");
            }
        }

        Assert.Equal(4, PlayedClips().Distinct().Count());
        VideoClipFinder finder = LocalPlayWebGameManager.Instance.GetVideoClipFinder();
        // None of GetClip's next 20 picks returns the clip just played.
        Assert.DoesNotContain(PlayedClips().Last(), Enumerable.Range(0, 20).Select(_ => finder.GetClip()).ToList());
    }
}
