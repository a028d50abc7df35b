/*
 * Connects Twitch from the streaming options, starts games with it and checks chat messages, chat
 * votes, clip picks, reconnection, the bot token refresh and Twitch logins on phones.
 * OpenTwitchModal reaches the integration modal from the title, and Authorize types an access code
 * and confirms it. StartGame adds optional streaming toggles before starting a game from the
 * loadout. Log lines starting "[twitch chat]" show what reaches the chat, and the "chat" command
 * types a viewer's message.
 */
using System.IO;
using System.Linq;
using Photon.Pun;
using Xunit;

public class TwitchTests : StartTest
{
    private const byte KickInvalidTwitchLogin = (byte)LocalPlayWebGameManager.LocalPlayEventType.KickPlayerInvalidTwitchLogin;

    private void OpenTwitchModal()
    {
        Title();
        Type("call LocalPlayWebMenu OpenOptionsPanel", "wait 3",
            "call OptionsMenu ShowStreamingMenu", "wait 2", "call twitchAudienceIntegration Confirm", "wait 1");
    }

    private void Authorize(string code)
    {
        // set_text fills the code field before Authorize reads it.
        Type("call accessCodeInput set_text " + code, "call TwitchIntegrationModal Authorize", "wait 1");
    }

    private void StartGame(params string[] streamingOptions)
    {
        OpenTwitchModal();
        Authorize("streamer-token");
        Type("call TwitchIntegrationModal CloseMenu", "wait 1");
        // Each named streaming option is toggled once with Confirm.
        Type(streamingOptions.Select(option => $"call {option} Confirm").ToArray());
        Type("press 0", "wait 2", "press 0", "wait 2", "call LocalPlayWebMenu OpenLoadout", "wait 2", "call OptionsMenuLoadout StartGame", "wait 3");
    }

    private void PlayToVoting()
    {
        // Ends in round one's dub time, 12 s after the intro is skipped.
        Type("join ana", "join ben", "join cy", "wait 1", "press 1", "wait 8", "skip ana", "wait 12");
    }

    private string SavedSettings()
    {
        return File.ReadAllText(Path.Combine(UnityEngine.Application.persistentDataPath, "savedata.json"));
    }

    [Theory]
    [InlineData("", "[audio] menuErrorClip")]
    [InlineData("not-a-token", "errorText: Código de acceso no válido")]
    public void BadCodeIsRefused(string code, string shown)
    {
        OpenTwitchModal();
        Authorize(code);

        // An empty code only plays the error sound while a bad one shows text, so the log and the
        // screen are searched together.
        Assert.Contains(shown, string.Join("\n", Log) + Program.Screen());
        Assert.DoesNotContain("currentChannelText", Program.Screen());
    }

    [Fact]
    public void ClosingAfterSwitchingChannelRestoresIt()
    {
        OpenTwitchModal();
        Authorize("streamer-token");
        Assert.Contains("twitchIntegrationModal/currentChannelText: Canal conectado: Streamer", Program.Screen());
        // Toggling the integration off and on reopens the modal with the channel still shown.
        Type("call TwitchIntegrationModal CloseMenu", "wait 1", "call twitchAudienceIntegration Confirm", "call twitchAudienceIntegration Confirm", "wait 1");
        Assert.Contains("currentChannelText: Canal conectado: Streamer", Program.Screen());
        Type("call TwitchIntegrationModal SwitchChannel");
        Assert.DoesNotContain("currentChannelText", Program.Screen());

        // Closing after SwitchChannel keeps the earlier channel, which is saved with integration
        // on.
        Type("call TwitchIntegrationModal CloseMenu", "wait 1", "press 0", "wait 2", "press 0", "wait 2");

        Assert.Contains("\"twitchIntegrationChannel\":\"Streamer\"", SavedSettings());
        Assert.Contains("\"useTwitchIntegration\":true", SavedSettings());
    }

