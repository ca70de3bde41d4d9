using UnityEngine;

/// <summary>
/// The water and turbo effects of a ride, driven by PhysicalPlayer and the propellor areas: wakes,
/// impact splashes and ripples are emitted at a point, dive bubbles run while submerged, and the
/// wheel and turbo trails are switched on and off.
/// </summary>
public class RideEffectsManager : MonoBehaviour
{
    [SerializeField] private ParticleSystem wakeEffect;
    [SerializeField] private ParticleSystem impactEffect;
    [SerializeField] private ParticleSystem rippleEffect;
    [SerializeField] private ParticleSystem diveBubbles;
    [SerializeField] private ParticleSystem wheelEffect;
    [SerializeField] private GameObject turboTrail;

    /// <summary>
    /// Wake and impact size grow with this factor times the strength, e.g. 0.1 × 20 gives 2.
    /// </summary>
    [SerializeField] private float sizePerStrength = 0.1f;

    private ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();

    public void EmitDiveBubbles()
    {
        if (diveBubbles != null)
            diveBubbles.Play();
    }

    public void StopDiveBubbles()
    {
        if (diveBubbles != null)
            diveBubbles.Stop();
    }

    public void SetTrail(Effects effect, bool enabled)
    {
        switch (effect)
        {
            case Effects.WheelEffect:
                if (wheelEffect == null)
                    break;
                if (enabled)
                    wheelEffect.Play();
                else
                    wheelEffect.Stop();
                break;
        }
    }

    /// <summary>
    /// The turbo trail.
    /// </summary>
    public void SetTrail(bool enabled)
    {
        if (turboTrail != null)
            turboTrail.SetActive(enabled);
    }

    /// <summary>
    /// A wake of the given strength along the surface normal; delay holds the particle back, so
    /// two wakes at once do not overlap exactly.
    /// </summary>
    public void EmitWake(Vector3 position, Vector3 normal, float strength, float delay)
    {
        Emit(wakeEffect, position, normal * strength, strength * sizePerStrength, delay);
    }

    public void EmitImpact(Vector3 position, Quaternion rotation, float strength)
    {
        Emit(impactEffect, position, rotation * Vector3.forward, strength * sizePerStrength, 0f);
    }

    public void EmitRipple(Vector3 position, Quaternion rotation, float strength)
    {
        Emit(rippleEffect, position, rotation * Vector3.forward, strength, 0f);
    }

    private void Emit(ParticleSystem system, Vector3 position, Vector3 velocity, float size, float delay)
    {
        if (system == null)
            return;

        emitParams.position = position - velocity * delay;
        emitParams.velocity = velocity;
        emitParams.startSize = size;
        system.Emit(emitParams, 1);
    }
}
