/*
 * Measures how long a VideoPlayer takes to prepare, using either a clip-based or a URL-based
 * player. Awake picks the mode and subscribes PrepareComplete. After a delay, the stopwatch starts
 * just before Prepare. PrepareComplete shows the texture, plays, and logs the elapsed
 * milliseconds.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoLoadTimeTest : MonoBehaviour
{
    [SerializeField] private VideoPlayer _clipPlayer;
    [SerializeField] private VideoPlayer _urlPlayer;

    private Stopwatch _timer;
    private RawImage _rawImage;
    private VideoPlayer _videoPlayer;
    private bool _isClipPlayer;
    private IVideoPlayerWrapper _wrapper;

    private void Awake()
    {
        _timer = new Stopwatch();
        _rawImage = GetComponent<RawImage>();
        _rawImage.enabled = false;
        
        // An assigned clip player takes precedence; otherwise the URL player is used.
        _isClipPlayer = _clipPlayer != null;
        _videoPlayer = _isClipPlayer ? _clipPlayer : _urlPlayer;

        if (!_isClipPlayer)
        {
            // The URL joins the streaming-assets path, the platform separator, and a file under
            // VideoClips.
            _videoPlayer.url = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "VideoClips/HorrorExpress_0_06_03-m-1.70-3.8.mp4";
        }
        
        _videoPlayer.prepareCompleted += PrepareComplete;

        StartCoroutine(DelayStart());
    }
    
    private System.Collections.IEnumerator DelayStart()
    {
        yield return Yielders.Get(3);

        _timer.Start();
        _videoPlayer.Prepare();
    }

    private void PrepareComplete(VideoPlayer vp = null)
    {
        string s = _isClipPlayer ? "clip" : "url";
        _rawImage.texture = _videoPlayer.texture;
        _videoPlayer.Play();
        _rawImage.enabled = true;

        // Logged at error level with the mode name, for example "url  prepared in 412".
        UnityEngine.Debug.LogError($"{s}  prepared in {_timer.ElapsedMilliseconds}");
    }

    private void WrapperReady(IVideoPlayerWrapper wrapper = null)
    {
        _wrapper.Play(_rawImage);
        UnityEngine.Debug.LogError($"wrapper  prepared in {_timer.ElapsedMilliseconds}");
    }
}
