/*
 * Loads an asset bundle from the streaming assets folder on Awake and instantiates one prefab from
 * it under a child object. Bundles are cached by lower-cased name, so each file is read and loaded
 * at most once per component.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LoadAssetBundleTest : MonoBehaviour
{
    [SerializeField] private GameObject _child;

    private Dictionary<string, AssetBundle> _loadedBundles = new();

    private void Awake()
    {
        var testBundle = GetAssetBundle("test");
        var testObjectPrefab = testBundle.LoadAsset("AssetBundleObject");
        Instantiate(testObjectPrefab, _child.transform);
    }

    public AssetBundle GetAssetBundle(string bundleName, bool requireCached = false)
    {
        // Lower-casing lets "Test" and "test" share one cache entry and one file name.
        bundleName = bundleName.ToLower();
        if (_loadedBundles.ContainsKey(bundleName))
        {
            return _loadedBundles[bundleName];
        }

        // With requireCached set, only the cache is checked and nothing is read from disk.
        if (requireCached)
        {
            return null;
        }

        var bundle = AssetBundle.LoadFromMemory(LoadBytesFromFile(Application.streamingAssetsPath + "/AssetBundles/" + bundleName));
        if (bundle == null)
        {
            Debug.LogError("Bundle " + bundleName + " was null");
            return null;
        }

        _loadedBundles[bundleName] = bundle;
        return bundle;
    }

    private static byte[] LoadBytesFromFile(string pathName)
    {
        return File.ReadAllBytes(pathName);
    }
}
