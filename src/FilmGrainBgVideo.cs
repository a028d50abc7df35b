/*
 * Keeps a single persistent instance that turns the background camera's rendering on and off.
 * Later copies destroy themselves, and the first one starts with rendering on.
 */
using UnityEngine;

public class FilmGrainBgVideo : Singleton<FilmGrainBgVideo>
{
    [SerializeField]
    private Camera _camera;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        DontDestroyOnLoad(gameObject);

        TurnOn();
    }

    public void TurnOn()
    {
        _camera.enabled = true;
    }

    public void TurnOff()
    {
        _camera.enabled = false;
    }
}
