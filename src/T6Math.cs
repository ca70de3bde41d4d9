/*
 * Static math helpers for wrap-around indices, floored modulo, easing curves and small vector
 * tests.
 */
using UnityEngine;

public class T6Math
{
    /// <summary>
    /// X mod Y, which can minus
    /// </summary>
    static public int MenuMod(int x, int y)
    {
        if (x >= 0)
        {
            return x % y;
        }

        // For a negative x, the remainder is taken on the magnitude and then flipped. MenuMod(-1,
        // 5) gives 4, and MenuMod(-5, 5) gives 0 through the final % y.
        int b = (-x) % y;
        return (y - b) % y;
    }


    static public float Modf(float x, float y)
    {
        // Floored modulo on floats: Modf(-1, 360) = -1 - 360 * -1 = 359.
        return x - y * Mathf.Floor(x / y);
    }

    /// <summary>
    /// Smooth by sine curve
    /// </summary>
    /// <param name="t">T, 0 ~ 1</param>
    static public float SineSmooth(float t)
    {
        // Maps 0 to 0, 0.5 to 0.5 and 1 to 1 along a cosine, with zero slope at both ends.
        return 0.5f + Mathf.Cos(t * Mathf.PI) * -0.5f;
    }

    static public float EaseOutElastic(float t, float p = 0.9f)
    {
        // At t 0 with p 0.9, the sine term is sin(-pi/2) = -1, so the result is 1 - 1 = 0. It then
        // overshoots 1 and decays toward it.
        return Mathf.Pow(2, -10 * t) * Mathf.Sin((t - p / 4) * (2 * Mathf.PI) / p) + 1;
    }

    static public float EaseInElastic(float t, float p = 0.9f)
    {
        // Mirrors EaseOutElastic on both axes, so the oscillation happens near t 0.
        return -EaseOutElastic(1-t, p) + 1;
    }

    static public float EaseInOutElastic(float t)
    {
        // t is doubled here and then lowered by 1 inside each branch, so both halves are measured
        // from the midpoint.
        if ((t *= 2) < 1)
        {
            float b = -.5f;
            float c = 2f;
            float d = 10;
            return (float)(b * Mathf.Pow(c, d * (t -= 1)) * Mathf.Sin((t - 0.1f) * (2 * Mathf.PI) / 0.4f));
        }
        else
        {
            float b = 2f;
            float c = -10f;
            return (float)(Mathf.Pow(b, c * (t -= 1)) * Mathf.Sin((t - (0.1f)) * (2 * Mathf.PI) / 0.4f) * 0.5 + 1);
        }
    }

    /// <summary>
    /// X * (Param1 * x - Param1)
    /// A easement cuuve. 
    /// </summary>
    static public float NormalizedHeightCurve(float x, float Param1)
    {
        // Equals Param1 * x * (x - 1): it is zero at x 0 and x 1 and -0.25 * Param1 at x 0.5.
        return x * (Param1 * x - Param1);
    }

    static public bool IsInRange(float Current, float Min, float Max)
    {
        return (Current >= Min) && (Current <= Max);
    }

    static public float SignedAngle(Vector3 From, Vector3 To)
    {
        var Angle = Vector3.Angle(From, To);
        var Cross = Vector3.Cross(From, To);
        // The sign comes from the y of the cross product, so the angle is signed about the up
        // axis, and a negative y gives a positive result.
        var Sign = Cross.y < 0 ? 1 : -1;
        return Angle * Sign;
    }

    static public float AbsMax(float x, float y)
    {
        // Returns whichever argument has the larger magnitude, keeping its sign. On a tie, y is
        // returned.
        return Mathf.Abs(x) > Mathf.Abs(y) ? x : y;
    }
}
