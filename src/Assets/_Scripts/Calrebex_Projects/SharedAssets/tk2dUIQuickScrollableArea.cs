using UnityEngine;

// A long list shown with a few scroll items: ScrollListDisplayCount copies of ScrollItemTemplate, placed
// SpacingBetwElements apart down the list. The item at (index % ScrollListDisplayCount) shows the element at that
// index; the scrollable area's Value picks the first element shown, and each item is filled through OnUpdateScrollItem.
// The number of elements is the scrollable area's content length in spacings, until SetContentLength gives it.
public class tk2dUIQuickScrollableArea : MonoBehaviour
{
	public delegate void OnUpdateScrollItemEventHandler	(int rowIdx, SolvaraMonoBehaviour scrollItem);

	public	tk2dUIScrollableArea			ScrollableArea;
	public	SolvaraMonoBehaviour			ScrollItemTemplate;
	public	float							SpacingBetwElements;
	public	int								ScrollListDisplayCount		= 5;

	public	event	OnUpdateScrollItemEventHandler	OnUpdateScrollItem;

	private	SolvaraMonoBehaviour[]			_scrollListItemInstances	= new SolvaraMonoBehaviour[0];
	private	int[]							_shownElemIndices			= new int[0];
	private	int								_contentLength;
	private	int								_curDisplayedFirstElemIndex;
	private	Vector3							_firstItemPosition;

	public	SolvaraMonoBehaviour[]			ScrollListItemInstances		{ get { return _scrollListItemInstances; } }
	public	int								CurDisplayedFirstElemIndex	{ get { return _curDisplayedFirstElemIndex; } }

	public void Initialise ()
	{
		_scrollListItemInstances			= new SolvaraMonoBehaviour[ScrollListDisplayCount];
		_shownElemIndices					= new int[ScrollListDisplayCount];
		_firstItemPosition					= ScrollItemTemplate.transform.localPosition;
		for (int i = 0; i < ScrollListDisplayCount; ++i)
		{
			SolvaraMonoBehaviour item		= i == 0 ? ScrollItemTemplate : Instantiate(ScrollItemTemplate);
			item.transform.parent			= ScrollItemTemplate.transform.parent;
			item.transform.localScale		= ScrollItemTemplate.transform.localScale;
			_scrollListItemInstances[i]		= item;
			_shownElemIndices[i]			= -1;
		}
		_contentLength						= SpacingBetwElements > 0 ? Mathf.RoundToInt(ScrollableArea.ContentLength / SpacingBetwElements) : 0;
		ScrollableArea.OnScroll			+= HandleOnScroll;
		RefreshContent(true);
	}

	public void SetContentLength (int numElems)
	{
		_contentLength						= numElems;
		ScrollableArea.ContentLength		= numElems * SpacingBetwElements;
	}

	// Shows the elements from the scroll position on; bruteForce updates every item shown, not only those whose element changed.
	// The handlers hide the items past the end of their list, and set the content length from the first one.
	public void RefreshContent (bool bruteForce)
	{
		int count							= _scrollListItemInstances.Length;
		if (count == 0)
			return;

		float scrollLength					= Mathf.Max(0, ScrollableArea.ContentLength - ScrollableArea.VisibleAreaLength);
		int first							= SpacingBetwElements > 0 ? Mathf.FloorToInt(ScrollableArea.Value * scrollLength / SpacingBetwElements) : 0;
		_curDisplayedFirstElemIndex			= Mathf.Clamp(first, 0, Mathf.Max(0, _contentLength - count));

		for (int elemIdx = _curDisplayedFirstElemIndex; elemIdx < _curDisplayedFirstElemIndex + count; ++elemIdx)
		{
			int itemIdx						= elemIdx % count;
			SolvaraMonoBehaviour item		= _scrollListItemInstances[itemIdx];
			bool changed					= _shownElemIndices[itemIdx] != elemIdx;
			_shownElemIndices[itemIdx]		= elemIdx;
			item.transform.localPosition	= new Vector3(_firstItemPosition.x, _firstItemPosition.y - elemIdx * SpacingBetwElements, _firstItemPosition.z);
			if ((bruteForce || changed) && OnUpdateScrollItem != null)
				OnUpdateScrollItem(elemIdx, item);
		}
	}

	private void HandleOnScroll (tk2dUIScrollableArea scrollableArea)
	{
		RefreshContent(false);
	}
}
