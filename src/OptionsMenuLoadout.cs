/*
 * A reduced settings panel with only round count, dub entry time and vote time, plus a StartGame
 * entry point that hands off to the LocalPlayWebMenu singleton. As in the gameplay panel, Awake
 * wires each multi-select to a handler that writes the matching settings field. OnEnable rebuilds
 * the option lists from the constant ranges and selects the stored values.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuLoadout : OptionsSubMenu
{
    [SerializeField] private MenuOptionMultiSelect _roundLength;
    [SerializeField] private MenuOptionMultiSelect _dubInputTime;
    [SerializeField] private MenuOptionMultiSelect _voteTime;
    [SerializeField] private RectTransform _selectClipPacksRect;
    [SerializeField] private RectTransform _moreOptionsRect;
    [SerializeField] private RectTransform _backRect;
    protected override void Awake()
    {
        base.Awake();
        _roundLength.SetOnValueChanged(RoundLengthValueChanged);
        _dubInputTime.SetOnValueChanged(EnterDubTimeValueChanged);
        _voteTime.SetOnValueChanged(VoteTimeValueChanged);
    }

    private void OnEnable()
    {
        var settings = SaveDataManager.Instance.GetGameSettings();
        SetRoundLengthValues(settings.numberOfRounds);
        SetInputTimeValues(_dubInputTime, settings.enterDubTime, WtdConstants.MIN_DUB_INPUT_TIME, WtdConstants.MAX_DUB_INPUT_TIME);
        SetInputTimeValues(_voteTime, settings.voteTime, WtdConstants.MIN_VOTE_TIME, WtdConstants.MAX_VOTE_TIME);
    }

    /// <summary>
    /// One entry for each round count from MIN_ROUNDS to MAX_ROUNDS. A stored count outside that
    /// range leaves the first entry selected.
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
    
    /// <summary>
    /// Entries run from min to max in steps of increments (15 by default). Only an exact match on
    /// that grid moves the selection off index 0.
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

    /// <summary>
    /// Unboxes the int that SetRoundLengthValues placed in the option tuple.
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

    /// <summary>
    /// The chosen values are already in the settings object, written by the handlers above, so
    /// starting only needs to forward the call.
    /// </summary>
    public void StartGame()
    {
        Singleton<LocalPlayWebMenu>.Instance.StartGame();
    }
}
