/*
 * Drives the text overlay shown while the theater changes phase. StartTransition fills in the
 * title and theater text, then fades all four texts in. While the phase runs, callers update the
 * countdown and the list of players still being waited on. Each player who drops off that list
 * plays a select sound. EndTransition fades everything out, then sets the flag that
 * IsAnimationComplete reports and hides the object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TheaterTransitionAnimator : MonoBehaviour
{
    private const float TRANSITION_TIME = 0.5f;
    private const float COUNTDOWN_FADE_TIME = 0.3f;

    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private TMP_Text _theaterText;
    [SerializeField] private TMP_Text _countdownText;
    [SerializeField] private TMP_Text _waitingText;

    private List<PlayerAndColor> _players = new List<PlayerAndColor>();
    private List<string> _waitingPlayerIds = new List<string>();
    private bool _showWaiting = true;
    private bool _animationComplete;

    /// <summary>
    /// Builds a fresh array on each read, so fades cover all four texts.
    /// </summary>
    private Graphic[] Graphics
    {
        get { return new Graphic[] {_titleText, _theaterText, _countdownText, _waitingText}; }
    }

    public void StartTransition(string trigger, List<PlayerAndColor> players, string theaterText)
    {
        // Stops a pending end fade, which would otherwise deactivate the object in the middle of
        // the new transition.
        StopAllCoroutines();
        gameObject.SetActive(true);
        // Copies the list, so PlayerKicked's removals do not change the caller's list.
        _players = new List<PlayerAndColor>(players);
        _waitingPlayerIds.Clear();
        _animationComplete = false;

        // Any trigger other than exactly "Vote" gets the writing prompt.
        _titleText.text = trigger == "Vote" ? "Vote for your favorite dub!" : "Write your dub!";
        _theaterText.text = theaterText ?? "";
        _countdownText.text = "";
        _waitingText.text = "";
        StartCoroutine(Fade(0f, 1f, TRANSITION_TIME, Graphics));
    }

    public void UpdateCountdown(string text)
    {
        _countdownText.text = text;
    }

    public void UpdateWaiting(List<string> waitingPlayerIds, bool playSfx = true, bool showWaiting = true)
    {
        // The sound plays only when a previously waiting id is missing from the new list. For
        // example, {a,b} to {b} plays it, while {a} to {a,b} does not.
        if (playSfx && _waitingPlayerIds.Any(x => !waitingPlayerIds.Contains(x)))
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        }

        _waitingPlayerIds = new List<string>(waitingPlayerIds);
        _showWaiting = showWaiting;
        UpdateWaitingText();
    }

    private void UpdateWaitingText()
    {
        // Names follow the order of _players; a waiting id with no matching player is ignored.
        List<string> names = _players.Where(x => _waitingPlayerIds.Contains(x.userId)).Select(x => x.name).ToList();
        // Empty when waiting is hidden or no one is left.
        _waitingText.text = _showWaiting && names.Count > 0 ? "Waiting for " + string.Join(", ", names) : "";
    }

    public void ShowWaitingForModeratorText()
    {
        // The next UpdateWaitingText call overwrites this.
        _waitingText.text = "Waiting for the moderator...";
    }

    public void FadeCountdown()
    {
        // Runs alongside any other fade; only the countdown text is affected.
        StartCoroutine(Fade(1f, 0f, COUNTDOWN_FADE_TIME, _countdownText));
    }

    public void EndTransition()
    {
        StartCoroutine(EndTransitionRoutine());
    }

    private IEnumerator EndTransitionRoutine()
    {
        // Waits for the fade to finish before it sets the flag and hides the object.
        yield return StartCoroutine(Fade(1f, 0f, TRANSITION_TIME, Graphics));
        _animationComplete = true;
        gameObject.SetActive(false);
    }

    public bool IsAnimationComplete()
    {
        return _animationComplete;
    }

    public void PlayerKicked(string playerId)
    {
        // Removes the player from both lists, so the name drops out of the waiting text at once.
        _players.RemoveAll(x => x.userId == playerId);
        _waitingPlayerIds.Remove(playerId);
        UpdateWaitingText();
    }

    /// <summary>
    /// Lerp clamps its parameter, so the frame that passes the time limit sets the end alpha
    /// exactly; at 60 fps a 0.5-second fade takes about 30 frames.
    /// </summary>
    private IEnumerator Fade(float start, float end, float time, params Graphic[] graphics)
    {
        float elapsed = 0f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            graphics.SetAlpha(Mathf.Lerp(start, end, elapsed / time));
            yield return null;
        }
    }
}
