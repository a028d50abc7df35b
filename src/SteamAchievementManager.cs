/*
 * Backend that mirrors the player's Steam stats and achievements in local dictionaries. Stats are
 * requested every frame until Steam accepts the request. The received callback fills the caches,
 * and only after that do unlocks and stat writes go through. An unlock or a stat write sets a flag
 * that Update uses to retry storing stats each frame until the store succeeds.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class SteamAchievementManager : MonoBehaviour, IAchievementManager
{
    public static SteamAchievementManager Instance
    {
        get
        {
            // Adding the component runs Awake immediately, which assigns s_instance, so later
            // calls return the same object.
            if (s_instance == null)
            {
                var go = new GameObject("SteamAchievementManager");
                return go.AddComponent<SteamAchievementManager>();
            }
            else
            {
                return s_instance;
            }
        }
    }

    private static SteamAchievementManager s_instance;

    private CGameID _gameID;

    private bool _requestedStats;
    private bool _statsValid;
    private bool _needToStoreStats;

    private Callback<UserStatsReceived_t> _userStatsReceieved;

    private Dictionary<Achievement, bool> _achievementUnlockedMap = new();
    private Dictionary<Stat, int> _statValueMap = new();

    private void Awake()
    {
        // Any second instance destroys itself, which keeps one persistent manager across scene
        // loads.
        if (s_instance != null && s_instance != this)
        {
            Destroy(gameObject);
            return;
        }

        s_instance = this;
        DontDestroyOnLoad(gameObject);

        // Every achievement starts locked, so lookups answer false until Steam's data arrives.
        foreach (Achievement achievement in System.Enum.GetValues(typeof(Achievement)))
        {
            _achievementUnlockedMap[achievement] = false;
        }
    }

    private void OnEnable()
    {
        if (!SteamManager.Initialized) return;

        _gameID = new CGameID(SteamUtils.GetAppID());

        _userStatsReceieved = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

        _requestedStats = false;
        _statsValid = false;
    }

    private void Update()
    {
        if (!SteamManager.Initialized) return;

        if (!_requestedStats)
        {
            // RequestCurrentStats is retried each frame while it returns false.
            _requestedStats = SteamUserStats.RequestCurrentStats();
        }

        if (_needToStoreStats)
        {
            // The flag stays set while StoreStats fails, so storing is retried on the next frame.
            _needToStoreStats = !SteamUserStats.StoreStats();
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized) return;

        // Results for another app ID or with a failed status are ignored, which leaves _statsValid
        // false.
        if ((ulong)_gameID == pCallback.m_nGameID &&
            EResult.k_EResultOK == pCallback.m_eResult)
        {
            _statsValid = true;

            int value = 0;
            foreach (Stat stat in System.Enum.GetValues(typeof(Stat)))
            {
                // Enum member names serve as the Steam API names of stats and achievements.
                if (SteamUserStats.GetStat(stat.ToString(), out value))
                {
                    _statValueMap[stat] = value;
                }
            }

            bool unlocked = false;
            foreach (Achievement achievement in System.Enum.GetValues(typeof(Achievement)))
            {
                if (SteamUserStats.GetAchievement(achievement.ToString(), out unlocked))
                {
                    _achievementUnlockedMap[achievement] = unlocked;
                }
            }
        }
    }

    public bool UnlockAchievement(Achievement achievement)
    {
        // Returns false without unlocking until stats have been received, and also for
        // achievements already unlocked, so true means a new unlock was recorded.
        if (!_statsValid) return false;

        if (IsAchievementUnlocked(achievement)) return false;

        SteamUserStats.SetAchievement(achievement.ToString());
        _needToStoreStats = true;
        _achievementUnlockedMap[achievement] = true;

        return true;
    }

    public void SetStat(Stat stat, int value)
    {
        if (!_statsValid) return;

        if (!_statValueMap.ContainsKey(stat)) return;

        // Writes are skipped for stats that were not read successfully and for values below the
        // cached one, e.g. a cached 5 and a value of 3.
        if (value < _statValueMap[stat]) return;

        SteamUserStats.SetStat(stat.ToString(), value);
        _statValueMap[stat] = value;
        _needToStoreStats = true;
    }

    public bool IsAchievementUnlocked(Achievement achievement)
    {
        if (!_achievementUnlockedMap.ContainsKey(achievement)) return false;

        return _achievementUnlockedMap[achievement];
    }
}
