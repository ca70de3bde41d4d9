using UnityEngine;

/// <summary>
/// A service that lives for the whole run. Instance finds the object already in the scenes, or
/// creates a GameObject holding T on first use and keeps it across scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject singletonObject = new GameObject(typeof(T).Name);
                    instance = singletonObject.AddComponent<T>();
                    DontDestroyOnLoad(singletonObject);
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Creates the instance now instead of on its first use.
    /// </summary>
    public static void Init()
    {
        T created = Instance;
    }

    public virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
