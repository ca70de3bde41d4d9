// Stand-in for the engine's Transform (UnityEngine): the place of a GameObject in the hierarchy (parent, ordered
// children) and in space (local position/rotation/scale, with world values computed through the parents).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        public bool hasChanged { get; set; } = true;

        // ---- hierarchy ----

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        internal Transform Root => parentTransform == null ? this : parentTransform.Root;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (Transform t = p; t != null; t = t.parentTransform)
            {
                if (t == this) return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
                gameObject.MoveToScene(p.gameObject.sceneData);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            hasChanged = true;
            EngineLoop.SyncActivation(gameObject);
        }

        /// <summary>Hands this transform's place in the hierarchy and its local values over to rect, which replaces it.</summary>
        internal RectTransform MoveTo(RectTransform rect)
        {
            rect.parentTransform = parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = rect;
            foreach (Transform child in children) child.parentTransform = rect;
            rect.children.AddRange(children);
            rect.localPos = localPos;
            rect.localRot = localRot;
            rect.localScl = localScl;
            gameObject.components[0] = rect;
            return rect;
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray()) child.SetParent(null, true);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        // ---- local values ----

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localRot * Vector3.Scale(localScl, p) + localPos;
            return parentTransform == null ? v : parentTransform.TransformPoint(v);
        }

        public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRot) * (v - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Vector3 o = TransformPoint(Vector3.zero);
                return Columns(TransformPoint(Vector3.right) - o, TransformPoint(Vector3.up) - o, TransformPoint(Vector3.forward) - o, o);
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 o = InverseTransformPoint(Vector3.zero);
                return Columns(InverseTransformPoint(Vector3.right) - o, InverseTransformPoint(Vector3.up) - o, InverseTransformPoint(Vector3.forward) - o, o);
            }
        }

        static Matrix4x4 Columns(Vector3 x, Vector3 y, Vector3 z, Vector3 t)
        {
            Matrix4x4 m = Matrix4x4.identity;
            m.SetColumn(0, new Vector4(x.x, x.y, x.z, 0f));
            m.SetColumn(1, new Vector4(y.x, y.y, y.z, 0f));
            m.SetColumn(2, new Vector4(z.x, z.y, z.z, 0f));
            m.SetColumn(3, new Vector4(t.x, t.y, t.z, 1f));
            return m;
        }

        // ---- motion ----

        public void Translate(Vector3 translation) => position = position + rotation * translation;

        public void Rotate(Vector3 eulers) => localRotation = localRot * Quaternion.Euler(eulers);

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRot * AngleAxis(angle, axis);
            else rotation = AngleAxis(angle, axis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            double half = degrees * System.Math.PI / 360.0;
            float s = (float)System.Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)System.Math.Cos(half));
        }
    }
}
