/// <summary>
/// Plain pair of a user id and a dub string, without the Serializable attribute or the parsing that
/// SubmittedDub has.
/// </summary>
public class SubmittedDubOld
{
    public string userId;
    public string dub;
}
