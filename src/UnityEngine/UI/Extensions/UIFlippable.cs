/*
 * Mirrors a UI graphic's vertices across the centre of its RectTransform, horizontally, vertically
 * or both, as a mesh modifier applied whenever the graphic rebuilds its mesh.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// UI Flippable (Horz/Vert) several usages include
    /// -- Status/Healthbars
    /// -- arrows
    /// - usage Add to Gameobject to be flipped (requires a Graphic component)
    /// </summary>
    [RequireComponent(typeof(RectTransform), typeof(Graphic))]
    [DisallowMultipleComponent()]
    [AddComponentMenu("UI/Effects/Extensions/Flippable")]
    public class UIFlippable : MonoBehaviour, IMeshModifier
    {
        [SerializeField()]
        private bool m_Horizontal = false;
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }

        [SerializeField()]
        private bool m_Veritical = false;
        public bool vertical { get { return m_Veritical; } set { m_Veritical = value; } }

        #region IMeshModifier Members


        /// <summary>
        /// Marks the vertices dirty when the flags are edited in the inspector, so the flip is
        /// reapplied.
        /// </summary>
        protected void OnValidate()
        {
            GetComponent<Graphic>().SetVerticesDirty();
        }

        #endregion

        public void ModifyMesh(VertexHelper verts)
        {
            var rectTransform = transform as RectTransform;
            for (int i = 0; i < verts.currentVertCount; i++)
            {
                UIVertex uiVertex = new UIVertex();
                verts.PopulateUIVertex(ref uiVertex, i);

                // Each flipped coordinate becomes 2*centre - position: with the rect centred at x
                // 10, a vertex at x 30 moves to -10. z is never changed.
                uiVertex.position = new Vector3(
                    horizontal ? (uiVertex.position.x + (rectTransform.rect.center.x - uiVertex.position.x) * 2) : uiVertex.position.x,
                    vertical ? (uiVertex.position.y + (rectTransform.rect.center.y - uiVertex.position.y) * 2) : uiVertex.position.y,
                    uiVertex.position.z);

                verts.SetUIVertex(uiVertex, i);
            }
        }

        public void ModifyMesh(Mesh mesh)
        {
        }
    }
}
