/// <summary>
/// Music singleton for results screens; ForceStop halts playback at once with no fade.
/// </summary>
public class ResultsMusic : MusicPlayer<ResultsMusic>
{
    public void ForceStop()
    {
        Stop();
    }
}
