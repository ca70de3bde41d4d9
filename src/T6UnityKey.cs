/*
 * Maps one KeyCode onto the input key interface. Pressure is 1 while the key is held, times
 * Direction, so a Direction of -1 gives -1.
 */
using UnityEngine;

public class T6UnityKey : T6InputKey
{
    public KeyCode KeyCode;

    public override bool Down()
    {
        return Input.GetKeyDown(KeyCode);
    }

    public override bool Up()
    {
        return Input.GetKeyUp(KeyCode);
    }

    public override bool Pressed()
    {
        return Input.GetKey(KeyCode);
    }

    public override float Pressure()
    {
        int Pressure = Pressed() ? 1 : 0;
        return Pressure * Direction;
    }
}
