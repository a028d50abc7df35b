using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// The clips a round can use: the game's clips that have subtitles, with the enabled workshop packs.
public class VideoClipFinder
{
    private readonly List<string> _clips;
    private readonly List<string> _recentlyUsed = new List<string>();
    private string _nextClip;

    public VideoClipFinder()
    {
        string subtitlesFolder = Path.Combine(Application.streamingAssetsPath, "Subtitles");
        _clips = Utils.GetClipsFromStreamingAssetsFolder("VideoClips")
            .Where(clip => File.Exists(Path.Combine(subtitlesFolder, Path.ChangeExtension(clip, ".srt"))))
            .ToList();

#if UNITY_STANDALONE
        _clips = SteamWorkshopManager.Instance.GetEnabledVideoClips(_clips);
#endif
    }

    public string GetClip()
    {
        if (_nextClip != null)
        {
            string next = _nextClip;
            _nextClip = null;
            return next;
        }

        if (_clips.Count == 0)
        {
            return null;
        }

        List<string> candidates = _clips.Except(_recentlyUsed).ToList();
        if (candidates.Count == 0)
        {
            _recentlyUsed.RemoveRange(0, _recentlyUsed.Count - 1);
            candidates = _clips.Count > 1 ? _clips.Except(_recentlyUsed).ToList() : _clips;
        }

        return candidates[Random.Range(0, candidates.Count)];
    }

    public void SetNextClip(string clip)
    {
        _nextClip = clip;
    }

    public void SetClipRecentlyUsed(string clip)
    {
        _recentlyUsed.Remove(clip);
        _recentlyUsed.Add(clip);
    }
}
