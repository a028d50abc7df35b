/// <summary>
/// Holds a single display name, the only player detail ToPlayerVoteInfo carries over.
/// </summary>
public class PlayerVoteInfo
{
    public string name;

    public PlayerVoteInfo(string name)
    {
        this.name = name;
    }
}
