/*
 * Holds the splash for a set number of seconds, one default of three, then updates the canvas
 * scaling and hands over to the menu. After the hand-off it destroys its own object.
 */
using System.Collections;
using UnityEngine;

public class Splash : MonoBehaviour
{
    [SerializeField] private float _duration = 3f;

    public static Splash Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        StartCoroutine(ShowSplash());
    }

    private IEnumerator ShowSplash()
    {
        yield return new WaitForSeconds(_duration);
        FixAspectRatioCamera.UpdateCanvasScaling(true);
        LocalPlayWebMenu menu = LocalPlayWebMenu.Instance;
        // Starts the coroutine on the menu rather than on this object, so it keeps running after
        // the Destroy below.
        menu.StartCoroutine(menu.ShowMenuAfterSplash());
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Clears the static only when it still points here, so a newer Splash is not unset.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
