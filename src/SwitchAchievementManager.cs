/*
 * Backend that keeps unlocked achievements in the save data: an unlock is added to that list,
 * saved, and then announced through the popup, while stats are ignored.
 */
using UnityEngine;

public class SwitchAchievementManager : IAchievementManager
{
    public bool IsAchievementUnlocked(Achievement achievement)
    {
        var unlockedAchievements = SaveDataManager.Instance.GetSaveData().unlockedAchievements;
        return unlockedAchievements.Contains(achievement);
    }

    public void SetStat(Stat stat, int value)
    {
    }

    public bool UnlockAchievement(Achievement achievement)
    {
        // Achievements already in the save return false, so the popup appears only once per
        // unlock.
        if (IsAchievementUnlocked(achievement)) return false;

        var unlockedAchievements = SaveDataManager.Instance.GetSaveData().unlockedAchievements;
        unlockedAchievements.Add(achievement);
        SaveDataManager.Instance.Save();

        AchievementPopup.Instance.AchievementUnlocked(achievement);
        return true;
    }
}
