/*
 * Serializable payload that names a single player by its id.
 */
using System;

[Serializable]
public class ModerationPlayerEvent
{
    public string playerId;
}
