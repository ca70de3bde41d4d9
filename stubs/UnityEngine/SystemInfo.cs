// Stand-in for the engine's SystemInfo (UnityEngine): the device's figures, as plain settable values.
namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Memory in megabytes.</summary>
        public static int systemMemorySize { get; set; } = 4096;
    }
}
