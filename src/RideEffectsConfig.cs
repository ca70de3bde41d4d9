/*
 * Config asset holding the ride particle and trail effect prefabs. It is loaded from the resource
 * path returned by GetPath, and Init does nothing.
 */
using UnityEngine;

[CreateAssetMenu (fileName = "RideEffectsConfig", menuName = "Thrill Rush/RideEffectsConfig")]
public class RideEffectsConfig : T6ScriptableObject<RideEffectsConfig>
{
    
    public ParticleSystem TrackImpactEffect, WheelEffect;
    public TrailRenderer TurboTrailSystem;
    public ParticleSystem TurboSparkleSystem;

    protected override string GetPath()
    {
        return "Config/RideEffectsConfig";
    }

    protected override void Init()
    {
        
    }
}
