/// <summary>
/// Credits music whose FadeOut hands its fade time to the inherited Stop.
/// </summary>
public class CreditsMusic : MusicPlayer<CreditsMusic>
{
    public void FadeOut(float time)
    {
        Stop(time);
    }
}
