// Stand-in for the EnhancedScroller asset's IEnhancedScrollerDelegate (EnhancedUI.EnhancedScroller): the
// data source a scroller asks for its cells.
namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }
}
