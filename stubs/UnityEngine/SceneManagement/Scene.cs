// Stand-in for the engine's Scene (UnityEngine.SceneManagement): a handle on a loaded (or loading) scene.
namespace UnityEngine.SceneManagement
{
    /// <summary>The record behind a Scene handle.</summary>
    internal sealed class SceneData
    {
        internal string name;
        internal bool isLoaded;
        internal bool unloaded;
    }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        internal SceneData Data => data;

        public string name => data?.name;

        /// <summary>No scene is in the build settings of the stand-in, so every scene has index -1.</summary>
        public int buildIndex => -1;

        public bool isLoaded => data != null && data.isLoaded;

        public bool IsValid() => data != null && !data.unloaded;

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;

        public static bool operator !=(Scene a, Scene b) => a.data != b.data;

        public override bool Equals(object other) => other is Scene s && s.data == data;

        public override int GetHashCode() => data == null ? 0 : data.GetHashCode();
    }
}
