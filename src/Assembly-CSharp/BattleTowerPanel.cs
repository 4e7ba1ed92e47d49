/*
 * Battle Tower panel that slides in as a non-stackable panel and switches among four tabs.
 * HandleSetTab activates only the chosen tab and calls its Initialise each time; the inventory tab
 * calls it to return to Stage. The first AnimateIn hooks the back button and opens the Stage tab.
 */
using UnityEngine;

public class BattleTowerPanel : NonStackablePanel<BattleTowerPanel> {
	public BattleTowerStageTab				StageTab;
	public BattleTowerInventoryTab			InventoryTab;
	public BattleTowerLeaderboardsTab		BattleTowerLeaderboardsTab;
	public BattleTowerRulesAndRewardsTab	BattleTowerRulesAndRewardsTab;

	bool									_isInitialised;

	#region Properties
	public int									StageNumToDisplay { get; set; }
	#endregion
	
	#region Public Class Methods
	/// <summary>
	/// After this call exactly one tab is active, or none for Tabs.Null. The chosen tab is
	/// initialised after it is activated.
	/// </summary>
	public void HandleSetTab(Tabs tab) {
		StageTab.gameObject.SetActive(tab == Tabs.Stage);
		if(tab == Tabs.Stage) {
			StageTab.Initialise();
		}
		
		InventoryTab.gameObject.SetActive(tab == Tabs.Inventory);
		if(tab == Tabs.Inventory) {
			InventoryTab.Initialise();
		}
		
		BattleTowerLeaderboardsTab.gameObject.SetActive(tab == Tabs.Rankings);
		if(tab == Tabs.Rankings) {
			BattleTowerLeaderboardsTab.Initialise();
		}
		
		BattleTowerRulesAndRewardsTab.gameObject.SetActive(tab == Tabs.RulesAndRewards);
		if(tab == Tabs.RulesAndRewards) {
			BattleTowerRulesAndRewardsTab.Initialise();
		}
	}

	/// <summary>
	/// Back from any other tab returns to Stage, and back on Stage closes the panel. Later shows
	/// keep whichever tab was last open.
	/// </summary>
	public override void AnimateIn(float offset = 0.0f) {
		base.AnimateIn(offset);

		if(!_isInitialised) {
			_isInitialised		= true;

			_backBtn.OnClick	+=
				() => {
					if(InventoryTab.gameObject.activeSelf || BattleTowerLeaderboardsTab.gameObject.activeSelf || BattleTowerRulesAndRewardsTab.gameObject.activeSelf) {
						HandleSetTab(Tabs.Stage);
					}
					else {
						AnimateOut();
					}
				};

			HandleSetTab(Tabs.Stage);
		}
	}
	#endregion
	
	#region Public Enums
	/// <summary>
	/// Null matches no tab, so HandleSetTab with it hides all four.
	/// </summary>
	public enum Tabs {
		Null,
		Stage,
		Inventory,
		Rankings,
		RulesAndRewards
	}
	#endregion
}
