using ExtensionMethods;
using UnityEngine;

/// <summary>
/// Implements attachment of object to oscillatory movements of the parent tracking object
/// so it dynamically vibrates around the target position.
/// </summary>
[ExecuteInEditMode]
public class SpringDynamics : MonoBehaviour
{
    /// <summary>
    /// Target being tracked. 
    /// </summary>
    [SerializeField] private Transform target;

    /// <summary>
    /// Max distance of allowed shakes(w.r.t. target position).
    /// </summary>
    [SerializeField] private float linearLimit;
    /// <summary>
    /// Spring coefficient responsible for positioning of attached object in one function run.
    /// The bigger the state different from target - the bigger the coefficient will be.
    /// </summary>
    [SerializeField] private float linearSpring;
    /// <summary>
    /// Dampens movements from frame to frame (i. e. lowers linearSpring coefficient).
    /// </summary>
    [SerializeField] private float linearDamping;

    /// <summary>
    /// Max distance of allowed shakes(w.r.t. target position).
    /// </summary>
    [SerializeField] private float angularLimit;
    /// <summary>
    /// Spring coefficient responsible for rotation of attached object in one function run.
    /// The bigger the state different from target - the bigger the coefficient will be.
    /// </summary>
    [SerializeField] private float angularSpring;
    /// <summary>
    /// Dampens movements from frame to frame (i. e. lowers angularSpring coefficient).
    /// </summary>
    [SerializeField] private float angularDamping;

    /// <summary>
    /// Local position of a shaking object w.r.t. it's parent container (e. g. wagon).
    /// </summary>
    [HideInInspector] public Vector3 LocalPosition;
    /// <summary>
    /// Local rotation of a shaking object w.r.t. it's parent container (e. g. wagon).
    /// </summary>
    [HideInInspector] public Quaternion LocalRotation;

    /// <summary>
    /// Current positional velocity of a shaking object.
    /// </summary>
    private Vector3 lVelocity;
    /// <summary>
    /// Current rotation velocity of a shaking object.
    /// </summary>
    private Vector3 aVelocity;

    #region Runtime
    /// <summary>
    /// Updates shaking values on physics update. Ignores all frame information if time delta is 0.
    /// </summary>
    void FixedUpdate()
    {
        // Skips paused frames, where the velocity update would divide by zero.
        if (Time.deltaTime == 0)
        {
            return;
        }

        UpdateLPosition();
        UpdateAPosition();
    }

    private void OnEnable()
    {
    }
    private void OnDisable()
    {
    }

    /// <summary>
    /// Updates positional changes of shaking object.
    /// </summary>
    public void UpdateLPosition()
    {
        // Compute difference between target position and shaking child.
        Vector3 lDiff = transform.position - target.position;

        // Calculation of the normal delta distance of the shaking child.
        Vector3 desired = lDiff + Time.deltaTime * lVelocity;
        // The spring factor e^(-dt*k) shrinks the offset each step; with dt 0.02 and k 10 about
        // 82% remains.
        float spring = Mathf.Exp(-Time.deltaTime * linearSpring);
        desired *= spring;

        // Clamp the maxiumun magnitude of the shake:
        float positionMag = desired.magnitude;
        if (positionMag > linearLimit)
        {
            // Rescales to exactly linearLimit, keeping the offset direction.
            desired *= linearLimit / positionMag;
            positionMag = linearLimit;
        }

        // Update preferred local transform.
        transform.position = target.position + desired;

        // Update calculated velocity:
        float damping = Mathf.Exp(-Time.deltaTime * linearDamping);
        // Velocity is derived from the actual change this step, so the clamp also removes the
        // velocity it cut off.
        lVelocity = (desired - lDiff) * damping / Time.deltaTime;

        // Update component's local data.
        LocalPosition = target.transform.worldToLocalMatrix.MultiplyPoint3x4(transform.position);
    }

    /// <summary>
    /// Updates rotational changes of shaking object.
    /// </summary>
    public void UpdateAPosition()
    {
        // Find the angular momentum in the current transform, relative to the target's transform.
        Vector3 aDiff = (Quaternion.Inverse(target.rotation) * transform.rotation).AngularMomentum();

        // Determine new angular momentum, angular velocity is anti-matter, so we are looking for damping velocity.
        Vector3 desired = aDiff + Time.deltaTime * aVelocity;

        // Compute the spring force necessary.
        float spring = Mathf.Exp(-Time.deltaTime * angularSpring);
        desired *= spring;

        // Clamp the angular momentum.
        float angularMag = desired.magnitude;
        if (angularMag > angularLimit)
        {
            desired *= angularLimit / angularMag;
            angularMag = angularLimit;
        }

        // Update preferred local transform.
        transform.rotation = target.rotation * (desired).Quaternion();

        // Update calculated velocity:
        float damping = Mathf.Exp(-Time.deltaTime * angularDamping);
        aVelocity = (desired - aDiff) * damping / Time.deltaTime;

        LocalRotation = (Quaternion.Inverse(target.rotation) * transform.rotation);
    }
    #endregion
}
