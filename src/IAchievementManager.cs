/// <summary>
/// Contract for unlocking achievements, setting integer stats and checking whether an achievement
/// is unlocked; both achievement methods return a bool.
/// </summary>
public interface IAchievementManager
{
    bool UnlockAchievement(Achievement achievement);

    void SetStat(Stat stat, int value);

    bool IsAchievementUnlocked(Achievement achievement);
}
