// Stand-in for the audio toolkit's SingletonMonoBehaviour<T> (global namespace): the one scene instance of a
// component type, looked up on first use.
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    public static bool DoesInstanceExist()
    {
        return Instance != null;
    }
}
