/*
 * Caches coroutine wait objects so that repeated waits reuse one instance per duration instead of
 * allocating a new one each time. The end-of-frame and fixed-update waits are single shared
 * instances.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Yielders
{
    /// <summary>
    /// Scaled-time and real-time waits are kept in separate caches; 100 is only the starting
    /// capacity, and both grow as new durations are requested.
    /// </summary>
    private static Dictionary<float, WaitForSeconds> _timeInterval = new Dictionary<float, WaitForSeconds>(100, new FloatComparer());
    private static Dictionary<float, WaitForSecondsRealtime> _realTime = new Dictionary<float, WaitForSecondsRealtime>(100, new FloatComparer());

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
        if (!_realTime.TryGetValue(seconds, out WaitForSecondsRealtime wfsr))
            _realTime.Add(seconds, wfsr = new WaitForSecondsRealtime(seconds));
        return wfsr;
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
