/*
 * Reports only a pressure: the acceleration component chosen by Axis cast to an int index. Up,
 * Down and Pressed always return false.
 */
using UnityEngine;

public class T6AccelerometerKey : T6InputKey
{
    public AcceleromterAxis Axis;

    public override bool Up()
    {
        return false;
    }

    public override bool Down()
    {
        return false;
    }

    public override bool Pressed()
    {
        return false;
    }

    public override float Pressure()
    {
        return Input.acceleration[(int)Axis];
    }
}
