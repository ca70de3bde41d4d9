/*
 * A MonoBehaviour that holds four control points for one cubic Bézier segment. Its static helpers
 * evaluate the point and the first derivative for any four points, and GetVelocity and
 * GetDirection apply them to the stored points with the transform's rotation and scale.
 */
using UnityEngine;

public class T6Curve : MonoBehaviour
{
    /// <summary>
    /// Local-space control points. Reset overwrites them with a straight line along x from 1 to 4.
    /// </summary>
    private Vector3[] Points = new Vector3[4];

    public void Reset()
    {
        Points = new Vector3[]{
            new Vector3(1f, 0f, 0f),
            new Vector3(2f, 0f, 0f),
            new Vector3(3f, 0f, 0f),
            new Vector3(4f, 0f, 0f)
        };
    }

    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        // t is clamped, so values outside 0..1 return the end points p0 or p3.
        t = Mathf.Clamp01(t);
        float OneMinusT = 1f - t;
        Vector3 Point =
            OneMinusT * OneMinusT * OneMinusT * p0 +
            3f * OneMinusT * OneMinusT * t * p1 +
            3f * OneMinusT * t * t * p2 +
            t * t * t * p3;

        return Point;
    }

    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float OneMinusT = 1f - t;
        // This is the derivative of the Bernstein form. At t 0 it equals 3(p1 - p0), pointing
        // toward the second control point.
        Vector3 Point =
            3f * OneMinusT * OneMinusT * (p1 - p0) +
            6f * OneMinusT * t * (p2 - p1) +
            3f * t * t * (p3 - p2);

        return Point;
    }

    public Vector3 GetVelocity(float t)
    {
        // This uses TransformVector, so the result is affected by rotation and scale but not by the
        // transform's position.
        return transform.TransformVector(GetFirstDerivative(Points[0], Points[1], Points[2], Points[3], t));
    }

    public Vector3 GetDirection(float t)
    {
        return GetVelocity(t).normalized;
    }

}
