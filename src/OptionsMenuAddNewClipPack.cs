/*
 * Clip pack page for publishing a new workshop item. It clears its title field on opening and
 * refuses to upload without a non-blank title. Otherwise it uploads the verified folder under the
 * trimmed title, and on success it clears the title, shows a message and opens the new item's
 * workshop page in a browser.
 */
using UnityEngine;

public class OptionsMenuAddNewClipPack : OptionsMenuClipPackBase
{
	#pragma warning disable 0649
	[SerializeField]
	private MenuOptionInput _titleInput;

	/**************************************************************************/

	public override void PrepareForOpening(int selected = 0)
	{
		base.PrepareForOpening(selected);
		_titleInput.SetInputText("");
	}

	protected override bool UploadValidation()
	{
		if (string.IsNullOrWhiteSpace(_titleInput.GetInputText()))
		{
			SetErrorText("Please enter a title for the clip pack");
			return false;
		}
		return true;
	}

	protected override void PerformUpload()
	{
		SteamWorkshopManager.Instance.UploadNewItem(_titleInput.GetInputText().Trim(), _contentPath, this);
	}

	public override void UploadSuccessful(string fileId)
	{
		base.UploadSuccessful(fileId);
		_titleInput.SetInputText("");
		SetInfoText("Your clip pack was uploaded successfully.\n\n" +
		            "Please add an appropriate description and images on the steam workshop page.");
		Application.OpenURL($"https://steamcommunity.com/sharedfiles/filedetails/?id={fileId}");
	}
}
