/*
 * Plays every clip from three streaming-assets folders one after another, then starts over once
 * all are used. Each folder's clip names are sorted by name into a queue in _clips. PlayNextVideo
 * takes the head of the first remaining queue and drops queues as they empty. It builds a fresh
 * player for each clip, whose loop-point callback calls back into PlayNextVideo.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

public class PlayAllVideos : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private TMP_Text _text;

    private Dictionary<string, List<string>> _clips = new Dictionary<string, List<string>>();
    private IVideoPlayerWrapper _videoPlayer;

    private void Awake()
    {
        LoadVideos();
        PlayNextVideo();
    }

    private void LoadVideos()
    {
        string[] folders = {"TheEndClips", "VideoClips", "UiVideo" };
        foreach (string folderName in folders)
        {
            _clips[folderName] = Utils.GetClipsFromStreamingAssetsFolder(folderName).OrderBy(x => x).ToList();
        }
    }

    private void PlayNextVideo()
    {
        // Once every folder has been removed, reloading refills all three queues.
        if (_clips.Count == 0)
        {
            Debug.Log("\n ALL CLIPS PLAYED");
            LoadVideos();
        }

        string firstFolder = _clips.Keys.First();
        List<string> videos = _clips[firstFolder];
        // An empty queue is removed and the call repeats on the next folder.
        if (videos.Count == 0)
        {
            _clips.Remove(firstFolder);
            PlayNextVideo();
            return;
        }
        
        string next = videos[0];
        videos.RemoveAt(0);

        // The previous wrapper is disposed before a new one replaces it.
        _videoPlayer?.Dispose();
        Debug.Log($"\nPreparing {firstFolder} - {next}");
        _text.text = next;
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, next, firstFolder, 576, 324);
        _videoPlayer.SetLoopPointReachedCallback(VideoComplete);
        _videoPlayer.Prepare(PrepareComplete);
    }

    private void PrepareComplete(IVideoPlayerWrapper wrapper)
    {
        _videoPlayer.Play(_playbackTarget);
    }

    private void VideoComplete(IVideoPlayerWrapper wrapper)
    {
        PlayNextVideo();
    }
}
