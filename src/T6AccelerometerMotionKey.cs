/*
 * Binds the configured motion directions to an accelerometer tracker that lives on the T6Input
 * singleton's GameObject. Init must run first so that the base listener lists exist before
 * registration.
 */
using UnityEngine;

public class T6AccelerometerMotionKey : T6MotionInputKey
{
    public T6MotionInputData[] InputData;
    private T6AccelerometerMotionTracker MyTracker;

    public override void Init()
    {
        base.Init();
        RegisterInput();
    }

    public void RegisterInput()
    {
        for (int i = 0; i < InputData.Length; i++)
        {
            RegisterInput(Tracker, InputData);
        }
    }

    /// <summary>
    /// Each access looks the tracker component up again and adds one when none is found, so
    /// registration always has a tracker to attach to.
    /// </summary>
    private T6AccelerometerMotionTracker Tracker
    {
        get
        {
            GameObject o = Singleton<T6Input>.Instance.transform.gameObject;
            MyTracker = o.GetComponent<T6AccelerometerMotionTracker>();
            if (!MyTracker)
            {
                MyTracker = o.AddComponent<T6AccelerometerMotionTracker>();
            }
            return MyTracker;
        }
    }
}
