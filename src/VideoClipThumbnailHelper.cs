using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VideoClipThumbnailHelper : Singleton<VideoClipThumbnailHelper>
{
    // Thumbnails
    [SerializeField] private Sprite[] _sprites;
    private Dictionary<string, Sprite> _spriteLookup = new Dictionary<string, Sprite>();
    
    private bool _initialized;

    private void Awake()
    {
        Init();
    }

    // During the Load event we just want to wake this up, so we can't use the normal Singleton pattern
    private void Init()
    {
        if (_initialized)
        {
            return;
        }
        
        foreach (var sprite in _sprites)
        {
            _spriteLookup[sprite.name + ".mp4"] = sprite;
        }
        
        _initialized = true;
    }
    
    public Sprite GetSpriteForClip(string clipName)
    {
#if UNITY_STANDALONE

        if (SteamWorkshopManager.Instance.ClipHasThumbnail(clipName))
        {
            string absPath = SteamWorkshopManager.Instance.GetThumbnailFullPath(clipName);
            if (absPath != null)
            {
                return Utils.LoadNewSprite(absPath, 100f, SpriteMeshType.Tight); 
            }
        }
#endif

        return _spriteLookup.GetOrElse(clipName, null);
    }

    public bool HasThumbnail(string clipName)
    {
        Init();

#if UNITY_STANDALONE

        if (SteamWorkshopManager.Instance.ClipHasThumbnail(clipName))
        {
            return true;
        }
#endif

        return _spriteLookup.ContainsKey(clipName);
    }
}
