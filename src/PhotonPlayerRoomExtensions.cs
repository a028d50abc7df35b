/*
 * Extension methods over Photon player and room custom properties, keyed by the constants below.
 * Reads go through GetProperty, which gives null for absent keys, so missing flags read as false
 * and a missing player id falls back to the Photon UserId. The room's game manager comes from a
 * room property when set, otherwise from the lowest actor number among ordinary players.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;

/// <summary>
/// Reads and writes the player and room properties that the game and the phones' page share.
/// </summary>
public static class PhotonPlayerRoomExtensions
{
    public const string PLAYER_ID_PROP = "player_id";
    public const string MODERATOR_PROP = "is_moderator";
    public const string TWITCH_ACCESS_TOKEN_PROP = "twitch_access_token";
    public const string LOCAL_PLAY_SERVER_PROP = "is_local_play_server";
    public const string GAME_MANAGER_ROOM_PROP = "game_manager_id";

    public static string GetInternalPlayerID(this Player player)
    {
        return GetProperty(player, PLAYER_ID_PROP) as string ?? player.UserId;
    }

    public static bool IsModerator(this Player player)
    {
        return GetProperty(player, MODERATOR_PROP) is bool isModerator && isModerator;
    }

    public static string GetTwitchAccessToken(this Player player)
    {
        return GetProperty(player, TWITCH_ACCESS_TOKEN_PROP) as string;
    }

    public static void ClearTwitchAccessToken(this Player player)
    {
        // Returns early so no property update is sent when no token is stored.
        if (player.GetTwitchAccessToken() == null)
        {
            return;
        }
        Hashtable properties = new Hashtable();
        properties.Add(TWITCH_ACCESS_TOKEN_PROP, null);
        player.SetCustomProperties(properties);
    }

    public static RaiseEventOptions GetTargetedEventOptions(this Player player)
    {
        // Options that deliver a raised event only to this player's actor.
        return new RaiseEventOptions
        {
            TargetActors = new int[] { player.ActorNumber }
        };
    }

    public static void SetIsLocalPlayServer(this Player player)
    {
        Hashtable properties = new Hashtable();
        properties.Add(LOCAL_PLAY_SERVER_PROP, true);
        player.SetCustomProperties(properties);
    }

    public static bool IsLocalPlayServer(this Player player)
    {
        return GetProperty(player, LOCAL_PLAY_SERVER_PROP) is bool isServer && isServer;
    }

    public static string GetLocalPlayGameManager(this Room room)
    {
        if (room.CustomProperties.ContainsKey(GAME_MANAGER_ROOM_PROP))
        {
            return room.CustomProperties[GAME_MANAGER_ROOM_PROP] as string;
        }
        // Without the stored property, the manager is computed with an empty ban list, so only
        // server and moderator exclusions apply.
        return room.ComputeGameManager(new List<string>());
    }

    /// <summary>
    /// The phone that manages the game: the earliest joined player who is neither the game itself,
    /// a moderator nor banned.
    /// </summary>
    public static string ComputeGameManager(this Room room, List<string> bannedPlayers)
    {
        // Ordering by ActorNumber picks the earliest joiner: actors 3 (server), 5 and 7 give the
        // id of actor 5; the result is null when no one qualifies.
        return room.Players.Values
            .Where(x => !x.IsLocalPlayServer() && !x.IsModerator() && !bannedPlayers.Contains(x.GetInternalPlayerID()))
            .OrderBy(x => x.ActorNumber)
            .Select(x => x.GetInternalPlayerID())
            .FirstOrDefault();
    }

    private static object GetProperty(Player player, string key)
    {
        return player.CustomProperties.ContainsKey(key) ? player.CustomProperties[key] : null;
    }
}
