/*
 * A serializable entry naming one motion direction that a motion key requires.
 */
using System;
using UnityEngine;

[Serializable]
public class T6MotionInputData
{
    public MotionDirections Direction;
}
