using TSGUI;
using UnityEngine;

/// <summary>
/// A target that particles fly to (UIParticleMoveToPlayer); the first arriving particle plays the
/// target's hit effect.
/// </summary>
public class ParticleToTarget : MonoBehaviour
{
    [SerializeField] private TSEffectsGroup reachedEffect;

    public void OnParticleReachedTarget()
    {
        if (reachedEffect != null)
        {
            reachedEffect.Play(true);
        }
    }
}
