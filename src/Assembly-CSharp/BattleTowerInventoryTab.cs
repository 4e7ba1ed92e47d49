/*
 * Shows the player's units as a grid for picking a Battle Tower team member, with a fixed remove
 * cell first. Initialise wires the grid and sort button once. On every call it then restores the
 * sort label, sorts the units and refreshes. The grid calls back once per icon to draw it, and on
 * click to equip, unequip or offer a fatigue reset. A fatigued unit is kept in a field while a
 * shared dialog asks whether to spend gems, and each dialog handler unsubscribes both dialog
 * buttons before acting.
 */
using UnityEngine;
using TMPro;

public class BattleTowerInventoryTab : SolvaraMonoBehaviour {
	[SerializeField] tk2dUIItem				_sortBtn;
	[SerializeField] TextMeshPro			_sortBtnText;
	
	[SerializeField] UnitsSelectionGrid		_unitsSelectionGrid;

	[SerializeField] tk2dSlicedSprite		_backgroundFrame;
	[SerializeField] Transform				_btmMaskTransform;

	bool									_isInitialised;

	/// <summary>
	/// Unit chosen for a fatigue reset, set when the confirm dialog opens and read later by the OK
	/// handler.
	/// </summary>
	UserUnitData							_unitToRemoveFatique;
	
	/// <summary>
	/// Sprite ids shared by all instances; -1 means not yet looked up, so the name lookups on the
	/// grid's icon template run only on the first Initialise in the process.
	/// </summary>
	static int								_removeIconSpriteId = -1;
	static int								_lockedOverlayIconSpriteId = -1;
	static int								_leaderOverlayIconSpriteId = -1;


	#region Public Class Methods
	public void Initialise() {
		// Event wiring sits behind the flag because this runs on every switch to the tab; repeat
		// subscriptions would fire each handler more than once per event.
		if(!_isInitialised) {
			_isInitialised = true;

			if(_removeIconSpriteId < 0) {
				_removeIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("remove");
				_lockedOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("lock");
				_leaderOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("leader");
			}

			_unitsSelectionGrid.Initialise();
			_unitsSelectionGrid.OnUnitIconNeedUpdate += HandleOnUnitIconNeedUpdate;
			_unitsSelectionGrid.OnUnitClicked += HandleOnUnitClicked;

			_sortBtn.OnClick += HandleSortBtnOnClick;

			//IPHONE X Adjustments
			if(tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
				Vector3 tempMaskVector							= _btmMaskTransform.localPosition;
				tempMaskVector.y								-= 255.0f;
				_btmMaskTransform.localPosition					= tempMaskVector;

				tempMaskVector									= _backgroundFrame.dimensions;
				tempMaskVector.y								+= 255.0f;
				_backgroundFrame.dimensions						= tempMaskVector;

				_unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength				+= 255.0f;
			}
		}

		// Runs on every call so the label and its colour match the saved filter; the colour table
		// is indexed by the filter's integer value.
		_sortBtnText.text							= SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		_sortBtnText.color							= UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

		_unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value			= _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value;
		// Units are sorted before Refresh because icon index i shows Units[i - 1], so the
		// on-screen order is the list order.
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
		Refresh();
	}

	/// <summary>
	/// Sizes the grid from the unit count and redraws it, passing bruteForce straight to the grid.
	/// Integer division plus one row: 14 units give 14 / 5 + 1 = 3, and 15 units give 4.
	/// </summary>
	void Refresh(bool bruteForce = true) {
		int rowCount									= SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count / 5 + 1;
		_unitsSelectionGrid.SetContentLength(rowCount);
		_unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value			= _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value;
		_unitsSelectionGrid.Refresh(bruteForce);
	}
	#endregion

	#region Private Class Methods
	/// <summary>
	/// The selection result is ignored here.
	/// </summary>
	void HandleOnUnitClicked(int iconIdx, UnitSelectionGridUnitIcon icon) {
		HandleOnUnitClicked_SelectTeamMemberMode(iconIdx, icon);
	}

	/// <summary>
	/// Returns true when it equipped or cleared a unit and switched to the Stage tab. Returns false
	/// when the unit is already in the team or the fatigue dialog opened.
	/// </summary>
	bool HandleOnUnitClicked_SelectTeamMemberMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
		// A unit already in the team is ignored by reference comparison; the remove cell has null
		// data and skips this check.
		if(icon.AssociatedPlayerUnitData != null) {
			for(int i = 0; i < SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.Team.Length; i++) {
				if(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.Team[i] == icon.AssociatedPlayerUnitData) {
					return false;
				}
			}
		}

