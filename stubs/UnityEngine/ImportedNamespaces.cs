// Placeholders for engine namespaces (UnityEngine.Rendering, UnityEngine.U2D) that src imports (a `using` line) but
// whose types no line of src uses; the empty internal class declares each namespace.

namespace UnityEngine.Rendering { internal static class NamespacePlaceholder { } }
namespace UnityEngine.U2D { internal static class NamespacePlaceholder { } }
