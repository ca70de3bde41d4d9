/*
 * Estimates motion from a position source that subclasses supply. Every fixed step, UpdateInternal
 * adds the change in position to a decaying Motion vector. Dispatch then checks the six axis
 * directions against Threshold and fires start, progress and stop callbacks as each direction
 * crosses it. Start resets the state and runs both coroutines for the life of the behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class T6MotionTracker : T6MonoBehaviour
{
    Vector3 Motion, Position;
    public float Threshold = 0.01f;
    /// <summary>
    /// Decay factor for Motion: with 0.8 and a steady step of 0.1 per tick, Motion goes 0.1, 0.18,
    /// 0.244 and tends to 0.1 / (1 - 0.8) = 0.5.
    /// </summary>
    public float Gravity = 0.8f;
    public Dictionary<MotionDirections,UnityAction<float>> OnStart
        = new Dictionary<MotionDirections, UnityAction<float>>();
    public Dictionary<MotionDirections, UnityAction<float>> OnProgress
        = new Dictionary<MotionDirections, UnityAction<float>>();
    public Dictionary<MotionDirections, UnityAction<float>> OnStop
        = new Dictionary<MotionDirections, UnityAction<float>>();

    public void Start()
    {
        Reset();
        StartCoroutine(UpdateInternal());
        StartCoroutine(Dispatch());
    }

    public void AddOnStartListener(MotionDirections Direction,UnityAction<float> Callback)
    {
        AddListener(Direction, ref OnStart, Callback);
    }

    public void AddOnProgressListener(MotionDirections Direction, UnityAction<float> Callback)
    {
        AddListener(Direction, ref OnProgress, Callback);
    }

    public void AddOnStopListener(MotionDirections Direction, UnityAction<float> Callback)
    {
        AddListener(Direction, ref OnStop, Callback);
    }

    private void AddListener(MotionDirections Direction,
        ref Dictionary<MotionDirections, UnityAction<float>> Dic,
        UnityAction<float> Callback)
    {
        // The first callback for a direction is stored; later ones are combined into the same
        // multicast delegate.
        if (!Dic.ContainsKey(Direction))
            Dic.Add(Direction, Callback);
        else
            Dic[Direction] += Callback;
    }

    private IEnumerator UpdateInternal()
    {
        while (true)
        {
            Vector3 CurrentPos = GetPosition();
            // A stored position of exactly zero is treated as having no previous sample, so only
            // the position is recorded.
            if (Position != Vector3.zero)
            {
                Vector3 Diff = CurrentPos - Position;
                Motion = (Motion * Gravity) + (Diff);
                Position = CurrentPos;
            }
            else
            {
                Position = CurrentPos;
            }
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator Dispatch()
    {
        bool[] Directions = new bool[6];
        while (true)
        {
            // Index i maps to axis i % 3: indices 0 to 2 test the positive side of x, y and z, and
            // 3 to 5 the negative side. For example, with Threshold 0.01, a Motion.y of -0.02
            // passes only at index 4.
            float[] Axii = new float[] { Motion.x, Motion.y, Motion.z };

            for(int i = 0; i < Directions.Length; i++)
            {
                MotionDirections CurrentDirection = (MotionDirections)i;
                int Axis = i % 3;
                float MotionAxis = Axii[Axis];
                
                bool SideIsPositive = i <= 2;
                bool SurpassedThreshold =
                    (SideIsPositive && MotionAxis > Threshold)
                    || (!SideIsPositive && MotionAxis < -Threshold);

                if (SurpassedThreshold)
                {
                    // OnStart fires on the first tick over the threshold, OnProgress on the ticks
                    // after it, and OnStop on the first tick back under.
                    if (!Directions[i] && OnStart.ContainsKey(CurrentDirection))
                    {
                        OnStart[CurrentDirection](MotionAxis);
                    }
                    if (Directions[i] && OnProgress.ContainsKey(CurrentDirection))
                    {
                        OnProgress[CurrentDirection](MotionAxis);
                    }
                    Directions[i] = true;
                }
                else
                {
                    if (Directions[i] && OnStop.ContainsKey(CurrentDirection))
                    {
                        OnStop[CurrentDirection](MotionAxis);
                    }
                    Directions[i] = false;
                }
            }

            yield return new WaitForFixedUpdate();
        }
    }

    public void Reset()
    {
        Position = GetPosition();
        Motion = Vector3.zero;
    }

    public abstract Vector3 GetPosition();

    public Vector3 GetMotion()
    {
        return Motion;
    }
}
