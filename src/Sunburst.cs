/*
 * Builds a filled ellipse mesh for Unity UI as a triangle fan: one center vertex, then a ring of
 * rim vertices scaled to the rect's size. Raycast reports a hit for every point, whatever the
 * shape.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///	Sunburst.
/// </summary>
public class Sunburst : MaskableGraphic
{
    /// <summary>
    /// The resolution.
    /// </summary>
    [SerializeField] private int resolution = 16;

    private Vector2 cachedZeroVector2;
    private Vector3 cachedZeroVector3;

    public Sunburst()
    {
    }

    /// <summary>
    /// Raycast
    /// </summary>
    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        return true;
    }

    protected override void Awake()
    {
        base.Awake();

        cachedZeroVector2 = Vector2.zero;
        cachedZeroVector3 = Vector3.zero;
    }

    /// <summary>
    /// Called by Unity UI to populate the mesh
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        vh.AddVert(cachedZeroVector3, this.color, cachedZeroVector2);

        // Runs resolution + 1 times so the last rim vertex repeats the first at angle 2π and
        // closes the ring; resolution 16 gives rim vertices 1 to 17.
        for (int i = 0; i < resolution + 1; i++)
        {
            float frac = (float)i / (float)resolution;
            float angle = frac * Mathf.PI * 2;

            // Radii are half of sizeDelta on each axis; UV y carries the angular fraction.
            vh.AddVert(new Vector3(Mathf.Cos(angle) * rectTransform.sizeDelta.x, Mathf.Sin(angle) * rectTransform.sizeDelta.y) * 0.5f, this.color, new Vector2(1, frac));
        }

        for (int i = 0; i < resolution; i++)
        {
            // Triangle i joins the center (0) with rim vertices i + 1 and i + 2.
            vh.AddTriangle(0, i + 2 - 1, i + 3 - 1);
        }
    }
}
