/*
 * A socket that adds Object through AddGameObject during Awake when SpawnOnAwake is set.
 */
using UnityEngine;

public class T6SpawnSocket : T6Socket
{
    public GameObject Object;

    public bool SpawnOnAwake;

    new public void Awake()
    {
        if(SpawnOnAwake) {
            AddGameObject(Object, true, false);
        }
    }
}
