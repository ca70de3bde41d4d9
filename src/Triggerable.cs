using UnityEngine;

/// <summary>
/// Something that a trigger starts and stops, such as a sound or a particle system.
/// </summary>
public abstract class Triggerable : MonoBehaviour
{
    public abstract void OnStart();

    public abstract void OnStop();
}
