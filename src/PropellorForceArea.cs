using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

[RequireComponent(typeof(BoxCollider))]
public class PropellorForceArea : MonoBehaviour
{
#region Variables
    private BoxCollider collider;

    // The normalising function approximates the curvature as a parabola in this region extending
    // y_n units below the center and y_n units above the top. Therefore the normalising function
    // is quite irregular in shape for small y_n/y_hull. It is recommended that this script is only
    // used with colliders where y_hull >> y_n
    // The optimal value for the normalising function is some function of
    // y_hull, normally y_hull / 2, however, since the focus point lies directly above the
    // center, using a value that is too large can result in a jarring acceleration in / out of the
    // force field. Therefore some experimentation is necessary for colliders with y_hull < y_n
    [SerializeField]
    private Vector3 Force = new Vector3(0.0f, 12.0f, 0.0f);
    private Vector3 Drag = new Vector3(0.75f, 0.0f, 0.75f);

    /// <summary>
    /// Entries are keyed by collider instance ID and are never removed, so the cache grows with
    /// each distinct sphere collider that enters.
    /// </summary>
    private Dictionary<int, PhysicalPlayer> physicalPlayerDictionairy = new Dictionary<int, PhysicalPlayer>();
#endregion

#region General Functions
    // Called when the script is loaded.
    public void Awake ()
    {
        collider = GetComponent<BoxCollider>();
    }
#endregion
	
#region Callback Functions
    void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag(UphillRushHash.TAG_IGNORE_FORCES))
            return;

        // Only sphere colliders are handled, because the lift below uses the sphere's radius.
        if(!(other is SphereCollider))
            return;

        // Store in physical player cache for faster future access.
        int instanceID = other.GetInstanceID();
        PhysicalPlayer physicalPlayer = null;
        if (!physicalPlayerDictionairy.TryGetValue(instanceID, out physicalPlayer))
        {
            physicalPlayer = other.GetComponent<PhysicalPlayer>();

            if(physicalPlayer == null)
                return;

            physicalPlayerDictionairy.Add(instanceID, physicalPlayer);
        }

        if(physicalPlayer)
        {
            Vector3 normal = transform.localToWorldMatrix.Normal();
            Vector3 point = collider.ClosestPointOnBounds(other.transform.localToWorldMatrix.MultiplyPoint3x4(other.Center())) + normal * 0.05f;

            Quaternion rotation = transform.rotation * Quaternion.Euler(-90.0f, 0.0f, 0.0f);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if(other.CompareTag(UphillRushHash.TAG_IGNORE_FORCES))
            return;

        if(!(other is SphereCollider))
            return;

        // Store in physical player cache for faster future access.
        int instanceID = other.GetInstanceID();
        PhysicalPlayer physicalPlayer = null;
        if (!physicalPlayerDictionairy.TryGetValue(instanceID, out physicalPlayer))
        {
            physicalPlayer = other.GetComponent<PhysicalPlayer>();

            if(physicalPlayer == null)
                return;

            physicalPlayerDictionairy.Add(instanceID, physicalPlayer);
        }

        if(physicalPlayer)
        {
            Vector3 normal = transform.localToWorldMatrix.Normal();
            Vector3 point = collider.ClosestPointOnBounds(other.transform.localToWorldMatrix.MultiplyPoint3x4(other.Center())) + normal * 0.05f;

            Quaternion rotation = transform.rotation * Quaternion.Euler(-90.0f, 0.0f, 0.0f);

            // A ripple is emitted at the exit point, offset 0.05 units along the area's normal so
            // it sits just outside the surface.
            physicalPlayer.Ride.EffectsManager.EmitRipple(point, rotation, 1.0f);
        }
}

    void OnTriggerStay(Collider other)
    {
        if(other == null || transform == null)
            return;

        if(other.CompareTag(UphillRushHash.TAG_IGNORE_FORCES))
            return;

        if(!(other is SphereCollider))
            return;

        // Store in physical player cache for faster future access.
        int instanceID = other.GetInstanceID();
        PhysicalPlayer physicalPlayer = null;
        if (!physicalPlayerDictionairy.TryGetValue(instanceID, out physicalPlayer))
        {
            physicalPlayer = other.GetComponent<PhysicalPlayer>();

            if(physicalPlayer == null)
                return;

            physicalPlayerDictionairy.Add(instanceID, physicalPlayer);
        }

        if(physicalPlayer == null)
            return;

        // Check that the scale is one to avoid working with scaled bounds.
        if (transform.localScale != Vector3.one)
        {
            Debug.LogWarning("Scale of collider's transform is not 1. Incorrect results expected.");
        }

        // Find the vertical coordinate of the place in our system where
        // the normalising function becomes one.
        float yn = collider.center.y + collider.size.y * 0.5f;

        // Find the vertical coordinate of the contacted object in
        // our coordinate system.
        float y = collider.transform.worldToLocalMatrix.MultiplyPoint3x4(other.transform.position).y - yn;

        // Find the radius of the contacted object
        float radius = other.Radius();

        // Find the value of the normalising function.
        float normalising;
        // The factor is 1 when the sphere's center is a full radius or more below the top, 0.5
        // when it is level with the top, and 0 a full radius above it; between these it changes
        // smoothly along a cubic.
        if (y > -radius)
        {
            float x = y / radius;
            normalising = (2 - x * (3 - x * x)) / 4;
        }
        else
        {
            normalising = 1.0f;
        }

        Vector3 force = Force;

        Vector3 drag = Drag;

        if(physicalPlayer)
        {
            // exp(log(s) * 0.5) is sqrt(s): a mapped strength of 4 scales the force by 2 and the
            // drag by 4. The mapped value has to be above 0, or the log is not finite.
            force *= Mathf.Exp(Mathf.Log(physicalPlayer.MapStat(physicalPlayer.Ride.Strength, physicalPlayer.StatRangeStrength)) * 0.5f);
            drag *= physicalPlayer.MapStat(physicalPlayer.Ride.Strength, physicalPlayer.StatRangeStrength);
        }

        // Compute the point on the surface of the collider the propellor touches.
        Vector3 point = other.transform.localToWorldMatrix.MultiplyPoint3x4(other.Center());

        // Accumulate forces.
        Rigidbody rigidbody = other.attachedRigidbody;
        // The force is rotated by the area's rotation, so a tilted area pushes along its own up
        // axis.
        rigidbody.AddForceAtPosition(transform.rotation * (normalising * force), point, ForceMode.Force);
    }
#endregion
}
