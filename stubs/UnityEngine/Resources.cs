// Stand-in for the engine's Resources (UnityEngine): assets shipped in <dataFolder>/Resources/, by path without extension.
using System;
using System.IO;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static string Folder => Path.Combine(EngineLoop.DataFolder, "Resources");

        public static T Load<T>(string path) where T : Object => (T)AssetFiles.Load(Folder, path, typeof(T));

        /// <summary>Files are read at once, so the request is already done.</summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest { asset = AssetFiles.Load(Folder, path, type) };
            request.Finish();
            return request;
        }

        /// <summary>The asset is dropped from the loaded set; a later load reads it afresh.</summary>
        public static void UnloadAsset(Object assetToUnload) => AssetFiles.Forget(assetToUnload);

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }
}
