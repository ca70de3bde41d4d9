using UnityEngine;

/// <summary>
/// @brief Component that simulates movement of the pixie a hair like it would behave.
/// </summary>
public class WavingHair : T6MonoBehaviour 
{
    [System.Serializable]
    public struct HairBone 
    {
        public float Influence;
        public float Speed;
        public Transform Transform;
    }

    // Member variables set in the editor
    public HairBone[] Bones = new HairBone[2];
    [Range(-0.5f, 1f)] public float Amount = 1f;
    public MinMaxRange RotationRange = new MinMaxRange(0, 80);
    public MinMaxRange SpeedRange = new MinMaxRange(0, 1);
    public MinMaxRange AmountRange = new MinMaxRange(-0.1f, 1);

    // Member variables for configuring simulation
    [Header("Velocity Controlled Movement")]
    public float VelocitySmoothing = 1;                         ///< How slow the smoothing reacts to velocity changes
    public float VelocityScale = 0.1f;                           ///< How much force should affect hairs

    private float Phase = 0f;                                   ///< Phase in the hair sinewave
    private float SmoothedVelocity = 0f;                        ///< Current smoothed velocity
    private Vector3 LastPosition = Vector3.zero;                ///< Last position of the character


    void Start()
    {
        LastPosition = transform.position;
    }

    /// update
    void LateUpdate()
    {
        // Movement of the character since the last frame.
        Vector3 diff = transform.position - LastPosition;
        // Only forward motion along the local z axis drives the hair.
        float velocity = transform.worldToLocalMatrix.MultiplyVector(diff).z;
        LastPosition = transform.position;

        // Max waving amount.
        Amount = Mathf.Clamp(SmoothedVelocity * VelocityScale, AmountRange.Min, AmountRange.Max);
        // Capped at 1 so a long frame cannot overshoot; at 60 fps with smoothing 6 the factor is
        // 0.1.
        float velocitySmoothing = VelocitySmoothing * Mathf.Min(1, Time.deltaTime);
        SmoothedVelocity += velocity * velocitySmoothing;
        SmoothedVelocity *= 1 - velocitySmoothing;

        // Hair speed.
        Phase += Time.deltaTime * SpeedRange.Get(Amount);

        // Bones displacement.
        MinMaxRange rotation = new MinMaxRange(RotationRange.Min, RotationRange.Min + (RotationRange.Max - RotationRange.Min) * Amount);
        for (int i = 0; i < Bones.Length; i++)
        {
            float speed = Phase * Bones[i].Speed;
            // Maps sine into 0..1 so the result selects a point inside the rotation range.
            speed = ((Mathf.Sin(speed * Mathf.PI * 2) * 0.5f) + 0.5f);       // scale and offset the sinewave to be between 0 and 1
            float angle = rotation.Get(speed) * Bones[i].Influence;
            // Multiplies onto the current rotation, so the angle accumulates every frame rather
            // than being set.
            Bones[i].Transform.localRotation = Bones[i].Transform.localRotation * Quaternion.Euler(0, 0, angle);
        }
    }
    
    /// <summary>
    /// Editor Reset fills defaults; missing joints leave those transforms unset.
    /// </summary>
    void Reset()
    {
        // Initializes the effect to be usable out of the box.
        GameObject joint1 = gameObject.FindChildWithName("joint1");
        GameObject joint2 = gameObject.FindChildWithName("joint2");
        if (joint1 != null)
        {
            Bones[0].Transform = joint1.transform;
        }
        Bones[0].Influence = 0.8f;
        Bones[0].Speed = 1;
        if (joint2 != null)
        {
            Bones[1].Transform = joint2.transform;
        }
        Bones[1].Influence = 1;
        Bones[1].Speed = 1.5f;
        
        // Negative max makes the hair bend the other way.
        RotationRange = new MinMaxRange(0, -50);
        SpeedRange = new MinMaxRange(0, 2);

        VelocitySmoothing = 6;
        VelocityScale = 10;
    }
}
