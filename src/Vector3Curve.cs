/*
 * Stores a Vector3 function of T as three separate AnimationCurves, one per axis. AddKey keys all
 * three at the same T, and Evaluate samples each curve and recombines the results.
 */
using UnityEngine;

[System.Serializable]
public class Vector3Curve
{
    [SerializeField]
    public AnimationCurve X;
    [SerializeField]
    public AnimationCurve Y;
    [SerializeField]
    public AnimationCurve Z;

    /// <summary>
    /// Each axis gets its own empty curve, so AddKey and Evaluate work on a newly built instance.
    /// </summary>
    public Vector3Curve()
    {
        X = new AnimationCurve();
        Y = new AnimationCurve();
        Z = new AnimationCurve();
    }

    public void AddKey(float T, Vector3 Value)
    {
        X.AddKey(T, Value.x);
        Y.AddKey(T, Value.y);
        Z.AddKey(T, Value.z);
    }

    public Vector3 Evaluate(float T)
    {
        return new Vector3(
            X.Evaluate(T),
            Y.Evaluate(T),
            Z.Evaluate(T)
        );
    }
}
