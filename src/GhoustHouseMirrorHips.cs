using UnityEngine;
using UnityEngine.Events;
/// <summary>
/// Marker only. Its transform is found with GetComponentInChildren to place the skeleton.
/// </summary>
public class GhoustHouseMirrorHips : T6MonoBehaviour
{
    // Empty class to declare skeleton HipBone transform
}
