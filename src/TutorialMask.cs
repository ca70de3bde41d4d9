/*
 * Draws an image that spans the whole canvas but maps its sprite onto the parent's rect, and lets
 * clicks through where that sprite is transparent. The mesh has an inner quad on the parent's rect
 * with UVs from 0 to 1, plus a ring out to this object's rect whose vertices repeat the inner
 * corner UVs, so the sprite's edges are stretched outward. Enabling it, or any change to its
 * transform, starts a coroutine that waits for a canvas, resizes and moves this rect onto it and
 * rebuilds the mesh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[ExecuteInEditMode]
public class TutorialMask : Image
{
    /// <summary>
    /// Cached once on the first enable; reparenting later does not update it.
    /// </summary>
    RectTransform parentRectTransform;

    protected override void OnEnable()
    {
        base.OnEnable();
        if (!parentRectTransform)
        {
            parentRectTransform = transform.parent as RectTransform;
        }

        SetDirty();
    }

    protected override void OnDisable()
    {
        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        base.OnDisable();
    }

    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        Vector2 local = parentRectTransform.InverseTransformPoint(sp);
        // Turns the parent-local point into 0-to-1 texture coordinates. For example, with a parent
        // width of 200 and pivot 0.5, x = -100 gives 0 and x = 100 gives 1.
        local.x = (local.x / parentRectTransform.sizeDelta.x) + parentRectTransform.pivot.x;
        local.y = (local.y / parentRectTransform.sizeDelta.y) + parentRectTransform.pivot.y;
        var raycast = base.Raycast(sp, eventCamera);
        // A hit also needs alpha above 0.5 at that spot; GetPixelBilinear requires the texture to
        // be readable.
        return raycast && sprite.texture.GetPixelBilinear(local.x, local.y).a > 0.5f;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        Vector2 p0 = Vector2.zero;
        Vector2 o0 = new Vector2(rectTransform.rect.xMin, rectTransform.rect.yMin);
        Vector2 i0 = new Vector2(parentRectTransform.rect.xMin, parentRectTransform.rect.yMin);

        // Maps parent-local points into this rect's local space, so both vertex sets share one
        // coordinate space.
        Matrix4x4 transformationMatrix = rectTransform.worldToLocalMatrix * parentRectTransform.localToWorldMatrix;

        vh.AddVert(transformationMatrix.MultiplyPoint3x4(i0), color, p0);
        vh.AddVert(o0, color, p0);

        p0.x = 1f;
        o0.x = rectTransform.rect.xMax;
        i0.x = parentRectTransform.rect.xMax;

        vh.AddVert(transformationMatrix.MultiplyPoint3x4(i0), color, p0);
        vh.AddVert(o0, color, p0);

        p0.y = 1f;
        o0.y = rectTransform.rect.yMax;
        i0.y = parentRectTransform.rect.yMax;

        vh.AddVert(transformationMatrix.MultiplyPoint3x4(i0), color, p0);
        vh.AddVert(o0, color, p0);

        p0.x = 0f;
        o0.x = rectTransform.rect.xMin;
        i0.x = parentRectTransform.rect.xMin;

        vh.AddVert(transformationMatrix.MultiplyPoint3x4(i0), color, p0);
        vh.AddVert(o0, color, p0);

        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 1, 3);

        vh.AddTriangle(2, 3, 4);
        vh.AddTriangle(4, 3, 5);

        vh.AddTriangle(4, 5, 6);
        vh.AddTriangle(6, 5, 7);

        vh.AddTriangle(6, 7, 0);
        vh.AddTriangle(0, 7, 1);

        vh.AddTriangle(0, 2, 4);
        vh.AddTriangle(0, 4, 6);
    }

    void Update()
    {
        if (transform.hasChanged)
        {
            SetDirty();
            transform.hasChanged = false;
        }
    }

    protected IEnumerator UpdateRect()
    {
        while (!canvas)
        {
            yield return 0;
        }

        var canvasRectTransform = canvas.transform as RectTransform;

        if (canvasRectTransform != null)
        {
            rectTransform.sizeDelta = canvasRectTransform.sizeDelta;
            rectTransform.position = canvasRectTransform.position;
        }

        SetVerticesDirty();
        UpdateGeometry();
    }

    protected void SetDirty()
    {
        if (!IsActive())
            return;

        StartCoroutine(UpdateRect());
    }
}
