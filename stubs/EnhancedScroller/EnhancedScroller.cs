// Stand-in for the EnhancedScroller asset's EnhancedScroller (EnhancedUI.EnhancedScroller): a list view that
// asks its Delegate for the number of cells, their sizes and their views. Headless there is no viewport, so
// every cell is active; cell views are made from their prefab or recycled from an earlier load. Jumping
// sets the scroll position at once.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    public class EnhancedScroller : MonoBehaviour
    {
        public enum TweenType
        {
            linear
        }

        private readonly List<EnhancedScrollerCellView> activeCellViews = new List<EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> recycledCellViews = new List<EnhancedScrollerCellView>();
        private readonly Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView> prefabOfCellView =
            new Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView>();
        private readonly List<float> cellSizes = new List<float>();
        private float scrollPosition;
        private ScrollRect scrollRect;

        public IEnhancedScrollerDelegate Delegate { get; set; }

        public ScrollRect ScrollRect
        {
            get
            {
                if (scrollRect == null)
                {
                    scrollRect = GetComponent<ScrollRect>();
                }
                return scrollRect;
            }
        }

        /// <summary>
        /// Recycles the active cell views, then builds one cell view per data index in order.
        /// scrollPositionFactor (0 top .. 1 bottom) places the scroll position in the content.
        /// </summary>
        public void ReloadData(float scrollPositionFactor = 0f)
        {
            foreach (EnhancedScrollerCellView cellView in activeCellViews)
            {
                if (cellView != null)
                {
                    cellView.gameObject.SetActive(false);
                    recycledCellViews.Add(cellView);
                }
            }
            activeCellViews.Clear();
            cellSizes.Clear();

            if (Delegate == null)
            {
                return;
            }

            int count = Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                cellSizes.Add(Delegate.GetCellViewSize(this, i));
            }

            for (int i = 0; i < count; i++)
            {
                EnhancedScrollerCellView cellView = Delegate.GetCellView(this, i, i);
                if (cellView == null)
                {
                    continue;
                }
                cellView.transform.SetParent(transform, false);
                cellView.gameObject.SetActive(true);
                activeCellViews.Add(cellView);
            }

            scrollPosition = Mathf.Clamp01(scrollPositionFactor) * TotalSize();
        }

        /// <summary>
        /// A recycled view made from the same prefab if there is one, else a new copy of the prefab.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            for (int i = 0; i < recycledCellViews.Count; i++)
            {
                EnhancedScrollerCellView recycled = recycledCellViews[i];
                if (recycled != null && prefabOfCellView[recycled] == cellPrefab)
                {
                    recycledCellViews.RemoveAt(i);
                    return recycled;
                }
            }

            EnhancedScrollerCellView cellView = Instantiate(cellPrefab.gameObject).GetComponent<EnhancedScrollerCellView>();
            prefabOfCellView[cellView] = cellPrefab;
            return cellView;
        }

        public void RefreshActiveCellViews()
        {
            foreach (EnhancedScrollerCellView cellView in activeCellViews)
            {
                if (cellView != null)
                {
                    cellView.RefreshCellView();
                }
            }
        }

        /// <summary>
        /// Puts the cell of dataIndex at scrollerOffset (0..1 of the content) plus cellOffset (0..1 of the
        /// cell). There is no tween headless: the position is set at once.
        /// </summary>
        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true,
            TweenType tweenType = TweenType.linear, float tweenTime = 0f)
        {
            if (cellSizes.Count == 0)
            {
                scrollPosition = 0f;
                return;
            }

            dataIndex = Mathf.Clamp(dataIndex, 0, cellSizes.Count - 1);
            float cellStart = 0f;
            for (int i = 0; i < dataIndex; i++)
            {
                cellStart += cellSizes[i];
            }
            float position = cellStart + cellOffset * cellSizes[dataIndex] - scrollerOffset * TotalSize();
            scrollPosition = Mathf.Clamp(position, 0f, TotalSize());
        }

        private float TotalSize()
        {
            float total = 0f;
            foreach (float size in cellSizes)
            {
                total += size;
            }
            return total;
        }
    }
}
