// Stand-in for the engine's AssetBundle (UnityEngine): a bundle is a plain folder of assets
// (StreamingAssets/AssetBundles_<platform>/<bundle>/<asset path>.<ext>); a missing folder fails to load (null).
// Assets are named by their path in the bundle without extension, in lower case.
using System;
using System.IO;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        readonly string folder;

        AssetBundle(string folder) { this.folder = folder; }

        /// <summary>The folder is opened at once, so the request is already done.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            if (Directory.Exists(path)) request.assetBundle = new AssetBundle(path) { name = Path.GetFileName(path) };
            request.Finish();
            return request;
        }

        public static AssetBundle LoadFromFile(string path) => LoadFromFileAsync(path).assetBundle;

        public Object LoadAsset(string name, Type type) => destroyed ? null : AssetFiles.Load(folder, name, type);

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest { asset = LoadAsset(name, type) };
            request.Finish();
            return request;
        }

        public string[] GetAllAssetNames() => AssetFiles.Names(folder).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
            AssetFiles.ForgetFolder(folder, unloadAllLoadedObjects);
        }
    }
}
