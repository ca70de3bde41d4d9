/*
 * Holds a serializable pair of floats; GetRandom reads neither field.
 */
using UnityEngine;
[System.Serializable]
public struct Point
{
    public float x,y;

    public Point(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public float GetRandom()
    {
        return T6Random.Range(0.4f, 0.6f);
    }
}
