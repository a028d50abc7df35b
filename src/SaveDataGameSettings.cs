/*
 * Serializable block of options kept inside SaveData: round count and timers, word filtering,
 * audience and moderation rules, Twitch use, per-channel volumes, subtitles, workshop state and
 * progress counters. The field initializers are the values a new SaveData starts with. Two helpers
 * combine fields into yes-or-no answers that other code can ask for.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveDataGameSettings
{
    /// <summary>
    /// When this is empty, SaveDataManager.Load fills it with a new GUID and saves at once, so the
    /// id stays stable across runs.
    /// </summary>
    public string userId;

    public int numberOfRounds = 5;
    public int enterDubTime = 60;
    public int voteTime = 30;
    public bool badWordFilter;
    public ProfanityFilterType profanityFilterType = ProfanityFilterType.Moderate;
    public bool allowRankedVoting;
    public bool delayBetweenDubs;
    public bool negativeVo = true;
    public bool progressiveScoring;
    public bool repeatClip;

    public bool allowAudience = true;
    public bool allowClientManagement = true;
    public bool hideRoomCode;
    public bool kickInactiveAudienceMembers;
    public bool requireTwitchLogin;
    public bool moderationEnabled;
    /// <summary>
    /// When this is empty, Load fills it with a random 5-character password and saves it.
    /// </summary>
    public string moderationPassword;
    public bool twitchSelectsNextClip;
    public bool useTwitchIntegration;
    public string twitchIntegrationChannel;

    public int masterVolume = 10;
    public int musicVolume = 7;
    public int voiceOverVolume = 10;
    public int sfxVolume = 8;
    public int videoVolume = 8;
    public int dubVolume = 10;
    public int dubSfxVolume = 8;
    public bool useNativeTts;

    public bool showAllSubtitles;
    public bool showDubSubtitles = true;

    public bool acceptedWorkshopTerms;
    public List<string> disabledClipPacks = new List<string>();

    public int lastSeenWhatsNewVersion;
    public bool showSteamworkshopWhatsNew = true;
    public int gamesCompleted;

    public bool TwitchIntegrationSetup()
    {
        // Counts as set up only when the toggle is on and the channel has at least one
        // non-whitespace character.
        return useTwitchIntegration && !string.IsNullOrWhiteSpace(twitchIntegrationChannel);
    }

    public bool AllowModerator()
    {
        return moderationEnabled;
    }
}
