/*
 * Serializable record of one placed piece: a GUID string id, the ids of neighbouring pieces, a
 * Source name and a local transform. The constructor gives a fresh id and two empty neighbour
 * slots.
 */
using System;
using UnityEngine;

[Serializable]
public struct PieceData
{
    public string ID;
    public string[] Neighbors;
    public string Source;
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Scale;

    public PieceData(string source, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        ID = Guid.NewGuid().ToString();
        Neighbors = new string[2];
        Source = source;
        Position = position;
        Rotation = rotation;
        Scale = scale;
    }

    /// <summary>
    /// Start and checkpoint pieces are recognised only by these exact Source strings.
    /// </summary>
    public bool IsStart => Source == "Start" || Source == "Circle";

    public bool IsCheckpoint => Source == "CheckPoint" || Source == "CheckPoint_10m";
}
