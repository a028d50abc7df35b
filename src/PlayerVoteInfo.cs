using UnityEngine;

public class PlayerVoteInfo
{
    public string userId;
    public string name;
    public Color color;

    public PlayerVoteInfo(string userId, string name, Color color)
    {
        this.userId = userId;
        this.name = name;
        this.color = color;
    }
}
