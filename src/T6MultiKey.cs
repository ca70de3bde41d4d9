/*
 * Acts as a chord key that is held only while every child input key is held. It initializes and
 * processes its child keys itself, so T6Input needs to hold only this key for the group. The child
 * keys are the T6InputKey components found in its children but not on its own GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class T6MultiKey : T6InputKey
{
    private List<T6InputKey> MyInputKeys;
    private bool State, PrevState;

    public override void Init()
    {
        // The list must exist before the InputKeys getter runs, because that getter reads its
        // Count.
        MyInputKeys = new List<T6InputKey>();
        foreach(T6InputKey Key in InputKeys)
        {
            Key.Init();
        }
        base.Init();
    }

    public override void ProcessInput()
    {
        PrevState = State;
        foreach (T6InputKey Key in InputKeys)
        {
            Key.ProcessInput();
        }
        // State is read only after every child has processed this frame, so Down and Up compare
        // fresh values.
        State = Pressed();
        base.ProcessInput();
    }

    private List<T6InputKey> InputKeys
    {
        get
        {
            // The search runs on first use and again on any access while it has found nothing.
            if (MyInputKeys.Count == 0)
            {
                T6InputKey[] Keys = GetComponentsInChildren<T6InputKey>();
                foreach (T6InputKey Key in Keys)
                {
                    // GetComponentsInChildren includes this object's own components, among them
                    // this key, so they are left out.
                    if (Key.transform.gameObject != this.gameObject)
                    {
                        MyInputKeys.Add(Key);
                    }
                }
            }
            return MyInputKeys;
        }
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
        // With no child keys, the loop never runs and the chord reads as held.
        bool State = true;
        foreach (T6InputKey Key in InputKeys)
        {
            State = State && Key.Pressed();

        }
        return State;
    }

    public override float Pressure()
    {
        foreach(T6InputKey Key in InputKeys)
        {
            // Pressure is 1 only on a frame in which every child reports Down, and 0 otherwise.
            if(!Key.Down())
            {
                return 0;
            }
        }
        return 1;
    }
}
