using UnityEngine;

/// <summary>
/// Destroy the GameObject with this component when the Particle System's time
/// since the system started reaches its duration plus lifetime.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class ParticleDestruction : MonoBehaviour
{
    /// <summary>
    /// Gets the component and destroys the GameObject after a duration.
    /// </summary>
    private void Start()
    {
        ParticleSystem particle = GetComponent<ParticleSystem>();
        // Only the constant of startLifetime is read, so curve or random-between lifetimes use
        // that field rather than their real maximum.
        Destroy(gameObject, particle.main.duration + particle.main.startLifetime.constant);
    }
}
