/*
 * Destroys its GameObject on the first frame in which no particle system gathered from its
 * hierarchy at Awake is still alive; systems that have been destroyed count as not alive.
 */
using UnityEngine;

public class T6ParticleAutoDestroy : T6MonoBehaviour
{
    private ParticleSystem[] Particles;

    public void Awake()
    {
        Particles = GetComponentsInChildren<ParticleSystem>();
    }

    public void Update()
    {
        foreach(ParticleSystem Particle in Particles)
        {
            if(Particle && Particle.IsAlive())
            {
                return;
            }
        }
        Destroy(gameObject);
    }
}
