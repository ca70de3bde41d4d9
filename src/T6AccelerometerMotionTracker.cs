/*
 * Gives the base tracker the raw accelerometer vector as its position.
 */
using UnityEngine;

public class T6AccelerometerMotionTracker : T6MotionTracker
{
    public override Vector3 GetPosition()
    {
        return Input.acceleration;
    }
}
