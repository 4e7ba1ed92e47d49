/*
 * Drives a scrolling grid of unit icons in which a fixed set of row instances is reused as the
 * list scrolls. The grid turns row and column positions into flat icon indices for its two events:
 * OnUnitIconNeedUpdate asks the owner to fill an icon whenever a row refreshes, and OnUnitClicked
 * reports which icon was tapped. Initialise must run before Refresh or SetContentLength. The
 * tutorial methods pin chosen units in the first row instances and later undo that.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitsSelectionGrid : MonoBehaviour
{
	public delegate void	OnUnitIconEventHandler		(int iconIdx, UnitSelectionGridUnitIcon icon);

	[SerializeField] private tk2dUIQuickScrollableArea	_unitsQuickScroll;

	public	event			OnUnitIconEventHandler		OnUnitIconNeedUpdate;
	public	event			OnUnitIconEventHandler		OnUnitClicked;

	public	UnitSelectionGridUnitIcon					IconTemplate
	{
		// Expects the scroll template to be a UnitsSelectionGridScrollItemRow with at least one
		// icon; its first icon serves as the template.
		get { UnitsSelectionGridScrollItemRow row = _unitsQuickScroll.ScrollItemTemplate as UnitsSelectionGridScrollItemRow; return row.UnitIcons[0]; }
	}

	public	tk2dUIQuickScrollableArea					QuickScrollArea
	{
		get { return _unitsQuickScroll; }
	}
	
	public void Initialise ()
	{
		_unitsQuickScroll.Initialise();
		
		_unitsQuickScroll.OnUpdateScrollItem += HandleOnUpdateScrollItem;
		// Wires click handlers once per row instance. Row and column are copied into locals so
		// each closure keeps its own values.
		for (int rowIdx = 0; rowIdx < _unitsQuickScroll.ScrollListItemInstances.Length; ++rowIdx)
		{
			int							thisRowIdx		= rowIdx;
			UnitsSelectionGridScrollItemRow row 		= _unitsQuickScroll.ScrollListItemInstances[rowIdx] as UnitsSelectionGridScrollItemRow;
			for (int idx = 0; idx < row.UnitIcons.Length; ++idx)
			{
				UnitSelectionGridUnitIcon	unitIcon		= row.UnitIcons[idx];
				int							thisColIdx		= idx;
				row.UnitIcons[idx].UIItem.OnClick += () =>
				{
					// Row instances form a ring. With 6 displayed rows and first visible data row
					// 8, topFirstIdx is 2, so instance 3, column 1 gives (3-2+8)*5+1 = 46, which
					// is data row 9.
					int topFirstIdx				= _unitsQuickScroll.CurDisplayedFirstElemIndex % _unitsQuickScroll.ScrollListDisplayCount;
					int iconIdx					= (thisRowIdx - topFirstIdx + _unitsQuickScroll.CurDisplayedFirstElemIndex) * 5 + thisColIdx;
					// Instances before topFirstIdx have wrapped around the ring. Instance 0 gives
					// (0-2+8)*5 = 30, plus 6*5 makes 60, which is data row 12.
					if (thisRowIdx < _unitsQuickScroll.CurDisplayedFirstElemIndex % _unitsQuickScroll.ScrollListDisplayCount)
					{
						iconIdx					+= _unitsQuickScroll.ScrollListDisplayCount * 5;
					}
					if (OnUnitClicked != null) OnUnitClicked (iconIdx, unitIcon);
				};
			}
		}
	}

	public void Refresh (bool bruteForce = true)
	{
		_unitsQuickScroll.RefreshContent(bruteForce);
	}

	public void SetContentLength (int numRows)
	{
		_unitsQuickScroll.SetContentLength(numRows);
	}

	/// <summary>
	/// Drops each icon's unit data without refreshing the grid.
	/// </summary>
	public void Clear ()
	{
		for (int rowIdx = 0; rowIdx < _unitsQuickScroll.ScrollListItemInstances.Length; ++rowIdx)
		{
			UnitsSelectionGridScrollItemRow row 		= _unitsQuickScroll.ScrollListItemInstances[rowIdx] as UnitsSelectionGridScrollItemRow;
			for (int idx = 0; idx < row.UnitIcons.Length; ++idx)
			{
				row.UnitIcons[idx].AssociatedPlayerUnitData = null;
			}
		}
	}

	private void HandleOnUpdateScrollItem (int rowIdx, SolvaraMonoBehaviour scrollItem)
	{
		UnitsSelectionGridScrollItemRow itemRow = scrollItem as UnitsSelectionGridScrollItemRow;
		for (int idx = 0; idx < itemRow.UnitIcons.Length; ++idx)
		{
			// With five icons a row, row 3 yields indices 15 to 19.
			int iconIdx = idx + rowIdx * itemRow.UnitIcons.Length;
			if (OnUnitIconNeedUpdate != null) OnUnitIconNeedUpdate (iconIdx, itemRow.UnitIcons[idx]);
		}
	}
	
	public void TutorialUnitSetup (float zPos, tk2dSprite pointerSprite, List<UserUnitData> selectedUnits = null)
	{
		// Scrolling is frozen so the pinned icon stays under the pointer until
		// TutorialUnitCleanUp.
		_unitsQuickScroll.ScrollableArea.enabled = false;

		// && binds tighter than ||, so this is true when either panel exists and is showing.
		if (FusionPanel.Reference != null && FusionPanel.Reference.IsShowing || EvolvePanel.Reference != null && EvolvePanel.Reference.IsShowing)
		{
			for (int rowIdx = 0; rowIdx < Mathf.Min(_unitsQuickScroll.ScrollListItemInstances.Length, 2); ++rowIdx)
			{
				UnitsSelectionGridScrollItemRow row 		= _unitsQuickScroll.ScrollListItemInstances[rowIdx] as UnitsSelectionGridScrollItemRow;
				for (int idx = 0; idx < row.UnitIcons.Length; ++idx)
				{
					if (row.UnitIcons[idx].gameObject.activeSelf)
					{
						if (FusionPanel.Instance.IsShowing && row.UnitIcons[idx].AssociatedPlayerUnitData.UnitNum == TutorialUnits.FUSION_UNIT)
						{
							row.UnitIcons[idx].transform.position = new Vector3 (row.UnitIcons[idx].transform.position.x, row.UnitIcons[idx].transform.position.y, zPos);
							row.UnitIcons[idx].DisableUnitDescription = true;
							pointerSprite.transform.parent = row.UnitIcons[idx].transform;
							// This only ends the icon loop; the row loop goes on to the second
							// row.
							break;
						}
						if (EvolvePanel.Instance.IsShowing && row.UnitIcons[idx].AssociatedPlayerUnitData.UnitNum == TutorialUnits.EVOLVE_MAT_1)
						{
							row.UnitIcons[idx].transform.position = new Vector3 (row.UnitIcons[idx].transform.position.x, row.UnitIcons[idx].transform.position.y, zPos);
							row.UnitIcons[idx].DisableUnitDescription = true;

							// There is no break here, so every matching material icon in the first
							// two rows is raised. The pointer goes to the last one, and only while
							// no unit is selected.
							if (selectedUnits.Count == 0)
							{
								pointerSprite.transform.parent = row.UnitIcons[idx].transform;
							}
						}
					}
				}
			}
		}
		else if (UnitsInventoryPanel.Instance.Mode == UnitsInventoryPanel.ModeEnum.SelectMainFusionUnit)
		{
			// Only the first row instance is searched, for the first unit numbered above 12 that
			// is not UNIT_AFTER_EVOLVE.
			UnitsSelectionGridScrollItemRow row 		= _unitsQuickScroll.ScrollListItemInstances[0] as UnitsSelectionGridScrollItemRow;
			for (int idx = 0; idx < row.UnitIcons.Length; ++idx)
			{
				if (row.UnitIcons[idx].AssociatedPlayerUnitData != null && 
				    row.UnitIcons[idx].AssociatedPlayerUnitData.UnitNum > 12 &&
				    row.UnitIcons[idx].AssociatedPlayerUnitData.UnitNum != TutorialUnits.UNIT_AFTER_EVOLVE)
				{
					row.UnitIcons[idx].transform.position = new Vector3 (row.UnitIcons[idx].transform.position.x, row.UnitIcons[idx].transform.position.y, zPos);
					row.UnitIcons[idx].DisableUnitDescription = true;
					pointerSprite.transform.parent = row.UnitIcons[idx].transform;
					break;
				}
			}
		}
		else
		{
			// Any other mode looks for EVOLVE_UNIT in the first row instance.
			UnitsSelectionGridScrollItemRow row 		= _unitsQuickScroll.ScrollListItemInstances[0] as UnitsSelectionGridScrollItemRow;
			for (int idx = 0; idx < row.UnitIcons.Length; ++idx)
			{
				if (row.UnitIcons[idx].AssociatedPlayerUnitData != null && 
				    row.UnitIcons[idx].AssociatedPlayerUnitData.UnitNum == TutorialUnits.EVOLVE_UNIT)
				{
					row.UnitIcons[idx].transform.position = new Vector3 (row.UnitIcons[idx].transform.position.x, row.UnitIcons[idx].transform.position.y, zPos);
					row.UnitIcons[idx].DisableUnitDescription = true;
					pointerSprite.transform.parent = row.UnitIcons[idx].transform;
					break;
				}
			}
		}
	}

	public void TutorialUnitCleanUp ()
	{
		_unitsQuickScroll.ScrollableArea.enabled = true;

		for (int rowIdx = 0; rowIdx < Mathf.Min(_unitsQuickScroll.ScrollListItemInstances.Length, 2); ++rowIdx)
		{
			UnitsSelectionGridScrollItemRow row 		= _unitsQuickScroll.ScrollListItemInstances[rowIdx] as UnitsSelectionGridScrollItemRow;
			for (int idx = 0; idx < row.UnitIcons.Length; ++idx)
			{
				row.UnitIcons[idx].DisableUnitDescription = false;
				// Restores z to -1 in local space, while setup changed z in world space. Only the
				// first two row instances are reset.
				row.UnitIcons[idx].transform.localPosition = 
					new Vector3 (row.UnitIcons[idx].transform.localPosition.x, row.UnitIcons[idx].transform.localPosition.y, -1);
			}
		}
	}
}
