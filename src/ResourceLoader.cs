/*
 * Loads Unity resources asynchronously through TRResources and caches them by path, keeping
 * general objects and sprites apart. Each Load or LoadSprite call does one of three things: it
 * answers at once from the cache, attaches its callback to a request already pending for the same
 * path, or starts a new request and queues it. Update polls the pending requests, stores each
 * finished asset in the cache, and only then runs that request's callbacks in the order they were
 * added. Unload and ClearSpriteCache only remove cache entries, and requests already pending carry
 * on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceLoader : Singleton<ResourceLoader>
{
    /// <summary>
    /// This is a struct holding a List reference. A copy read from loadingObjects shares its
    /// callbacks list, so Add on the copy reaches the stored entry, but changing any other field on
    /// a copy would not.
    /// </summary>
    private struct LoadObject
    {
        public List<Action<UnityEngine.Object>> callbacks;
        public string identifier;
        public TRResourceRequest resourceRequest;
    }

    private struct SpriteObject
    {
        public List<Action<UnityEngine.Sprite>> callbacks;
        public string identifier;
        public TRResourceRequest resourceRequest;
    }

    /// <summary>
    /// Keyed by load path. An entry stays until Unload removes it, even if the asset is null.
    /// </summary>
    private Dictionary<string, UnityEngine.Object> loadedResources = new Dictionary<string, UnityEngine.Object>();

    private List<LoadObject> loadingObjects = new List<LoadObject>();

    private Dictionary<string, Sprite> loadedSprites = new Dictionary<string, Sprite>();

    private List<SpriteObject> loadingSprites = new List<SpriteObject>();

    /// <summary>
    /// Only sprites are cleared. Cached objects and requests still in progress are left alone.
    /// </summary>
    public void ClearSpriteCache()
    {
        this.loadedSprites.Clear();
    }

    /// <summary>
    /// If both paths are the same, the Unload removes the cached copy, so Load starts a new request
    /// instead of answering from the cache. This does not happen if a request for that path is
    /// already pending.
    /// </summary>
    public void UnloadAndLoad(string prefabToUnload, string prefabToLoad, Action<UnityEngine.Object> loadedCallback)
    {
        this.Unload(prefabToUnload);
        this.Load(prefabToLoad, loadedCallback);
    }

    public void LoadSprite(string resourceLoadPath, Action<Sprite> loadedCallback)
    {
        // A null callback is allowed here. A cache hit then does nothing, and a queued null is
        // skipped by Update.
        if (this.loadedSprites.ContainsKey(resourceLoadPath))
        {
            if (loadedCallback != null)
                loadedCallback(this.loadedSprites[resourceLoadPath]);
        }
        else
        {
            // A linear search with ordinal string comparison. Two calls for the same path before
            // it finishes share one request, and both callbacks run when Update sees it done.
            for (int i = 0; i < this.loadingSprites.Count; i++)
            {
                SpriteObject current = this.loadingSprites[i];
                if (current.identifier.Equals(resourceLoadPath))
                {
                    current.callbacks.Add(loadedCallback);
                    return;
                }
            }
            TRResourceRequest tRResourceRequest = TRResources.LoadAsync<Sprite>(resourceLoadPath);
            SpriteObject spriteObject = new SpriteObject
            {
                identifier = resourceLoadPath,
                resourceRequest = tRResourceRequest,
                callbacks = new List<Action<Sprite>>()
            };
            // If the request is already done and a callback was given, the sprite goes straight to
            // the caller without being cached or queued. Otherwise the entry is queued, and the
            // next Update caches it.
            if (tRResourceRequest.isDone && loadedCallback != null)
            {
                loadedCallback(tRResourceRequest.asset as Sprite);
            }
            else
            {
                spriteObject.callbacks.Add(loadedCallback);
                this.loadingSprites.Add(spriteObject);
            }
        }
    }

    /// <summary>
    /// Unlike LoadSprite, there is no early-completion check here. The callback is always queued
    /// and runs from Update, even when the request finishes at once.
    /// </summary>
    public void Load(string resourceLoadPath, Action<UnityEngine.Object> loadedCallback)
    {
        if (this.loadedResources.ContainsKey(resourceLoadPath))
        {
            loadedCallback(this.loadedResources[resourceLoadPath]);
        }
        else
        {
            for (int i = 0; i < this.loadingObjects.Count; i++)
            {
                LoadObject current = this.loadingObjects[i];
                if (current.identifier.Equals(resourceLoadPath))
                {
                    current.callbacks.Add(loadedCallback);
                    return;
                }
            }
            TRResourceRequest tRResourceRequest = TRResources.LoadAsync(resourceLoadPath);
            LoadObject loadObject = new LoadObject
            {
                identifier = resourceLoadPath,
                resourceRequest = tRResourceRequest,
                callbacks = new List<Action<UnityEngine.Object>>()
            };
            loadObject.callbacks.Add(loadedCallback);
            this.loadingObjects.Add(loadObject);
        }
    }

    /// <summary>
    /// Only the cache entries under this key are removed. When performGCCollect is true, Unity is
    /// also asked to unload unreferenced assets and a full garbage collection is forced, which is
    /// costly.
    /// </summary>
    public void Unload(string prefabToUnload, bool performGCCollect = false)
    {
        if (this.loadedResources.ContainsKey(prefabToUnload))
        {
            this.loadedResources.Remove(prefabToUnload);
        }
        if (this.loadedSprites.ContainsKey(prefabToUnload))
        {
            this.loadedSprites.Remove(prefabToUnload);
        }
        if (performGCCollect)
        {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }

    private void Update()
    {
        for (int i = 0; i < this.loadingObjects.Count; i++)
        {
            LoadObject loadObject = this.loadingObjects[i];
            // An entry with a null request is skipped and stays in the list.
            if (loadObject.resourceRequest == null)
            {
                continue;
            }
            if (loadObject.resourceRequest.isDone)
            {
                UnityEngine.Object asset = loadObject.resourceRequest.asset;
                // The cache is written before the callbacks run. So a callback that calls Load for
                // the same path is answered at once instead of queuing a new request.
                if (this.loadedResources.ContainsKey(loadObject.identifier))
                {
                    this.loadedResources[loadObject.identifier] = asset;
                }
                else
                {
                    this.loadedResources.Add(loadObject.identifier, asset);
                }
                for (int j = 0; j < loadObject.callbacks.Count; j++)
                {
                    loadObject.callbacks[j](asset);
                }
                // The post-decrement keeps the index on the next entry. For example, removing
                // index 2 of 4 sets i to 1, and the loop's increment moves it to 2, which now
                // holds the old index 3.
                this.loadingObjects.RemoveAt(i--);
            }
        }
        for (int k = 0; k < this.loadingSprites.Count; k++)
        {
            SpriteObject spriteObject = this.loadingSprites[k];
            if (spriteObject.resourceRequest == null)
            {
                continue;
            }
            if (spriteObject.resourceRequest.isDone)
            {
                // The as cast gives null if the asset is not a Sprite. That null is then cached
                // and passed to the callbacks.
                Sprite sprite = spriteObject.resourceRequest.asset as Sprite;
                if (this.loadedSprites.ContainsKey(spriteObject.identifier))
                {
                    this.loadedSprites[spriteObject.identifier] = sprite;
                }
                else
                {
                    this.loadedSprites.Add(spriteObject.identifier, sprite);
                }
                for (int l = 0; l < spriteObject.callbacks.Count; l++)
                {
                    if (spriteObject.callbacks[l] != null)
                        spriteObject.callbacks[l](sprite);
                }
                this.loadingSprites.RemoveAt(k--);
            }
        }
    }
}
