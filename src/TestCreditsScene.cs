/*
 * Feeds fixed leaderboard data to the scene's CreditsUi so the credits display can be run without
 * a real game. The players are static, which lets the instance list TEST_DATA refer to them in its
 * initializer. Awake starts a coroutine that waits and then hands the list to DisplayCredits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestCreditsScene : MonoBehaviour
{
    /// <summary>
    /// Each test player takes a different palette entry, indexes 0 to 5, so colors in the credits
    /// are distinct; the audience entry uses the separate audience color.
    /// </summary>
    private static PlayerAndColor quinn = new PlayerAndColor("", "Quinn", GameDataHelper.playerColorsOptions[0]);
    private static PlayerAndColor rowan = new PlayerAndColor("", "Rowan", GameDataHelper.playerColorsOptions[1]);
    private static PlayerAndColor ellis = new PlayerAndColor("", "Ellis", GameDataHelper.playerColorsOptions[2]);
    private static PlayerAndColor player5 = new PlayerAndColor("", "ZZZZZZZZZZ", GameDataHelper.playerColorsOptions[3]);
    private static PlayerAndColor player6 = new PlayerAndColor("", "Jugador 6", GameDataHelper.playerColorsOptions[4]);
    private static PlayerAndColor player4 = new PlayerAndColor("", "Jugador 4", GameDataHelper.playerColorsOptions[5]);
    private static PlayerAndColor audience = new PlayerAndColor("", "+2 publico", GameDataHelper.audienceColor);

    /// <summary>
    /// Entries run in descending totalScore, from 10000 down to 0. They mix vote cases: three
    /// player votes; one player vote plus one audience vote; a null vote list with a zero round
    /// score; and single votes for the last three.
    /// </summary>
    private List<LeaderboardEntry> TEST_DATA = new List<LeaderboardEntry>
    {
        new LeaderboardEntry
        {
            userId = "1",
            dub = "El mejor",
            player = rowan,
            preRoundScore = 0,
            currentRoundScore = 4000,
            totalScore = 10000,
            votes = new List<PlayerVoteInfo>
            {
                quinn.ToPlayerVoteInfo(),
                rowan.ToPlayerVoteInfo(),
                ellis.ToPlayerVoteInfo()
            }
        },
        new LeaderboardEntry
        {
            userId = "2",
            dub = "Meh",
            player = quinn,
            preRoundScore = 1000,
            currentRoundScore = 2000,
            totalScore = 8500,
            votes = new List<PlayerVoteInfo>
            {
                quinn.ToPlayerVoteInfo()
            },
            audienceVotes = 1
        },
        new LeaderboardEntry
        {
            userId = "3",
            dub = "El peor",
            player = ellis,
            preRoundScore = 2000,
            currentRoundScore = 0,
            totalScore = 6500,
            votes = null
        },
        new LeaderboardEntry
        {
            userId = "4",
            dub = "Numero 4",
            player = player4,
            preRoundScore = 500,
            currentRoundScore = 1000,
            totalScore = 5750,
            votes = new List<PlayerVoteInfo>
            {
                player5.ToPlayerVoteInfo()
            }
        },
        new LeaderboardEntry
        {
            userId = "5",
            dub = "Se necesitan mas doblajes",
            player = player5,
            preRoundScore = 500,
            currentRoundScore = 1000,
            totalScore = 2000,
            votes = new List<PlayerVoteInfo>
            {
                player6.ToPlayerVoteInfo()
            }
        },
        new LeaderboardEntry
        {
            userId = "6",
            dub = "Los 6 jugadores",
            player = player6,
            preRoundScore = 1000,
            currentRoundScore = 1000,
            totalScore = 0,
            votes = new List<PlayerVoteInfo>
            {
                player4.ToPlayerVoteInfo()
            }
        }
    };
    
    private void Awake()
    {
        StartCoroutine(Test());
    }

    private IEnumerator Test()
    {
        // Waiting one frame first lets every object's Awake and Start run before the UI is
        // searched for; the next wait is whatever Yielders.Get returns for 3.
        yield return null;
        yield return Yielders.Get(3f);
        
        FindObjectOfType<CreditsUi>().DisplayCredits(TEST_DATA, 0.3f);
    }
}
