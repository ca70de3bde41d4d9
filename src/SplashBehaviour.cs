using System.Collections;
using UnityEngine;

/// <summary>
/// Class that handles custom splash behaviour
/// </summary>
public class SplashBehaviour : MonoBehaviour
{
    /// <summary>
    /// Count of active splash effects
    /// </summary>
    public static int count;

    /// <summary>
    /// The lighter, faster particle system
    /// </summary>
    public ParticleSystem SurfaceSplash;
    /// <summary>
    /// The slower, heavier particle system
    /// </summary>
    public ParticleSystem DeepSplash;
    /// <summary>
    /// Splash strength 
    /// </summary>
    [HideInInspector]
    public float Magnitude;
    /// <summary>
    /// Whether the timing of the heavy splash is enabled
    /// </summary>
    [HideInInspector]
    public bool Deep;

    // Instance variables to avoid new allocations every update
    private ParticleSystem.EmitParams SurfaceSplashParams = new ParticleSystem.EmitParams();
    private ParticleSystem.EmitParams DeepSplashParams = new ParticleSystem.EmitParams();

    /// <summary>
    /// Sigmoid of the magnitude, clamped between 0 and 1 
    /// </summary>
    private float power;

    /// <summary>
    /// Pre-initialize ParticleSystem.EmitParams
    /// </summary>
    void Awake()
    {
        SurfaceSplashParams = new ParticleSystem.EmitParams();
        DeepSplashParams = new ParticleSystem.EmitParams();
    }

    /// <summary>
    /// Increment the count of active splashes
    /// </summary>
    void OnEnable()
    {
        // count tracks enabled splashes, not created ones; OnDisable balances it, including on
        // Destroy.
        count++;
    }

    /// <summary>
    /// Decrement the count of active splashes
    /// </summary>
    void OnDisable()
    {
        count--;
    }

    /// <summary>
    /// Called after splash has been initialised 
    /// </summary>
    void Start()
    {
        StartCoroutine(PerformSplash());
    }

    /// <summary>
    /// Splash sequence
    /// </summary>
    IEnumerator PerformSplash()
    {
        // Get splash strength
        power = 1.0f - Mathf.Exp(-Magnitude * 0.25f);

        Vector3 velocity = Vector3.up * power;
        // Example: Magnitude 4 gives power 1 - e^-1, about 0.63, and 31 particles; power is always
        // below 1, so at most 49.
        int particleCount = (int)(50 * power);

        // Emit light splash
        for (int i = 0; i < particleCount; i++) {
            SurfaceSplashParams.startLifetime = power * Random.Range(1.0f, 1.5f);
            SurfaceSplashParams.startSize = power * Random.Range(1.0f, 1.5f);
            SurfaceSplashParams.velocity = velocity * Random.Range(3.0f, 7.0f);
            SurfaceSplash.Emit(SurfaceSplashParams, 1);
        }

        if (Deep)
        {
            // Wait before heavy splash
            yield return CoroutineUtil.WaitForSeconds(power * 0.5f);

            // Emit heavy splash
            for (int i = 0; i < particleCount; i++) {
                DeepSplashParams.velocity = velocity * Random.Range(2.0f, 10.0f);
                DeepSplash.Emit(DeepSplashParams, 1);
            }
        }

        yield return CoroutineUtil.WaitForSeconds(3);

        // Destroys itself after the fixed 3 s wait, regardless of particle lifetimes.
        Destroy(gameObject);
    }
}
