/*
 * Maps each achievement to its unlocked and locked icon sprites, built from three parallel
 * inspector arrays, and returns null instead of throwing when an achievement has no icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementIconHolder : Singleton<AchievementIconHolder>
{
    [SerializeField] private Achievement[] _achievements;
    [SerializeField] private Sprite[] _unlockedImages;
    [SerializeField] private Sprite[] _lockedImages;

    private Dictionary<Achievement, Sprite> _unlockedImageMap = new();
    private Dictionary<Achievement, Sprite> _lockedImageMap = new();

    private void Awake()
    {
        // The three arrays are paired by index, so the sprite arrays must be at least as long as
        // _achievements; an achievement listed twice keeps its last pair.
        for (var i = 0; i < _achievements.Length; i++)
        {
            var achievement = _achievements[i];
            _unlockedImageMap[achievement] = _unlockedImages[i];
            _lockedImageMap[achievement] = _lockedImages[i];
        }
    }

    public Sprite GetUnlockedImage(Achievement achievement)
    {
        try
        {
            return _unlockedImageMap[achievement];
        }
        catch (Exception)
        {
            return null;
        }
    }

    public Sprite GetLockedImage(Achievement achievement)
    {
        try
        {
            return _lockedImageMap[achievement];
        }
        catch (Exception)
        {
            return null;
        }
    }
}
