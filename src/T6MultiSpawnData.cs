/*
 * A serializable group of T6SpawnData entries that forwards Spawn, SpawnSafe and Clear to each
 * entry in array order.
 */
using UnityEngine;

[System.Serializable]
public class T6MultiSpawnData
{
    public T6SpawnData[] SpawnData;

    public void Spawn()
    {
        foreach (T6SpawnData SD in SpawnData)
        {
            SD.Spawn();
        }
    }

    public void SpawnSafe()
    {
        foreach (T6SpawnData SD in SpawnData)
        {
            SD.SpawnSafe();
        }
    }

    public void Clear()
    {
        foreach (T6SpawnData SD in SpawnData)
        {
            SD.Clear();
        }
    }
}
