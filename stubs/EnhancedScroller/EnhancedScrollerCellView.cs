// Stand-in for the EnhancedScroller asset's EnhancedScrollerCellView (EnhancedUI.EnhancedScroller): the base
// of a cell's component; RefreshCellView is the hook a scroller calls to redraw an active cell.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public virtual void RefreshCellView()
        {
        }
    }
}
