/*
 * Base for singleton music players that loop one serialized clip through an AudioSource they add
 * in Awake. Play restarts the clip at the set volume unless it is already playing without a fade;
 * Stop either halts at once or starts a single fade-out coroutine. _fade tracks that coroutine so
 * that Play and an immediate Stop can cancel it.
 */
using System.Collections;
using UnityEngine;

public abstract class MusicPlayer<T> : Singleton<T> where T : MonoBehaviour
{
    [SerializeField] private AudioClip _clip;
    [SerializeField] private float _volume = 1f;

    private AudioSource _source;
    private Coroutine _fade;

    private void Awake()
    {
        _source = gameObject.AddComponent<AudioSource>();
        _source.playOnAwake = false;
        _source.loop = true;
    }

    public void Play()
    {
        if (_source.isPlaying && _fade == null)
        {
            return;
        }

        StopFade();
        _source.clip = _clip;
        _source.volume = _volume;
        _source.Play();
        Debug.Log("[music] " + _clip.name);
    }

    public void Stop(float fadeTime = 0f)
    {
        if (fadeTime > 0f)
        {
            if (_source.isPlaying && _fade == null)
            {
                _fade = StartCoroutine(FadeOutRoutine(fadeTime));
            }
            return;
        }

        StopFade();
        _source.Stop();
    }

    private void StopFade()
    {
        if (_fade != null)
        {
            StopCoroutine(_fade);
            _fade = null;
        }
    }

    private IEnumerator FadeOutRoutine(float time)
    {
        float startVolume = _source.volume;
        float elapsed = 0f;
        while (elapsed < time)
        {
            // Unscaled time keeps the fade running while time is paused or scaled.
            elapsed += Time.unscaledDeltaTime;
            _source.volume = Mathf.Lerp(startVolume, 0f, elapsed / time);
            yield return null;
        }

        _source.Stop();
        _fade = null;
    }
}
