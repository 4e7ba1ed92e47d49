/*
 * Lets the player pick one of three starting units and view its details, then continue to login.
 * Each button index maps through two parallel arrays to a base unit number and an evolved unit
 * number, and both are passed to the details item. The OK button opens LoginPanel, and "select
 * again" returns to the choice grid. SelectedUnitNum reads the base unit for the last clicked
 * index, which is 0 until a click.
 */
using System;
using UnityEngine;

public class InitialUnitSelectionPanel : NonStackablePanel<InitialUnitSelectionPanel>
{
	[SerializeField] TMPro.TextMeshPro _titleText;
	[SerializeField] GameObject _initialSelectionNode;
	[SerializeField] tk2dUIItem[] _unitSelectionBtns;
	[SerializeField] GameObject _descriptionNode;
	[SerializeField] InitialUnitSelectionPanelScrollItem _unitDetailsItem;
	[SerializeField] tk2dUIItem _okBtn;
	[SerializeField] tk2dUIItem _selectAgainBtn;

	static int[] InitialMonsterNums =        new int[3]{      1,      5,       9 };
	static int[] InitialMonsterEvolvedNums = new int[3]{      3,      7,      11 };

	int _selectedUnitIdx;

	bool _isInitialised;

    public int SelectedUnitNum
    {
        get {return InitialMonsterNums[_selectedUnitIdx];}
    }

	public override void AnimateIn(float offset = 0)
	{
		// Reloads the current scene when the language is not English but the title still begins
		// with "Select".
		if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English &&
			_titleText.text.StartsWith("Select"))
		{
			Application.LoadLevel(Application.loadedLevel);
		}

		if(_isInitialised == false)
		{
			_isInitialised = true;

			_initialSelectionNode.SetActive(true);
			_descriptionNode.SetActive(false);
		}

		base.AnimateIn(offset);

		// initialise stuffs, events
		for(int i=0; i<_unitSelectionBtns.Length; i++)
		{
			// Copies the loop index so each lambda captures its own value instead of the final i.
			int idx = i;
			_unitSelectionBtns[i].OnClick += () => { HandleUnitClicked(idx); };
		}

		_okBtn.OnClick += () => 
		{
			SolvaraMonoSingletonPanel<LoginPanel>.Instance.AnimateIn();
		};

		_selectAgainBtn.OnClick += () => 
		{
			_initialSelectionNode.SetActive(true);
			_descriptionNode.SetActive(false);
		};
	}

	void HandleUnitClicked(int idx)
	{
		_selectedUnitIdx = idx;

		// show description
		_initialSelectionNode.SetActive(false);
		_descriptionNode.SetActive(true);

		_unitDetailsItem.UpdateUI(InitialMonsterNums[idx], InitialMonsterEvolvedNums[idx]);
	}
}
