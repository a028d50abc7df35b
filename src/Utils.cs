/*
 * Static helpers used across the game. They list files of one extension in a folder, read dub
 * start and end times from clip names, and make random moderation passwords. They also load a
 * sprite from an image file, send text to an Arabic-aware or a normal text component, and fade
 * every graphic under an object to transparent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Utils
{
    /// <summary>
    /// 32 characters, so a 5-character password has 32^5 = 33,554,432 possible values.
    /// </summary>
    private const string PasswordCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public static List<string> GetClipsFromFolder(string root, string subFolder)
    {
        return GetFilesFromFolder(root, subFolder, ".mp4");
    }

    public static List<string> GetSrtsFromFolder(string root, string subFolder)
    {
        return GetFilesFromFolder(root, subFolder, ".srt");
    }

    public static List<string> GetJpgsFromFolder(string root, string subFolder)
    {
        return GetFilesFromFolder(root, subFolder, ".jpg");
    }

    public static List<string> GetClipsFromStreamingAssetsFolder(string folder)
    {
        return GetClipsFromFolder(Application.streamingAssetsPath, folder);
    }

    private static List<string> GetFilesFromFolder(string root, string subFolder, string extension)
    {
        // A missing folder gives an empty list. Only that one folder is searched, not subfolders,
        // and the extension match ignores case, so "A.MP4" matches ".mp4". The results are file
        // names without their folders.
        string folder = Path.Combine(root, subFolder);
        if (!Directory.Exists(folder))
        {
            return new List<string>();
        }

        return Directory.GetFiles(folder)
            .Where(file => file.EndsWith(extension, System.StringComparison.OrdinalIgnoreCase))
            .Select(Path.GetFileName)
            .ToList();
    }

    // "HorrorExpress_0_06_03-m-1.70-3.8.mp4": the dub runs from 1.70s to 3.8s; the end may be missing.
    public static (float, float?) GetMovieDubStartAndEndTimes(string clipName)
    {
        // The invariant culture makes "1.70" parse with a dot in any system locale.
        string[] parts = Path.GetFileNameWithoutExtension(clipName).Split('-');

        float startTime = 0f;
        if (parts.Length > 2)
        {
            // When parsing fails, TryParse sets startTime to 0, so the start is 0 both when the
            // field is missing and when it is unreadable.
            float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out startTime);
        }

        float? endTime = null;
        // The end is set only when a fourth part exists and parses; otherwise it stays null.
        if (parts.Length > 3 && float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float end))
        {
            endTime = end;
        }

        return (startTime, endTime);
    }

    public static string GetRandomModerationPassword(int length)
    {
        char[] password = new char[length];
        for (int i = 0; i < length; i++)
        {
            // Indexes 0 to 31, because the integer Random.Range excludes its maximum; a length of
            // 0 gives an empty string.
            password[i] = PasswordCharacters[Random.Range(0, PasswordCharacters.Length)];
        }
        return new string(password);
    }

    public static Sprite LoadNewSprite(string path, float pixelsPerUnit, SpriteMeshType meshType)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        // The 2×2 size is a placeholder; LoadImage resizes the texture to the image and returns
        // false for data it cannot decode.
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(path)))
        {
            return null;
        }

        texture.name = Path.GetFileNameWithoutExtension(path);
        // The sprite covers the whole texture, has a centered pivot and no extrusion.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit, 0, meshType);
    }

    public static void SetUiText(string text, TMP_Text tmpText, Text plainText, ArabicText arabicText)
    {
        // Arabic handling is used only when an ArabicText is supplied and the text contains
        // Arabic. Otherwise the text goes to TMP when there is one, or else to the plain Text. For
        // example, Latin text with all three components supplied turns ArabicText off, writes to
        // TMP and turns TMP on, and turns the plain Text off.
        bool useArabic = arabicText != null && ArabicText.ContainsArabic(text);
        if (arabicText != null)
        {
            arabicText.enabled = useArabic;
        }

        if (useArabic)
        {
            arabicText.Text = text;
        }
        else if (tmpText != null)
        {
            tmpText.text = text;
        }
        else if (plainText != null)
        {
            plainText.text = text;
        }

        if (tmpText != null)
        {
            tmpText.enabled = !useArabic;
        }
        if (plainText != null)
        {
            // The plain Text stays enabled whenever Arabic is in use or no TMP text exists.
            plainText.enabled = useArabic || tmpText == null;
        }
    }

    public static IEnumerator FadeAllGraphics(GameObject root, float time)
    {
        // The true argument includes inactive children.
        Graphic[] graphics = root.GetComponentsInChildren<Graphic>(true);
        // Starting alphas are stored first, so each graphic fades from its own level, for example
        // 0.6 to 0 rather than 1 to 0.
        float[] startAlphas = graphics.Select(graphic => graphic.color.a).ToArray();

        float elapsed = 0f;
        while (elapsed < time)
        {
            elapsed += Time.deltaTime;
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].SetAlpha(Mathf.Lerp(startAlphas[i], 0f, elapsed / time));
            }
            yield return null;
        }

        // Forces 0 at the end; this also covers a time of zero or less, where the loop never runs.
        graphics.SetAlpha(0f);
    }
}
