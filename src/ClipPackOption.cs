/// <summary>
/// Pairs a clip pack's id with the text shown for it.
/// </summary>
public class ClipPackOption
{
    public string id;
    public string display;
}
