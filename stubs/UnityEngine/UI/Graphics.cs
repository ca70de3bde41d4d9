// Stand-in for the engine's UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, RawImage, Text,
// VertexHelper, UIVertex, IMeshModifier, BaseMeshEffect, LayoutRebuilder, GridLayoutGroup.
// Nothing is drawn; graphics hold their values, and a geometry update builds the real vertex list
// (OnPopulateMesh, then each IMeshModifier on the object).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        internal Vector2 uv0;
    }

    // Text layout results; nothing is measured, so best fit settles on the largest size allowed.
    public class TextGenerator
    {
        public int fontSizeUsedForBestFit { get; internal set; }
    }
}

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public class VertexHelper
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = vertices[i]; }

        public void SetUIVertex(UIVertex vertex, int i) { vertices[i] = vertex; }

        // One vertex per triangle corner, in triangle order.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in indices) stream.Add(vertices[i]);
        }

        // Takes a stream of triangle corners (three per triangle) as vertices and triangles.
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int start = vertices.Count;
            vertices.AddRange(verts);
            for (int i = 0; i + 2 < verts.Count; i += 3) AddTriangle(start + i, start + i + 1, start + i + 2);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        readonly List<UIVertex> mesh = new List<UIVertex>();

        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }

        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual void SetVerticesDirty() { }

        public virtual void SetNativeSize() { }

        // Hit by a pointer unless the graphic is inactive or a canvas group above blocks raycasts.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return false;
            }
            return true;
        }

        // A quad over the rect, in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform != null ? rectTransform.rect : new Rect();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // Rebuilds the vertex list: the graphic's own mesh, then each mesh modifier on the object.
        protected virtual void UpdateGeometry()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (IMeshModifier m in GetComponents<IMeshModifier>())
            {
                var b = m as Behaviour;
                if (b == null || b.enabled) m.ModifyMesh(vh);
            }
            vh.GetUIVertexStream(mesh);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        // The rect takes the sprite's size in pixels.
        public override void SetNativeSize()
        {
            if (sprite == null || rectTransform == null) return;
            rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        readonly TextGenerator generator = new TextGenerator();

        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; } = 14;
        public bool resizeTextForBestFit { get; }
        public int resizeTextMaxSize { get; } = 40;

        public TextGenerator cachedTextGenerator
        {
            get
            {
                generator.fontSizeUsedForBestFit = resizeTextForBestFit ? resizeTextMaxSize : fontSize;
                return generator;
            }
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic => GetComponent<Graphic>();

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public static class LayoutRebuilder
    {
        // No layout engine runs; layouts are where they were put.
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class GridLayoutGroup : UIBehaviour
    {
    }
}
