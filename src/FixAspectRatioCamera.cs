/*
 * Fits each camera's viewport to 16:9 by shrinking its rect, which leaves bars at the top and
 * bottom or at the sides. A static flag shared by every instance turns this off, and
 * UpdateCanvasScaling sets the flag and reapplies it to every camera in the scene.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class FixAspectRatioCamera : MonoBehaviour
{
    private const float TARGET_ASPECT = 16f / 9f;

    private static bool _canvasScaling = true;

    private void Start()
    {
        ResetAspectRatio();
    }

    public static void UpdateCanvasScaling(bool value)
    {
        _canvasScaling = value;
        foreach (FixAspectRatioCamera camera in FindObjectsOfType<FixAspectRatioCamera>())
        {
            camera.ResetAspectRatio();
        }
    }

    public void ResetAspectRatio()
    {
        Camera camera = GetComponent<Camera>();
        // This is the screen's aspect divided by 16:9. For 1920x1200 it is 1.6 / 1.778 = 0.9,
        // giving a viewport 0.9 high starting at 0.05 with bars above and below. For 2560x1080 it
        // is about 1.333, giving a width of 0.75 starting at 0.125 with bars at the sides.
        float scaleHeight = (float)Screen.width / Screen.height / TARGET_ASPECT;
        // Approximately lets a true 16:9 screen with a little float error still get the full rect.
        if (!_canvasScaling || Mathf.Approximately(scaleHeight, 1f))
        {
            camera.rect = new Rect(0f, 0f, 1f, 1f);
        }
        else if (scaleHeight < 1f)
        {
            camera.rect = new Rect(0f, (1f - scaleHeight) / 2f, 1f, scaleHeight);
        }
        else
        {
            float scaleWidth = 1f / scaleHeight;
            camera.rect = new Rect((1f - scaleWidth) / 2f, 0f, scaleWidth, 1f);
        }
    }
}
