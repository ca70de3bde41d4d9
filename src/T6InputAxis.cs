/*
 * Treats a named Unity input axis as a key. Any nonzero axis value counts as held, and the press
 * and release edges come from comparing this frame's state with the last.
 */
using UnityEngine;

public class T6InputAxis : T6InputKey
{
    private bool State, PrevState;
    private float AxisValue;
    public string Axis;

    public override void Init()
    {
        base.Init();
    }

    public override bool Down()
    {
        return State && !PrevState;
    }

    public override bool Up()
    {
        return PrevState && !State;
    }

    public override bool Pressed()
    {
        return State;
    }

    public override float Pressure()
    {
        return AxisValue;
    }

    public override void ProcessInput()
    {
        // The previous state is saved before the axis is read, and base.ProcessInput runs last so
        // Down and Up see the fresh pair.
        PrevState = State;
        AxisValue = Input.GetAxis(Axis);
        State = Mathf.Abs(AxisValue) > 0;
        base.ProcessInput();
    }
}
