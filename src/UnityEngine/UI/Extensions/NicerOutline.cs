/*
 * Draws an outline by repeating a graphic's mesh eight times beneath the original: four diagonal
 * offsets and four along the axes, all tinted with effectColor. ModifyMesh reads the triangle
 * stream and scales the distance to the font size chosen by best fit. It then runs ApplyShadow
 * once per offset, each pass working on the vertices the previous pass appended. Changing any
 * public property marks the graphic's vertices dirty so the mesh is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Effects/Extensions/Nicer Outline")]
    public sealed class NicerOutline : BaseMeshEffect
    {
        [SerializeField]
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        [SerializeField]
        private bool m_UseGraphicAlpha = true;

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                // Each axis is clamped to -600..600, so (700, -900) becomes (600, -600); an
                // unchanged value skips the rebuild.
                if (value.x > 600)
                    value.x = 600;
                if (value.x < -600)
                    value.x = -600;

                if (value.y > 600)
                    value.y = 600;
                if (value.y < -600)
                    value.y = -600;

                if (m_EffectDistance == value)
                    return;

                m_EffectDistance = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set { m_UseGraphicAlpha = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        /// <summary>
        /// Appends a copy of each vertex in start..end and turns the vertex at its old index into
        /// the shifted, tinted shadow, so the untouched copies end up after the shadows and draw
        /// over them.
        /// </summary>
        void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            // Reserving twice the count covers the copies appended below in one allocation.
            var neededCpacity = verts.Count * 2;
            if (verts.Capacity < neededCpacity)
                verts.Capacity = neededCpacity;

            for (int i = start; i < end; ++i)
            {
                UIVertex vt = verts[i];
                verts.Add(vt);    

                Vector3 v = vt.position;
                v.x += x;
                v.y += y;
                vt.position = v;
                var newColor = color;
                if (m_UseGraphicAlpha)
                    newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
                vt.color = newColor;
                verts[i] = vt;

            }
        }

        void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            var neededCpacity = verts.Count * 2;
            if (verts.Capacity < neededCpacity)
                verts.Capacity = neededCpacity;

            ApplyShadowZeroAlloc(verts, color, start, end, x, y);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }

            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);

            Text txt = GetComponent<Text>();
            float scalingFactor = 1f;
            if (txt && txt.resizeTextForBestFit)
            {
                // Example: a best-fit size of 20 with a maximum of 41 gives 20/40 = 0.5, halving
                // the outline distance.
                scalingFactor = (float)txt.cachedTextGenerator.fontSizeUsedForBestFit / (txt.resizeTextMaxSize - 1);
            }

            // Five times the vertex count is reserved before the eight passes; ApplyShadow
            // enlarges the list further as the passes grow it.
            var neededCpacity = verts.Count * 5;
            if (verts.Capacity < neededCpacity)
                verts.Capacity = neededCpacity;

            float tempx = (effectDistance.x * scalingFactor);
            float tempy = (effectDistance.y * scalingFactor);

            // Each pass covers the range appended by the previous one: with N starting vertices,
            // the first pass covers 0..N, the next N..2N, and so on. The mesh ends with 9N
            // vertices whose last N are the unshifted originals, so six vertices become 54.
            int start = 0, end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, tempx, tempy);

            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, tempx, -tempy);

            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -tempx, tempy);

            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -tempx, -tempy);

            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, tempx, 0);

            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -tempx, 0f);

            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, 0, tempy);

            start = end; end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, 0f, -tempy);

            // The helper's contents are replaced by the full stream, with the shadows first and
            // the original last.
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
