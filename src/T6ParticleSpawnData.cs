/*
 * Pairs a socket behaviour with a prefab. SpawnSafe spawns through the socket's AddGameObject only
 * when both references are set and otherwise returns null.
 */
using UnityEngine;

[System.Serializable]
public struct T6ParticleSpawnData
{
    public T6MonoBehaviour Socket;
    public GameObject ParticleClass;

    public GameObject Spawn()
    {
        return Socket.AddGameObject(ParticleClass, true, false);
    }

    public GameObject SpawnSafe()
    {
        if (IsValid())
        {
            return Spawn();
        }
        return null;
    }

    public bool IsValid()
    {
        return Socket && ParticleClass;
    }
}
