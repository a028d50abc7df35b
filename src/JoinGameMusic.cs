/// <summary>
/// Adds nothing of its own; all behaviour comes from MusicPlayer&lt;JoinGameMusic&gt;.
/// </summary>
public class JoinGameMusic : MusicPlayer<JoinGameMusic>
{
}
