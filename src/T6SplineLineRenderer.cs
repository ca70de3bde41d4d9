/*
 * Holds a LineRenderer, a spacing distance and a spline reference hidden from the Inspector. It
 * has no behaviour of its own.
 */
using UnityEngine;

public class T6SplineLineRenderer : MonoBehaviour
{
    public LineRenderer LineRenderer;

    public float DistanceBetweenObjects;

    [HideInInspector]
    public T6Spline Spline;
}
