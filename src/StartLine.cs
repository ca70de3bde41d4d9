using UnityEngine;

/// <summary>
/// Marks where a track's start piece puts the rider: its position and rotation are the start pose.
/// </summary>
public class StartLine : MonoBehaviour
{
}
