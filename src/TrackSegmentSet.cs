using System;
using UnityEngine;

/// <summary>
/// The look of track pieces in one world: the materials their renderers get. TrackManager holds
/// one set per world and gives each track piece the set of the selected world.
/// </summary>
[Serializable]
public class TrackSegmentSet
{
    public Material[] Materials;
}
