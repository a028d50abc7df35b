using TMPro;
using UnityEngine;

// The subtitle line under the playing clip: the clip's own lines when all subtitles are on, the dubs when dub subtitles are on.
public class VideoPlaybackSubtitles : Singleton<VideoPlaybackSubtitles>
{
    [SerializeField] private TMP_Text _text;

    public void SetText(string text, bool isDub)
    {
        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        bool show = isDub ? settings.showDubSubtitles : settings.showAllSubtitles;
        _text.text = show ? text : "";
    }
}
