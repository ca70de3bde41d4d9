using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Component base with child spawning helpers and events raised when the object is destroyed or a
/// collider enters its trigger.
/// </summary>
public class T6MonoBehaviour : MonoBehaviour
{
    public event UnityAction OnDestroyEvent;
    public event UnityAction<Collider> OnTriggerEnterEvent;

    /// <summary>
    /// Spawns a copy of Prefab as a child of this object. ResetTransform puts it at the local
    /// origin with no rotation; WorldPositionStays keeps its world placement when parenting.
    /// </summary>
    public GameObject AddGameObject(GameObject Prefab, bool ResetTransform = true, bool WorldPositionStays = false)
    {
        GameObject spawned = Instantiate(Prefab);
        spawned.transform.SetParent(transform, WorldPositionStays);
        if (ResetTransform)
        {
            spawned.transform.localPosition = Vector3.zero;
            spawned.transform.localRotation = Quaternion.identity;
        }
        return spawned;
    }

    /// <summary>
    /// Spawns a copy of the component's object as a child and returns the copy's component.
    /// </summary>
    public T AddChild<T>(T Prefab, bool ResetTransform = true) where T : Component
    {
        return AddGameObject(Prefab.gameObject, ResetTransform, false).GetComponent<T>();
    }

    public void ClearChildren()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (OnTriggerEnterEvent != null)
        {
            OnTriggerEnterEvent(other);
        }
    }

    protected virtual void OnDestroy()
    {
        if (OnDestroyEvent != null)
        {
            OnDestroyEvent();
        }
    }
}
