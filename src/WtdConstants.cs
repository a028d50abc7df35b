/*
 * Game-wide tuning values and identifiers: text and name length caps, link and connection
 * identifiers, timer ranges, player, audience and round limits, platform flags and podium colors.
 * Most are compile-time constants, while the few static fields can be changed at runtime.
 */
using UnityEngine;

public class WtdConstants
{
    public const int MAX_DUB_LENGTH_CHARACTERS = 150;   // This should be on the server side, but we don't have a server side script yet
    public const int MAX_PLAYER_NAME_LENGTH = 10;       // This should be on the server side, but we don't have a server side script yet

    // Links
    public const string DISCORD_LINK = "https://discord.gg/example-invite";
    public const string STEAMWORKSHOP_INSTUCTIONS_LINK = "https://studio.example/faq.html#workshop";

    // Versioning for views that get updated on future releases (right now just the game options panel)
    public const int SHOW_UPDATED_OPTIONS_CURRENT_VERSION = 4;

    // connection
    public const string TWITCH_CLIENT_ID = "YOUR_TWITCH_CLIENT_ID";
    public const string APP_ID = "YOUR_PHOTON_APP_ID";
    public const string GAME_VERSION = "v0.1_local_play";
    // JS has to be updated separately as it's not Unity code
    public const string JAVASCRIPT_VERSION = "3";
    public const int MAX_CREATE_ROOM_ATTEMPTS = 50;

    // Misc settings

    // Max time for inline sfx to block the timer (leave null to not block)
    public static float? MAX_INLINE_SFX = null;

    // Enable the no score mode button
    public static bool ALLOW_NO_SCORE_MODE = true;

    // Timers 
    public const float START_GAME_COUNTDOWN_TIME = 3f;
    public const float SUBTITLE_PADDING = 60f;

    // Speedrun Mode
    public const int MIN_DUB_INPUT_TIME = 30;
    public const int MAX_DUB_INPUT_TIME = 120;
    public const int MIN_VOTE_TIME = 15;
    public const int MAX_VOTE_TIME = 60;
    public const float MIN_VOTE_TIME_KICK_AUDIENCE = 15;
    /// <summary>
    /// Both are false, so code that branches on these constants always takes the non-console path.
    /// </summary>
    public const bool IS_CONSOLE = false;
    public const bool IS_SWITCH = false;
    public const float SUBMISSION_MODERATION_COUNTDOWN = 20f;
    public const bool SPEED_MODE_DEBUG = false;

    // Allow intro to be voiceover even though the intro awards a point
    public const bool PLAY_INTRO_VOICE_OVER = true;
    
    /// <summary>
    /// Allows up to 6 local players, at least 3 players, up to 12 audience members and 3 to 10
    /// rounds.
    /// </summary>
    public const int MAX_LOCAL_PLAYERS = 6;
    public const int MIN_PLAYERS = 3;
    public const int MAX_AUDIENCE = 12;
    public const int MIN_ROUNDS = 3;
    public const int MAX_ROUNDS = 10;
    /// <summary>
    /// Podium colors as RGB components in the 0 to 1 range, with alpha defaulting to 1. These are
    /// static fields, not readonly, so any code can reassign them.
    /// </summary>
    public static Color goldColor = new Color(1.0f, 0.84313726f, 0.0f);
    public static Color silverColor = new Color(0.7529412f, 0.7529412f, 0.7529412f);
    public static Color bronzeColor = new Color(0.8039216f, 0.49803922f, 0.19607843f);
}
