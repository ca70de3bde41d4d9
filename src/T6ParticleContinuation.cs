/*
 * Calls Data.SpawnSafe on every frame in which no particle system gathered from its hierarchy at
 * Awake is alive; systems that have been destroyed count as not alive.
 */
using UnityEngine;

public class T6ParticleContinuation : T6MonoBehaviour
{
    public T6SpawnData Data;
    private ParticleSystem[] Particles;

    public void Awake()
    {
        Particles = GetComponentsInChildren<ParticleSystem>();
    }

    public void Update()
    {
        foreach (ParticleSystem Particle in Particles)
        {
            if (Particle && Particle.IsAlive())
            {
                return;
            }
        }
        Data.SpawnSafe();
    }
}
