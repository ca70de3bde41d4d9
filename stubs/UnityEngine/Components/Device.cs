// Stand-in for the engine's device input and screen (UnityEngine): Input, KeyCode, Touch, TouchPhase,
// Gyroscope, Screen, SleepTimeout. A headless run has no keyboard, pointer, touch screen or motion
// sensors: nothing is pressed, no finger touches, the device lies at rest; the screen is a
// 1920x1080 landscape one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        A = 97,
        C = 99,
        D = 100,
        H = 104,
        S = 115,
        W = 119,
        RightArrow = 275,
        LeftArrow = 276
    }

    public enum TouchPhase
    {
        Ended = 3
    }

    public struct Touch
    {
        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public float updateInterval { get; set; } = 0.0167f;
        public Vector3 rotationRate => Vector3.zero;
        public Vector3 rotationRateUnbiased => Vector3.zero;
    }

    public static class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static readonly Gyroscope gyroscope = new Gyroscope();

        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static Vector3 mousePosition => Vector3.zero;

        // Virtual axes answer their rest value.
        public static float GetAxis(string axisName) => 0f;

        // At rest, lying flat face up: gravity along -Z.
        public static Vector3 acceleration => new Vector3(0f, 0f, -1f);

        public static Gyroscope gyro => gyroscope;

        public static int touchCount => touches.Count;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touches.Count) throw new ArgumentException("Index out of bounds.");
            return touches[index];
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
