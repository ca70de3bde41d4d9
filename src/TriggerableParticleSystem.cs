/*
 * Starts the assigned particle system, children included, when triggered, and stops it, children
 * included, on stop.
 */
using UnityEngine;

public class TriggerableParticleSystem : Triggerable
{
    public ParticleSystem ParticleSystem;

    public override void OnStart()
    {
        ParticleSystem.Play(true);
    }

    public override void OnStop()
    {
        ParticleSystem.Stop(true);
    }
}
