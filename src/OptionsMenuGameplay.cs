/*
 * Binds the gameplay options controls to the shared game settings object. Awake hooks each
 * control's change callback to a handler that writes one settings field. OnEnable refills every
 * control from the current settings each time the panel is shown. The multi-select lists are
 * rebuilt on every enable from constant ranges, and the selected entry is found by matching the
 * stored value. Handlers write straight into the object returned by GetGameSettings, so a change
 * lands in the settings as soon as the control changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenuGameplay : OptionsSubMenu
{
    [SerializeField] private MenuOptionMultiSelect _roundLength;
    [SerializeField] private MenuOptionMultiSelect _dubInputTime;
    [SerializeField] private MenuOptionMultiSelect _voteTime;
    [SerializeField] private MenuOptionMultiSelect _badWordFilterToggle;
    [SerializeField] private MenuButtonToggle _negativeAnnouncerVo; 
    [SerializeField] private MenuButtonToggle _repeatClip; 
    [SerializeField] private MenuButtonToggle _delayBetweenPlayback; 
    [SerializeField] private MenuButtonToggle _rankedVoting; 
    [SerializeField] private MenuButtonToggle _progressiveScoring; 
    /// <summary>
    /// Callbacks are registered once for the component's lifetime here. OnEnable only refreshes the
    /// displayed values, so re-showing the panel does not register handlers again.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _badWordFilterToggle.SetOnValueChanged(BadWordFilterValueChanged);
        _roundLength.SetOnValueChanged(RoundLengthValueChanged);
        _negativeAnnouncerVo.SetOnValueChanged(NegativeVoChanged);
        _dubInputTime.SetOnValueChanged(EnterDubTimeValueChanged);
        _voteTime.SetOnValueChanged(VoteTimeValueChanged);
        _repeatClip.SetOnValueChanged(RepeatClipValueChange);
        _delayBetweenPlayback.SetOnValueChanged(DelayBetweenDubsValueChange);
        _rankedVoting.SetOnValueChanged(RankedVotingValueChange);
        _progressiveScoring.SetOnValueChanged(ProgressiveScoringValueChange);

        // Sets the labels these two toggles show in their on state.
        _repeatClip.SetOnText("2x");
        _delayBetweenPlayback.SetOnText("2s");
    }

    private void OnEnable()
    {
        var settings = SaveDataManager.Instance.GetGameSettings();
        SetRoundLengthValues(settings.numberOfRounds);
        SetInputTimeValues(_dubInputTime, settings.enterDubTime, WtdConstants.MIN_DUB_INPUT_TIME, WtdConstants.MAX_DUB_INPUT_TIME);
        SetInputTimeValues(_voteTime, settings.voteTime, WtdConstants.MIN_VOTE_TIME, WtdConstants.MAX_VOTE_TIME);
        // The selected index passed below is the enum's numeric value. The order of this list
        // (None, Moderate, Strict) therefore has to line up with those values for the stored
        // filter to appear selected.
        var options = new List<(object, string)>();
        options.Add((ProfanityFilterType.None, "NONE"));
        options.Add((ProfanityFilterType.Moderate, "SOME"));
        options.Add((ProfanityFilterType.Strict, "ALL"));
        _badWordFilterToggle.SetOptions(
            options,
            (int)settings.profanityFilterType
        );
        _negativeAnnouncerVo.SetValue(settings.negativeVo);
        _delayBetweenPlayback.SetValue(settings.delayBetweenDubs);
        _repeatClip.SetValue(settings.repeatClip);
        _rankedVoting.SetValue(settings.allowRankedVoting);
        _progressiveScoring.SetValue(settings.progressiveScoring);
    }

    /// <summary>
    /// Builds one entry for each whole number from MIN_ROUNDS to MAX_ROUNDS inclusive, pairing the
    /// boxed int with its text. If the stored count is outside that range, index stays 0 and the
    /// first entry is shown.
    /// </summary>
    private void SetRoundLengthValues(int currentValue)
    {
        var outputValues = new List<(object, string)>();
        var index = 0;
        for (var i = WtdConstants.MIN_ROUNDS; i <= WtdConstants.MAX_ROUNDS; i++)
        {
            outputValues.Add((i, i.ToString()));
            if (currentValue == i)
            {
                index = outputValues.Count - 1;
            }
        }
        _roundLength.SetOptions(outputValues, index);
    }

    private void SetupBadWordFilterValues()
    {
    }


    /// <summary>
    /// Steps from min by increments up to max inclusive. For example, min 30 and max 90 give 30,
    /// 45, 60, 75 and 90, and a stored 60 selects index 2. A stored value that is not on the step
    /// grid leaves the first entry selected.
    /// </summary>
    private void SetInputTimeValues(MenuOptionMultiSelect option, int currentValue, int min, int max, int increments = 15)
    {
        var outputValues = new List<(object, string)>();
        var index = 0;
        for (var i = min; i <= max; i += increments)
        {
            outputValues.Add((i, i.ToString()));
            if (currentValue == i)
            {
                index = outputValues.Count - 1;
            }
        }
        
        option.SetOptions(outputValues, index);
    }

    private void BadWordFilterValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().badWordFilter = value;
    }
    
    private void NegativeVoChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().negativeVo = value;
    }

    /// <summary>
    /// The value arrives as one of the boxed ints placed in the option lists above, so this
    /// unboxing cast matches what was stored.
    /// </summary>
    private void RoundLengthValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().numberOfRounds = (int)value;
    }

    private void EnterDubTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().enterDubTime = (int)value;
    }

    private void VoteTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().voteTime = (int)value;
    }

    private void RepeatClipValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().repeatClip = value;
    }

    private void DelayBetweenDubsValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().delayBetweenDubs = value;
    }

    private void RankedVotingValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowRankedVoting = value;
    }

    private void ProgressiveScoringValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().progressiveScoring = value;
    }

    /// <summary>
    /// Receives the ProfanityFilterType boxed into the option list in OnEnable and stores it as the
    /// filter type.
    /// </summary>
    private void BadWordFilterValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().profanityFilterType = (ProfanityFilterType)value;
    }
}
