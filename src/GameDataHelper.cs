/*
 * Holds one game's state. SetPlayers fixes the players and audience and resets the scores. Each
 * round then calls NextRoundIsGameComplete, InitWaitingForDubs and DubSubmitted, followed by
 * InitWaitingForVotes, VoteSubmitted and the chat votes, and finally GetRoundScores.
 * GetEndOfGameScores closes the game. The list of ids being waited on is shared by the dub and
 * vote phases. Dubs with the same normalized text are merged into one voting entry whose score
 * goes to each author. Achievements are unlocked as facts build up in the round and game counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Crosstales.RTVoice.Model.Enum;
using Photon.Realtime;
using TwitchChatConnect.Data;
using UnityEngine;

/// <summary>
/// The state of one hosted game: players and audience, rounds, the dubs, votes and scores, the
/// moderator, the Twitch chat's votes and the kicked players. Survives "same players" restarts.
/// </summary>
public class GameDataHelper
{
    /// <summary>
    /// Players take colors in join order and wrap after six, so the seventh player gets the first
    /// color again.
    /// </summary>
    public static Color[] playerColorsOptions =
    {
        new Color(0.93f, 0.26f, 0.26f),
        new Color(0.25f, 0.55f, 0.96f),
        new Color(0.30f, 0.80f, 0.35f),
        new Color(0.98f, 0.78f, 0.18f),
        new Color(0.70f, 0.40f, 0.90f),
        new Color(0.98f, 0.55f, 0.20f),
    };
    /// <summary>
    /// Every audience member shares this single grey.
    /// </summary>
    public static Color audienceColor = new Color(0.6f, 0.6f, 0.6f);

    private const int POINTS_PER_VOTE = 1000;
    private const int ROUND_WINNER_BONUS = 1000;
    private const int AUDIENCE_FAVORITE_BONUS = 1000;
    /// <summary>
    /// Caps how many ranked choices a player gets; see StartGame.
    /// </summary>
    private const int MAX_RANKED_VOTES = 3;
    /// <summary>
    /// The chat chooses among three clips, drawn from four times as many attempts in
    /// GetTwitchVoteVideoClips.
    /// </summary>
    private const int TWITCH_CLIP_OPTIONS = 3;
    /// <summary>
    /// A round-winning dub at least this long unlocks the long-response achievement.
    /// </summary>
    private const int LONG_RESPONSE_CHARACTERS = 90;

    /// <summary>
    /// Applies whenever the filter is not None. Strict adds the second list on top of it. The word
    /// boundaries stop a listed word from matching inside a longer one, so "ass" is not found in
    /// "class".
    /// </summary>
    private static readonly Regex MODERATE_BAD_WORDS = new Regex(
        @"\b(fuck\w*|motherfuck\w*|shit\w*|cunt\w*|bitch\w*|asshole\w*|cock\w*|dick\w*|pussy|puss(ies)?|whore\w*|slut\w*|bastard\w*)\b",
        RegexOptions.IgnoreCase);
    private static readonly Regex STRICT_BAD_WORDS = new Regex(
        @"\b(ass|asses|arse|damn\w*|hell|crap\w*|piss\w*|boob\w*|tit|tits|balls|douche\w*|prick\w*|wank\w*|bollocks)\b",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Join order sets the colors. Because the leaderboard sorts are stable, it also breaks ties
    /// there.
    /// </summary>
    private readonly List<PlayerAndColor> _players = new List<PlayerAndColor>();
    private readonly List<PlayerAndColor> _audience = new List<PlayerAndColor>();
    /// <summary>
    /// StartGame and SetPlayers leave this list alone, so bans last across every game run by this
    /// instance.
    /// </summary>
    private readonly List<string> _bannedPlayerIds = new List<string>();
    private readonly Dictionary<string, int> _scores = new Dictionary<string, int>();
    /// <summary>
    /// Replaced on each GetRoundScores call and read by GetEndOfGameScores to split the final total
    /// into before and during the last round.
    /// </summary>
    private Dictionary<string, int> _lastRoundScores = new Dictionary<string, int>();
    private Dictionary<string, string> _lastRoundDubTexts = new Dictionary<string, string>();

    private int _numberOfRounds;
    private int _roundCount;
    /// <summary>
    /// Set in StartGame. The default of 1 applies until a game has started.
    /// </summary>
    private int _allowedVoteCount = 1;
    private bool _samePlayers;
    private bool _skipScoreAndVoting;

    /// <summary>
    /// Every accepted submission this round, including duplicate texts and dubs not yet moderated.
    /// </summary>
    private readonly List<SubmittedDub> _currentRoundDubs = new List<SubmittedDub>();
    /// <summary>
    /// InitWaitingForDubs fills it with all players, and InitWaitingForVotes refills it with the
    /// players who have something to vote for. An id leaves it when its input is complete or the
    /// player is kicked.
    /// </summary>
    private readonly List<string> _waitingForInputPlayerIds = new List<string>();
    /// <summary>
    /// The dub ids each voter was offered. It also shows whether an audience member could vote and
    /// whether anyone could vote this round at all.
    /// </summary>
    private readonly Dictionary<string, List<string>> _votableDubIds = new Dictionary<string, List<string>>();
    /// <summary>
    /// Each player's choices in the order given; the position is the rank.
    /// </summary>
    private readonly Dictionary<string, List<string>> _playerVotes = new Dictionary<string, List<string>>();
    private readonly Dictionary<string, string> _audienceVotes = new Dictionary<string, string>();
    /// <summary>
    /// Keyed by chat username, with one dub id each; only the first vote counts.
    /// </summary>
    private readonly Dictionary<string, string> _twitchVotes = new Dictionary<string, string>();

    private Player _moderator;
    /// <summary>
    /// Dub id mapped to the moderator's approve or reject decision.
    /// </summary>
    private readonly Dictionary<string, bool> _moderationResults = new Dictionary<string, bool>();

    private readonly List<string> _twitchClipOptions = new List<string>();
    /// <summary>
    /// Chat username mapped to a zero-based clip option index.
    /// </summary>
    private readonly Dictionary<string, int> _twitchClipVotes = new Dictionary<string, int>();

    // Facts for the achievements
    private bool _gameCompleteRecorded;
    private int _maxAudienceCount;
    private Dictionary<string, int> _roundWins = new Dictionary<string, int>();
    private Dictionary<string, int> _votesReceived = new Dictionary<string, int>();
    private Dictionary<string, List<string>> _winningDubTexts = new Dictionary<string, List<string>>();
    private string _lastGameWinnerId;
    private int _gameWinStreak;
    private int _gamesWithSamePlayers;

    #region Players

    /// <summary>
    /// Audience members passed here are added directly, without the settings checks in
    /// CheckAddAudienceMember. The call ends in StartGame, so scores are reset as well.
    /// </summary>
    public void SetPlayers(List<Player> players, List<Player> audience, Dictionary<string, AudioClip> playerAudioClipMap)
    {
        _players.Clear();
        foreach (Player player in players)
        {
            // The color is picked before the add, so _players.Count is the new player's zero-based
            // position.
            _players.Add(new PlayerAndColor(player.GetInternalPlayerID(), player.NickName,
                playerColorsOptions[_players.Count % playerColorsOptions.Length]));
        }

        _audience.Clear();
        foreach (Player player in audience)
        {
            AddAudienceMember(player);
        }

        StartGame();
    }

    private void StartGame()
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        _numberOfRounds = settings.numberOfRounds;
        _roundCount = 0;
        // Score and voting are skipped only when no-score mode is allowed and there are fewer
        // players than the minimum.
        _skipScoreAndVoting = WtdConstants.ALLOW_NO_SCORE_MODE && _players.Count < WtdConstants.MIN_PLAYERS;
        // Players cannot vote for their own dub, so ranked choices are the player count minus one,
        // clamped to 1 to 3: 2 players get 1, 3 get 2, and 5 get 3.
        _allowedVoteCount = settings.allowRankedVoting
            ? Mathf.Clamp(_players.Count - 1, 1, MAX_RANKED_VOTES)
            : 1;

        _scores.Clear();
        _lastRoundScores = new Dictionary<string, int>();
        _lastRoundDubTexts = new Dictionary<string, string>();
        foreach (PlayerAndColor player in _players)
        {
            // Every player starts at zero, so the score lookups for current players always find an
            // entry.
            _scores[player.userId] = 0;
        }

        _gameCompleteRecorded = false;
        // The peak audience count starts at the current size, and AddAudienceMember raises it.
        _maxAudienceCount = _audience.Count;
        _roundWins = new Dictionary<string, int>();
        _votesReceived = new Dictionary<string, int>();
        _winningDubTexts = new Dictionary<string, List<string>>();
    }

    public void StartingNewGameSamePlayers()
    {
        _samePlayers = true;
        StartGame();
    }

    public bool IsSamePlayers()
    {
        return _samePlayers;
    }

    public List<PlayerAndColor> GetPlayers()
    {
        return new List<PlayerAndColor>(_players);
    }

    public List<string> GetPlayerUserIds()
    {
        return _players.Select(x => x.userId).ToList();
    }

    public List<PlayerAndColor> GetActivePlayers()
    {
        return _players.Concat(_audience).ToList();
    }

    /// <summary>
    /// Removing the id from the waiting list keeps a phase from waiting on someone who has left.
    /// Returns true if the id was in either list. It does not ban the player.
    /// </summary>
    public bool KickPlayer(string playerId)
    {
        _waitingForInputPlayerIds.Remove(playerId);
        return _players.RemoveAll(x => x.userId == playerId) + _audience.RemoveAll(x => x.userId == playerId) > 0;
    }

    public void BanPlayer(string playerId)
    {
        if (!_bannedPlayerIds.Contains(playerId))
        {
            _bannedPlayerIds.Add(playerId);
        }
    }

    public List<string> GetBannedPlayers()
    {
        return new List<string>(_bannedPlayerIds);
    }

    /// <summary>
    /// Looks only at the list filled by BanPlayer. A KickPlayer call alone does not add to it.
    /// </summary>
    public bool CheckNewPlayerWasPreviouslyKicked(string playerId)
    {
        return _bannedPlayerIds.Contains(playerId);
    }

    private bool IsPlayer(string playerId)
    {
        return _players.Exists(x => x.userId == playerId);
    }

    private bool IsAudienceMember(string playerId)
    {
        return _audience.Exists(x => x.userId == playerId);
    }

    #endregion

    #region Audience

    /// <summary>
    /// Ids already seen as player or audience are ignored. Otherwise the checks run in a set order:
    /// Twitch integration kicks the newcomer whatever allowAudience says, then a disabled audience,
    /// then a full audience, and only then is the member added.
    /// </summary>
    public void CheckAddAudienceMember(Player player)
    {
        string playerId = player.GetInternalPlayerID();
        if (IsPlayer(playerId) || IsAudienceMember(playerId))
        {
            return;
        }

        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        if (settings.TwitchIntegrationSetup())
        {
            LocalPlayWebGameManager.Instance.RaiseKickAudienceTwitchIntegrationEnabled(player);
        }
        else if (!settings.allowAudience)
        {
            LocalPlayWebGameManager.Instance.RaiseAudienceNotEnabledKickUser(player);
        }
        else if (_audience.Count >= WtdConstants.MAX_AUDIENCE)
        {
            LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.AudienceFullKickUser,
                playerId, player.GetTargetedEventOptions());
        }
        else
        {
            AddAudienceMember(player);
        }
    }

    /// <summary>
    /// Raises the peak audience count that the MAX_AUDIENCE achievement checks at game end.
    /// </summary>
    private void AddAudienceMember(Player player)
    {
        _audience.Add(new PlayerAndColor(player.GetInternalPlayerID(), player.NickName, audienceColor));
        _maxAudienceCount = Math.Max(_maxAudienceCount, _audience.Count);
    }

    /// <summary>
    /// Only the audience list is touched, so passing a player here does nothing.
    /// </summary>
    public void CheckRemoveAudienceMember(Player player)
    {
        string playerId = player.GetInternalPlayerID();
        _audience.RemoveAll(x => x.userId == playerId);
    }

    public List<string> GetAudienceUserIds()
    {
        return _audience.Select(x => x.userId).ToList();
    }

    /// <summary>
    /// Kicks the audience members, present since the vote time's last seconds, who could vote but
    /// did not.
    /// </summary>
    public void CheckWaitingAudienceToKick(List<string> audienceUserIds)
    {
        // A null list or the setting turned off leaves everyone in place.
        if (audienceUserIds == null || !SaveDataManager.Instance.GetGameSettings().kickInactiveAudienceMembers)
        {
            return;
        }

        // Someone is kicked only if still in the audience, offered dubs in this vote, and without
        // a vote. Anyone who joined after InitWaitingForVotes was never offered dubs and is kept.
        List<string> kick = audienceUserIds
            .Where(x => IsAudienceMember(x) && _votableDubIds.ContainsKey(x) && !_audienceVotes.ContainsKey(x))
            .ToList();
        if (kick.Count == 0)
        {
            return;
        }

        _audience.RemoveAll(x => kick.Contains(x.userId));
        LocalPlayWebGameManager.Instance.RaiseKickNonVotingAudienceMember(kick);
    }

    #endregion

    #region Rounds

    /// <summary>
    /// Called as the next round is about to start: moves on to it unless the game is over.
    /// </summary>
    public bool NextRoundIsGameComplete()
    {
        // _roundCount counts rounds started. With 3 rounds, the first three calls return false and
        // raise it to 1, 2 and 3. Every later call returns true and leaves it at 3.
        if (_roundCount >= _numberOfRounds)
        {
            return true;
        }
        _roundCount++;
        return false;
    }

    public int GetRoundCount()
    {
        return _roundCount;
    }

    public bool IsFirstRound()
    {
        return _roundCount == 1;
    }

    public bool IsLastRound()
    {
        // This uses >=, so it stays true once the game is complete.
        return _roundCount >= _numberOfRounds;
    }

    public bool SkipScoreAndVoting()
    {
        return _skipScoreAndVoting;
    }

    public bool IsWaitingForAPlayer()
    {
        return _waitingForInputPlayerIds.Count > 0;
    }

    public List<string> GetWaitingInputForPlayerIds()
    {
        return new List<string>(_waitingForInputPlayerIds);
    }

    #endregion

    #region Dubs

    public void InitWaitingForDubs()
    {
        _currentRoundDubs.Clear();
        _moderationResults.Clear();
        _votableDubIds.Clear();
        _waitingForInputPlayerIds.Clear();
        // Every current player owes a dub again, including those who sent one last round.
        _waitingForInputPlayerIds.AddRange(GetPlayerUserIds());
    }

    public bool IsWaitingForAllPlayers()
    {
        // True from the start of the round until the first dub arrives, as long as there are
        // players.
        return _players.Count > 0 && _currentRoundDubs.Count == 0;
    }

    public void DubSubmitted(string id, string dub, string playerId, Gender? gender, string languageCode)
    {
        // Ignores anyone not owed a dub this round, such as a player who already submitted, an
        // audience member or a kicked player, and ignores blank text.
        if (!_waitingForInputPlayerIds.Contains(playerId) || string.IsNullOrWhiteSpace(dub))
        {
            return;
        }

        string text = dub.Trim();
        if (text.Length > WtdConstants.MAX_DUB_LENGTH_CHARACTERS)
        {
            // The cut happens after trimming, so spaces at the ends never use up the limit.
            text = text.Substring(0, WtdConstants.MAX_DUB_LENGTH_CHARACTERS);
        }

        // Only the filtered text is stored. The same-letter check below still reads the unfiltered
        // trimmed text.
        SubmittedDub submittedDub = new SubmittedDub(id, playerId, FilterBadWords(text), gender, languageCode);
        _waitingForInputPlayerIds.Remove(playerId);

        AchievementManager.UnlockAchievement(Achievement.SUBMIT_FIRST_DUB);
        if (submittedDub.HasSoundEffect())
        {
            AchievementManager.UnlockAchievement(Achievement.INLINE_SFX);
        }
        if (EveryWordStartsWithSameLetter(text))
        {
            AchievementManager.UnlockAchievement(Achievement.EVERY_WORD_STARTS_SAME_LETTER);
        }
        // This runs before the new dub is added, so it never matches itself. Both texts being
        // compared are already filtered.
        if (_currentRoundDubs.Exists(x => IsSameDub(x, submittedDub)))
        {
            AchievementManager.UnlockAchievement(Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE);
        }

        _currentRoundDubs.Add(submittedDub);
        // Without a moderator nothing is sent. CheckAddModerator sends the dubs that have not been
        // reviewed when one logs in.
        if (_moderator != null)
        {
            new ModerationEvent(ModerationEventType.DubSubmitted, submittedDub).RaiseEvent();
        }
    }

    private static string FilterBadWords(string text)
    {
        ProfanityFilterType filter = SaveDataManager.Instance.GetGameSettings().profanityFilterType;
        if (filter == ProfanityFilterType.None)
        {
            return text;
        }

        // Each match becomes asterisks of the same length, so the length limit applied earlier
        // still holds.
        text = MODERATE_BAD_WORDS.Replace(text, x => new string('*', x.Length));
        if (filter == ProfanityFilterType.Strict)
        {
            text = STRICT_BAD_WORDS.Replace(text, x => new string('*', x.Length));
        }
        return text;
    }

    private static bool EveryWordStartsWithSameLetter(string text)
    {
        // Letter runs count as words, so digits and punctuation split them. "Big bad bears" gives
        // b, b, b and passes. "Don't do" gives D, t, d and fails.
        List<char> firstLetters = Regex.Matches(text, @"\p{L}+")
            .Cast<Match>()
            .Select(x => char.ToLowerInvariant(x.Value[0]))
            .ToList();
        // Fewer than three words never counts.
        return firstLetters.Count >= 3 && firstLetters.All(x => x == firstLetters[0]);
    }

    private static string NormalizeDubText(string text)
    {
        // Lowercases the text and turns each run of characters that are not letters or digits into
        // one space, so "Hello,  World!" and "hello world" both become "hello world".
        return Regex.Replace(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+", " ").Trim();
    }

    private static bool IsSameDub(SubmittedDub a, SubmittedDub b)
    {
        return NormalizeDubText(a.text) == NormalizeDubText(b.text);
    }

    /// <summary>
    /// Everyone who submitted the same text as this dub.
    /// </summary>
    private List<string> GetAuthorIds(SubmittedDub dub)
    {
        // The result includes the dub's own author.
        return _currentRoundDubs.Where(x => IsSameDub(x, dub)).Select(x => x.playerId).ToList();
    }

    /// <summary>
    /// Keeps the first submission of each normalized text, in the order they were submitted, unless
    /// it was rejected.
    /// </summary>
    public List<SubmittedDub> GetApprovedDeduplicatedCurrentRoundDubs()
    {
        List<SubmittedDub> dubs = new List<SubmittedDub>();
        foreach (SubmittedDub dub in _currentRoundDubs)
        {
            bool approved;
            // A recorded decision rejects only a disapproved dub. A dub with no decision is
            // rejected only while a moderator is present, so if the moderator leaves, unreviewed
            // dubs become approved.
            bool rejected = _moderationResults.TryGetValue(dub.id, out approved) ? !approved : _moderator != null;
            if (!rejected && !dubs.Exists(x => IsSameDub(x, dub)))
            {
                dubs.Add(dub);
            }
        }
        return dubs;
    }

    public Dictionary<string, string> GetVotingDubs()
    {
        Dictionary<string, string> dubs = new Dictionary<string, string>();
        foreach (SubmittedDub dub in GetApprovedDeduplicatedCurrentRoundDubs())
        {
            // Keyed by the first submission's id, which is also the id players vote with.
            dubs[dub.id] = dub.text;
        }
        return dubs;
    }

    #endregion

    #region Moderation

    /// <summary>
    /// Any login the settings allow replaces the current moderator. Only dubs without a decision
    /// are sent again.
    /// </summary>
    public void CheckAddModerator(Player player)
    {
        if (!SaveDataManager.Instance.GetGameSettings().AllowModerator())
        {
            return;
        }

        _moderator = player;
        new ModerationEvent(ModerationEventType.LoginSuccess,
            new ModerationPlayerEvent { playerId = player.GetInternalPlayerID() }).RaiseEvent();
        foreach (SubmittedDub dub in _currentRoundDubs.Where(x => !_moderationResults.ContainsKey(x.id)))
        {
            new ModerationEvent(ModerationEventType.DubSubmitted, dub).RaiseEvent();
        }
    }

    public void CheckRemoveModerator(Player player)
    {
        // The moderator is matched by ActorNumber, not by internal player id.
        if (_moderator != null && _moderator.ActorNumber == player.ActorNumber)
        {
            _moderator = null;
        }
    }

    public bool HasModerator()
    {
        return _moderator != null;
    }

    public bool WaitingForModeration()
    {
        return _moderator != null && _currentRoundDubs.Exists(x => !_moderationResults.ContainsKey(x.id));
    }

    public void HandleModerationApprovalEvent(ModerationApprovalEvent approval)
    {
        // Approvals for dub ids not in this round are ignored. A later decision on the same dub
        // overwrites the earlier one.
        if (_currentRoundDubs.Exists(x => x.id == approval.dubId))
        {
            _moderationResults[approval.dubId] = approval.approved;
        }
    }

    #endregion

    #region Voting

    /// <summary>
    /// Starts the vote: gives the dubs their Twitch vote numbers and returns, for each phone that
    /// can vote, the dubs it may vote for and how many votes it has; null when nobody can vote.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> InitWaitingForVotes()
    {
        _votableDubIds.Clear();
        _playerVotes.Clear();
        _audienceVotes.Clear();
        _twitchVotes.Clear();
        _waitingForInputPlayerIds.Clear();

        List<SubmittedDub> dubs = GetApprovedDeduplicatedCurrentRoundDubs();
        // Chat vote numbers are given in the deduplicated order, starting at "1", even when
        // scoring is skipped below, so TwitchChatVoteSubmitted can match the same order.
        for (int i = 0; i < dubs.Count; i++)
        {
            dubs[i].twitchVoteId = (i + 1).ToString();
        }

        if (_skipScoreAndVoting)
        {
            return null;
        }

        Dictionary<string, Dictionary<string, object>> eventContent = new Dictionary<string, Dictionary<string, object>>();
        foreach (PlayerAndColor voter in _players.Concat(_audience))
        {
            bool isPlayer = IsPlayer(voter.userId);
            // Players are not offered a dub whose text matches theirs, including their own.
            // Audience members are offered every dub.
            List<string> dubIds = dubs
                .Where(x => !isPlayer || !GetAuthorIds(x).Contains(voter.userId))
                .Select(x => x.id)
                .ToList();
            // Someone with nothing to vote for gets no entry and is not waited on. For example,
            // two players whose identical text is the only dub.
            if (dubIds.Count == 0)
            {
                continue;
            }

            // Audience members always get a single vote.
            int voteCount = isPlayer ? Math.Min(_allowedVoteCount, dubIds.Count) : 1;
            _votableDubIds[voter.userId] = dubIds;
            if (isPlayer)
            {
                _waitingForInputPlayerIds.Add(voter.userId);
            }
            eventContent[voter.userId] = new Dictionary<string, object>
            {
                {"dubIds", dubIds.ToArray()},
                {"voteCount", voteCount}
            };
        }

        // Null signals that nobody in the room can vote.
        return eventContent.Count == 0 ? null : eventContent;
    }

    public void VoteSubmitted(string dubId, string votingPlayerId)
    {
        List<string> dubIds;
        // Votes for dubs not offered to this voter are dropped, and so is any vote from someone
        // with no entry.
        if (!_votableDubIds.TryGetValue(votingPlayerId, out dubIds) || !dubIds.Contains(dubId))
        {
            return;
        }

        if (IsAudienceMember(votingPlayerId))
        {
            // An audience member's first vote stands and later ones are ignored.
            if (!_audienceVotes.ContainsKey(votingPlayerId))
            {
                _audienceVotes[votingPlayerId] = dubId;
            }
            return;
        }

        // A player whose choices are complete cannot change them.
        if (!_waitingForInputPlayerIds.Contains(votingPlayerId))
        {
            return;
        }

        List<string> votes;
        if (!_playerVotes.TryGetValue(votingPlayerId, out votes))
        {
            votes = new List<string>();
            _playerVotes[votingPlayerId] = votes;
        }
        if (votes.Contains(dubId))
        {
            return;
        }

        votes.Add(dubId);
        // A player is done after min(allowed, offered) distinct choices: with 3 allowed but only 2
        // offered, the second vote completes them.
        if (votes.Count >= Math.Min(_allowedVoteCount, dubIds.Count))
        {
            _waitingForInputPlayerIds.Remove(votingPlayerId);
        }
    }

    public int GetAllowedVoteCount()
    {
        return _allowedVoteCount;
    }

    #endregion

    #region Scores

    public List<LeaderboardEntry> GetRoundScores()
    {
        // With progressive scoring, each round's points are multiplied by the round number, so
        // round 3 counts triple.
        int multiplier = SaveDataManager.Instance.GetGameSettings().progressiveScoring ? _roundCount : 1;
        List<SubmittedDub> dubs = GetApprovedDeduplicatedCurrentRoundDubs();

        Dictionary<string, int> votePoints = new Dictionary<string, int>();
        Dictionary<string, int> audienceVotes = new Dictionary<string, int>();
        Dictionary<string, List<PlayerVoteInfo>> voters = new Dictionary<string, List<PlayerVoteInfo>>();
        foreach (SubmittedDub dub in dubs)
        {
            votePoints[dub.id] = 0;
            // Audience and chat votes are pooled together into one count per dub.
            audienceVotes[dub.id] = _audienceVotes.Values.Concat(_twitchVotes.Values).Count(x => x == dub.id);
            voters[dub.id] = new List<PlayerVoteInfo>();
        }
        foreach (KeyValuePair<string, List<string>> vote in _playerVotes)
        {
            PlayerAndColor voter = _players.Find(x => x.userId == vote.Key);
            for (int rank = 0; rank < vote.Value.Count; rank++)
            {
                // Skips votes from players kicked since they voted and votes for dubs that are no
                // longer approved.
                if (voter == null || !votePoints.ContainsKey(vote.Value[rank]))
                {
                    continue;
                }
                // Ranked votes: the first choice counts in full, the second half, the third a third.
                votePoints[vote.Value[rank]] += POINTS_PER_VOTE / (rank + 1);
                // The voter is listed under every rank they gave, so a second choice shows like a
                // first. Integer division makes a third choice worth 333.
                voters[vote.Value[rank]].Add(voter.ToPlayerVoteInfo());
            }
        }

        // Every dub tied at the highest pooled count gets the favourite bonus. No dub gets it if
        // there were no audience votes.
        int mostAudienceVotes = audienceVotes.Values.DefaultIfEmpty(0).Max();
        Dictionary<string, int> dubScores = dubs.ToDictionary(x => x.id,
            x => votePoints[x.id] + (mostAudienceVotes > 0 && audienceVotes[x.id] == mostAudienceVotes ? AUDIENCE_FAVORITE_BONUS : 0));
        int bestScore = dubScores.Values.DefaultIfEmpty(0).Max();
        // All tied top dubs win. A best score of zero means nobody wins. For example, with A
        // voting [B, C], B voting [C, A] and C voting [B, A], the dubs score B 2000, C 1500 and A
        // 1000, so B wins and gets 3000 in round one.
        List<SubmittedDub> winningDubs = dubs.Where(x => bestScore > 0 && dubScores[x.id] == bestScore).ToList();

        List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
        _lastRoundScores = new Dictionary<string, int>();
        _lastRoundDubTexts = new Dictionary<string, string>();
        foreach (PlayerAndColor player in _players)
        {
            // Every author of a merged dub receives its full score. A player whose dub was
            // rejected, or who sent none, scores zero and gets a null dub.
            SubmittedDub dub = dubs.Find(x => GetAuthorIds(x).Contains(player.userId));
            int roundScore = 0;
            if (dub != null)
            {
                roundScore = (dubScores[dub.id] + (winningDubs.Contains(dub) ? ROUND_WINNER_BONUS : 0)) * multiplier;
                // Counts player voters at any rank plus pooled audience votes. Only players with a
                // scored dub get an entry, which matters to the no-votes check at game end.
                _votesReceived[player.userId] = _votesReceived.GetOrElse(player.userId, 0) + voters[dub.id].Count + audienceVotes[dub.id];
                _lastRoundDubTexts[player.userId] = dub.text;
            }

            int preRoundScore = _scores.GetOrElse(player.userId, 0);
            _scores[player.userId] = preRoundScore + roundScore;
            _lastRoundScores[player.userId] = roundScore;
            entries.Add(new LeaderboardEntry
            {
                userId = player.userId,
                player = player,
                dub = dub?.text,
                preRoundScore = preRoundScore,
                currentRoundScore = roundScore,
                totalScore = preRoundScore + roundScore,
                votes = dub != null ? voters[dub.id] : null,
                audienceVotes = dub != null ? audienceVotes[dub.id] : 0
            });
        }

        CheckRoundAchievements(dubs, voters, audienceVotes, winningDubs);
        // Sorted by round score, then by total. Stable sorts keep join order for full ties.
        return entries.OrderByDescending(x => x.currentRoundScore).ThenByDescending(x => x.totalScore).ToList();
    }

    private void CheckRoundAchievements(List<SubmittedDub> dubs, Dictionary<string, List<PlayerVoteInfo>> voters,
        Dictionary<string, int> audienceVotes, List<SubmittedDub> winningDubs)
    {
        // If nobody could vote this round, because scoring was skipped or nobody was eligible, no
        // round achievement is checked.
        if (_votableDubIds.Count == 0)
        {
            return;
        }

        foreach (SubmittedDub dub in dubs)
        {
            if (voters[dub.id].Count == 0 && audienceVotes[dub.id] == 0)
            {
                AchievementManager.UnlockAchievement(Achievement.NO_VOTES);
            }
            // ALL_VOTES needs more than one player who was offered the dub, and every one of them
            // choosing it first.
            int possibleVoters = _votableDubIds.Count(x => IsPlayer(x.Key) && x.Value.Contains(dub.id));
            int firstChoiceVotes = _playerVotes.Values.Count(x => x.Count > 0 && x[0] == dub.id);
            if (possibleVoters > 1 && firstChoiceVotes == possibleVoters)
            {
                AchievementManager.UnlockAchievement(Achievement.ALL_VOTES);
            }
        }

        if (winningDubs.Count > 1)
        {
            AchievementManager.UnlockAchievement(Achievement.WIN_ROUND_TIE);
        }
        foreach (SubmittedDub dub in winningDubs)
        {
            if (dub.text.Length >= LONG_RESPONSE_CHARACTERS)
            {
                AchievementManager.UnlockAchievement(Achievement.WIN_ROUND_LONG_RESPONSE);
            }
            // One run of non-space characters counts as one word, so "Wow!" qualifies.
            if (Regex.Matches(dub.text, @"\S+").Count == 1)
            {
                AchievementManager.UnlockAchievement(Achievement.ONE_WORD_WINNER);
            }
            foreach (string playerId in GetAuthorIds(dub))
            {
                _roundWins[playerId] = _roundWins.GetOrElse(playerId, 0) + 1;
                if (!_winningDubTexts.ContainsKey(playerId))
                {
                    _winningDubTexts[playerId] = new List<string>();
                }
                // Texts are normalized, so the same winning line in different case or punctuation
                // in a later round of this game still counts as a repeat.
                if (_winningDubTexts[playerId].Contains(NormalizeDubText(dub.text)))
                {
                    AchievementManager.UnlockAchievement(Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE);
                }
                _winningDubTexts[playerId].Add(NormalizeDubText(dub.text));
            }
        }
    }

    /// <summary>
    /// The entries are rebuilt on every call, but the game-complete achievements and the saved game
    /// count run only once per game because of the flag.
    /// </summary>
    public List<LeaderboardEntry> GetEndOfGameScores()
    {
        List<LeaderboardEntry> entries = _players
            .Select(x => new LeaderboardEntry
            {
                userId = x.userId,
                player = x,
                dub = _lastRoundDubTexts.GetOrElse(x.userId, null),
                preRoundScore = _scores.GetOrElse(x.userId, 0) - _lastRoundScores.GetOrElse(x.userId, 0),
                currentRoundScore = _lastRoundScores.GetOrElse(x.userId, 0),
                totalScore = _scores.GetOrElse(x.userId, 0)
            })
            .OrderByDescending(x => x.totalScore)
            .ToList();

        if (!_gameCompleteRecorded)
        {
            _gameCompleteRecorded = true;
            CheckGameCompleteAchievements(entries);
        }
        return entries;
    }

    private void CheckGameCompleteAchievements(List<LeaderboardEntry> entries)
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        // The completed-game count is saved right away, so it lasts beyond this game data.
        settings.gamesCompleted++;
        SaveDataManager.Instance.Save();
        // Counts consecutive completed games with the same players. A game without that flag
        // restarts the count at 1.
        _gamesWithSamePlayers = _samePlayers ? _gamesWithSamePlayers + 1 : 1;

        AchievementManager.UnlockAchievement(Achievement.COMPLETED_FIRST_GAME);
        UnlockWhenReached(settings.gamesCompleted, 8, Achievement.COMPLETED_8_GAMES);
        UnlockWhenReached(settings.gamesCompleted, 16, Achievement.COMPLETED_16_GAMES);
        UnlockWhenReached(settings.gamesCompleted, 35, Achievement.COMPLETED_35_GAMES);
        UnlockWhenReached(settings.gamesCompleted, 70, Achievement.COMPLETED_70_GAMES);
        UnlockWhenReached(_gamesWithSamePlayers, 2, Achievement.SAME_PLAYERS_2_GAMES);
        UnlockWhenReached(_gamesWithSamePlayers, 5, Achievement.SAME_PLAYERS_5_GAMES);
        UnlockWhenReached(_gamesWithSamePlayers, 10, Achievement.SAME_PLAYERS_10_GAMES);
        UnlockWhenReached(_numberOfRounds, WtdConstants.MAX_ROUNDS, Achievement.MAX_ROUNDS);
        UnlockWhenReached(_players.Count, WtdConstants.MAX_LOCAL_PLAYERS, Achievement.MAX_PLAYERS);
        UnlockWhenReached(_maxAudienceCount, WtdConstants.MAX_AUDIENCE, Achievement.MAX_AUDIENCE);
        if (settings.profanityFilterType != ProfanityFilterType.None)
        {
            AchievementManager.UnlockAchievement(Achievement.BAD_WORD_FILTER);
        }

        if (_skipScoreAndVoting || entries.Count == 0)
        {
            return;
        }

        // Only players with an entry, those who had a scored dub at least once, can earn the
        // no-votes achievement.
        if (_players.Exists(x => _votesReceived.ContainsKey(x.userId) && _votesReceived[x.userId] == 0))
        {
            AchievementManager.UnlockAchievement(Achievement.NO_VOTES_ALL_GAME);
        }
        // A tied round counts as a win for each author, so winning or tying every round played is
        // enough.
        if (_roundWins.Values.Any(x => x >= _roundCount))
        {
            AchievementManager.UnlockAchievement(Achievement.WIN_EVERY_ROUND);
        }

        LeaderboardEntry winner = entries[0];
        // A sole winner needs a positive total strictly above the runner-up.
        bool soleWinner = winner.totalScore > 0 && (entries.Count == 1 || entries[1].totalScore < winner.totalScore);
        // The same sole winner three games in a row gives a streak of 1, 2, 3. A tie clears the
        // last winner, so the next win starts again at 1.
        _gameWinStreak = soleWinner && winner.userId == _lastGameWinnerId ? _gameWinStreak + 1 : 1;
        _lastGameWinnerId = soleWinner ? winner.userId : null;
        if (!soleWinner)
        {
            return;
        }

        UnlockWhenReached(_gameWinStreak, 3, Achievement.WIN_3_GAMES_IN_ROW);
        if (entries.Count > 1 && winner.totalScore >= 2 * entries[1].totalScore)
        {
            AchievementManager.UnlockAchievement(Achievement.WIN_GAME_BY_2X);
        }
        // Worst to first means the winner had the lowest score before the last round, ties
        // allowed, and at least one player was strictly above them.
        if (entries.Count > 1 && entries.All(x => x.preRoundScore >= winner.preRoundScore)
            && entries.Any(x => x.preRoundScore > winner.preRoundScore))
        {
            AchievementManager.UnlockAchievement(Achievement.WORST_TO_FIRST);
        }
    }

    /// <summary>
    /// This uses &gt;=, so every game past a goal unlocks that achievement again.
    /// </summary>
    private static void UnlockWhenReached(int value, int goal, Achievement achievement)
    {
        if (value >= goal)
        {
            AchievementManager.UnlockAchievement(achievement);
        }
    }

    #endregion

    #region Twitch

    public bool CanTwitchSelectNextClip()
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        // No choice is offered on the last round, since no next clip follows it.
        return settings.twitchSelectsNextClip && settings.TwitchIntegrationSetup() && !IsLastRound();
    }

    /// <summary>
    /// Draws the clips the chat picks the next one from, those with a thumbnail first.
    /// </summary>
    public List<string> GetTwitchVoteVideoClips()
    {
        VideoClipFinder finder = LocalPlayWebGameManager.Instance.GetVideoClipFinder();
        List<string> candidates = new List<string>();
        // Twelve draws are made. Nulls and repeats are dropped, so fewer than three options can
        // come out.
        for (int i = 0; i < TWITCH_CLIP_OPTIONS * 4; i++)
        {
            string clip = finder.GetClip();
            if (clip != null && !candidates.Contains(clip))
            {
                candidates.Add(clip);
            }
        }

        _twitchClipOptions.Clear();
        // True sorts before false, so clips with thumbnails come first. The sort is stable, so
        // draw order holds within each group.
        _twitchClipOptions.AddRange(candidates
            .OrderByDescending(x => VideoClipThumbnailHelper.Instance.HasThumbnail(x))
            .Take(TWITCH_CLIP_OPTIONS));
        _twitchClipVotes.Clear();
        return new List<string>(_twitchClipOptions);
    }

    public string GetTwitchVoteNumbersDisplay()
    {
        return GetTwitchSelectionNumberDisplay(_twitchClipOptions.Count);
    }

    public string GetTwitchSelectionNumberDisplay(int count)
    {
        if (count <= 1)
        {
            return "1";
        }
        // A count of 3 gives "1, 2 or 3" and a count of 2 gives "1 or 2". A count of 0 or 1 gives
        // "1".
        return string.Join(", ", Enumerable.Range(1, count - 1)) + " or " + count;
    }

    public void TwitchChatNextClipVoteSubmitted(TwitchUser user, string votedFor)
    {
        int number;
        if (int.TryParse(votedFor, out number) && number >= 1 && number <= _twitchClipOptions.Count
            && !_twitchClipVotes.ContainsKey(user.Username))
        {
            // Stored zero-based. Each username's first valid number is kept, and non-numbers or
            // numbers out of range are ignored.
            _twitchClipVotes[user.Username] = number - 1;
        }
    }

    public void TwitchChatNextClipVotingComplete()
    {
        // With no votes, the clip finder's next clip is left as it was.
        if (_twitchClipVotes.Count == 0)
        {
            return;
        }

        // Picks the option with the most votes.
        int chosen = _twitchClipVotes.Values
            .GroupBy(x => x)
            .OrderByDescending(x => x.Count())
            .First().Key;
        LocalPlayWebGameManager.Instance.GetVideoClipFinder().SetNextClip(_twitchClipOptions[chosen]);
    }

    public void TwitchChatVoteSubmitted(TwitchUser user, string votedFor)
    {
        List<SubmittedDub> dubs = GetApprovedDeduplicatedCurrentRoundDubs();
        int number;
        // The number is looked up in the same deduplicated order that set twitchVoteId. Each
        // username's first valid vote is kept.
        if (int.TryParse(votedFor, out number) && number >= 1 && number <= dubs.Count
            && !_twitchVotes.ContainsKey(user.Username))
        {
            _twitchVotes[user.Username] = dubs[number - 1].id;
        }
    }

    #endregion
}
