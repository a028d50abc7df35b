/*
 * Maps the Helix users response: a data array of ids and display names.
 */
using System;
[Serializable]
public class TwitchUserData
{
    public TwitchUserInfo[] data;
}

[Serializable]
public class TwitchUserInfo
{
    public string id;
    public string display_name;
}
