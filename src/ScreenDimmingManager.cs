/*
 * Keeps the device screen awake while the game asks for it, but only as long as the user stays
 * active. PreventSleep and ReportUserActivity set NeverSleep and restart the idle clock. Update
 * returns the system sleep setting after 600 idle seconds. The next reported activity blocks sleep
 * again, and AllowSleep ends the whole mode.
 */
using UnityEngine;

public class ScreenDimmingManager : MonoBehaviour
{
    private const float IDLE_TIME_BEFORE_SLEEP = 600f;

    private static ScreenDimmingManager _instance;

    public static ScreenDimmingManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Creates a host object on first use and keeps it across scene loads, so the
                // Update check keeps running.
                _instance = new GameObject("ScreenDimmingManager").AddComponent<ScreenDimmingManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    private bool _preventSleep;
    private float _lastActivityTime;

    private void Update()
    {
        // Uses real time since startup, so a paused or scaled game clock does not hold back the
        // idle timeout.
        if (_preventSleep && Time.realtimeSinceStartup - _lastActivityTime > IDLE_TIME_BEFORE_SLEEP)
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public void PreventSleep()
    {
        _preventSleep = true;
        ReportUserActivity();
    }

    public void AllowSleep()
    {
        _preventSleep = false;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    public void ReportUserActivity()
    {
        _lastActivityTime = Time.realtimeSinceStartup;
        if (_preventSleep)
        {
            // Does nothing while sleep is allowed, so reported activity alone never blocks sleep.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }
}
