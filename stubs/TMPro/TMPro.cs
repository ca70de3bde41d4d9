// Stand-in for the TextMesh Pro package (namespace TMPro): the code only imports the namespace and
// uses none of its types, so this placeholder only lets the import resolve.
namespace TMPro
{
    internal static class NamespacePlaceholder
    {
    }
}
