using UnityEngine;

/// <summary>
/// Base of the config assets: each names the Resources path it is stored at and sets itself up in Init.
/// </summary>
public abstract class T6ScriptableObject<T> : ScriptableObject where T : T6ScriptableObject<T>
{
    protected abstract string GetPath();

    protected abstract void Init();
}
