/*
 * Declares the callback signatures the scroller raises: scroll position changes, snapping to a
 * cell with its cell and data index, scrolling or tweening starting and stopping, and cell views
 * changing visibility or about to be recycled.
 */
using System.Collections.Generic;using UnityEngine;using UnityEngine.Events;using UnityEngine.EventSystems;using UnityEngine.UI;
namespace EnhancedUI.EnhancedScroller
{
	public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);
	public delegate void ScrollerSnappedDelegate(EnhancedScroller scroller, int cellIndex, int dataIndex);
	public delegate void ScrollerScrollingChangedDelegate(EnhancedScroller scroller, bool scrolling);
	public delegate void ScrollerTweeningChangedDelegate(EnhancedScroller scroller, bool tweening);
	public delegate void CellViewVisibilityChangedDelegate(EnhancedScrollerCellView cellView);
	public delegate void CellViewWillRecycleDelegate(EnhancedScrollerCellView cellView);
}
