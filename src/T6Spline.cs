/*
 * A cubic Bézier spline made of several segments, stored as a point array in which neighbouring
 * segments share end points. GetPoint, GetDerivative and GetDirection evaluate the control points
 * directly. GetPosition, GetVelocity, GetForward and GetRight instead read Vector3Curve tables.
 * DistanceToT, TToDistance and Length convert between distance along the spline and T; this class
 * reads those tables and curves but never writes them. The search methods sample the tables to
 * find the T nearest a position, and the editing methods grow the point array three points at a
 * time.
 */
using UnityEngine;

public class T6Spline : T6MonoBehaviour
{
    /// <summary>
    /// Local-space points. Segment k uses Points[3k] to Points[3k+3], so a valid length is 3n + 1.
    /// </summary>
    public Vector3[] Points;

    /// <summary>
    /// Maps distance along the spline to T. It is read by GetProgressOnSpline and OnDrawGizmos.
    /// </summary>
    public AnimationCurve DistanceToT;
    /// <summary>
    /// Maps T to distance, and sets where GetProgressOnSpline starts its search.
    /// </summary>
    public AnimationCurve TToDistance;

    public Vector3Curve PositionReparamTable;
    public Vector3Curve ForwardReparamTable;
    public Vector3Curve RightReparamTable;

    /// <summary>
    /// Total length in the same units as the distance curves. It bounds the search window in
    /// GetProgressOnSpline.
    /// </summary>
    public float Length;

    /// <summary>
    /// Splits a global t into a segment start index and a local t. With 3 segments, t 0.5 becomes
    /// 1.5, giving Index 1 * 3 = 3 and local t 0.5. A t of 1 or more selects the last segment at
    /// local t 1.
    /// </summary>
    private void GetIndex(ref float t, out int Index)
    {
        Index = 0;
        if (t >= 1f)
        {
            t = 1f;
            Index = Points.Length - 4;
        }
        else
        {
            t = Mathf.Clamp01(t) * CurveCount;
            Index = (int)t;
            t -= Index;
            Index *= 3;
        }
    }

    public Vector3 GetPoint(float t)
    {
        int Index = 0;
        GetIndex(ref t, out Index);
        // TransformPoint moves the local Bézier point into world space, position included.
        return transform.TransformPoint(
            T6Curve.GetPoint(
            Points[Index], Points[Index + 1], Points[Index + 2], Points[Index + 3],
            t
        ));
    }

    public Vector3 GetDerivative(float t)
    {
		int Index = 0;
        GetIndex(ref t, out Index);
        // Subtracting transform.position removes the translation, leaving the derivative rotated
        // and scaled into world space.
        return transform.TransformPoint(
            T6Curve.GetFirstDerivative(
            Points[Index], Points[Index + 1], Points[Index + 2], Points[Index + 3],
            t
        )) - transform.position;
    }

    public Vector3 GetDirection(float t)
    {
        return GetDerivative(t).normalized;
    }

    public float GetTForPosition(float StartingPoint, Vector3 Position)
    {
        // Samples forward from StartingPoint in steps of 1 / (Points.Length * 100) across a window
        // of 1 / (Points.Length * 10), about ten samples. It keeps the T whose table position is
        // closest. With 4 points, the step is 0.0025 and the window 0.025.
        float Result = float.NaN, i = 1f / (Points.Length) / 100f, MinDist = float.MaxValue, T = StartingPoint;
        while (T < StartingPoint + 1f / (Points.Length * 10f))
        {
            var Pos = GetPosition(T);
            float D = Vector3.Distance(Position, Pos);
            if (D < MinDist)
            {
                Result = T;
                MinDist = D;
            }

            T += i;
        }

        return Result;
    }

    public float GetTForPositionReverse(float StartingPoint, Vector3 Position)
    {
        // The same search, stepping backward from StartingPoint across the same window.
        float Result = float.NaN, i = 1f / (Points.Length) / 100f, MinDist = float.MaxValue, T = StartingPoint;
        while (T > StartingPoint - 1f / (Points.Length * 10f))
        {
            Vector3 Pos = GetPosition(T);
            float D = Vector3.Distance(Position, Pos);
            if (D < MinDist)
            {
                Result = T;
                MinDist = D;
            }

            T -= i;
        }

        return Result;
    }

