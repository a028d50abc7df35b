/// <summary>
/// Kinds of moderation messages, stored as their int value in ModerationEvent.eventType.
/// </summary>
public enum ModerationEventType
{
    VerifyPassword,
    LoginSuccess,
    LoginFail,
    NotEnabled,
    DubSubmitted,
    ApprovalSubmitted,
    InputTimeExpired,
}
