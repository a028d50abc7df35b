/*
 * A moderator's verdict on a dub, carrying a password that IsPasswordValid checks against game
 * settings.
 */
using System;

[Serializable]
public class ModerationApprovalEvent
{
    public string password;
    public string dubId;
    public bool approved;

    public bool IsPasswordValid()
    {
        return ModerationEvent.IsModerationPassword(password);
    }
}
