using UnityEngine;

/// <summary>
/// Determines bounciness of the ride and generates vibration on top of the position of the rider.
/// </summary>
public class RideBounce : MonoBehaviour
{
    /// <summary>
    /// Speed of the ride which determines amplitude of the generated vibration.
    /// </summary>
    public float speed;

    private bool disable;
    
    /// <summary>
    /// Last computed angle of the bounce (in degrees).
    /// </summary>
    private float angle;

    /// <summary>
    /// Last computed shaking speed.
    /// </summary>
    private float velocity;

    /// <summary>
    /// Power of a curve which determines acceleration dependency on speed.
    /// </summary>
    [SerializeField] private float powerCurve = 0.9f;
    /// <summary>
    /// Max amplitude of vibration.
    /// </summary>
    [SerializeField] private float amplitude = 1;
    /// <summary>
    /// Noise speed.
    /// </summary>
    [SerializeField] private float frequency = 1;
    /// <summary>
    /// Up force of the vibration.
    /// </summary>
    [SerializeField] private float upForce = 1;
    /// <summary>
    /// Down force of the vibration.
    /// </summary>
    [SerializeField] private float downForce = -1;
    /// <summary>
    /// Maximum damping in seconds said value decreases with time back to zero.
    /// </summary>
    [SerializeField] private float damping = 0.5f;

    void Start()
    {
        // Halves the serialized value once at start, so the effective down force is half the
        // inspector value.
        downForce *= 0.5f;
    }

    private void FixedUpdate()
    {
        // Core logic of the class - increasing the noise when speed is there and at the same
        // time decreasing it's value to zero when the ride speed is zero.
        if (speed > 0 && !disable)
        {
            // Gradually increased from 0 to 1 factor for displacement based on speed dependency.
            float speedCoefficient = Mathf.Max(1f - Mathf.Pow(powerCurve, speed), 0);
            // Time modifier for the noise.
            float time = Time.time * frequency;
            // Noise displacement based on speed and time.
            float amplitudeNoise = Mathf.PerlinNoise(time * Mathf.Sqrt(3) * 0.5f, time * 0.5f) * amplitude * speedCoefficient;
            
            // Above the noise target the angle is pulled back by a constant force, with no damping
            // on this branch.
            if (angle > amplitudeNoise) // Decreasing displacement.
            {
                velocity += downForce * Time.deltaTime;
            }
            else // Increasing displacement.
            {
                // Below the target, acceleration is proportional to the gap, like a spring pulling
                // toward the noise value.
                velocity += upForce * (amplitudeNoise - angle) * Time.deltaTime;

                // The more damping = the higher inertia of the system = the more subtle the movement perceived.
                // This will help with messing up the image when the noise is in a sync with the movement of the tank.
                float dampingValue = Mathf.Exp(-Time.deltaTime / damping);

                velocity *= dampingValue;
            }

            angle += velocity * Time.deltaTime;
        }
        else // Either the effect is disabled, or the speed is zero.
        {
            float dampingValue = Mathf.Exp(-Time.deltaTime / damping);
            // Decays the angle toward zero; velocity is left untouched and resumes when motion
            // restarts.
            angle *= dampingValue;
        }
        
        // Overwrites the whole local rotation, so any other local rotation on this transform is
        // lost.
        transform.localRotation = Quaternion.Euler(0, 0, angle);
    }
}
