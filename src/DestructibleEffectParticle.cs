/*
 * Activate spawns through Data.SpawnSafe, and ResetEffect does nothing, so nothing spawned is
 * undone here.
 */
using UnityEngine;

public class DestructibleEffectParticle : DestructibleEffect
{
    public T6SpawnData Data;

    public override void Activate()
    {
        Data.SpawnSafe();
    }

    public override void ResetEffect() { }
}
