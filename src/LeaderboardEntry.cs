/*
 * Public, mutable data for one leaderboard row, with no validation; `votes` stays null until it is
 * assigned.
 */
using System.Collections.Generic;

public class LeaderboardEntry
{
    public string userId;
    public string dub;
    public PlayerAndColor player;
    public int preRoundScore;
    public int currentRoundScore;
    public int totalScore;
    public List<PlayerVoteInfo> votes;
    public int audienceVotes;
}
