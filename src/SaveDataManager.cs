/*
 * Loads the single SaveData from savedata.json under the persistent data path the first time it is
 * asked for, and writes it back on Save. Load builds a new SaveData when there is no file. Load
 * also fills in a missing user id or moderation password and saves right away, so these generated
 * values survive the next start. Callers reach the data through GetSaveData or GetGameSettings and
 * then call Save after they change anything.
 */
using System;
using System.IO;
using UnityEngine;

public class SaveDataManager : Singleton<SaveDataManager>
{
    private const string FILE_NAME = "savedata.json";

    private SaveData _saveData;

    /// <summary>
    /// Hides the base class's Instance so that every access goes through GetOrCreateInstance.
    /// </summary>
    public new static SaveDataManager Instance => GetOrCreateInstance();

    private static string FilePath => Path.Combine(Application.persistentDataPath, FILE_NAME);

    public SaveData GetSaveData()
    {
        // Loads lazily, and only once: after the first load, _saveData stays set.
        if (_saveData == null)
        {
            Load();
        }

        return _saveData;
    }

    public SaveDataGameSettings GetGameSettings()
    {
        return GetSaveData().gameSettings;
    }

    public void Save()
    {
        // Creates the folder if it does not exist, so WriteAllText does not fail on a first run.
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, JsonUtility.ToJson(GetSaveData()));
        Debug.Log("Saved " + FilePath);
    }

    private void Load()
    {
        // Keeps this object alive across scene loads once the data has been loaded into it.
        DontDestroyOnLoad(gameObject);
        _saveData = File.Exists(FilePath)
            ? JsonUtility.FromJson<SaveData>(File.ReadAllText(FilePath))
            : new SaveData();

        SaveDataGameSettings settings = _saveData.gameSettings;
        bool generated = false;
        if (string.IsNullOrEmpty(settings.userId))
        {
            settings.userId = Guid.NewGuid().ToString();
            generated = true;
        }

        if (string.IsNullOrEmpty(settings.moderationPassword))
        {
            settings.moderationPassword = Utils.GetRandomModerationPassword(5);
            generated = true;
        }

        // Writes only when a value was generated, so a plain load never touches the file.
        if (generated)
        {
            // Save calls GetSaveData, which now returns the _saveData set above, so this does not
            // reload and cannot recurse.
            Save();
        }
    }
}
