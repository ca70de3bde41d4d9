/// <summary>
/// A marker point on an object (sockets derive from it) that can hold spawned children.
/// </summary>
public class T6Gizmo : T6MonoBehaviour
{
}
