/*
 * Title-screen music player; its only addition is a fade-out over a serialized time, one second by
 * default.
 */
using UnityEngine;

public class TitleScreenMusic : MusicPlayer<TitleScreenMusic>
{
    [SerializeField] private float _fadeOutTime = 1f;

    public void FadeOutMusic()
    {
        Stop(_fadeOutTime);
    }
}
