using UnityEngine;

// The theater frame shown over the clips while a round plays.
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
