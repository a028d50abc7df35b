/*
 * Lazily created scene object that owns helper pieces for video playback. It parents the extra
 * audio sources needed when video and audio channels are mixed. It also runs the coroutine that
 * pauses a player only once real frames are showing, so the delayed pause keeps going no matter
 * which object asked for it.
 */
using System.Collections;
using UnityEngine;

public class VideoPlayerHolder : MonoBehaviour
{
    private static VideoPlayerHolder _instance;
    public static VideoPlayerHolder Instance
    {
        get
        {
            // Created on first access. A destroyed holder compares equal to null under Unity's
            // overloaded ==, so the next access builds a fresh one.
            if (_instance == null)
            {
                _instance = new GameObject("VideoPlayerHolder").AddComponent<VideoPlayerHolder>();
            }

            return _instance;
        }
    }
    
    // When mixing and matching Video and Audio channels, we need an audiosource for each channel
    public AudioSource GetNewChildHolder()
    {
        GameObject childGo = new GameObject();
        // Parenting under the holder ties each audio source's lifetime to the holder's.
        childGo.transform.SetParent(transform);
        AudioSource source = childGo.AddComponent<AudioSource>();
        source.playOnAwake = false;
        return source;
    }

    public void DelayedPauseHack(IVideoPlayerWrapper videoPlayer)
    {
        StartCoroutine(DelayedPauseHackRoutine(videoPlayer));
    }
    
    // Unity bug, because a Video Player's internal state isn't ready the moment you call prepare() and has started()
    // the video will start with a blank first frame. This could be a very common scenario, i.e. "start video and pause it"
    // If pause is called before Unity stops showing the blank first frame, then it skips to the first frame instead of
    // pausing on the first frame
    // This fix is to wait until it's begun to show the real frames before we pause.
    // For videos that stop as soon as possible, this doesn't seem to have a negative effect.
    private IEnumerator DelayedPauseHackRoutine(IVideoPlayerWrapper videoPlayer)
    {
        // For example, if the player reports frame 4 here, the pause fires once it reports frame
        // 14 or later; until then the check runs once per rendered frame.
        long startFrame = videoPlayer.GetCurrentFrame();
        while (videoPlayer.GetCurrentFrame() - startFrame < 10)
        {
            yield return null;
        }
            
        videoPlayer.Pause();
    }
}
