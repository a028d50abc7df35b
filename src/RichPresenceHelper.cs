/*
 * Logs the active scene's name under a presence tag when asked to update.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class RichPresenceHelper
{
    public static void UpdatePresence()
    {
        Debug.Log("[presence] " + SceneManager.GetActiveScene().name);
    }
}
