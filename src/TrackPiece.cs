using UnityEngine;

/// <summary>
/// A piece of road. Nodes are its two joints in local space (entry and exit); Neighbors are the
/// pieces joined there, found from Data.Neighbors. Rebuild dresses it in its world's segment set.
/// </summary>
public class TrackPiece : Piece
{
    public Vector3[] Nodes = new Vector3[2];

    [System.NonSerialized]
    public TrackPiece[] Neighbors = new TrackPiece[2];

    [HideInInspector]
    public int WorldIndex;

    [System.NonSerialized]
    public TrackSegmentSet SegmentSet;

    public override void Rebuild()
    {
        if (SegmentSet != null && SegmentSet.Materials != null && SegmentSet.Materials.Length > 0)
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].materials = SegmentSet.Materials;
            }
        }

        base.Rebuild();
    }

    /// <summary>
    /// Unlinks this piece from its neighbours, on both sides.
    /// </summary>
    public override void Disconnect()
    {
        for (int i = 0; i < Neighbors.Length; i++)
        {
            TrackPiece neighbor = Neighbors[i];
            if (neighbor == null)
                continue;

            for (int j = 0; j < neighbor.Neighbors.Length; j++)
            {
                if (neighbor.Neighbors[j] == this)
                {
                    neighbor.Neighbors[j] = null;
                    if (neighbor.Data.Neighbors != null)
                        neighbor.Data.Neighbors[j] = string.Empty;
                }
            }

            Neighbors[i] = null;
            if (Data.Neighbors != null)
                Data.Neighbors[i] = string.Empty;
        }

        base.Disconnect();
    }
}
