// Stand-in for Steamworks.NET's SteamManager script (global namespace): initializes the Steam API once and runs its callbacks every frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;

    private bool _initialized;

    private static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                return new GameObject("SteamManager").AddComponent<SteamManager>();
            }

            return s_instance;
        }
    }

    public static bool Initialized => Instance._initialized;

    private void Awake()
    {
        if (s_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        s_instance = this;
        DontDestroyOnLoad(gameObject);
        // Unlike Steamworks.NET's SteamManager, Awake skips the restart-through-Steam and library
        // checks, and it also starts the game's workshop manager.
        _initialized = SteamAPI.Init();
        if (_initialized)
        {
            SteamWorkshopManager.Instance.Init();
        }
    }

    private void Update()
    {
        if (_initialized)
        {
            SteamAPI.RunCallbacks();
        }
    }

    private void OnDestroy()
    {
        if (s_instance != this)
        {
            return;
        }

        s_instance = null;
        if (_initialized)
        {
            SteamAPI.Shutdown();
        }
    }
}
