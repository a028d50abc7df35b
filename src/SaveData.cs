/*
 * Root object that SaveDataManager writes to disk as JSON: game settings, unlocked achievements
 * and a Twitch chat access token.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveData
{
    public SaveDataGameSettings gameSettings = new SaveDataGameSettings();
    public List<Achievement> unlockedAchievements = new List<Achievement>();
    public string twitchChatAccessToken;
}
