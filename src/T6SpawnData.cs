/*
 * Spawns a prefab through a socket behaviour. The safe variants return null when either reference
 * is missing, and the others adjust the spawned object by detaching it from its parent or setting
 * its world position.
 */
using UnityEngine;

[System.Serializable]
public struct T6SpawnData
{
    public T6MonoBehaviour Socket;
    public GameObject Class;

    public GameObject Spawn()
    {
        return Socket.AddGameObject(Class, true, false);
    }

    public GameObject SpawnSafe()
    {
        if (IsValid())
        {
            return Spawn();
        }
        return null;
    }

    public GameObject SpawnSafeInWorld()
    {
        GameObject Spawned = SpawnSafe();
        if (Spawned)
        {
            Spawned.transform.parent = null;
        }
        return Spawned;
    }

    public GameObject SpawnAtPosition(Vector3 Pos)
    {
        GameObject Spawned = SpawnSafe();
        if (Spawned)
        {
            // Only the world position changes; the object stays parented under whatever
            // AddGameObject attached it to.
            Spawned.transform.position = Pos;
        }
        return Spawned;
    }

    public void Clear()
    {
        Socket.ClearChildren();
    }

    public bool IsValid()
    {
        return Socket && Class;
    }
}