    public float GetProgressOnSpline(float StartingPoint, Vector3 Position)
    {
        float MinDist = float.MaxValue, BestT = float.NaN;

        // Searches a 2-unit window of distance that ends 2 units past the start's distance. With
        // StartingPoint at 10 units and Length 100, it samples 10 to just under 12 in steps of
        // 0.1.
        float StartDistance = Mathf.Clamp(TToDistance.Evaluate(StartingPoint) + 2f, 0f, Length);
        float EndDistance = Mathf.Clamp(StartDistance - 2f, 0f, Length - 2f);
        float T = 0f;
        for (float Distance = EndDistance; Distance < StartDistance; Distance += 0.1f)
        {
            T = DistanceToT.Evaluate(Distance);

            Vector3 Pos = GetPosition(T);
            Vector3 RightV = GetRight(T);

            Vector3 PosToRay = Position - Pos;
            // Lower scores are better. The score is the squared distance plus 1 minus the cosine
            // between the right vector and the offset. For a unit right vector, an offset to the
            // right adds 0 and an offset to the left adds 2.
            float RightScore = 1 - Vector3.Dot(RightV, PosToRay.normalized);
            float MinScore = RightScore + PosToRay.sqrMagnitude;

            if (MinScore < MinDist)
            {
                MinDist = MinScore;
                BestT = T;
            }
        }

        // Returns NaN if the loop takes no sample.
        return BestT;
    }

    ////////////////////////////////////////////////////
    #region CurveMod

    public void AddCurve()
    {
        // Appends one segment by continuing from the last point with three points one unit apart
        // along local x, which keeps the length at 3n + 1.
        Vector3 Pos = Points[Points.Length - 1];
        System.Array.Resize(ref Points, Points.Length + 3);
        Pos.x += 1;
        Points[Points.Length - 3] = Pos;
        Pos.x += 1;
        Points[Points.Length - 2] = Pos;
        Pos.x += 1;
        Points[Points.Length - 1] = Pos;
    }

    public void InsertAfter(int Selected)
    {
        Vector3 Pos = Points[Selected];
        System.Array.Resize(ref Points, Points.Length + 3);
        // Shifts every point after Selected up by three to open a gap, then fills the gap with
        // points stepping along x from Points[Selected]. If Selected is not a segment end, the
        // later points change roles between end points and handles.
        System.Array.Copy(Points, Selected + 1, Points, Selected + 4, Points.Length - Selected - 4);
        Pos.x += 1;
        Points[Selected + 1] = Pos;
        Pos.x += 1;
        Points[Selected + 2] = Pos;
        Pos.x += 1;
        Points[Selected + 3] = Pos;
    }

    public int CurveCount
    {
        get
        {
            // Number of segments: 4 points give 1 and 7 give 2, and integer division drops any
            // extra points.
            return (Points.Length - 1) / 3;
        }
    }

    public void Reset()
    {
        Points = new Vector3[]{
            new Vector3(1f, 0f, 0f),
            new Vector3(2f, 0f, 0f),
            new Vector3(3f, 0f, 0f),
            new Vector3(4f, 0f, 0f)
        };
    }

    #endregion

    ////////////////////////////////////////////////////
    #region Draw

    public void OnDrawGizmos()
    {
        // The drawing step is the T at distance 1, so stripes are about one distance unit apart.
        // If that T is not positive, or is NaN, nothing is drawn.
        float T = DistanceToT.Evaluate(1f);
        if (!(T > 0f))
            return;
        while (T <= 1f)
        {
            Vector3 Pos = GetPoint(T - DistanceToT.Evaluate(1f));
            Vector3 Right = GetDirection(T - DistanceToT.Evaluate(1f));
            // Crossing with up gives a horizontal vector across the tangent. Lines are drawn 5
            // units to each side, joining each step to the one before it.
            Vector3 Left = Vector3.Cross(Right, Vector3.up);

            Vector3 PosR = GetPoint(T);
            Vector3 RightR = GetDirection(T);
            Vector3 LeftR = Vector3.Cross(RightR, Vector3.up);

            for (int i = -1; i <= 1; i += 2)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(Pos + Left * 5 * i, PosR + LeftR * 5 * i);
            }

            T += DistanceToT.Evaluate(1f);
        }
    }

    #endregion


    #region New Get

    public Vector3 GetPosition(float T)
    {
        // The table reads return their values as stored, without applying the transform, unlike
        // GetPoint.
        return PositionReparamTable.Evaluate(T);
    }

    public Vector3 GetVelocity(float T)
    {
        // Not normalized, so the length keeps the table's magnitude. GetForward normalizes the
        // same value.
        return ForwardReparamTable.Evaluate(T);
    }

    public Vector3 GetForward(float T)
    {
        return ForwardReparamTable.Evaluate(T).normalized;
    }

    public Vector3 GetRight(float T)
    {
        // Returned as stored and not normalized.
        return RightReparamTable.Evaluate(T);
    }

    #endregion

}
