/*
 * Holds a light probe group, a spacing distance and a spline reference hidden from the Inspector.
 * It has no behaviour of its own.
 */
using UnityEngine;

public class T6SplineLightGroupSpawner : MonoBehaviour
{
    public LightProbeGroup LightGroup;

    public float DistanceBetweenObjects;

    [HideInInspector]
    public T6Spline Spline;
}
