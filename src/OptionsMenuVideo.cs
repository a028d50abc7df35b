/*
 * Video settings panel covering fullscreen, two subtitle toggles and screen resolution. The
 * subtitle toggles write to the game settings, while fullscreen and resolution act directly on
 * Unity's Screen and are read back from it on each enable. A resolution change is applied when the
 * multi-select is confirmed or left. Two frames later, every FixAspectRatioCamera in the scene is
 * told to reset its aspect ratio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenuVideo : OptionsSubMenu
{
    [SerializeField] private MenuButtonToggle _fullscreenToggle;
    [SerializeField] private MenuButtonToggle _showSubtitlesToggle;
    [SerializeField] private MenuButtonToggle _showDubSubtitlesToggle;
    [SerializeField] private MenuOptionMultiSelect _resolutionMenuOption;
    [SerializeField] private RectTransform _backButtonRect;
    protected override void Awake()
    {
        base.Awake();
        OptionsMenu.UpdateVideoOptionsHeading(_header);
        _fullscreenToggle.SetOnValueChanged(FullScreenValueChanged);
        _showSubtitlesToggle.SetOnValueChanged(ShowSubitlesValueChanged);
        _showDubSubtitlesToggle.SetOnValueChanged(ShowDubSubitlesValueChanged);
        // Applying on deselect as well as confirm means that leaving the option still applies the
        // choice shown. UpdateResolution skips the call when nothing changed.
        _resolutionMenuOption.SetOnMenuConfirmed(UpdateResolution);
        _resolutionMenuOption.SetOnDeselected(UpdateResolution);
    }

    private void OnEnable()
    {
        var settings = SaveDataManager.Instance.GetGameSettings();
        SetResolutionValues();
        _showSubtitlesToggle.SetValue(settings.showAllSubtitles);
        _showDubSubtitlesToggle.SetValue(settings.showDubSubtitles);
        _fullscreenToggle.SetValue(Screen.fullScreen);
    }

    /// <summary>
    /// Lists each distinct display string once and keeps only widths from 1024 to 5000. For
    /// example, an 800-wide mode or a repeated label is skipped. The entry matching the current
    /// resolution is preselected, otherwise the first entry is.
    /// </summary>
    private void SetResolutionValues()
    {
        var outputValues = new List<(object, string)>();
        var setDisplays = new HashSet<string>();
        var index = 0;
        foreach (var resolution in Screen.resolutions)
        {
            string display = resolution.GetDisplay();
            if (setDisplays.Contains(display)
                || resolution.width < 1024
                || resolution.width > 5000)
            {
                continue;
            }
            setDisplays.Add(display);
            outputValues.Add((resolution, display));
            if (resolution.IsCurrentResolution())
            {
                index = outputValues.Count - 1;
            }
        }
        
        _resolutionMenuOption.SetOptions(outputValues, index);
    }

    private void FullScreenValueChanged(bool value)
    {
        // Keeps the current pixel size and only switches fullscreen mode.
        Screen.SetResolution(Screen.width, Screen.height, value);
    }

    private void UpdateResolution(object value)
    {
        // The value is a Resolution boxed by SetResolutionValues, so the cast matches.
        var newRes = (Resolution)value;
        if (newRes.IsCurrentResolution())
        {
            return;
        }
        Screen.SetResolution(newRes.width, newRes.height, Screen.fullScreen);
        StartCoroutine(ResetAspectRatios());
    }

    private void ShowSubitlesValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().showAllSubtitles = value;
    }
    
    private void ShowDubSubitlesValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().showDubSubtitles = value;
    }

    /// <summary>
    /// Waits two frames because Screen.SetResolution only takes effect after the current frame, so
    /// the cameras recompute against the new size.
    /// </summary>
    private IEnumerator ResetAspectRatios()
    {
        yield return null;
        yield return null;
        var cameras = FindObjectsOfType<FixAspectRatioCamera>();
        foreach (var camera in cameras)
        {
            camera.ResetAspectRatio();
        }
    }
} 
