/*
 * Pairs a player's id and display name with a colour; ToPlayerVoteInfo keeps only the name.
 */
using UnityEngine;

public class PlayerAndColor
{
    public string userId;
    public string name;
    public Color color;

    public PlayerAndColor(string userId, string name, Color color)
    {
        this.userId = userId;
        this.name = name;
        this.color = color;
    }

    public PlayerVoteInfo ToPlayerVoteInfo()
    {
        return new PlayerVoteInfo(name);
    }
}
