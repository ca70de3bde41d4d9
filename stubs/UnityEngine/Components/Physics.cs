// Stand-in for the engine's physics (UnityEngine): Rigidbody, the colliders, Collision, ContactPoint,
// RaycastHit and Physics. Nothing is simulated: bodies hold and accumulate their values, colliders
// hold their shapes and report their world bounds, and queries find no hit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum QueryTriggerInteraction
    {
        Ignore = 1
    }

    public class Rigidbody : Component
    {
        Vector3 m_AngularVelocity;
        float m_MaxAngularVelocity = 7f;

        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity
        {
            get => m_AngularVelocity;
            set => m_AngularVelocity = ClampAngular(value);
        }

        public float maxAngularVelocity
        {
            get => m_MaxAngularVelocity;
            set { m_MaxAngularVelocity = value; m_AngularVelocity = ClampAngular(m_AngularVelocity); }
        }

        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public Vector3 centerOfMass { get; set; }
        public Vector3 inertiaTensor { get; set; } = Vector3.one;

        // The body's pose is its transform's.
        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        Vector3 ClampAngular(Vector3 w) => w.magnitude > m_MaxAngularVelocity ? w.normalized * m_MaxAngularVelocity : w;

        public Vector3 GetPointVelocity(Vector3 worldPoint) =>
            velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        /// <summary>
        /// The transform moves at once here, while Unity applies MovePosition and MoveRotation
        /// during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { this.position = position; }
        public void MoveRotation(Quaternion rot) { rotation = rot; }

        public void Sleep()
        {
            velocity = Vector3.zero;
            m_AngularVelocity = Vector3.zero;
        }

        // A force changes the velocity the way one fixed step of the engine would apply it (mass 1,
        // the engine's default; no code sets another).
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * dt; break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                case ForceMode.Impulse: velocity += force; break;
                default: velocity += force; break;
            }
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            Vector3 inv = new Vector3(SafeInv(inertiaTensor.x), SafeInv(inertiaTensor.y), SafeInv(inertiaTensor.z));
            switch (mode)
            {
                case ForceMode.Force: angularVelocity += Vector3.Scale(torque, inv) * dt; break;
                case ForceMode.Acceleration: angularVelocity += torque * dt; break;
                case ForceMode.Impulse: angularVelocity += Vector3.Scale(torque, inv); break;
                default: angularVelocity += torque; break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        static float SafeInv(float f) => Math.Abs(f) > 1e-12f ? 1f / f : 0f;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // World-space box around the shape given in local space by LocalBox.
        public Bounds bounds
        {
            // Unity gives empty bounds for a disabled collider or an inactive object, but this box
            // ignores enabled and active state and is always computed from LocalBox and the
            // transform.
            get
            {
                Bounds local = LocalBox();
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint3x4(local.center);
                Vector3 e = local.extents;
                Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0f, 0f));
                Vector3 ay = m.MultiplyVector(new Vector3(0f, e.y, 0f));
                Vector3 az = m.MultiplyVector(new Vector3(0f, 0f, e.z));
                Vector3 ext = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(c, ext * 2f);
            }
        }

        internal virtual Bounds LocalBox() => new Bounds(Vector3.zero, Vector3.zero);

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            Vector3 mn = b.min, mx = b.max;
            return new Vector3(Mathf.Clamp(position.x, mn.x, mx.x), Mathf.Clamp(position.y, mn.y, mx.y), Mathf.Clamp(position.z, mn.z, mx.z));
        }
    }

    public class BoxCollider : Collider
    {
        /// <summary>
        /// Unity lets center and size be set, but they have no setter in this stub. So every box
        /// keeps centre zero and size one, and the sphere and capsule below are fixed at their
        /// defaults the same way.
        /// </summary>
        public Vector3 center { get; }
        public Vector3 size { get; } = Vector3.one;
        internal override Bounds LocalBox() => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; }
        public float radius { get; } = 0.5f;
        internal override Bounds LocalBox() => new Bounds(center, Vector3.one * (radius * 2f));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; }
        public float radius { get; } = 0.5f;
        public float height { get; } = 2f;
        // Upright capsule (the engine's default Y direction).
        internal override Bounds LocalBox() => new Bounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; }
        internal override Bounds LocalBox() => sharedMesh != null ? sharedMesh.bounds : base.LocalBox();
    }

    public struct ContactPoint
    {
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public Collider otherCollider { get; }
    }

    // What the physics engine reports about one collision; nothing here raises collisions.
    public class Collision
    {
        public Collider collider { get; }
        public ContactPoint[] contacts { get; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; }
        public Vector3 impulse { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct RaycastHit
    {
        public Collider collider { get; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public int triangleIndex { get; }
        public Vector3 barycentricCoordinate { get; }
        public Vector2 textureCoord { get; }
        public Vector2 textureCoord2 { get; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        static readonly HashSet<int> ignoredLayerPairs = new HashSet<int>();

        /// <summary>
        /// Gravity is read-only here and stays at this value, while Unity lets it be set.
        /// </summary>
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// The pair is keyed as smaller layer times 32 plus larger: layers 9 and 3 give 3 * 32 + 9
        /// = 105. Unity stops contacts between the two layers, but in this stub the set is only
        /// recorded and nothing reads it.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            int a = Math.Min(layer1, layer2), b = Math.Max(layer1, layer2);
            if (ignore) ignoredLayerPairs.Add(a * 32 + b);
            else ignoredLayerPairs.Remove(a * 32 + b);
        }

        // There is no collision world: a cast meets nothing.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
