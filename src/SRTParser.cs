using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

// Reads a clip's .srt subtitles; the part the players dub is the entry holding [male_dub] or [female_dub].
public class SRTParser
{
    private const string MaleDubTag = "[male_dub]";
    private const string FemaleDubTag = "[female_dub]";

    public class SubtitleItem
    {
        public float startTime;
        public float endTime;
        public string text;
        public Gender? dubGender;

        public bool IsDub()
        {
            return dubGender.HasValue;
        }
    }

    private readonly List<SubtitleItem> _items = new List<SubtitleItem>();

    public SRTParser()
    {
    }

    public SRTParser(string clip)
    {
        string path = null;
#if UNITY_STANDALONE
        path = SteamWorkshopManager.Instance.GetSrtFullPath(clip);
#endif
        if (path == null)
        {
            path = Path.Combine(Application.streamingAssetsPath, "Subtitles", Path.ChangeExtension(clip, ".srt"));
        }

        if (File.Exists(path))
        {
            Load(File.ReadAllText(path));
        }
    }

    public void Load(string srtText)
    {
        _items.Clear();

        string[] blocks = srtText.Replace("\r\n", "\n").Split(new[] { "\n\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (string block in blocks)
        {
            string[] lines = block.Trim('\n').Split('\n');
            int timeLine = System.Array.FindIndex(lines, line => line.Contains("-->"));
            if (timeLine < 0)
            {
                continue;
            }

            string[] times = lines[timeLine].Split(new[] { "-->" }, System.StringSplitOptions.None);
            string text = string.Join("\n", lines.Skip(timeLine + 1)).Trim();

            SubtitleItem item = new SubtitleItem
            {
                startTime = ParseTime(times[0]),
                endTime = ParseTime(times[1]),
                text = text
            };

            if (text.Contains(MaleDubTag))
            {
                item.dubGender = Gender.MALE;
            }
            else if (text.Contains(FemaleDubTag))
            {
                item.dubGender = Gender.FEMALE;
            }

            if (item.dubGender.HasValue)
            {
                item.text = text.Replace(MaleDubTag, "").Replace(FemaleDubTag, "").Trim();
            }

            _items.Add(item);
        }
    }

    // "00:01:02,500" -> 62.5 seconds
    private static float ParseTime(string time)
    {
        string[] parts = time.Trim().Replace(',', '.').Split(':');
        float seconds = 0f;
        foreach (string part in parts)
        {
            seconds = seconds * 60f + float.Parse(part, CultureInfo.InvariantCulture);
        }
        return seconds;
    }

    public bool HasSubtitles()
    {
        return _items.Count > 0;
    }

    public int GetDubCount()
    {
        return _items.Count(item => item.IsDub());
    }

    public SubtitleItem GetDub()
    {
        return _items.FirstOrDefault(item => item.IsDub());
    }

    public Gender? GetDubGender()
    {
        return GetDub()?.dubGender;
    }

    public SubtitleItem GetSubtitleAt(float time)
    {
        return _items.FirstOrDefault(item => time >= item.startTime && time < item.endTime);
    }

    // The script the phones show: one line a subtitle, the dub's place marked.
    public string GetScriptHtml()
    {
        StringBuilder html = new StringBuilder();
        foreach (SubtitleItem item in _items)
        {
            if (html.Length > 0)
            {
                html.Append("<br/>");
            }

            if (item.IsDub())
            {
                string gender = item.dubGender == Gender.MALE ? "male" : "female";
                html.Append($"<span class=\"dub {gender}\">[{gender} dub]</span>");
            }
            else
            {
                html.Append(System.Net.WebUtility.HtmlEncode(item.text).Replace("\n", "<br/>"));
            }
        }
        return html.ToString();
    }
}
