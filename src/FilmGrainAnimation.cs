/*
 * Keeps one persistent film-grain overlay. PrepareVideoPlayer creates a video player and plays it
 * into the raw image once preparation completes. Show and Hide toggle the canvas, and Hide also
 * disposes the player, so the next prepare builds a fresh one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class FilmGrainAnimation : MonoBehaviour
{
    [SerializeField]
    private RawImage _videoPlaybackTarget;

    public static FilmGrainAnimation Instance;

    public void PrepareVideoPlayer()
    {
        // An existing player is reused, so calling again does nothing.
        if(_videoPlayer != null)
        {
            return;
        }

        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject, "film-grain.mp4", "UiVideo", 1920, 1080, true, VideoAspectRatio.FitOutside);
        _videoPlayer.Prepare(PrepareComplete);
    }

    private void DisposeVideoPlayer()
    {
        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
            _videoPlayer = null;
        }
    }

    private Canvas _canvas;
    private IVideoPlayerWrapper _videoPlayer;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Detached to the root, because DontDestroyOnLoad only applies to root objects.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);

        _canvas = GetComponentInChildren<Canvas>(true);

        Hide();
    }

    private void PrepareComplete(IVideoPlayerWrapper vp = null)
    {
        _videoPlayer.Play(_videoPlaybackTarget);
    }

    public void Hide()
    {
        _canvas.gameObject.SetActive(false);
        DisposeVideoPlayer();
    }

    public void Show()
    {
        _canvas.gameObject.SetActive(true);
    }
}
