/*
 * Scene singleton that spawns a copy of a particle emitter prefab under itself at a source
 * position, points it at a target and plays it. One overload passes the target's own
 * reached-target callback; the other takes a transform and an optional callback.
 */
using UnityEngine;

public class UIParticleMoveToPlayer : SingleSceneSingleton<UIParticleMoveToPlayer>
{
    protected override void Awake()
    {
        SetInstance(this);
    }

    public void PlayParticleFromTo(ParticleToTargetEmitter particlePrefab, Transform from, ParticleToTarget toTarget)
    {
        var particle = Instantiate(particlePrefab, from.position, Quaternion.identity, transform);
        particle.SetTarget(toTarget.transform, toTarget.OnParticleReachedTarget);
        particle.Play();
    }

    public void PlayParticleFromTo(ParticleToTargetEmitter particlePrefab, Transform from, Transform to, System.Action onSingleParticleReachedTarget = null)
    {
        var particle = Instantiate(particlePrefab, from.position, Quaternion.identity, transform);
        particle.SetTarget(to, onSingleParticleReachedTarget);
        particle.Play();
    }
}
