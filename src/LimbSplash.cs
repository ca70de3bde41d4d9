using UnityEngine;

/// <summary>
/// Splash pixie char's limbs when it's occasionally to hit the tracks.
/// It's not a physical simulation, just a naïve estimation.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class LimbSplash : MonoBehaviour
{
    [SerializeField] private ParticleSystem limbSplashEffect;
    [SerializeField] private Rigidbody hips;

    /// <summary>
    /// Parameters of the particle system to use when emitting a splash particle.
    /// Precalculated to avoid doing it in the Update function.
    /// </summary>
    private ParticleSystem.EmitParams splashParams = new ParticleSystem.EmitParams();

    /// <summary>
    /// Initialize the component by providing it with the Hips rigidbody to follow if it's missing.
    /// </summary>
    private void Awake()
    {
        // Assign components.
        if (hips == null)
        {
            // Falls back to this object's own Rigidbody, which RequireComponent guarantees exists.
            hips = GetComponent<Rigidbody>();
        }
    }

    /// <summary>
    /// Check for contact with the tracks.
    /// </summary>
    private void OnCollisionStay(Collision collisionInfo)
    {
        // Process the contact points.
        for (int i = 0; i < collisionInfo.contacts.Length; ++i)
        {
            // Stop if the collider is not the tracks or if no particle is to be emitted.
            if (collisionInfo.gameObject.layer != UphillRushHash.LAYER_TRACK || Random.value > 0.2f * (1.0f - Mathf.Exp(-hips.velocity.magnitude)))
            {
                // The chance check sits inside the loop, so one failed roll ends processing of all
                // remaining contacts for this collision. Emission chance is 0.2 * (1 - e^-speed):
                // about 0.13 at 1 m/s, approaching 0.2 when fast.
                return;
            }

            // Preprocess the contact point.
            ContactPoint point = collisionInfo.contacts[i];

            // Position of the splash.
            splashParams.position = point.point;

            // The initial speed of the particle -- in the direction of the reflection.
            splashParams.velocity = point.normal * 2;

            // Emits one particle per contact using the reused params; only position and velocity
            // are overridden.
            limbSplashEffect.Emit(splashParams, 1);
        }
    }
}