		// Index 0 is the remove cell: it clears the equipped unit and returns to the Stage tab.
		if(iconIdx == 0) {
			SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.SetEquippedUnit(null);
			SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Stage);
			return true;
		}
		else {
			// A unit found in the service's used units is fatigued, so instead of being equipped
			// it is offered a paid reset.
			if(SolvaraMonoSingleton<BattleTowerService>.Instance.UsedUnits.ContainsKey(icon.AssociatedPlayerUnitData.MongoId)) {
				_unitToRemoveFatique							= icon.AssociatedPlayerUnitData;

				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower", "Remove fatigue from this Sphere for " + GameGlobals.BattleTowerRemoveFatigueGemReq + " gems?", "Ok", "Cancel", true, false);
				// The shared dialog buttons keep these handlers until one of them runs, and
				// whichever runs removes both.
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick		+= HandleRemoveFatiqueOkOnClick;
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick	+= HandleRemoveFatiqueCancelOnClick;

				return false;
			}
			else {
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.SetEquippedUnit(icon.AssociatedPlayerUnitData);
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Stage);
				return true;
			}
		}
	}

	/// <summary>
	/// Unhooks both buttons first so a later dialog doesn't call back into this flow. Gems are
	/// checked before any request. With enough gems, the service's boolean result picks the
	/// message, and on success the grid is redrawn so icons show the current fatigue state.
	/// Otherwise the dialog is reused to offer the gem shop.
	/// </summary>
	void HandleRemoveFatiqueOkOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick		-= HandleRemoveFatiqueOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick	-= HandleRemoveFatiqueCancelOnClick;

		if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems >= GameGlobals.BattleTowerRemoveFatigueGemReq) {
			SolvaraMonoSingleton<BattleTowerService>.Instance.ResetFatique(_unitToRemoveFatique.MongoId, (obj) => {
				if(obj) {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower", "Fatigue removed!", "Ok", null, true, false);

					Refresh();
				}
				else {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower", "Failed to remove fatigue...", "Ok", null, true, false);
				}
			});
		}
		else {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower", "Not enough gems...\nDo you wish to purchase some?", "Ok", "Cancel", true, true);
			// The purchase pair follows the same rule: each handler removes both before acting.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick		+= HandlePurchaseGemOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick	+= HandlePurchaseGemCancelOnClick;
		}
	}

	void HandleRemoveFatiqueCancelOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick		-= HandleRemoveFatiqueOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick	-= HandleRemoveFatiqueCancelOnClick;
	}
	
	void HandlePurchaseGemOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick		-= HandlePurchaseGemOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick	-= HandlePurchaseGemCancelOnClick;

		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
	}
	
	void HandlePurchaseGemCancelOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick		-= HandlePurchaseGemOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick	-= HandlePurchaseGemCancelOnClick;
	}
	
	/// <summary>
	/// Draws one grid cell: index 0 is the remove cell, index i shows Units[i - 1], and indexes
	/// past the list hide the cell and clear its unit. With 3 units, indexes 1 to 3 show units and
	/// 4 onward are hidden.
	/// </summary>
	void HandleOnUnitIconNeedUpdate(int iconIdx, UnitSelectionGridUnitIcon icon) {
		if(iconIdx == 0) {
			icon.gameObject.SetActive(true);
			icon.IconOverlay.gameObject.SetActive(false);

			icon.Icon.gameObject.SetActive(true);
			icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _removeIconSpriteId);

			icon.CenterTextMesh.text		= string.Empty;
			icon.LowerTextMesh.text			= string.Empty;
			// Null data marks the remove cell; the click handler relies on it to skip the team
			// check.
			icon.AssociatedPlayerUnitData	= null;
		}
		else if(iconIdx - 1 < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count) {
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);

			UserUnitData userUnitData				= SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx - 1];
			icon.AssociatedPlayerUnitData			= userUnitData;

			tk2dSpriteCollectionData collData		= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(userUnitData.UnitNum);
			// Sprites are named by unit number; -1 means the collection has no such sprite, so the
			// unknown sprite from unit 1's collection is used.
			int spriteId							= collData.GetSpriteIdByName(userUnitData.UnitNum.ToString());
			if(spriteId != -1) {
				icon.Icon.SetSprite(collData, spriteId);
			}
			else {
				icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), "unknown");
			}

			bool isTeamMember = false;
			for(int i = 0; i < SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.Team.Length; i++) {
				if(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageTab.Team[i] == icon.AssociatedPlayerUnitData) {
					isTeamMember									= true;
					break;
				}
			}

			// Team membership takes precedence over fatigue. Each of the three cases sets the
			// centre text and the icon colour, so nothing from the cell's earlier draw stays.
			if(isTeamMember) {
					icon.CenterTextMesh.text							= "TEAM";
					icon.CenterTextMesh.color							= UnitsInventoryPanel.ColorTextSet;
					icon.Icon.color										= UnitsInventoryPanel.ColorIconGrey;
			}
			else {
				bool isFatigued											= SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.UsedUnits.ContainsKey(userUnitData.MongoId);
				if(isFatigued) {
					icon.CenterTextMesh.text							= "FATG";
					icon.CenterTextMesh.color							= UnitsInventoryPanel.ColorTextCost;
					icon.Icon.color										= UnitsInventoryPanel.ColorIconGrey;
				}
				else {
					icon.CenterTextMesh.text							= string.Empty;
					icon.Icon.color										= Color.white;
				}
			}

			icon.LowerTextMesh.text = UnitsInventoryPanel.FilterString(userUnitData);
			icon.LowerTextMesh.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
			// The leader overlay takes precedence over the lock overlay; with neither, the overlay
			// is hidden.
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(userUnitData)) {
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
			}
			else if(userUnitData.Lock) {
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
			}
			else {
				icon.IconOverlay.gameObject.SetActive(false);
			}
		}
		else {
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}
	
	/// <summary>
	/// Steps the saved filter to the next value, wrapping after 8: filter 3 becomes 4, and filter 8
	/// becomes 9 % 9 = 0. Units are sorted and the grid redrawn before the label updates.
	/// </summary>
	void HandleSortBtnOnClick() {
		int newSort											= ((int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter + 1);
		newSort												%= 9;

		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter	= (InventoryFilterEnum)newSort;
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
		Refresh();

		_sortBtnText.text											= SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		_sortBtnText.color											= UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
	}
	#endregion
}
