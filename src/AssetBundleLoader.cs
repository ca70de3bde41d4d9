using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using System.IO;

public class AssetBundleLoader : Singleton<AssetBundleLoader>
{
    private Dictionary<string, AssetBundle> LoadedBundles = new Dictionary<string, AssetBundle>();

#if UNITY_IOS
	private static readonly string BundlePlatformIdentifier = "iOS";
#else
    private static readonly string BundlePlatformIdentifier = "Android";
#endif

    public static readonly string AssetBundleDirectoryNameBase = "AssetBundles_";
    public static readonly string AssetBundleDirectoryName = AssetBundleDirectoryNameBase + BundlePlatformIdentifier;
    public static readonly string ResourceDataFolderName = "ResourceData";
    public static readonly string ResourceDataAssetPath = "Assets/" + ResourceDataFolderName;
    public static readonly string ResourceBundleName = "resourcedata";
    public static readonly string[] AllAssetBundleNames = new string[] { "various", ResourceBundleName, "scenes", "menuscenes", "gamescenes", "world1", "world2", "sharedpieces", "worldmap", "shared" };
    public static readonly string[] BundlesToPreload = new string[] { "various", ResourceBundleName, "scenes", "shared" };
    public static readonly string[] GameBundleNames = new string[] { "world1", "sharedpieces", "gamescenes" };
    public static readonly string[] MenuBundleNames = new string[] { "worldmap", "menuscenes" };

    private AssetBundle ResourceDataBundle_;
    public AssetBundle ResourceDataBundle
    {
        get
        {
            if (ResourceDataBundle_ == null)
            {
                LoadResourceBundles();
            }
            return ResourceDataBundle_;
        }
    }

    private void LoadResourceBundles()
    {
        AssetBundle Bundle;
        if (!LoadedBundles.TryGetValue(ResourceBundleName, out Bundle))
        {
            Bundle = AssetBundle.LoadFromFile(Path.Combine(AssetBundlePath, ResourceBundleName));
            if (Bundle != null)
            {
                LoadedBundles.Add(ResourceBundleName, Bundle);
            }
        }
        ResourceDataBundle_ = Bundle;
    }

    public IEnumerator PreloadAllAsync (UnityEngine.Events.UnityAction<bool> CompletedCallback)
    {
        return LoadAsync (CompletedCallback, BundlesToPreload);
    }

    public IEnumerator LoadAsync(UnityEngine.Events.UnityAction <bool> CompletedCallback, params string[] Bundles)
    {
        bool Success = true;
        Debug.Log("Loading asset bundles");
        AssetBundleCreateRequest[] CreateRequest = new AssetBundleCreateRequest[Bundles.Length];
        for (int i = 0; i < CreateRequest.Length; i++)
        {
            string BundleToLoad = Bundles[i];
            if (LoadedBundles.ContainsKey(BundleToLoad))
            {
                continue;
            }

            string FullBundlePath = Path.Combine(AssetBundlePath, BundleToLoad);

            Debug.LogFormat("Loading asset bundle {0} [{1}]", BundleToLoad, FullBundlePath);
            CreateRequest[i] = AssetBundle.LoadFromFileAsync(FullBundlePath);
        }

        for (int i = 0; i < CreateRequest.Length; i++)
        {
            string BundleToLoad = Bundles[i];
            string FullBundlePath = Path.Combine(AssetBundlePath, BundleToLoad);
            AssetBundleCreateRequest Req = CreateRequest[i];
            if (Req == null)
            {
                continue;
            }

            while (!Req.isDone)
            {
                yield return null;
            }

            if (BundleToLoad == ResourceBundleName)
            {
                ResourceDataBundle_ = Req.assetBundle;
            }

            if (Req.assetBundle == null)
            {
                Debug.LogErrorFormat("Failed to load bundle {0} [{1}]", BundleToLoad, FullBundlePath);
                Success = false;
                continue;
            }

            LoadedBundles.Add(BundleToLoad, Req.assetBundle);
        }

        CompletedCallback.Invoke(Success);
    }
        
    public void Unload(params string[] Bundles)
    {
        foreach (string BundleToUnload in Bundles)
        {
            AssetBundle AssetBundleToUnload;
            if (LoadedBundles.TryGetValue (BundleToUnload, out AssetBundleToUnload))
            {
                AssetBundleToUnload.Unload(true);
                LoadedBundles.Remove(BundleToUnload);
            }
        }
    }

    public static string AssetBundlePath
    {
        get
        {
            return Path.Combine(Application.streamingAssetsPath, AssetBundleDirectoryName);
        }
    }

    public static string GetResourcePath(string FullAssetPath)
    {
        string ResourcePath = FullAssetPath;
        if (ResourcePath.StartsWith(ResourceDataAssetPath)) {
            ResourcePath = ResourcePath.Remove(0, ResourceDataAssetPath.Length + 1);
        }

        int LastDot = ResourcePath.LastIndexOf('.');
        if (LastDot >= 0) {
            ResourcePath = ResourcePath.Substring (0, LastDot);
        }

        return ResourcePath;
    }
}
