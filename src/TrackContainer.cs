/*
 * Holds a track segment's two end nodes and a padded collision box, and reports how far along the
 * segment a world position lies, so callers can react when it crosses the midpoint.
 */
using UnityEngine;

public class TrackContainer : MonoBehaviour
{
    public int Index;
    public Vector3[] Nodes = new Vector3[2];
    public bool IsHalfWay;

    private Bounds _bounds;

    public Bounds Bounds => new Bounds(_bounds.center + transform.position, _bounds.size);

    public float heightDelta => Nodes[1].y - Nodes[0].y;

    /// <summary>
    /// Returns the fraction of the way along x from node 0 to node 1 in world space, without
    /// clamping. e.g. start 0 and end 20 give 0.75 for x 15 and 1.25 for x 25. The two nodes need
    /// different world x for a finite result.
    /// </summary>
    float CalculateProgress(Vector3 worldPos)
    {
        float start;

        var TrackContainerToWorld = transform.localToWorldMatrix;

        Vector3 mappedPosition;

        mappedPosition = TrackContainerToWorld.MultiplyPoint3x4(Nodes[0]);

        start = mappedPosition.x;

        float end = transform.localToWorldMatrix.MultiplyPoint3x4(Nodes[1]).x;

        return (worldPos.x - start) / (end - start);
    }

    /// <summary>
    /// Returns true only when the position changes side of the midpoint, so it fires once per
    /// crossing in either direction. progress is filled in on every call.
    /// </summary>
    public bool CheckHalfWay(Vector3 worldPos, out float progress)
    {
        progress = CalculateProgress(worldPos);

        bool halfWay = progress > 0.5f;

        if (IsHalfWay != halfWay)
        {
            IsHalfWay = halfWay;
            return true;
        }
        else return false;
    }
    public void RecalculateBounds()
    {
        var colliders = GetComponentsInChildren<Collider>();
        if (colliders.Length == 0) return;

        _bounds = colliders[0].bounds;
        int i;
        for (i = 0; i < colliders.Length; i++)
        {
            _bounds.Encapsulate(colliders[i].bounds);
        }

        // The box is stored relative to transform.position and shifted back by the Bounds
        // property. Padding adds 25 on each side in x and raises the top by 1000 while keeping the
        // bottom, and depth becomes at least 25. e.g. colliders spanning y 0 to 20 end up spanning
        // 0 to 1020.
        Vector3 center = _bounds.center;
        center = center - transform.position;
        center.y += 500;

        Vector3 size = _bounds.size;
        size.x += 50;
        size.y += 1000;
        size.z = Mathf.Max(size.z, 25f);

        _bounds.size = size;
        _bounds.center = center;
    }
}
