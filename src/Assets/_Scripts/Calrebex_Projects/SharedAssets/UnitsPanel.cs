/*
 * Units hub panel. On first display it localises its button sprites and wires each button to open
 * the team panel, or the units inventory in a matching mode. Every display highlights the Units
 * tab in the bottom bar.
 */
using UnityEngine;

public class UnitsPanel : NonStackablePanel<UnitsPanel>
{
	public tk2dUIItem TeamSetupBtn;
	public tk2dUIItem LevelUpBtn;
	public tk2dUIItem EvolveBtn;
	public tk2dUIItem SellBtn;
	public tk2dUIItem ShardBtn;
	public tk2dUIItem ViewInventoryBtn;

	[SerializeField] private tk2dSprite[] _panelBtnTexts;

	private bool _isInitialised;

	#region Super Class Overrides

	public override void AnimateIn (float offset = 0)
	{
		base.AnimateIn (offset);

		// Handlers are added only once, so reopening the panel doesn't stack duplicate listeners.
		if (!_isInitialised)
		{
			_isInitialised = true;

			if (PersistentDataController.Instance.User.PreferredLanguage != Language.English)
			{
				for (int idx = 0; idx < _panelBtnTexts.Length; ++idx)
				{
					// Appends an underscore and the language enum's name to the current sprite
					// name, so a sprite with that name must exist in the collection.
					_panelBtnTexts[idx].SetSprite (_panelBtnTexts[idx].CurrentSprite.name + "_" + PersistentDataController.Instance.User.PreferredLanguage);
				}
			}

			BackBtn.OnClick += () => MainMenuBtmBar.Instance.TriggerHomeBtn();
			TeamSetupBtn.OnClick += () => TeamPanel.Instance.AnimateIn (0);
			LevelUpBtn.OnClick += () =>
			{
				// Mode is set before AnimateIn so the inventory opens already in the chosen mode.
				UnitsInventoryPanel.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectMainFusionUnit;
				UnitsInventoryPanel.Instance.AnimateIn (0);
			};
			EvolveBtn.OnClick += () =>
			{
				UnitsInventoryPanel.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectMainEvolveUnit;
				UnitsInventoryPanel.Instance.AnimateIn (0);
			};
			SellBtn.OnClick += () =>
			{
				UnitsInventoryPanel.Instance.Mode = UnitsInventoryPanel.ModeEnum.SellUnits;
				UnitsInventoryPanel.Instance.AnimateIn (0);
			};
			ViewInventoryBtn.OnClick += () =>
			{
				UnitsInventoryPanel.Instance.Mode = UnitsInventoryPanel.ModeEnum.ViewUnits;
				UnitsInventoryPanel.Instance.AnimateIn (0);
			};
			ShardBtn.OnClick += () =>
			{
				UnitsInventoryPanel.Instance.Mode = UnitsInventoryPanel.ModeEnum.ViewShards;
				UnitsInventoryPanel.Instance.AnimateIn (0);
			};
		}

		MainMenuBtmBar.Instance.HighlightBtn (MainMenuBtmBar.Buttons.Units);
	}

	#endregion
}
