// Stand-in for the Unity engine: additions for the menus and managers (Camera.rect, Screen.sleepTimeout, SleepTimeout).
namespace UnityEngine
{
    public partial class Camera
    {
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public partial class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
