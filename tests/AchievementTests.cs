/*
 * Checks achievement unlocking end to end. Each test boots the game, types scripted commands
 * (joins, dubs, votes, waits) and then reads two things: the stats.json that SteamStandIn.Root
 * holds and the logged "[steam] achievement" lines. StartDubTime and PlayRounds build the shared
 * game flow, and Votes is arranged so that ana wins every round. Other tests write stats.json
 * before Boot to show that stored achievements are skipped. The remaining tests cover the list
 * screen, the popup queue and the save-data backend.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

public class AchievementTests : StartTest
{
    private static readonly string[] Lobby =
    {
        "call LocalPlayWebMenu OpenLoadout", "wait 2", "call roundLength Previous", "call roundLength Previous",
        "call OptionsMenuLoadout StartGame", "wait 3", "join ana", "join ben", "join cy", "wait 1", "press 1", "wait 8", "skip ana",
    };

    // ana dubs first, so the others' first votable dub is hers and hers is cy's: ana wins every round, ben gets no votes.
    private static readonly string[] Votes = { "wait 40", "vote ana 1", "vote ben 1", "vote cy 1", "wait 30" };

    public AchievementTests()
    {
        // Sets the static AchievementManager.INSTANCE back to null through reflection before every
        // test; a static field outlives the test object, so without this a manager from an earlier
        // test would carry over.
        typeof(AchievementManager).GetField("INSTANCE", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>
    /// Read fresh on every access, so each assertion sees the latest write; it throws if the file
    /// was never written.
    /// </summary>
    private string Store => File.ReadAllText(Path.Combine(SteamStandIn.Root, "stats.json"));

    private int Unlocks(Achievement achievement)
    {
        // Counts exact log lines, so a duplicate unlock shows as 2 and fails the once-only checks.
        return Log.Count(line => line == "[steam] achievement " + achievement);
    }

    private void StartDubTime()
    {
        Title();
        Type(Lobby);
        // Polls in 0.1 s steps, at most 300 times, until the dub phase has begun; on timeout the
        // loop just ends and the later assertions fail.
        for (int i = 0; i < 300 && !Logged("[audio] enterDubClip"); i++)
        {
            Type("wait 0.1");
        }
    }

    private void PlayRounds(int first)
    {
        for (int round = first; round <= 3; round++)
        {
            // Dubs go in the order ana, cy, ben, which the Votes comment depends on.
            Type($"dub ana Line {round} from ana", $"dub cy Line {round} from cy", $"dub ben Line {round} from ben");
            Type(Votes);
        }
    }

    [Fact]
    public void GameUnlocksAchievementsInSteamStoreOnce()
    {
        StartDubTime();
        // Round one carries both timing cases: ana dubs at once, as in the theory's 0 row, and ben
        // dubs after 58.5 s, as in its LAST_SECOND_RESPONSE row.
        Type("dub ana Who goes there", "dub cy Nobody at all", "wait 58.5", "dub ben Open the door");
        Type(Votes);
        PlayRounds(2);
        // A second game with the same players earns SAME_PLAYERS_2_GAMES; replaying all three
        // rounds then gives every achievement a second chance to be unlocked.
        Type("wait 60", "call LocalPlayWebNextGameUi StartGameSamePlayers", "wait 20");
        PlayRounds(1);
        Type("wait 60");

        var expected = new[]
        {
            Achievement.QUICK_DUB_RESPONSE, Achievement.LAST_SECOND_RESPONSE, Achievement.WIN_EVERY_ROUND, Achievement.NO_VOTES,
            Achievement.NO_VOTES_ALL_GAME, Achievement.COMPLETED_FIRST_GAME, Achievement.SAME_PLAYERS_2_GAMES,
        };
        Assert.All(expected, a => Assert.Contains($"\"{a}\": true", Store));
        // Exactly one log line each, even though the second game met the same conditions again.
        Assert.All(expected, a => Assert.Equal(1, Unlocks(a)));
    }

    [Theory]
    [InlineData(0, Achievement.QUICK_DUB_RESPONSE)]
    [InlineData(58.5, Achievement.LAST_SECOND_RESPONSE)]
    [InlineData(20, null)]
    public void DubTimeDecidesQuickOrLastSecond(float delay, Achievement? expected)
    {
        StartDubTime();
        // A 20 s delay sits between the quick and last-second cases, so only SUBMIT_FIRST_DUB is
        // expected.
        Type($"wait {delay}", "dub ana Hello");

        Assert.True(Logged("[steam] achievement SUBMIT_FIRST_DUB"));
        // Each timing achievement must appear exactly once when expected names it, and not exactly
        // once otherwise.
        Assert.Equal(expected == Achievement.QUICK_DUB_RESPONSE, Unlocks(Achievement.QUICK_DUB_RESPONSE) == 1);
        Assert.Equal(expected == Achievement.LAST_SECOND_RESPONSE, Unlocks(Achievement.LAST_SECOND_RESPONSE) == 1);
    }

    [Fact]
    public void UnlockWaitsForStatsAndSkipsWhatTheStoreHolds()
    {
        Directory.CreateDirectory(SteamStandIn.Root);
        // The seeded store already holds NO_VOTES before the game boots.
        File.WriteAllText(Path.Combine(SteamStandIn.Root, "stats.json"), "{\"achievements\":{\"NO_VOTES\":true}}");
        Boot();
        // Called straight after Boot, before the one-second wait that lets the stats load, so it
        // has to return false.
        bool beforeStats = AchievementManager.UnlockAchievement(Achievement.ONE_WORD_WINNER);
        Type("wait 1");

        Assert.False(beforeStats);
        // Once stats are loaded, an achievement the store already holds is refused and logs
        // nothing (checked at the end).
        Assert.False(AchievementManager.UnlockAchievement(Achievement.NO_VOTES));
        Assert.True(AchievementManager.UnlockAchievement(Achievement.ONE_WORD_WINNER));
        Type("wait 1");
        Assert.Contains("\"ONE_WORD_WINNER\": true", Store);
        Assert.Equal(0, Unlocks(Achievement.NO_VOTES));
    }

    [Fact]
    public void ListShowsLockStateScrollsAndCloses()
    {
        Directory.CreateDirectory(SteamStandIn.Root);
        File.WriteAllText(Path.Combine(SteamStandIn.Root, "stats.json"), "{\"achievements\":{\"NO_VOTES\":true}}");
        Boot();
        // Waits 9 s after boot before opening the list.
        Type("wait 9", "call AchievementUi Open", "wait 2");
        string list = Program.Screen();
        Type("press 3", "wait 1", "press 3", "wait 1", "press 2", "wait 1");
        float scrolled = Object.FindObjectsOfType<RectTransform>().Single(t => t.name == "scrollContent").anchoredPosition.y;
        Type("press 0", "wait 2");

        // One title row per achievement, 30 in all.
        Assert.Equal(30, list.Split('\n').Count(line => line.Contains("AchievementUi/ui/scrollContent") && line.Contains("/title: ")));
        // Image names show lock state per entry: the list holds both an unlocked and a locked
        // image.
        Assert.Contains("[image unlockedImages2]", list);
        Assert.Contains("[image lockedImages3]", list);
        Assert.Equal(135f, scrolled, 1f);
        Assert.DoesNotContain("AchievementUi", Program.Screen());
    }

    [Fact]
    public void PopupShowsUnlocksOneAfterTheOther()
    {
        Boot();
        // Two unlocks are queued in the same step; after 1 s only the first is on screen, and 5 s
        // later the second has replaced it.
        Type("wait 9", "call AchievementPopup AchievementUnlocked QUICK_DUB_RESPONSE", "call AchievementPopup AchievementUnlocked WIN_EVERY_ROUND", "wait 1");
        string first = Program.Screen();
        Type("wait 5");

        Assert.Contains("titleText: " + AchievementPopup.GetAchievementDisplayName(Achievement.QUICK_DUB_RESPONSE), first);
        Assert.DoesNotContain(AchievementPopup.GetAchievementDisplayName(Achievement.WIN_EVERY_ROUND), first);
        Assert.Contains("titleText: " + AchievementPopup.GetAchievementDisplayName(Achievement.WIN_EVERY_ROUND), Program.Screen());
    }

    [Fact]
    public void SaveDataBackendRecordsEachUnlockOnceAndShowsIt()
    {
        Boot();
        // A backend that records unlocks in savedata.json under Application.persistentDataPath
        // rather than in the Steam store.
        var backend = new SwitchAchievementManager();

        Assert.True(backend.UnlockAchievement(Achievement.MAX_ROUNDS));
        // A repeat unlock returns false, and the saved list holds the achievement's integer value
        // only once.
        Assert.False(backend.UnlockAchievement(Achievement.MAX_ROUNDS));
        Type("wait 1");
        Assert.Contains($"\"unlockedAchievements\":[{(int)Achievement.MAX_ROUNDS}]", File.ReadAllText(Path.Combine(Application.persistentDataPath, "savedata.json")));
        Assert.Contains("titleText: " + AchievementPopup.GetAchievementDisplayName(Achievement.MAX_ROUNDS), Program.Screen());
    }
}
