/*
 * Top-level options panel. When it is flagged as the pause menu, Awake greys out and disables the
 * game settings, streaming settings and workshop buttons. It then stores the menu group's buttons
 * again and selects the first entry. IsPauseMenu exposes that flag to other code.
 */
using UnityEngine;

public class OptionsMenuTopLevel : OptionsSubMenu
{
    [SerializeField] private Color _disabledColor;
    [SerializeField] private bool _isPauseMenu;
    [SerializeField] private MenuButton _gameSettingsButton;
    [SerializeField] private MenuButton _streamingSettingsButton;
    [SerializeField] private MenuButton _steamWorkshopButton;
    [SerializeField] private RectTransform _audioButton;
    [SerializeField] private RectTransform _videoButton;
    [SerializeField] private RectTransform _backButton;
    
    protected override void Awake()
    {
        base.Awake();
        if (_isPauseMenu)
        {
            _gameSettingsButton.SetColors(_disabledColor, _disabledColor);
            _streamingSettingsButton.SetColors(_disabledColor, _disabledColor);
            _steamWorkshopButton.SetColors(_disabledColor, _disabledColor);
            _gameSettingsButton.SetDisabled(true);
            _streamingSettingsButton.SetDisabled(true);
            _steamWorkshopButton.SetDisabled(true);
            _gameSettingsButton.UpdateDisplay(false);
            _streamingSettingsButton.UpdateDisplay(false);
            _steamWorkshopButton.UpdateDisplay(false);
            // The buttons are stored again after being disabled, so the menu group works from
            // their new state before selection resets to index 0.
            _menuGroup.StoreButtons(true);
            _menuGroup.UpdateSelected(0);
        }
    }

    public bool IsPauseMenu()
    {
        return _isPauseMenu;
    }
}
