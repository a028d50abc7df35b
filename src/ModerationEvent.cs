using System;
using UnityEngine;

/// <summary>
/// What the game and the moderator's phone send each other as LocalPlayEventType.ModerationEvent:
/// the event type and its payload, both as JSON.
/// </summary>
[Serializable]
public class ModerationEvent
{
    public int eventType;
    public string payload;

    public ModerationEvent()
    {
    }

    public ModerationEvent(ModerationEventType type, object payload)
    {
        eventType = (int)type;
        this.payload = payload == null ? null : JsonUtility.ToJson(payload);
    }

    public void RaiseEvent()
    {
        LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.ModerationEvent, JsonUtility.ToJson(this));
    }

    public T GetEventObject<T>()
    {
        return JsonUtility.FromJson<T>(payload);
    }

    public static bool IsModerationPassword(string password)
    {
        string moderationPassword = SaveDataManager.Instance.GetGameSettings().moderationPassword;
        return !string.IsNullOrEmpty(password)
            && string.Equals(password.Trim(), moderationPassword, StringComparison.OrdinalIgnoreCase);
    }
}
