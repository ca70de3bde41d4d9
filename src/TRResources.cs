/*
 * Loads assets by path from the AssetBundleLoader's ResourceDataBundle. A requested Component type
 * is never loaded directly: the GameObject at the path is loaded and its component of that type is
 * returned. The async methods wrap an AssetBundleRequest in a TRResourceRequest, which is
 * completed either at once or from the request's completed callback. LoadAll scans every asset
 * name in the bundle for a path prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class is supposed to be used instead of Resources.Load and its variations; meaning <b>use this whenever you need to load a resource</b>.
/// Assets are loaded from the resource data AssetBundle held by the AssetBundleLoader, using the same method names as the Resources class.
/// 
/// Examples:
/// FieldType myField = TRResources.Load<FieldType>("Path/To/Resource");
/// Object myField = TRResources.Load("Path/To/Resource");
/// Object myField = TRResources.Load("Path/To/Resource", typeof(AudioClip));
/// Object[] objects = TRResources.LoadAll<AudioClip>("Path/To/Resource_folder");
/// Object[] objects = TRResources.LoadAll("Path/To/Resource_folder", typeof(AudioClip));
/// </summary>
public class TRResources : Singleton<TRResources>
{
    public static T Load<T>(string Path) where T : UnityEngine.Object
    {
        // The cast yields null when the asset at Path is not a T.
        return TRResources.Load(Path, typeof(T)) as T;
    }

    public static UnityEngine.Object Load(string Path)
    {
        return TRResources.Load(Path, typeof(UnityEngine.Object));
    }

    public static UnityEngine.Object Load(string Path, System.Type Type)
    {
        // Null or empty paths are refused with an error and a null result instead of being passed
        // to the bundle.
        if (Path == null || Path == string.Empty)
        {
            Debug.LogError("Trying to load \"\", not handling Load request");
            return null;
        }

        // GameObjects and such
        if (Type.IsSubclassOf(typeof(Component)))
        {
            GameObject prefab = (GameObject)Singleton<AssetBundleLoader>.Instance.ResourceDataBundle.LoadAsset(Path, typeof(GameObject));
            if (prefab != null)
                return prefab.GetComponent(Type);
            else
                return null;
        }

        // everything else
        return Singleton<AssetBundleLoader>.Instance.ResourceDataBundle.LoadAsset(Path, Type);
    }

    public static TRResourceRequest LoadAsync<T>(string Path) where T : UnityEngine.Object
    {
        return TRResources.LoadAsync(Path, typeof(T));
    }

    public static TRResourceRequest LoadAsync(string Path)
    {
        return TRResources.LoadAsync(Path, typeof(UnityEngine.Object));
    }
    /// <summary>
    /// Finishes a component request: the loaded asset is taken as the prefab GameObject, and
    /// WrappedRequest is completed with its component of Type, or with null when nothing was
    /// loaded.
    /// </summary>
    static void CompleteAssetBundleComponentRequest(TRResourceRequest WrappedRequest, AssetBundleRequest Req, Type Type)
    {
        GameObject prefab = (GameObject)Req.asset;
        if (prefab != null)
        {
            WrappedRequest.CompleteInternal(prefab.GetComponent(Type));
        }
        else
        {
            WrappedRequest.CompleteInternal(null);
        }
    }
    public static TRResourceRequest LoadAsync(string Path, System.Type Type)
    {
        // The wrapper is returned on every path, so callers never receive null and always hold a
        // request that gets completed.
        TRResourceRequest WrappedRequest = new TRResourceRequest();

        if (Path == null || Path == string.Empty)
        {
            Debug.LogError("Trying to load \"\", not handling LoadAsync request");
            // Completing right away with null means a caller waiting on this request is not left
            // waiting.
            WrappedRequest.CompleteInternal(null);
            return WrappedRequest;
        }

        if (Type.IsSubclassOf(typeof(Component)))
        {
            AssetBundleRequest Req = Singleton<AssetBundleLoader>.Instance.ResourceDataBundle.LoadAssetAsync(Path, typeof(GameObject));
            // A bundle request that is already finished is completed synchronously. Otherwise the
            // wrapper is completed from the completed callback, which captures WrappedRequest, Req
            // and Type.
            if (Req.isDone)
            {
                CompleteAssetBundleComponentRequest(WrappedRequest, Req, Type);
            }
            else
            {
                Req.completed += (op => CompleteAssetBundleComponentRequest(WrappedRequest, Req, Type));
            }
        }
        else
        {
            AssetBundleRequest Req = Singleton<AssetBundleLoader>.Instance.ResourceDataBundle.LoadAssetAsync(Path, Type);
            if (Req.isDone)
            {
                WrappedRequest.CompleteInternal(Req.asset);
            }
            else
            {
                Req.completed += (op => WrappedRequest.CompleteInternal(Req.asset));
            }
        }

        return WrappedRequest;
    }

    public static UnityEngine.Object[] LoadAll(string Path, System.Type Type)
    {
        List<UnityEngine.Object> OutputObjects = new List<UnityEngine.Object>();

        // Lowercasing Path lets the prefix test below match bundle asset names, which
        // AssetBundle.GetAllAssetNames reports in lower case. A null Path throws here.
        Path = Path.ToLower();

        string[] AssetNames = Singleton<AssetBundleLoader>.Instance.ResourceDataBundle.GetAllAssetNames();
        for (int i = 0; i < AssetNames.Length; ++i)
        {
            string Name = AssetNames[i];
            // This is a plain prefix test: "audio/sfx" also matches "audio/sfx_extra/click", and
            // an empty Path matches every asset in the bundle.
            if (!Name.StartsWith(Path))
                continue;

            UnityEngine.Object Asset = null;

            // GameObjects and such
            if (Type.IsSubclassOf(typeof(Component)))
            {
                GameObject prefab = (GameObject)Singleton<AssetBundleLoader>.Instance.ResourceDataBundle.LoadAsset(Name, typeof(GameObject));
                if (prefab != null)
                    Asset = prefab.GetComponent(Type);
            }

            // everything else
            else
            {
                Asset = Singleton<AssetBundleLoader>.Instance.ResourceDataBundle.LoadAsset(Name, Type);
            }

            // Assets that fail to load as Type, or prefabs without the component, are left out, so
            // the result can be shorter than the number of matching names.
            if (Asset != null)
                OutputObjects.Add(Asset);
        }

        return OutputObjects.ToArray();
    }

    public static T[] LoadAll<T>(string Path) where T : UnityEngine.Object
    {
        // Each element was loaded as typeof(T) or taken from GetComponent with it, so Cast<T> only
        // converts the array's element type.
        return TRResources.LoadAll(Path, typeof(T)).Cast<T>().ToArray();
    }
}
