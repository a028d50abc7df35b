/// <summary>
/// Single query that pause logic asks before pausing; LocalPlayWebPauseGame refuses to pause when
/// it returns false.
/// </summary>
public interface ICanPauseChecker
{
    bool CanPause();
}
