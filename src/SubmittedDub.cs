/*
 * Turns a player's dub text into a display string and an ordered playback list. Text in
 * parentheses counts as a sound effect. Such text is shown in italics, and it gets its own
 * playback part without the parentheses. Runs of asterisks become "bleep" in the parts, and parts
 * that are empty after trimming are dropped. For example, "Hi (door slam) ***!" is shown as "Hi
 * <i>(door slam)</i> ***!" and plays as "Hi", then the effect "door slam", then "bleep!". The
 * pattern excludes parentheses inside, so with nesting only the innermost pair counts.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Crosstales.RTVoice.Model.Enum;

[Serializable]
public class SubmittedDub
{
    private static readonly Regex SOUND_EFFECT_PATTERN = new Regex(@"\(([^()]*)\)");
    private static readonly Regex MASKED_WORD_PATTERN = new Regex(@"\*+");

    public string id;
    public string playerId;
    public string text;
    public string displayText;
    public string languageCode;
    public string twitchVoteId;

    /// <summary>
    /// Not serialized; the constructor copies it into each playback part.
    /// </summary>
    [NonSerialized]
    public Gender? gender;

    [NonSerialized]
    public List<DubPlaybackHelper> toPlayback = new List<DubPlaybackHelper>();

    public SubmittedDub(string id, string playerId, string text, Gender? gender, string languageCode = null)
    {
        this.id = id;
        this.playerId = playerId;
        this.text = text;
        this.gender = gender;
        this.languageCode = languageCode;
        // $0 is the whole match, so the parentheses stay inside the italic tags.
        displayText = SOUND_EFFECT_PATTERN.Replace(text, "<i>$0</i>");

        int start = 0;
        foreach (Match match in SOUND_EFFECT_PATTERN.Matches(text))
        {
            AddPart(text.Substring(start, match.Index - start), false);
            AddPart(match.Groups[1].Value, true);
            // Moves past the closing parenthesis, so the next text part starts right after the
            // effect.
            start = match.Index + match.Length;
        }
        // Adds any text after the last effect, or the whole text when there are no effects.
        AddPart(text.Substring(start), false);
    }

    private void AddPart(string part, bool isSoundEffect)
    {
        part = MASKED_WORD_PATTERN.Replace(part, "bleep").Trim();
        if (part.Length > 0)
        {
            toPlayback.Add(new DubPlaybackHelper(part, isSoundEffect, gender, languageCode));
        }
    }

    public bool HasSoundEffect()
    {
        return toPlayback.Exists(x => x.isSoundEffect);
    }
}
