// Stand-in for the engine's Time (UnityEngine): frame time, advanced by the frame loop in a fixed step of 1/60 s so
// runs repeat exactly; timeScale scales game time, fixed updates follow fixedDeltaTime.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameStep = 1f / 60f;
        static float scaledTime, scaledDelta, unscaled, fixedTime;
        static bool inFixedStep;

        public static float time => inFixedStep ? fixedTime : scaledTime;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;

        public static float unscaledTime => unscaled;

        public static float unscaledDeltaTime => FrameStep;

        public static float realtimeSinceStartup => unscaled;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static int frameCount { get; private set; }

        internal static void Reset()
        {
            scaledTime = scaledDelta = unscaled = fixedTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedStep = false;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            unscaled += FrameStep;
            scaledDelta = FrameStep * timeScale;
            scaledTime += scaledDelta;
        }

        /// <summary>Enters the next fixed step if one is due by game time; false when caught up.</summary>
        internal static bool BeginFixedStep()
        {
            inFixedStep = false;
            if (fixedDeltaTime <= 0f || fixedTime + fixedDeltaTime > scaledTime + 1e-6f) return false;
            fixedTime += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() => inFixedStep = false;
    }
}
