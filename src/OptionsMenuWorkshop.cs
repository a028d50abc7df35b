/*
 * Routes the workshop submenu's add and update clip pack actions through a one-time terms check.
 * If the saved settings have not accepted the workshop terms, the menus are disabled and the terms
 * modal is shown instead. When the modal closes, the menus are re-enabled, and the action the
 * player first chose runs again only if the terms were accepted.
 */
using UnityEngine;

public class OptionsMenuWorkshop : OptionsSubMenu
{
    [SerializeField] private OptionsMenu _optionsMenu;
    [SerializeField] private WorkshopTermsModal _termsModal;
    
    /// <summary>
    /// Remembers which action opened the terms modal so OnTermsModalClosed can repeat it; true
    /// means add.
    /// </summary>
    private bool _addSelected = true;

    public void ViewSteamWorkshop()
    {
        Application.OpenURL("https://steamcommunity.com/app/YOUR_STEAM_APP_ID/workshop/");
    }

    public void AddClipPackSelected()
    {
        _addSelected = true;

        if (CheckShowTermsModal())
        {
            return;
        }
        
        _optionsMenu.ShowAddClipbackMenu();
    }
    
    public void UpdateClipPackSelected()
    {
        _addSelected = false;

        if (CheckShowTermsModal())
        {
            return;
        }
        
        _optionsMenu.ShowUpdateClipPackListMenu();
    }

    private bool CheckShowTermsModal()
    {
        if (SaveDataManager.Instance.GetGameSettings().acceptedWorkshopTerms)
        {
            return false;
        }
        
        // All three menus are disabled so input goes only to the modal until OnTermsModalClosed
        // turns them back on.
        _menuGroup.enabled = false;
        _optionsMenu.enabled = false;
        enabled = false;

        _termsModal.Display(null, OnTermsModalClosed);

        return true;
    }
    
    private void OnTermsModalClosed()
    {
        enabled = true;
        _menuGroup.enabled = true;
        _optionsMenu.enabled = true;

        if (!SaveDataManager.Instance.GetGameSettings().acceptedWorkshopTerms)
        {
            return;
        }
        
        if (_addSelected)
        {
            AddClipPackSelected();
        }
        else
        {
            UpdateClipPackSelected();
        }
    }

    private void OnEnable()
    {
        _termsModal.gameObject.SetActive(false);
    }

    public override void PrepareForOpening(int selected = 0)
    {
        base.PrepareForOpening(selected);
        _termsModal.gameObject.SetActive(false);
    }
}
