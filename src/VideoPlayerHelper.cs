using System;
using UnityEngine;
using UnityEngine.Video;

public class VideoPlayerHelper
{
    public static IVideoPlayerWrapper SetupVideoPlayer(GameObject gameObject, string moviePath, string folder = "VideoClips", int width = 1658, int height = 892, bool? loops = null, VideoAspectRatio aspectRatio = VideoAspectRatio.FitInside)
    {
        bool isFromVideoClips = folder == "VideoClips";

        folder = folder ?? "";
        if (folder != "")
        {
            if (!folder.EndsWith($"{System.IO.Path.DirectorySeparatorChar}"))
            {
                folder = $"{folder}{System.IO.Path.DirectorySeparatorChar}";
            }
        }

        string filePath = null;

#if UNITY_STANDALONE

        //We only check the steamworks manager for file paths if they are videoclips
        if (isFromVideoClips)
        {
            filePath = SteamWorkshopManager.Instance.GetVideoClipFullPath(moviePath);
        }
#endif

        if (filePath == null)
        {
            filePath = Application.streamingAssetsPath + $"{System.IO.Path.DirectorySeparatorChar}" + folder + moviePath;
        }

        IVideoPlayerWrapper videoPlayer = new UnityVideoPlayerWrapper(gameObject, filePath, width, height, aspectRatio);

        if (loops != null)
        {
            videoPlayer.SetLooping((bool)loops);
        }

        if (LocalPlayWebPauseGame.Instance != null)
        {
            LocalPlayWebPauseGame.Instance.AddVideoPlayer(videoPlayer);
        }

        System.GC.Collect();

        return videoPlayer;
    }
}
