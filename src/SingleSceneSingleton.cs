using UnityEngine;

/// <summary>
/// One object per scene: the object in the scene registers itself in Awake and is forgotten when
/// it is destroyed with its scene. Instance is null while no such object exists.
/// </summary>
public class SingleSceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get { return instance; }
    }

    public static bool Exists
    {
        get { return instance != null; }
    }

    protected virtual void Awake()
    {
        SetInstance(this as T);
    }

    protected void SetInstance(T newInstance)
    {
        if (instance != null && instance != newInstance)
        {
            Debug.LogWarning("A second " + typeof(T).Name + " was registered; it replaces the first.");
        }
        instance = newInstance;
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
