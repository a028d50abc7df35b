/*
 * Plays the end-of-round results screen as coroutines. PrepareVideoPlayer starts loading a
 * background video early; DisplayResults waits for it, reveals each player's round line one by one
 * and then shows the running totals. FadeEverything or ClearResultsEndOfGame then fade the
 * graphics out and release the video player, which this class owns and always frees through
 * DisposeVideoPlayer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class RoundResultsUi : MonoBehaviour
{
    private const float ENTRY_REVEAL_TIME = 1.5f;
    private const float TOTALS_HOLD_TIME = 4f;

    [SerializeField] private GameObject _ui;
    [SerializeField] private RawImage _videoPlaybackTarget;
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private TMP_Text _resultsText;
    [SerializeField] private TMP_Text _totalsText;

    private IVideoPlayerWrapper _videoPlayer;

    private Graphic[] Graphics
    {
        get { return new Graphic[] {_videoPlaybackTarget, _titleText, _resultsText, _totalsText}; }
    }

    public void PrepareVideoPlayer(bool lastRound)
    {
        // Frees any earlier player first so only one is held.
        DisposeVideoPlayer();
        string video = lastRound ? "Results_Final.mp4" : "Results.mp4";
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject, video,
            "UiVideo", 1920, 1080, true, VideoAspectRatio.FitOutside);
        _videoPlayer.Prepare();
    }

    public IEnumerator DisplayResults(List<LeaderboardEntry> entries, int roundNumber, bool lastRound)
    {
        gameObject.SetActive(true);
        _ui.SetActive(true);
        Graphics.SetAlpha(1f);
        _titleText.text = "Round " + roundNumber + " Results";
        _resultsText.text = "";
        _totalsText.text = "";
        ResultsMusic.Instance.Play();

        // Without a player the wait is skipped and no video plays; otherwise the reveal waits
        // until preparation finishes.
        while (_videoPlayer != null && !_videoPlayer.IsPrepared())
        {
            yield return null;
        }
        _videoPlayer?.Play(_videoPlaybackTarget);

        List<string> lines = new List<string>();
        // Entries come lowest round score first and each is inserted at the top, so scores 2, 5, 9
        // show 2, then 5 above it, then 9 on the first line.
        foreach (LeaderboardEntry entry in entries.OrderBy(x => x.currentRoundScore))
        {
            lines.Insert(0, GetEntryLine(entry));
            _resultsText.text = string.Join("\n", lines);
            yield return Yielders.Get(ENTRY_REVEAL_TIME);
        }

        // Totals rank by pre-round plus round score, highest first and numbered from 1; ties keep
        // their input order because LINQ ordering is stable.
        List<string> totals = entries
            .OrderByDescending(x => x.preRoundScore + x.currentRoundScore)
            .Select((x, i) => (i + 1) + ". " + x.player.name + " " + (x.preRoundScore + x.currentRoundScore))
            .ToList();
        _totalsText.text = (lastRound ? "Final scores\n" : "Scores\n") + string.Join("\n", totals);
        yield return Yielders.Get(TOTALS_HOLD_TIME);
    }

    private string GetEntryLine(LeaderboardEntry entry)
    {
        // Named voters come first and then an audience count, so two voters and 3 audience votes
        // give "votes: A, B, 3 audience".
        List<string> voters = entry.votes == null ? new List<string>() : entry.votes.Select(x => x.name).ToList();
        if (entry.audienceVotes > 0)
        {
            voters.Add(entry.audienceVotes + " audience");
        }

        string votes = voters.Count == 0 ? "no votes" : "votes: " + string.Join(", ", voters);
        return entry.player.name + ": \"" + entry.dub + "\" - " + votes + " - +" + entry.currentRoundScore;
    }

    public IEnumerator FadeEverything(float fadeTime)
    {
        yield return StartCoroutine(Fade(fadeTime));
        _ui.SetActive(false);
        DisposeVideoPlayer();
    }

    public IEnumerator ClearResultsEndOfGame(float transitionTime)
    {
        // The music fades over the same duration while this coroutine waits for the visual fade.
        ResultsMusic.Instance.Stop(transitionTime);
        yield return StartCoroutine(Fade(transitionTime));
        _ui.SetActive(false);
        DisposeVideoPlayer();
    }

    private IEnumerator Fade(float fadeTime)
    {
        float elapsed = 0f;
        // Lerp clamps its factor, so the frame where elapsed passes fadeTime sets alpha to exactly
        // 0 before the loop ends.
        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;
            Graphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / fadeTime));
            yield return null;
        }
    }

    public void DisposeVideoPlayer()
    {
        if (_videoPlayer == null)
        {
            return;
        }

        _videoPlayer.Dispose();
        _videoPlayer = null;
    }
}
