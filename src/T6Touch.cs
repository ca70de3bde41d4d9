/*
 * Gives mouse and touch input one shape. T6Touch wraps a Unity Touch, and T6MouseTouch reports the
 * mouse position and left button instead. T6TouchInput rebuilds a shared list of both on each
 * call, and its helpers take the last entry as the current touch.
 */
using System.Collections.Generic;
using UnityEngine;

public class T6MouseTouch : T6Touch
{
    public override Vector2 GetPosition()
    {
        // The Vector3 mouse position is converted to a Vector2, dropping z.
        return Input.mousePosition;
    }

    public override bool Pressed()
    {
        return Input.GetMouseButton(0);
    }
}

public class T6Touch
{
    private Touch Touch;

    /// <summary>
    /// Leaves Touch at its default value; the mouse subclass overrides both members that read it.
    /// </summary>
    public T6Touch()
    {

    }

    public T6Touch(Touch Touch)
    {
        this.Touch = Touch;
    }

    public virtual Vector2 GetPosition()
    {
        return Touch.position;
    }

    public virtual bool Pressed()
    {
        // Any phase other than Ended, Canceled included, counts as pressed.
        return Touch.phase != TouchPhase.Ended ;
    }
}

public static class T6TouchInput
{
    private static List<T6Touch> Touches;

    public static void AddMouseTouch(ref List<T6Touch> Touches)
    {
        T6MouseTouch Touch = new T6MouseTouch();
        Touches.Add(Touch);
    }

    public static void RemoveMouseTouch(ref List<T6Touch> Touches)
    {
        // Only the first mouse touch found is removed.
        for (int i = 0; i < Touches.Count; i++)
        {
            if (Touches[i] is T6MouseTouch)
            {
                Touches.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// The list is shared and rebuilt on every call: it holds the current touches and at most one
    /// mouse touch while the button is held.
    /// </summary>
    public static List<T6Touch> GetTouches()
    {
        if (Touches == null)
        {
            Touches = new List<T6Touch>();
        }
        Touches.Clear();
        if (Input.GetMouseButton(0))
        {
            // The mouse touch goes in before the real touches, so the last entry is a real touch
            // whenever the screen is touched.
            AddMouseTouch(ref Touches);
        }
        else
        {
            RemoveMouseTouch(ref Touches);
        }
        for (int i = 0; i < Input.touchCount; i++)
        {
            T6Touch Touch = new T6Touch(Input.GetTouch(i));
            Touches.Add(Touch);
        }
        return Touches;
    }

    public static T6Touch GetLastTouch()
    {
        List<T6Touch> Touches = GetTouches();
        if(Touches.Count > 0)
        {
            return Touches[Touches.Count - 1];
        }
        return null;
    }

    public static Vector2 GetLastKnownTouchPos()
    {
        T6Touch Touch = GetLastTouch();
        if(Touch != null)
        {
            return Touch.GetPosition();
        }
        // With nothing pressed, the current mouse position is returned instead.
        return Input.mousePosition;
    }
}
