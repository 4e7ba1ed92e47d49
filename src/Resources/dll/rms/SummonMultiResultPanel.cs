/*
 * Shows each unit from a multi-summon in its own icon slot, marking units whose recording call
 * reports them as new. SummonAnimationPanel sets SummonedUnits before calling AnimateIn. The OK
 * button closes the panel, and AnimateOut clears the icon links and the unit array.
 */
using UnityEngine;

public class SummonMultiResultPanel : StackablePanel<SummonMultiResultPanel>
{
	public UnitSelectionGridUnitIcon[] UnitIcons;

	public tk2dUIItem OkBtn;

	public UserUnitData[] SummonedUnits { get; set; }

	public override void AnimateIn(float offset)
	{
		base.AnimateIn(offset);
		// Removing before adding keeps exactly one OK handler across repeated shows.
		OkBtn.OnClick -= HandleOkBtnButtonPressedEvent;
		OkBtn.OnClick += HandleOkBtnButtonPressedEvent;
		for (int i = 0; i < UnitIcons.Length; i++)
		{
			// Slots beyond the array length, or holding null, are hidden and unlinked.
			if (i < SummonedUnits.Length && SummonedUnits[i] != null)
			{
				UnitIcons[i].gameObject.SetActive(value: true);
				UnitIcons[i].AssociatedPlayerUnitData = SummonedUnits[i];
				tk2dSpriteCollectionData iconSpriteCollectionByUnit = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(SummonedUnits[i].UnitNum);
				UnitIcons[i].Icon.SetSprite(iconSpriteCollectionByUnit, SummonedUnits[i].UnitNum.ToString());
				// A true result from this call labels the icon "NEW". Otherwise the label is
				// cleared, since icons are reused.
				bool isNewUnit = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(SummonedUnits[i].UnitNum);
				if (isNewUnit)
				{
					UnitIcons[i].LowerTextMesh.text = "NEW";
				}
				else
				{
					UnitIcons[i].LowerTextMesh.text = string.Empty;
				}
			}
			else
			{
				UnitIcons[i].AssociatedPlayerUnitData = null;
				UnitIcons[i].gameObject.SetActive(value: false);
			}
		}
	}

	public override void AnimateOut(bool setInactive)
	{
		base.AnimateOut(setInactive);
		// Clears the button's click handlers. AnimateIn adds them again on the next show.
		OkBtn.DeleteOnClickEvents();
		for (int i = 0; i < UnitIcons.Length; i++)
		{
			UnitIcons[i].AssociatedPlayerUnitData = null;
		}
		SummonedUnits = null;
	}

	private void HandleOkBtnButtonPressedEvent()
	{
		AnimateOut(setInactive: true);
	}
}
