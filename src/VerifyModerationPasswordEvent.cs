/*
 * Serializable message with a player id and a password; it is valid when
 * ModerationEvent.IsModerationPassword accepts the password.
 */
using System;

[Serializable]
public class VerifyModerationPasswordEvent
{
    public string playerId;
    public string password;

    public bool IsPasswordValid()
    {
        return ModerationEvent.IsModerationPassword(password);
    }
}
