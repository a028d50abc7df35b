/*
 * Panel for re-uploading one of the user's own workshop clip packs. SetWorkshopItem must be called
 * first to choose the item and show its title. PerformUpload then sends _contentPath to the
 * workshop manager as an update of that item's file id, passing this panel along with it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuUpdateClipPack : OptionsMenuClipPackBase
{
    [SerializeField] private TMP_Text _packNameText;
    private SteamWorkshopManager.CreatedWorkshopItem _workshopItem;

    public void SetWorkshopItem(SteamWorkshopManager.CreatedWorkshopItem item)
    {
        _workshopItem = item;
        _packNameText.text = _workshopItem.title;
    }
    
    public override void SetHeaderColor(Color c)
    {
        base.SetHeaderColor(c);
        _packNameText.color = c;
    }

    protected override void PerformUpload()
    {
        SteamWorkshopManager.Instance.UpdateExistingItem(_workshopItem.fileId, _contentPath, this);
    }

    /// <summary>
    /// Updating an existing item has no extra checks here, so validation always passes.
    /// </summary>
    protected override bool UploadValidation()
    {
        return true;
    }

    /// <summary>
    /// Runs the base success handling first, then replaces the info text with the update-specific
    /// message.
    /// </summary>
    public override void UploadSuccessful(string fileId)
    {
        base.UploadSuccessful(fileId);
        SetInfoText("Your clip pack was updated successfully.");
    }
}
