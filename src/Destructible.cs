/*
 * An obstacle that a ride can smash if the ride is strong enough. Start reads Strength from the
 * data sheet by Identifier, and the collider starts as a trigger so that a sphere collider
 * entering it can be tested against that strength. A weaker ride turns the collider solid, so it
 * blocks the ride, and OnCollisionEnter may raise the upgrade prompt. An equal or stronger ride
 * scores, disables the collider, launches the object under gravity in OnUpdate, scatters the
 * SimpleMotion children, blends a shape and hides the object after CleanupDelay. ResetComponent
 * restores all of that state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Destructible : ResettableComponent
{
    public enum OrbitAxis
    {
        X,
        Y,
        Z,
    }

    public ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    public string Identifier; // DestructibleStrength.id  

    [HideInInspector]
    public float SlowDown = 0.2f;

    public bool TriggerUIIfNotEnoughStrength = false;

    [Header("Effects")]
    [SerializeField] string destructibleAudioIdentifier;
    public ParticleSystem ParticleEffect;

    [Header("Destructible")]
    public ObscuredInt Strength = 8;
    public float InheritVelocity = 0.0f;
    public float Jump = 0.0f;
    public float Spin = 0.0f;
    public float RandomImpulse = 0.0f;
    public float RandomJump = 0.0f;
    public float RandomSpin = 0.0f;
    public float CleanupDelay = 5.0f;
    public bool ScoringEnabled = true;

    public float BlendshapeDuration = 0.2f; // in seconds
    public SkinnedMeshRenderer BlendedMeshRenderer;
    [Header("Animation")]
    public float Multiplier = 1.0f;
    public float FalloffExponent = 2.0f;
    public float Impulse = 1.0f;

    [SerializeField]
    Collider ownCollider;

    [SerializeField]
    DestructibleEffect[] destructibleEffects;

    [Header("Init Simple Motion")]
    public OrbitAxis Axis = OrbitAxis.Y;
    public Vector2 OrbitRange = Vector2.zero;

    [SerializeField]
    List<SimpleMotion> children = new List<SimpleMotion>();
    List<Vector3> childStartPositions = new List<Vector3>();
    List<Quaternion> childStartRotations = new List<Quaternion>();

    Vector3 startPosition;
    Quaternion startRotation;

    Vector3 velocity = Vector3.zero;

    bool isDestroyed = false;

    private void Awake()
    {
        if (ownCollider == null)
            ownCollider = GetComponent<Collider>();
        ownCollider.isTrigger = true;

        startPosition = transform.localPosition;
        startRotation = transform.localRotation;

        // One random speed about the chosen axis is drawn and shared by all children; Z is the
        // default branch.
        Vector3 angularVelocity;
        switch(Axis)
        {
            case OrbitAxis.X: { angularVelocity = new Vector3(UnityEngine.Random.Range(OrbitRange.x, OrbitRange.y), 0.0f, 0.0f); } break;
            case OrbitAxis.Y: { angularVelocity = new Vector3(0.0f, UnityEngine.Random.Range(OrbitRange.x, OrbitRange.y), 0.0f); } break;
            default: { angularVelocity = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(OrbitRange.x, OrbitRange.y)); } break;
        }

        // Start poses are stored only for non-null children, and ResetComponent uses them to put
        // the children back.
        for (int i = 0; i < children.Count; i++)
        {
            if (children[i] == null)
            {
                Debug.LogWarning("Destructible's motions are not set up correctly! " + name, this);
                continue;
            }

            childStartPositions.Add(children[i].transform.localPosition);
            childStartRotations.Add(children[i].transform.localRotation);
            children[i].AngularVelocity = angularVelocity;
        }

        if (string.IsNullOrEmpty(Identifier))
        {
            Debug.LogError("Destructible '" + name + "' has an empty 'Identifier'!", this);
        }
    }

    protected override void Start()
    {
        base.Start();

        if (DataSheet == null) return;

        // Replaces the inspector Strength with the data sheet value for Identifier; without a data
        // sheet the inspector value stays.
        Strength = DataSheet.Destructables.GetStrengthById(Identifier);
    }

    public override void OnUpdate(float deltaTime)
    {
        if (isDestroyed)
        {
            if (transform == null) return;

            // Free fall: gravity builds up in velocity each tick, starting from the launch
            // velocity set by the hit.
            velocity += Physics.gravity * deltaTime;
            transform.position += velocity * deltaTime;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other == null) return;
        if (other.CompareTag(UphillRushHash.TAG_IGNORE_FORCES)) return;
        // Only sphere colliders count as a hitting ride; other colliders that enter are ignored.
        if (other is SphereCollider == false) return;

        // Plays before the strength check, so a blocked hit still shows particles.
        if (ParticleEffect != null)
            ParticleEffect.Play(true);

        // While observing, ghosts are tested against strength, but nothing is scored.
        if (Singleton<GameController>.Instance.IsObserving)
        {
            GhostPlayer ghost = other.GetComponent<GhostPlayer>();
            if (ghost == null) return;
            if (ghost.RideInstance != null && ghost.RideInstance.Strength < Strength)
            {
                ownCollider.isTrigger = false;
                return;
            }
        }
        else
        {
            PhysicalPlayer player = other.GetComponent<PhysicalPlayer>();
            if (player == null) return;
            if (player.Ride != null && player.Ride.Strength < Strength)
            {
                if (TriggerUIIfNotEnoughStrength)
                {
                    const int TINT_LAYER_NUMBER = 1;
                    if(SingleSceneSingleton<LevelManager>.Instance != null)
                        SingleSceneSingleton<LevelManager>.Instance.StartBetterUIFlow(TINT_LAYER_NUMBER);
                }
                // A solid collider turns later contact into a physical block, handled by
                // OnCollisionEnter.
                ownCollider.isTrigger = false;
                return;
            }

            // All other cases (player strength >= Strength)
            if (SingleSceneSingleton<LevelManager>.Instance != null && ScoringEnabled)
                SingleSceneSingleton<LevelManager>.Instance.OnObstacleDestroyed(Identifier);
        }

        Rigidbody otherRigidbody = other.attachedRigidbody;

        // Stops any further trigger or collision from this object after the hit.
        ownCollider.enabled = false;

        // With InheritVelocity 0.5 and a hitter moving at (0, 0, 10), the launch is (0, Jump, 5)
        // plus random scatter; Jump is added upward even without a rigidbody.
        if (otherRigidbody != null)
            velocity = otherRigidbody.velocity * InheritVelocity + UnityEngine.Random.insideUnitSphere * RandomJump;

        velocity.y += Jump;

        // From here on, OnUpdate applies gravity every tick until a reset.
        isDestroyed = true;

        if (otherRigidbody != null)
            AnimateChildren(other.transform.position, Multiplier * otherRigidbody.velocity);

        if (BlendedMeshRenderer)
            StartCoroutine(BlendshapeOverTime(BlendshapeDuration));

        // Play SFX
        if (!string.IsNullOrEmpty(destructibleAudioIdentifier))
            AudioController.Play(destructibleAudioIdentifier);

        // Hides the object after CleanupDelay seconds unless a reset comes first.
        StartCoroutine(DeactivateDelayed());
    }

    void OnCollisionEnter(Collision collisionData)
    {
        if (ParticleEffect) ParticleEffect.Play(false);

        if (Singleton<GameController>.Instance.IsObserving)
        {
            return;
        }
        else
        {
            // This runs once a weaker ride has made the collider solid; touching it can raise the
            // upgrade prompt.
            PhysicalPlayer player = collisionData.collider.GetComponent<PhysicalPlayer>();
            if(player != null && player.Ride.Strength < Strength && TriggerUIIfNotEnoughStrength)
            {
                const int TINT_LAYER_NUMBER = 1;
                SingleSceneSingleton<LevelManager>.Instance.StartBetterUIFlow(TINT_LAYER_NUMBER);
            }
        }
    }

    IEnumerator DeactivateDelayed()
    {
        yield return CoroutineUtil.WaitForSeconds(CleanupDelay);

        if (isDestroyed)
        {
            gameObject.SetActive(false);
        }
    }

    void AnimateChildren(Vector3 impactPos, Vector3 force)
    {
        for (int i = 0; i < children.Count; i++)
        {
            if (children[i] == null)
            {
                Debug.LogWarning("Destructible's motions are not set up correctly! " + name, this);
                continue;
            }

            SimpleMotion child = children[i];
            Transform childTransform = child.transform;

            child.enabled = true;

            Vector3 childDir = childTransform.position - impactPos;
            float childDist = childDir.magnitude;
            childDir.Normalize();

            // With exponent 2, a child 1 unit away gets 1/1.1 ≈ 0.91 and one 2 units away gets
            // 1/4.1 ≈ 0.24; the 0.1 caps the factor at 10 at the impact point.
            float falloff = 1.0f / (Mathf.Pow(childDist, FalloffExponent) + 0.1f);

            // Starts from the child's current velocity, adds a push away from the impact of
            // Impulse times the hit speed plus random scatter, then scales everything by the
            // falloff.
            Vector3 childVelocity = child.velocity;
            childVelocity += childDir * (Impulse * force.magnitude);
            childVelocity += UnityEngine.Random.insideUnitSphere * RandomImpulse;
            childVelocity *= falloff;

            // The world-space result is converted to the child's local space before it is
            // assigned.
            childVelocity = childTransform.worldToLocalMatrix.MultiplyVector(childVelocity);
            child.velocity = childVelocity;

            // The spin axis is perpendicular to both the outward direction and the force, so
            // children tumble away from the hit.
            Vector3 childAngularVelocity = Vector3.Cross(childDir, force) * Spin;
            childAngularVelocity += UnityEngine.Random.insideUnitSphere * RandomSpin;
            childAngularVelocity *= falloff;

            child.AngularVelocity = childTransform.worldToLocalMatrix.MultiplyVector(childAngularVelocity);
        }

        // Every listed effect is activated once the children are launched.
        foreach (var effect in destructibleEffects)
        {
            effect.Activate();
        }
    }

    IEnumerator BlendshapeOverTime(float duration)
    {
        float startTime = Time.time;
        float blendFactor = 0.0f;

        do
        {
            // A linear ramp clamped at 1, so with duration 0.2, 0.1 seconds in gives 0.5, a weight
            // of 50 on blend shape 0; a duration of zero or less jumps straight to full weight.
            if (duration > 0.0f)
                blendFactor = Mathf.Min((Time.time - startTime) / duration, 1.0f);
            else
                blendFactor = 1.0f;

            BlendedMeshRenderer.SetBlendShapeWeight(0, blendFactor * 100.0f);

            // Yields once per frame and stops after the frame that reaches full weight.
            yield return 0;
        } while (blendFactor < 1.0f);
    }

    public override void ResetComponent()
    {
        // A Piece on the same object takes priority, and its stored data pose is restored instead
        // of the pose captured in Awake.
        Piece ownerPiece = GetComponent<Piece>();
        if (ownerPiece)
        {
            transform.localPosition = ownerPiece.Data.Position;
            transform.localRotation = ownerPiece.Data.Rotation;
        }
        else
        {
            transform.localPosition = startPosition;
            transform.localRotation = startRotation;
        }

        for (int i = 0; i < children.Count; i++)
        {
            if (children[i] == null)
            {
                Debug.LogWarning("Destructible's motions are not set up correctly! " + name, this);
                continue;
            }
            else if(children[i] != null && childStartPositions.Count > i && childStartRotations.Count > i)
            {
                children[i].Reset(childStartPositions[i], childStartRotations[i]);
            }
        }

        foreach (var effect in destructibleEffects)
        {
            // Only effects active in the hierarchy get ResetEffect.
            if (effect.isActiveAndEnabled && effect.gameObject.activeSelf)
            {
                effect.ResetEffect();
            }
        }

        if (ParticleEffect)
            ParticleEffect.Stop(false);

        if (BlendedMeshRenderer != null)
            BlendedMeshRenderer.SetBlendShapeWeight(0, 0.0f);

        velocity = Vector3.zero;

        // Stops the hit's blend and cleanup coroutines, so they cannot change the restored state.
        StopAllCoroutines();

        isDestroyed = false;

        // Re-enable the collisions from hitting the object
        if (ownCollider)
        {
            ownCollider.enabled = true;
            ownCollider.isTrigger = true;
        }

        // Brings back an object hidden by the delayed cleanup.
        gameObject.SetActive(true);
    }
}
