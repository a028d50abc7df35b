/*
 * Singleton component that shows and hides one overlay object over the theater video.
 */
using UnityEngine;

public class TheaterVideoOverlay : Singleton<TheaterVideoOverlay>
{
    [SerializeField] private GameObject _overlay;

    public void Show()
    {
        _overlay.SetActive(true);
    }

    public void Hide()
    {
        _overlay.SetActive(false);
    }
}
