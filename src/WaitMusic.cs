/// <summary>
/// Music player with no members of its own; everything comes from MusicPlayer&lt;WaitMusic&gt;.
/// </summary>
public class WaitMusic : MusicPlayer<WaitMusic>
{
}
