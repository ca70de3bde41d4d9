/*
 * Acts as a key that is held only while every registered motion direction is moving. A tracker's
 * start and stop listeners set one flag per direction, and ProcessInput turns the combined flags
 * into state edges for the base dispatch.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class T6MotionInputKey : T6InputKey
{
    private bool[] Motion;
    private bool State, PrevState;

    public void RegisterInput(T6MotionTracker MotionTracker, T6MotionInputData[] InputData)
    {
        // The flags are reallocated, so each registration resets all directions to not moving.
        Motion = new bool[InputData.Length];

        for(int i = 0; i < InputData.Length; i++)
        {
            if (MotionTracker)
            {
                // A per-iteration copy, so each closure keeps its own index rather than sharing
                // the loop variable.
                int CachedIndex = i;
                MotionTracker.AddOnStartListener(InputData[i].Direction, delegate (float x)
                {
                    OnMotion(CachedIndex, true);
                }) ;
                MotionTracker.AddOnStopListener(InputData[i].Direction, delegate (float x)
                {
                    OnMotion(CachedIndex, false);
                });
            }
        }
    }

    public override void ProcessInput()
    {
        PrevState = State;
        State = CheckInput();
        base.ProcessInput();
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
        return State ? 1 : 0;
    }

    public void OnMotion(int Index,bool HasMotion)
    {
        Motion[Index] = HasMotion;
    }

    public bool CheckInput()
    {
        // With no directions registered, the loop finds nothing false and the key reads as held.
        foreach(bool HasMotion in Motion)
        {
            if (!HasMotion)
                return false;
        }
        return true;
    }
}
