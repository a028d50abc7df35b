/*
 * Static entry point that forwards achievement and stat calls to one backend chosen on first use:
 * the Steam manager, or a do-nothing manager if that yields null.
 */
using Steamworks;
using UnityEngine;

public class AchievementManager
{
    private static IAchievementManager INSTANCE;

    public static void Initialize()
    {
        if (INSTANCE != null)
        {
            return;
        }

        // The Steam Instance getter creates its component when none exists, so the no-op fallback
        // is taken only if that creation returns null.
        INSTANCE = SteamAchievementManager.Instance;
        if (INSTANCE != null)
        {
            return;
        }

        INSTANCE = new NoopAchievementManager();
    }

    public static void XboxUserLoggedIn()
    {
    }

    public static bool UnlockAchievement(Achievement achievement)
    {
        if (INSTANCE == null)
        {
            Initialize();
        }
        return INSTANCE.UnlockAchievement(achievement);
    }

    public static void SetStat(Stat stat, int value)
    {
        if (INSTANCE == null)
        {
            Initialize();
        }
        INSTANCE.SetStat(stat, value);
    }

    public static bool IsAchievementUnlocked(Achievement achievement)
    {
        if (INSTANCE == null)
        {
            Initialize();
        }
        return INSTANCE.IsAchievementUnlocked(achievement);
    }
}
