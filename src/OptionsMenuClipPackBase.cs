/*
 * Shared base for pages that upload a clip pack folder. The player picks a folder,
 * OnFolderSelected checks its layout and subtitle files and marks the content verified, and Upload
 * runs the subclass's own check before calling the subclass's upload. Progress, failure and
 * success arrive through the workshop callback interface and update one info label, shown in the
 * header colour or the error colour. The _uploading flag blocks both browsing and a second upload
 * until a success or failure callback clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;

public abstract class OptionsMenuClipPackBase : OptionsSubMenu, ISteamworkshopItemUpdate
{
	#pragma warning disable 0649
	[SerializeField]
	protected TMP_Text _infoText;

	[SerializeField]
	protected Color _errorColor;
	#pragma warning restore 0649

	/// <summary>
	/// Replaced by the header colour in SetHeaderColor, so info text matches the page header.
	/// </summary>
	private Color _infoColor = Color.white;  // Colour when _infoText has normal info;

	protected string _contentPath;
	protected bool _contentVerified;
	protected bool _uploading;

	/**************************************************************************/

	protected abstract bool UploadValidation();

	protected abstract void PerformUpload();

	public override void PrepareForOpening(int selected = 0)
	{
		base.PrepareForOpening(selected);
		_infoText.text = "";

		_contentPath = null;
		_contentVerified = false;
		_uploading = false;
	}

	public override void SetHeaderColor(Color c)
	{
		base.SetHeaderColor(c);
		_infoColor = c;
		_infoText.color = c;
	}

	public void OpenFileBrowser()
	{
		if (_uploading)
		{
			return;
		}
		FileBrowser.ShowLoadDialog(OnFolderSelected, OnCancelFolderSelected, FileBrowser.PickMode.Folders, false, null, null,
			                        "Elegir carpeta", "Elegir");
	}

	public void OnFolderSelected(string[] paths)
	{
		// Clearing first means every early return below leaves the content unverified. Only
		// reaching the end marks it verified.
		OnCancelFolderSelected();
		if (paths.Length == 0)
		{
			return;
		}

		// Only the first selected path is used.
		_contentPath = paths[0];

		if (!Directory.Exists(_contentPath + Path.DirectorySeparatorChar + "VideoClips"))
		{
			SetErrorText("Falta la carpeta de videoclips. Consulta las instrucciones para obtener mas informacion.");
			return;
		}

		if (!Directory.Exists(_contentPath + Path.DirectorySeparatorChar + "Subtitles"))
		{
			SetErrorText("Falta la carpeta de subtitulos. Consulta las instrucciones para obtener mas informacion.");
			return;
		}

		// For example, 0 clips, 3 clips and 101 clips are each rejected with their own message,
		// while 5 to 100 clips pass.
		List<string> clips = Utils.GetClipsFromFolder(_contentPath, "VideoClips");

		if (clips.Count == 0)
		{
			SetErrorText("No se han encontrado videoclips, intentalo de nuevo.");
			return;
		}
		else if (clips.Count < 5)
		{
			SetErrorText("Incluye al menos 5 clips por paquete de clips.");
			return;
		}
		else if (clips.Count > 100)
		{
			SetErrorText("Limitate a 100 clips o menos por paquete de clips.");
			return;
		}

		List<string> srts = Utils.GetSrtsFromFolder(_contentPath, "Subtitles");

		foreach (string clip in clips)
		{
			// Each clip needs a subtitle file of the same name with .srt in place of .mp4. For
			// example, intro.mp4 needs intro.srt in the Subtitles folder.
			string subtitleFileName = clip.Replace(".mp4", ".srt");
			if (!srts.Contains(subtitleFileName))
			{
				SetErrorText("Falta el archivo srt del clip: " + clip);
				return;
			}

			// Check that entire subtitle path is valid in the event of folder structure oddities e.g. magnet prefix folders.
			string subtitlePath = _contentPath + Path.DirectorySeparatorChar + "Subtitles" + Path.DirectorySeparatorChar + subtitleFileName;

			// Any exception from reading or parsing the file is logged and reported against that
			// clip, which stops validation.
			try
			{
				SRTParser srtParser = new SRTParser();
				srtParser.Load(File.ReadAllText(subtitlePath));

				if (!srtParser.HasSubtitles())
				{
					SetErrorText("En el archivo de subtitulos faltan subtitulos para el clip: " + clip);
					return;
				}

				int dubCount = srtParser.GetDubCount();
				if (dubCount == 0)
				{
					/* When custom content is validated, subtitle file must by definition have valid dub. This is important for
					safety in case some weirdness has snuck into raw SRT files */
					SetErrorText("Al archivo de subtitulos le falta la seccion [male_dub] o [female_dub] para el clip: " + clip);
					return;
				}

				// Exactly one dub section is accepted, so zero sections and two or more are both
				// rejected.
				if (dubCount > 1)
				{
					SetErrorText("El archivo de subtitulos tiene varias secciones [male_dub] o [female_dub] para el clip: " + clip);
					return;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
				SetErrorText("Hubo un problema al verificar los subtitulos del clip: " + clip);
				return;
			}
		}

		// A .jpg preview takes precedence, and .jpeg is checked only when it is missing. Having no
		// preview at all is accepted.
		string previewPath = _contentPath + Path.DirectorySeparatorChar + "preview.jpg";
		if (!File.Exists(previewPath))
		{
			previewPath = _contentPath + Path.DirectorySeparatorChar + "preview.jpeg";
		}

		if (File.Exists(previewPath))
		{
			FileInfo fileInfo = new FileInfo(previewPath);
			// The limit is 1,000,000 bytes, so a file of exactly that size is rejected.
			if (fileInfo.Length >= 1000000)
			{
				SetErrorText("La imagen de previsualizacion debe ser inferior a 1 MB");
				return;
			}
		}

		SetInfoText($"{clips.Count} Clip{(clips.Count == 1 ? "" : "s")} encontrados");
		_contentVerified = true;
	}

	protected void SetErrorText(string text)
	{
		_infoText.text = text;
		_infoText.color = _errorColor;
	}

	protected void SetInfoText(string text)
	{
		_infoText.text = text;
		_infoText.color = _infoColor;
	}

	// Callback from SteamworkshopManager - upload processing callback, rather than every individual callback.
	public void UploadProcessing(int percentage)
	{
		SetInfoText($"Cargando paquete de clips\n\n{percentage}% completo");
	}

	public void UploadFailure()
	{
		_uploading = false;
		SetErrorText("Se produjo un error al cargar tu paquete de clips. Intentalo de nuevo.");
	}

	public virtual void UploadSuccessful(string fileId)
	{
		_uploading = false;
		// Clearing verification means Upload asks for a new folder before another upload can
		// start.
		_contentPath = "";
		_contentVerified = false;
	}

	public void OnCancelFolderSelected()
	{
		_contentVerified = false;
		_contentPath = null;
		_infoText.text = "";
	}

	public void ViewInstructions()
	{
		Application.OpenURL(WtdConstants.STEAMWORKSHOP_INSTUCTIONS_LINK);
	}

	public void Upload()
	{
		if (_uploading)
		{
			return;
		}

		// The checks run in order: a running upload, then folder verification, then the subclass's
		// own check.
		if (!_contentVerified)
		{
			SetErrorText("Elige una carpeta de paquetes de clips valida");
			return;
		}

		if (!UploadValidation())
		{
			return;
		}

		SetInfoText("Cargando paquete de clips");
		// The flag is set before PerformUpload so a repeated press during the upload returns
		// early. Only UploadFailure or UploadSuccessful clear it.
		_uploading = true;
		PerformUpload();
	}
}