    [Fact]
    public void ChatVotesCountInTheResults()
    {
        StartGame();
        Assert.True(Logged("[twitch chat] dubbot joined #streamer"));
        PlayToVoting();
        Type("dub ana hello there", "dub ben my line", "dub cy third line", "wait 25");
        Assert.True(Logged("[twitch chat] It's voting time!"));

        // "2", "vote 2" and "!vote 2" each count as a vote; the results credit three audience
        // votes to ben's dub, so zed's later "1" adds no fourth.
        Type("chat viewer1 2", "chat viewer2 vote 2", "chat zed !vote 2", "chat zed 1", "vote ana 1", "wait 34");

        Assert.Contains("\"my line\" - votes: ana, 3 audience", Program.Screen());
    }

    [Fact]
    public void ChatPicksTheNextClipAmongTheCards()
    {
        StartGame("twitchPicksNextClip");
        PlayToVoting();
        Assert.Contains("TwitchVoteUi/ui/cards1/voteLabel: Vote 2", Program.Screen());
        int pick = Log.FindIndex(line => line.StartsWith("[twitch chat] Pick the next clip by entering"));
        // The two clip plays after the pick prompt are the two cards.
        string[] cards = Log.Skip(pick).Where(IsClip).Take(2).ToArray();

        // The votes leave the second card ahead, and its clip is the first played after Round_2.
        Type("chat viewer1 1", "chat viewer2 vote 2", "chat zed 2", "chat viewer2 1", "dub ana a", "dub ben b", "dub cy c", "wait 90");

        int round2 = Log.FindIndex(line => line == "Video play Round_2.mp4");
        Assert.Equal(cards[1], Log.Skip(round2).First(IsClip));
    }

    private static bool IsClip(string line)
    {
        // Excludes round title videos and film-grain overlays.
        return line.StartsWith("Video play") && !line.Contains("Round_") && !line.Contains("film-grain");
    }

    [Fact]
    public void LostChatConnectionReconnects()
    {
        StartGame();
        Type("chatlost");
        PlayToVoting();

        int lost = Log.IndexOf("[twitch chat] connection lost");
        // The bot joins the channel again after the lost connection.
        Assert.Contains("[twitch chat] dubbot joined #streamer", Log.Skip(lost));
    }

    [Fact]
    public void BadBotTokenFetchesTheTokenFile()
    {
        // The bot token is static and is set back in finally, so later cases start from the usual
        // one.
        Scenes.BotToken = "expired-token";
        try
        {
            StartGame();
        }
        finally
        {
            Scenes.BotToken = "dubbot-token";
        }

        // The expired token leads to a check for an updated token, which is then saved.
        Assert.True(Logged("Comprobando token actualizado"));
        Assert.True(Logged("[twitch chat] dubbot joined #streamer"));
        Assert.Contains("\"twitchChatAccessToken\":\"dubbot-token\"", SavedSettings());
    }

    [Fact]
    public void TwitchLoginGivesThePlayerItsTwitchName()
    {
        OpenTwitchModal();
        Type("call TwitchIntegrationModal CloseMenu", "wait 1", "call requireTwitchLogin Confirm");
        Type("press 0", "wait 2", "press 0", "wait 2", "call LocalPlayWebMenu OpenLoadout", "wait 2", "call OptionsMenuLoadout StartGame", "wait 3");

        // Ana has a valid token, ben none and cy a bad one; only ana stays, under its Twitch name,
        // and ben and cy are kicked.
        Type("join ana twitch_access_token=viewer1-token", "join ben", "join cy twitch_access_token=bogus", "wait 1");

        Assert.Contains("namesText: Viewer1", Program.Screen());
        var kicked = PhotonStandIn.SentEvents.Where(e => e.Code == KickInvalidTwitchLogin).SelectMany(e => e.TargetActors);
        Assert.Equal(new[] { PhotonStandIn.Find("ben").ActorNumber, PhotonStandIn.Find("cy").ActorNumber }, kicked);
    }
}
