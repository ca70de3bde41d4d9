using UnityEngine;

/// <summary>
/// Controls movement and rotation for pixie particles
/// </summary>
public class SimpleMotion : UpdatableMonoBehaviour
{
    /// <summary>
    /// Target velocity, in parent axes
    /// </summary>
    private Vector3 _cachedVelocity = Vector3.zero;

    /// <summary>
    /// Caches whether the velocity is zero to save recalculating it
    /// </summary>
    private bool _cachedIsVelocityZero = false;

    [SerializeField] private Vector3 Velocity = Vector3.zero;

    /// <summary>
    /// Non-world axes rotation velocity
    /// </summary>
    [SerializeField] private Vector3 angularVelocity;

    /// <summary>
    /// Target velocity as a Vector3.
    /// Value maintained by Velocity property, which returns a Vector3.
    /// </summary>
    public Vector3 velocity
    {
        get
        {
            {
                return _cachedVelocity;
            }
        }
        set
        {
            _cachedVelocity = value;
            // Caches the zero test so OnUpdate skips moving stationary objects.
            _cachedIsVelocityZero = _cachedVelocity == Vector3.zero;
        }
    }

    /// <summary>
    /// Magnitude of AngularVelocity, in degrees
    /// </summary>
    private float angularVelocityMagnitudeDeg;

    /// <summary>
    /// Non-world axes rotation velocity.
    /// </summary>
    public Vector3 AngularVelocity
    {
        set
        {
            angularVelocity = value;
            // Magnitude is in radians per second converted to degrees for Transform.Rotate; the
            // vector itself supplies the axis.
            angularVelocityMagnitudeDeg = angularVelocity.magnitude * Mathf.Rad2Deg;
        }

        get
        {
            return angularVelocity;
        }
    }

    /// <summary>
    /// Cached reference to transform
    /// </summary>
    private Transform _transform;

    /// <summary>
    /// Initialization
    /// </summary>
    private void Awake()
    {
        // Routes the serialized value through the setter so the zero-velocity cache is filled.
        velocity = Velocity;
        _transform = transform;

        // Reassigns through the setter only to fill the degree magnitude cache.
        AngularVelocity = angularVelocity;
    }

    /// <summary>
    /// Updates position and rotation
    /// </summary>
    public override void OnUpdate(float deltaTime)
    {
        if (_transform == null)
        {
            return;
        }

        // Moves in parent space.
        if (!_cachedIsVelocityZero)
        {
            // Adds in parent space, so the parent's scale and rotation affect the world motion.
            _transform.localPosition += _cachedVelocity * deltaTime;
        }

        // Rotates in local space.
        if (angularVelocityMagnitudeDeg != 0)
        {
            _transform.Rotate(AngularVelocity, angularVelocityMagnitudeDeg * deltaTime, Space.Self);
        }
    }

    /// <summary>
    /// Resets to specific position and rotation
    /// </summary>
    public void Reset(Vector3 pos, Quaternion rot)
    {
        if (_transform == null)
        {
            return;
        }

        // Zeroing through the setters also stops both update branches.
        velocity = Vector3.zero;
        AngularVelocity = Vector3.zero;

        _transform.localPosition = pos;
        _transform.localRotation = rot;
    }
}
