/*
 * Loads assets by path through a subclass's LoadInternal and caches each path's entry. A second
 * request for the same path either gets the finished resource at once or has its callback chained
 * onto the pending entry's Event. When the load completes, one call to Event runs every waiting
 * callback.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class T6LoadingResource<T>
{
    public T Resource;
    public UnityAction<T> Event;
}

public abstract class T6ResourceFactory<T> where T : UnityEngine.Object
{
    protected abstract void LoadInternal(string Path,
        UnityAction<T> Callback);

    protected Dictionary<string, T6LoadingResource<T>> Cache
        = new Dictionary<string, T6LoadingResource<T>>();

    public void Load(string Path, UnityAction<T> Callback)
    {
        if(Cache.ContainsKey(Path))
        {
            T6LoadingResource<T> LoadingResource
                = Cache[Path];
            // A non-null Resource means the load has finished, so the callback runs at once
            // instead of waiting.
            if(LoadingResource.Resource != null)
            {
                Callback(LoadingResource.Resource);
                Debug.Log("Already had the resource, calling callback");
                return;
            }
            Cache[Path].Event += Callback;
            Debug.Log("We were already loading this resource, adding callback");
            return;
        }
        Debug.Log("We weren't doing anything with this resource, starting to load.");
        T6LoadingResource<T> Resource = new T6LoadingResource<T>();
        Resource.Event += Callback;
        // The entry is cached before LoadInternal starts, so requests made while the load is
        // pending join this entry.
        Cache.Add(Path, Resource);
        LoadInternal(Path, delegate (T Data) {
            Resource.Resource = Data;
            // A failed load is forgotten, so a later call loads it again.
            if (Data == null) Cache.Remove(Path);
            // Waiting callbacks still receive the null result even though the entry has been
            // dropped.
            Resource.Event(Data);
        });
    }
}
