/*
 * Caches scaled-time coroutine wait objects so that repeated waits reuse one instance per duration
 * instead of allocating a new one each time. The end-of-frame and fixed-update waits are single
 * shared instances.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Yielders
{
    /// <summary>
    /// Scaled-time waits are cached; 100 is only the starting capacity, and the cache grows as new
    /// durations are requested. A real-time wait keeps its own end time while it runs, so each
    /// request gets a new one.
    /// </summary>
    private static Dictionary<float, WaitForSeconds> _timeInterval = new Dictionary<float, WaitForSeconds>(100, new FloatComparer());

    private static WaitForEndOfFrame _endOfFrame = new WaitForEndOfFrame();
    private static WaitForFixedUpdate _fixedUpdate = new WaitForFixedUpdate();

    public static WaitForEndOfFrame EndOfFrame
    {
        get { return _endOfFrame; }
    }

    public static WaitForFixedUpdate FixedUpdate
    {
        get { return _fixedUpdate; }
    }

    public static WaitForSeconds Get(float seconds)
    {
        // The first request for a duration creates and stores the wait, and later requests return
        // that same object, so every Get(0.5f) shares one instance.
        if (!_timeInterval.TryGetValue(seconds, out WaitForSeconds wfs))
            _timeInterval.Add(seconds, wfs = new WaitForSeconds(seconds));
        return wfs;
    }

    public static WaitForSecondsRealtime GetRealtime(float seconds)
    {
        return new WaitForSecondsRealtime(seconds);
    }

    private class FloatComparer : IEqualityComparer<float>
    {
        bool IEqualityComparer<float>.Equals(float x, float y)
        {
            // Equality uses Mathf.Approximately rather than an exact comparison.
            return Mathf.Approximately(x, y);
        }

        int IEqualityComparer<float>.GetHashCode(float obj)
        {
            return obj.GetHashCode();
        }
    }
}
