/*
 * Holds a float range that Unity can serialize and maps between it and a 0–1 parameter. Get and
 * GetClamped turn t into a value, GetPerc and GetPercClamped turn a value back into t, and
 * GetRandom draws a value within the range.
 */
using UnityEngine;

[System.Serializable]
public struct MinMaxRange
{
    public float Min;
    public float Max;

    //You may want a constructor to make it easier to create the struct via script.
    public MinMaxRange(float Min, float Max)
    {
        this.Min = Min;
        this.Max = Max;
    }

    /// <summary>
    /// Unclamped, so t = 1.5 on the range 0..10 gives 15.
    /// </summary>
    public float Get(float t)
    {
        return Mathf.LerpUnclamped(Min, Max, t);
    }

    public float GetClamped(float t)
    {
        return Mathf.Lerp(Min, Max, t);
    }

    public float GetPerc(float Current)
    {
        // This is the inverse of Get: Current 5 on the range 0..10 gives 0.5, and Current 15 gives
        // 1.5.
        return (Current - Min) / (Max - Min);
    }

    public float GetPercClamped(float Current)
    {
        return Mathf.Clamp01((Current - Min) / (Max - Min));
    }

    public bool IsInRange(float p, bool Inclusive = true)
    {
        if (Inclusive)
        {
            return p >= Min && p <= Max;
        }
        else
        {
            return p > Min && p < Max;
        }
    }

    public float GetRandom()
    {
        return T6Random.Range(Min, Max);
    }
}
