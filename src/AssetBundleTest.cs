/*
 * Logs from Awake, OnEnable and Start to show the order Unity calls them in.
 */
using UnityEngine;

public class AssetBundleTest : MonoBehaviour
{
    private void Awake()
    {
        Debug.Log("AssetBundleTest Awake");
    }

    private void Start()
    {
        Debug.Log("AssetBundleTest start");
    }

    private void OnEnable()
    {
        Debug.Log("AssetBundleTest OnEnable");
    }
}
