/*
 * Small shared helpers: interpolation shaped by an AnimationCurve, alpha changes on UI graphics,
 * an in-place array shuffle, a dictionary lookup with a fallback, and text and comparison helpers
 * for screen resolutions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
    /// <summary>
    /// t is passed through the curve and the curve's value scales the span, with no clamping. For
    /// start 0, end 10 and a curve value of 1.2, the result is 12, past the end.
    /// </summary>
    public static Vector2 Lerp(this AnimationCurve curve, Vector2 start, Vector2 end, float t)
    {
        return start + (end - start) * curve.Evaluate(t);
    }

    public static Vector3 Lerp(this AnimationCurve curve, Vector3 start, Vector3 end, float t)
    {
        return start + (end - start) * curve.Evaluate(t);
    }

    public static float Lerp(this AnimationCurve curve, float start, float end, float t)
    {
        return start + (end - start) * curve.Evaluate(t);
    }

    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        // Color is a struct, so it is copied, changed and assigned back, because the graphic's
        // color cannot be edited in place.
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void SetAlpha(this IEnumerable<Graphic> graphics, float alpha)
    {
        foreach (Graphic graphic in graphics)
        {
            graphic.SetAlpha(alpha);
        }
    }

    /// <summary>
    /// A Fisher–Yates shuffle using UnityEngine.Random. The integer Range excludes its maximum, so
    /// i + 1 lets an element stay where it is. Arrays of zero or one element are left unchanged.
    /// </summary>
    public static void Shuffle<T>(this T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (array[i], array[j]) = (array[j], array[i]);
        }
    }

    /// <summary>
    /// A missing key returns the fallback without adding it to the dictionary.
    /// </summary>
    public static TValue GetOrElse<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue fallback)
    {
        return dict.TryGetValue(key, out TValue value) ? value : fallback;
    }

    public static string GetDisplay(this Resolution resolution)
    {
        return resolution.width + " x " + resolution.height;
    }

    public static bool IsCurrentResolution(this Resolution resolution)
    {
        // Compares against the current Screen size, so it reports the resolution in use at the
        // moment it is called.
        return resolution.width == Screen.width && resolution.height == Screen.height;
    }
}
