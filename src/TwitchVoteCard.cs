/*
 * Shows one dub as a voting card, with its text, a 'vote N' label, and either a sprite or a muted
 * video thumbnail. SetDub resets the card to the default sprite and size. SetVideoForThumbnail
 * replaces the image with a RawImage fed by a video player hosted on a new audio-source object.
 * DisposeVideoPlayer releases that player and object, and both setup methods call it first so an
 * earlier player never lingers.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Video;

public class TwitchVoteCard : MonoBehaviour
{
    [SerializeField] private TMP_Text _dubText;
    [SerializeField] private TMP_Text _voteLabel;
    [SerializeField] private UnityEngine.UI.Text _plainText;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private Image _image;
    [SerializeField] private RawImage _rawImage;
    [SerializeField] private Sprite _originalSprite;

    private ArabicText _arabicText;
    private IVideoPlayerWrapper _videoPlayer;
    private AudioSource _videoAudioSource;

    private void Awake()
    {
        _plainText.font = ArialFontManager.Instance.GetFont();
    }

    public void SetDub(SubmittedDub dub)
    {
        DisposeVideoPlayer();
        SetText(dub.displayText);
        SetVoteLabel("vote " + dub.twitchVoteId);
        SetSprite(_originalSprite);
        SetSize(new Vector2(492.8f, 245.8502f));
    }

    public void SetText(string text)
    {
        // The ArabicText component is created on the first call, disabled, and reused afterwards.
        if (_arabicText == null)
        {
            _arabicText = _plainText.gameObject.AddComponent<ArabicText>();
            _arabicText.enabled = false;
        }
        Utils.SetUiText(text, _dubText, _plainText, _arabicText);
    }

    public void SetVoteLabel(string label)
    {
        _voteLabel.text = label;
    }

    public void SetPosition(Vector2 pos)
    {
        _rect.anchoredPosition = pos;
    }

    public void SetSize(Vector2 size)
    {
        _rect.sizeDelta = size;
    }

    public void SetSprite(Sprite sprite)
    {
        _image.sprite = sprite;
        _image.enabled = true;
        _rawImage.enabled = false;
    }

    public void SetVideoForThumbnail(string clip)
    {
        DisposeVideoPlayer();
            
        // Both images stay hidden until VideoPrepareComplete enables the RawImage, so nothing
        // shows while the clip prepares.
        _image.enabled = false;
        _rawImage.enabled = false;
        _videoAudioSource = VideoPlayerHolder.Instance.GetNewChildHolder();
        _videoAudioSource.volume = 0.0f;
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(_videoAudioSource.gameObject, clip, "VideoClips", 450, 197,
            loops: false, VideoAspectRatio.FitOutside);
        LocalPlayWebPauseGame.Instance.RemoveVideoPlayer(_videoPlayer);
        _videoPlayer.Prepare(VideoPrepareComplete);
    }

    private void VideoPrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        var clipLength = videoPlayer.GetClipLength();
        // Seeks to 0.2 s before playing so the thumbnail shows a frame just after the start;
        // DelayedPauseHack then receives the player.
        videoPlayer.SetPlaybackTime(0.2f);
        _rawImage.enabled = true;
        videoPlayer.Play(_rawImage);
        VideoPlayerHolder.Instance.DelayedPauseHack(videoPlayer);
    }

    public void DisposeVideoPlayer()
    {
        // Each release step swallows its own exception, so a failure disposing the player still
        // lets the holder object be destroyed, and both fields are cleared either way.
        try
        {
            if (_videoPlayer != null)
            {
                _videoPlayer.Dispose();
            }
        }
        catch (System.Exception)
        {
        }

        try
        {
            if (_videoAudioSource != null)
            {
                Destroy(_videoAudioSource.gameObject);
            }
        }
        catch (System.Exception)
        {
        }

        _videoPlayer = null;
        _videoAudioSource = null;
    }
}
