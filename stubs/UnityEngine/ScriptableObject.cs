// Stand-in for the engine's ScriptableObject (UnityEngine): a data object outside any scene (loaded from assets).
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
