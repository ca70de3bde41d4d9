// Stand-in for the engine's SystemInfo (UnityEngine): the device's figures, as fixed values of the stand-in device.
namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Memory in megabytes.</summary>
        public static int systemMemorySize { get; } = 4096;
    }
}
