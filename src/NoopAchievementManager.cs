/*
 * Fallback backend that stores nothing: every achievement reads as locked and every unlock attempt
 * reports false.
 */
using UnityEngine;

public class NoopAchievementManager : IAchievementManager
{
    public bool IsAchievementUnlocked(Achievement achievement)
    {
        return false;
    }

    public void SetStat(Stat stat, int value)
    {
    }

    public bool UnlockAchievement(Achievement achievement)
    {
        return false;
    }
}
