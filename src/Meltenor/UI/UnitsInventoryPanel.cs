/*
 * One unit-grid panel serves eight modes, chosen through Mode before AnimateIn: team member,
 * fusion base, evolve base, leader, selling, viewing, gallery and shards. UnitsSelectionGrid asks
 * for tile contents through OnUnitIconNeedUpdate and reports taps through OnUnitClicked, and both
 * dispatch on Mode to per-mode handlers. Refresh sizes the grid in rows of five tiles from the
 * mode's list and redraws it, and UpdateSellModeUI slides the sell bar in or out. Selling and
 * shard summons go through confirmation dialogs. Their button handlers are added per dialog and
 * removed by either button, then UserUnitDataService is called.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TMPro;

//##################################################################################
//******************************** CLASS DECLARATION *******************************
//##################################################################################
public class UnitsInventoryPanel : NonStackablePanel<UnitsInventoryPanel>
{
	/// <summary>
	/// Chooses the title, the tile list, what a tap does and where back leads. Every callback reads
	/// Mode, so a change takes effect in the grid only after AnimateIn or Refresh.
	/// </summary>
	public enum ModeEnum{
		SelectTeamMember,
		SelectMainFusionUnit,
		SelectMainEvolveUnit,
		SellUnits,
		ViewUnits,
		SelectLeader,
		Pokedex,
		ViewShards
	}
	
	
	//##################################################################################
	//******************************** INSPECTOR VARIABLE ******************************
	//##################################################################################
	[SerializeField] TextMeshPro				_titleTextMesh;
	/// <summary>
	/// Cycles the shared InventoryFilter preference. It is hidden in Pokedex and ViewShards modes,
	/// whose tiles show no filter value.
	/// </summary>
	[SerializeField] tk2dUIItem					_sortBtn;
	[SerializeField] TextMeshPro				_sortBtnText;

	/// <summary>
	/// Draws the tiles and calls back for their contents and taps. This panel also changes its
	/// scroll area's visible length, for tall screens and for the sell bar.
	/// </summary>
	[SerializeField] UnitsSelectionGrid			_unitsSelectionGrid;
	
	/// <summary>
	/// Active only in SellUnits mode. Its activeSelf also records whether the 125-unit sell-bar
	/// layout shift is in place (see UpdateSellModeUI).
	/// </summary>
	[SerializeField] GameObject					_sellBarUINode;
	[SerializeField] tk2dUIItem					_sellBtn;
	[SerializeField] TextMeshPro				_sellUnitsSelectedCountTextMesh;
	[SerializeField] TextMeshPro				_sellUnitsCoinsCountTextMesh;

	[SerializeField] AudioClip					_sellUnitsCompleteSfx;
	
	/// <summary>
	/// The frame, bottom mask and sell bar move and resize together with the scroll area's
	/// VisibleAreaLength: by 255 for tall screens and by 125 for the sell bar. This keeps the drawn
	/// area and the scroll range matched.
	/// </summary>
	[SerializeField] tk2dSlicedSprite			_backgroundFrame;
	[SerializeField] Transform					_btmMaskTransform;
	[SerializeField] Transform					_sellBarTransform;

	
	
	//##################################################################################
	//******************************** STATIC INSPECTOR VARIABLE ***********************
	//##################################################################################
	public static readonly Color				ColorIconGrey = new Color(0.7f,0.7f,0.7f,1.0f);
	/// <summary>
	/// Cyan for the "TEAM" label on units already in a team.
	/// </summary>
	public static readonly Color				ColorTextSet = new Color(0.0f,1.0f,1.0f,1.0f);
	/// <summary>
	/// Red for the "COST" label on units that would push the team over its cost limit.
	/// </summary>
	public static readonly Color				ColorTextCost = new Color(1.0f,0.3f,0.3f,1.0f);
	
	/// <summary>
	/// One colour per InventoryFilterEnum value, indexed by its number (ATK is 0, TIME is 8). The
	/// array needs the enum's nine entries, in its order, for the lookups by filter number to stay
	/// in range and match.
	/// </summary>
	public static readonly Color[]				SortColours = new[] {new Color(0,1,1),
																	 new Color(0,1,0),
																	 new Color(1,0.3f,0.3f),
																	 new Color(1,1,0.5f),
																	 new Color(0.7f,1,0.7f),
																	 new Color(1,1,0),
																	 new Color(0.85f,0.5f,1),
																	 new Color(1,1,1),
																	 new Color(1,1,0.3f)};
	//##################################################################################
	//******************************** PUBLIC INTERFACE ********************************
	//##################################################################################
	public ModeEnum Mode					{get;set;}
	public UnitsSelectionGrid UnitSelectionGrid{get{return _unitsSelectionGrid;}}
	
	/// <summary>
	/// Sets up once, then does the same on every showing. It clears the sale selection unless this
	/// panel is the unit description's back target, and sets the title and sort button from Mode.
	/// It then rebuilds the evolvable list, sorts the user's units by the current filter and
	/// refreshes the grid.
	/// </summary>
	public  override void AnimateIn(float offset=0f){
		base.AnimateIn(offset);
		
		// Subscriptions and the tall-screen layout change run once per panel instance. Running
		// them again would double every handler and shift the layout a second time.
		if(!_isInitialised){
			_isInitialised = true;
			_unitsSelectionGrid.Initialise();
			_unitsSelectionGrid.OnUnitIconNeedUpdate	+= HandleOnUnitIconNeedUpdate;
			_unitsSelectionGrid.OnUnitClicked			+= HandleOnUnitClicked;
			
			_backBtn.OnClick							+= HandleBackBtnOnClick;
			_sellBtn.OnClick							+= HandleSellBtnOnClick;
			_sortBtn.OnClick							+= HandleSortBtnOnClick;
			
			//set overlay sprites
			if(_blankIconSpriteId == -1){
				// The sprite ids are static and -1 until looked up, so the lookup runs for the
				// first instance that shows and is shared after that. Only the blank id is tested,
				// so all seven must be set together.
				_blankIconSpriteId 						= _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("blank");
				_unknownIconSpriteId 					= _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("unknown");
				_removeIconSpriteId 					= _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("remove");
				_selectedOverlayIconSpriteId 			= _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("selected");
				_lockedOverlayIconSpriteId 				= _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("lock");
				_leaderOverlayIconSpriteId 				= _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("leader");
				_shardOverlayIconSpriteId 				= _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("shard");
			}

			//modify content height due to iphone X etc phone
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f){
				// Screens more than 1.75 times as tall as wide get a taller grid. For example,
				// extents of 1125 by 2436 give about 2.17. The bottom mask and sell bar drop by
				// 255 and the frame grows by 255.
				Vector3 maskPosition                    = _btmMaskTransform.localPosition;
				maskPosition.y                         -= 255f;
				_btmMaskTransform.localPosition         = maskPosition;
				
				maskPosition                            = _sellBarTransform.localPosition;
				maskPosition.y                         -= 255f;
				_sellBarTransform.localPosition         = maskPosition;
				
				maskPosition                         	= _backgroundFrame.dimensions;
				maskPosition.y                         += 255f;
				_backgroundFrame.dimensions				= maskPosition;
				// The scroll area's visible length grows by the same 255, so the scroll range
				// matches the larger view.
				_unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength += 255f;
			
			}
				

			
			// Subscribed once with the other handlers and removed in OnDestroy.
			SolvaraMonoSingleton<UserUnitDataService>.Instance.OnSellComplete += HandleOnSellComplete;
		}
		

		// The sale selection is kept while the unit description panel's back target is this panel,
		// as after viewing a unit from here. Any other entry starts with nothing picked.
		if(SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall != this){
			_selectedUnits.Clear();
		}
		if(Mode == ModeEnum.SelectTeamMember){
			_titleTextMesh.text = "TEAM";
		}else if(Mode == ModeEnum.SelectMainFusionUnit){
			_titleTextMesh.text = "FUSION";
		}else if(Mode == ModeEnum.SelectMainEvolveUnit){
			_titleTextMesh.text = "EVOLVE";
		}else if(Mode == ModeEnum.ViewUnits){
			_titleTextMesh.text = "INVENTORY";
		}else if(Mode == ModeEnum.SellUnits){
			_titleTextMesh.text = "SELL";
		}else if(Mode == ModeEnum.Pokedex){
			_titleTextMesh.text = "GALLERY";
		}else if(Mode == ModeEnum.SelectLeader){
			_titleTextMesh.text = "SET LEADER";
		}else if(Mode == ModeEnum.ViewShards){
			_titleTextMesh.text = "SHARDS";
			// The shard lists are rebuilt here, before Refresh sizes the grid from _shardKeys.
			UpdateShardList();
		}

		if(Mode == ModeEnum.Pokedex || Mode == ModeEnum.ViewShards){
			_sortBtn.gameObject.SetActive(false);
		}else{
			_sortBtn.gameObject.SetActive(true);
		}
			
		// The button shows the filter's enum name, such as "LVL", coloured from SortColours by its
		// number.
		_sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		_sortBtnText.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
		
		if(Mode == ModeEnum.SelectMainEvolveUnit){
			// A unit is evolvable when its game data lists at least one evolved form. Refresh
			// rebuilds this same list from the same rule.
			_evolvableUnits.Clear();
			for(int i=0; i<SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; i++){
				UserUnitData thisUnitData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i];
				UnitData thisGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(thisUnitData.UnitNum);
				if(thisGameUnitData.EvolvedForms != null && thisGameUnitData.EvolvedForms.Length > 0){
					_evolvableUnits.Add(thisUnitData);
				}
			}			
		}
		// Assigns the scroll value to itself, so the scroll area applies its current position
		// again.
		_unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value = _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value;
		
		// Sorting before Refresh means the index-based update handlers read the units in the
		// current filter's order.
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
		Refresh();
	}

	protected override void OnDestroy ()
	{
		// Reference, not Instance, so destroying the panel never creates a UserUnitDataService
		// just to unsubscribe.
		if(SolvaraMonoSingleton<UserUnitDataService>.Reference) 
			SolvaraMonoSingleton<UserUnitDataService>.Reference.OnSellComplete -= HandleOnSellComplete;
		
		base.OnDestroy ();
	}


	
	/// <summary>
	/// Steps the shared filter to the next value. It then re-sorts the units, redraws the grid and
	/// relabels the button.
	/// </summary>
	void HandleSortBtnOnClick(){
		int selection = (int)(SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter);
		selection ++;
		// Wraps at the enum's nine values: TIME is 8, 8 + 1 = 9, and 9 % 9 = 0 gives ATK. The 9
		// has to match InventoryFilterEnum's count.
		selection %= 9;
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = (InventoryFilterEnum)selection;
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
		Refresh();
		_sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		_sortBtnText.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
	}
	
	public override void AnimateOut(bool setInactiveAfterAnimateOut){
		// Clears the grid and the evolvable list before the base animation. _selectedUnits is left
		// for AnimateIn to keep or clear.
		_unitsSelectionGrid.Clear();
		_evolvableUnits.Clear();
		
		base.AnimateOut(setInactiveAfterAnimateOut);
	}

	//##################################################################################
	//******************************** PRIVATE VAR *************************************
	//##################################################################################
	static int _removeIconSpriteId 							= -1;
	/// <summary>
	/// Sprite ids in the icon sprite collection, shared by all instances. -1 means not looked up
	/// yet.
	/// </summary>
	static int _blankIconSpriteId 							= -1;
	static int _unknownIconSpriteId 						= -1;
	static int _selectedOverlayIconSpriteId 				= -1;
	static int _lockedOverlayIconSpriteId 					= -1;
	static int _leaderOverlayIconSpriteId 					= -1;
	static int _shardOverlayIconSpriteId					= -1;

	/// <summary>
	/// Guards the one-time setup in AnimateIn.
	/// </summary>
	bool 													_isInitialised = false;

	/// <summary>
	/// Units picked for sale, at most 10 (the limit is enforced on tap). The n/10 counter and the
	/// coin total are computed from this list.
	/// </summary>
	List<UserUnitData> 										_selectedUnits = new List<UserUnitData>(10);
	/// <summary>
	/// Filled only for SelectMainEvolveUnit. The evolve-mode update handler indexes tiles into it.
	/// </summary>
	List<UserUnitData>										_evolvableUnits = new List<UserUnitData>(10);
	
	//shard mode
	List<int> 												_shardKeys = new List<int>();
	/// <summary>
	/// Parallel lists: the same index gives one unit number in _shardKeys and its shard count in
	/// _shardValues. In ViewShards mode the tile index picks that entry.
	/// </summary>
	List<int> 												_shardValues = new List<int>();
	/// <summary>
	/// The unit number chosen when the summon dialog opens, read when Ok is pressed.
	/// </summary>
	int 													_shardSummonUnitNum;
	

	//##################################################################################
	//******************************** PRIVATE METHOD **********************************
	//##################################################################################
	
	private void Refresh(bool bruteForce=true){
		// Sizes the grid in rows of five for the current mode, redraws it (bruteForce is passed on
		// to the grid) and updates the sell bar.
		int length;
		if(Mode == ModeEnum.SelectMainEvolveUnit){
			_evolvableUnits.Clear();
			for(int i=0; i<SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; i++){
				UserUnitData thisUnitData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i];
				UnitData thisGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(thisUnitData.UnitNum);
				if(thisGameUnitData.EvolvedForms != null && thisGameUnitData.EvolvedForms.Length > 0){
					_evolvableUnits.Add(thisUnitData);
				}
			}
			// count/5 + 1 rows. For example, 7 evolvable units give 7/5 + 1 = 2 rows, and the 3
			// spare tiles are hidden by the update handler.
			length = (_evolvableUnits.Count)/5 + 1;
		}else if(Mode == ModeEnum.Pokedex){
			// The gallery shows every unit. Units.Length 23 gives 22/5 + 1 = 5 rows, the same as
			// rounding 23/5 up, for unit numbers 1 to 23.
			length = (SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length-1)/5 + 1;
		}else if(Mode == ModeEnum.SelectTeamMember){
			// Tile 0 is the remove tile, so there are count + 1 tiles. 12 units give 13 tiles in
			// 12/5 + 1 = 3 rows, with 2 of the 15 slots hidden.
			length = (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count)/5 + 1;
		}else if(Mode == ModeEnum.ViewUnits){
			// Tile 0 holds the box-space counter, so count + 1 tiles again fit in count/5 + 1
			// rows.
			length = (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count)/5 + 1;
		}else if(Mode == ModeEnum.ViewShards){
			// One tile per unit with shards. With 5 entries this gives 2 rows, the second one
			// hidden.
			length = (_shardKeys.Count)/5 + 1;
		}else{
			// For example, 10 units give 9/5 + 1 = 2 rows, which is 10/5 rounded up.
			length = (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count-1)/5 + 1; //-1 due to the fact that we don't want to display the main unit
		}
		
		// The row count is set before the scroll value is applied again and the grid redraws, so
		// both use the new length.
		_unitsSelectionGrid.SetContentLength(length);
		_unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value = _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value;
		_unitsSelectionGrid.Refresh(bruteForce);
		// The sell bar is updated last, so its counter and coin total reflect the current
		// _selectedUnits.
		UpdateSellModeUI();
	}
	

	
	///////////////////////
	//### CALLBACKS #######
	///////////////////////
	void HandleBackBtnOnClick(){
		// Back leads to the panel each mode is opened from: the team panel, the units panel, the
		// home button for SelectLeader, or settings for the gallery.
		if(Mode == ModeEnum.SelectTeamMember){
			SolvaraMonoSingletonPanel<TeamPanel>.Instance.AnimateIn();
		}else if(Mode == ModeEnum.SelectMainFusionUnit){
			SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
		}else if(Mode == ModeEnum.SelectMainEvolveUnit){
			SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
		}else if(Mode == ModeEnum.ViewUnits){
			SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
		}else if(Mode == ModeEnum.SellUnits){
			SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
		}else if(Mode == ModeEnum.ViewShards){
			SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
		}else if(Mode == ModeEnum.SelectLeader){
			SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
		}else if(Mode == ModeEnum.Pokedex){
			SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn();
		}
		
	}
	
	
	void HandleOnUnitClicked( int iconIdx, UnitSelectionGridUnitIcon icon){
		// Taps are ignored unless the panel is showing.
		if(!_isShowing) return;
		
		// A mode sets clickResult to false to reject the tap, which plays the shake below.
		bool clickResult = true;
		if(Mode == ModeEnum.SelectTeamMember){
			clickResult = HandleOnUnitClicked_SelectTeamMemberMode(iconIdx, icon);
		}else if(Mode == ModeEnum.SelectMainFusionUnit){
			UnitData fuserUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);
			// Units whose MaxLvl is 1 cannot be fusion bases. The grid greys them.
			if(fuserUnitData.MaxLvl == 1){
				clickResult = false;
			}else{
				SolvaraMonoSingletonPanel<FusionPanel>.Instance.MainUnit = icon.AssociatedPlayerUnitData;
				SolvaraMonoSingletonPanel<FusionPanel>.Instance.AnimateIn();
			}
		}else if(Mode == ModeEnum.SelectMainEvolveUnit){
			UnitData fuserUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);
			if(icon.AssociatedPlayerUnitData == null || fuserUnitData.MaxLvl == 1){
				clickResult = false;
			}else{
				SolvaraMonoSingletonPanel<EvolvePanel>.Instance.UserBaseUnit = icon.AssociatedPlayerUnitData;
				SolvaraMonoSingletonPanel<EvolvePanel>.Instance.AnimateIn();
			}
		}else if(Mode == ModeEnum.ViewUnits){
			if(icon.AssociatedPlayerUnitData==null){
				clickResult = false;
			}else{
				// Makes this panel the description's back target, so returning keeps the sale
				// selection (see AnimateIn).
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = icon.AssociatedPlayerUnitData;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
			}
		}else if(Mode == ModeEnum.SellUnits){
			clickResult = HandleonUnitClicked_SellUnitsMode(iconIdx, icon);
		}else if(Mode == ModeEnum.SelectLeader){
			clickResult = HandleonUnitClicked_SelectLeaderMode(iconIdx, icon);
		}else if(Mode == ModeEnum.Pokedex){
			// Tile i is unit number i + 1, so tile 4 asks for unit 5. BinarySearch needs
			// UnitsOwnedBefore sorted ascending, and a negative result means the unit was never
			// owned, so the tap is rejected.
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.BinarySearch(iconIdx+1)<0){
				clickResult = false;
			}else{
				// A bare UserUnitData holding only the unit number is enough to show that unit's
				// description.
				UserUnitData showUnitData = new UserUnitData();
				showUnitData.UnitNum = iconIdx+1;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = showUnitData;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
			}
		}else if(Mode == ModeEnum.ViewShards){
			clickResult = HandleOnUnitClicked_ViewShardsMode(iconIdx, icon);
		}
		
		if(!clickResult){
			// Skipped while any tween on the icon is running, so repeated taps cannot stack shakes
			// and leave the icon out of place.
			if(Go.tweensWithTarget(icon.transform, true).Count>0) return;
			// Three relative moves on x (+7, -14, +7) over 0.05 + 0.1 + 0.05 = 0.2 seconds end
			// where the icon started.
			TweenChain shakeTweenChain = new TweenChain();
			shakeTweenChain.append(Go.to(icon.transform, 0.05f, new TweenConfig().localPosition(new Vector3(7.0f,0,0), true).setEaseType(EaseType.QuadOut)));
			shakeTweenChain.append(Go.to(icon.transform, 0.1f, new TweenConfig().localPosition(new Vector3(-14.0f,0,0), true).setEaseType(EaseType.QuadInOut)));
			shakeTweenChain.append(Go.to(icon.transform, 0.05f, new TweenConfig().localPosition(new Vector3(7.0f,0,0), true).setEaseType(EaseType.QuadIn)));
			shakeTweenChain.play();
		}
	}
	
	bool HandleOnUnitClicked_SelectTeamMemberMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		// Units already in the team being modified are rejected.
		if(icon.AssociatedPlayerUnitData != null && SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(icon.AssociatedPlayerUnitData, SolvaraMonoSingletonPanel<TeamPanel>.Instance.CurTeamModifying)){
			return false;
		}else{
			if(iconIdx == 0){ //remove unit, go back to manager
				SolvaraMonoSingletonPanel<TeamPanel>.Instance.ChangeCurModifyingSlotToUnit(null);
				SolvaraMonoSingletonPanel<TeamPanel>.Instance.AnimateIn();
				return true;
			}else{
				UnitData newUnitGameData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);
				// The unit's cost plus CurModifyingTeamCost must not exceed the team's maximum
				// cost. With a maximum of 50 and 42 in use, cost 8 gives 50 and is accepted, while
				// cost 9 gives 51 and is rejected.
				if(newUnitGameData.Cost + SolvaraMonoSingletonPanel<TeamPanel>.Instance.CurModifyingTeamCost <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeamMaxCost()){
					SolvaraMonoSingletonPanel<TeamPanel>.Instance.ChangeCurModifyingSlotToUnit(icon.AssociatedPlayerUnitData);
					SolvaraMonoSingletonPanel<TeamPanel>.Instance.AnimateIn();
					return true;
				}				
			}
		}
		// Reached when the cost check fails.
		return false;

	}
	
	/// <summary>
	/// Team units and locked units cannot be picked. A tap toggles the unit in _selectedUnits, up
	/// to 10, and sets its overlay directly instead of redrawing the grid.
	/// </summary>
	bool HandleonUnitClicked_SellUnitsMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		UserUnitData thisUnitData = icon.AssociatedPlayerUnitData;
		if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(thisUnitData)){return false;}
		if(thisUnitData.Lock){return false;}
		
		if(_selectedUnits.Contains(thisUnitData)){
			_selectedUnits.Remove(thisUnitData);
			icon.IconOverlay.gameObject.SetActive(false);
		}else{
			if(_selectedUnits.Count < 10){
				_selectedUnits.Add(thisUnitData);
				icon.IconOverlay.gameObject.SetActive(true);
				// The selected overlay comes from the collection used for unit 1, as the remove
				// and unknown sprites do.
				icon.IconOverlay.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _selectedOverlayIconSpriteId);
			}else{
				return false;
			}
		}
		// Updates the n/10 counter and coin total after each toggle.
		UpdateSellModeUI();
		return true;
	}
	
	/// <summary>
	/// Sets the leader locally and through UserUnitDataService, updates the adventure map's leader,
	/// goes home and refreshes the top bar.
	/// </summary>
	bool HandleonUnitClicked_SelectLeaderMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		if(icon.AssociatedPlayerUnitData == null){
			return false;
		}
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit = icon.AssociatedPlayerUnitData;
		SolvaraMonoSingleton<UserUnitDataService>.Instance.SetLeaderUnit(icon.AssociatedPlayerUnitData);
		SolvaraMonoSingleton<AdventureMap>.Instance.UpdateLeaderUnit(icon.AssociatedPlayerUnitData.UnitNum);
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
		SolvaraMonoSingleton<MainMenuTopBar>.Instance.UpdateUI();
		return true;
	}
	
	bool HandleOnUnitClicked_ViewShardsMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		// Below 100 shards the tap only explains. It still returns true, so no shake plays.
		if(_shardValues[iconIdx] < 100){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Shards", "Collect 100 shards to summon this Sphere.", "Ok", null, true, false);
		}else{
			_shardSummonUnitNum = _shardKeys[iconIdx];
			// The Ok and Cancel handlers are added for this dialog only. Each button's handler
			// removes both, so neither fires for a later dialog.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleShardSummonOkOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleShardSummonCancelOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Shard Summon", "Do you wish to consume 100 shards to summon this Sphere?", "Ok", "Cancel", true, false);
		}
		return true;
	}
	
	void HandleShardSummonOkOnClick(){
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleShardSummonOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleShardSummonCancelOnClick;
		
		// Runs when the service answers. It shows the summon animation with the new unit, then
		// rebuilds the shard lists before Refresh, so the counts and the grid length match.
		SolvaraMonoSingleton<UserUnitDataService>.Instance.ShardSummon(_shardSummonUnitNum, (UserUnitDataService.ShardSummonReturnData returnData)=>{
			SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.SummonedUnits = new UserUnitData[]{returnData.Unit};
			SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.AnimateIn();
			
			// Makes this panel the back target for the unit description.
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
			
			UpdateShardList();
			Refresh();			
		});
	}
	
	void HandleShardSummonCancelOnClick(){
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleShardSummonOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleShardSummonCancelOnClick;
	}
	
	/// <summary>
	/// The grid calls this for each tile it fills, with the tile's index. It dispatches on Mode, as
	/// taps do.
	/// </summary>
	void HandleOnUnitIconNeedUpdate( int iconIdx, UnitSelectionGridUnitIcon icon){
		if(Mode == ModeEnum.SelectTeamMember){
			HandleOnUnitIconNeedUpdate_SelectTeamMemberMode(iconIdx, icon);
		}else if(Mode == ModeEnum.SelectMainFusionUnit){
			HandleOnUnitIconNeedUpdate_SelectMainFusionUnitMode(iconIdx, icon);
		}else if(Mode == ModeEnum.SelectMainEvolveUnit){
			HandleOnUnitIconNeedUpdate_SelectMainEvolveUnitMode(iconIdx, icon);
		}else if(Mode == ModeEnum.SellUnits){
			HandleOnUnitIconNeedUpdate_SellUnitsMode(iconIdx, icon);
		}else if(Mode == ModeEnum.ViewUnits){
			HandleOnUnitIconNeedUpdate_ViewUnitsMode(iconIdx, icon);
		}else if(Mode == ModeEnum.SelectLeader){
			HandleOnUnitIconNeedUpdate_SelectLeaderMode(iconIdx, icon);
		}else if(Mode == ModeEnum.Pokedex){
			HandleOnUnitIconNeedUpdate_PokedexMode(iconIdx, icon);
		}else if(Mode == ModeEnum.ViewShards){
			HandleOnUnitIconNeedUpdate_ViewShardsMode(iconIdx, icon);
		}
	}
	
	
	/// <summary>
	/// Tile 0 is the remove tile and tile i &gt; 0 shows user unit i - 1. Tiles past the units are
	/// hidden and their unit cleared.
	/// </summary>
	void HandleOnUnitIconNeedUpdate_SelectTeamMemberMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		if(iconIdx == 0){
			icon.gameObject.SetActive(true);
			icon.IconOverlay.gameObject.SetActive(false);
			icon.Icon.gameObject.SetActive(true);
			icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _removeIconSpriteId);
			icon.CenterTextMesh.text = string.Empty;
			icon.LowerTextMesh.text = string.Empty;
			// No unit on the remove tile tells the tap handler's team check to let it through.
			icon.AssociatedPlayerUnitData = null;
		}else if(iconIdx-1 < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count){
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);
			
			UserUnitData thisPlayerUnitData  	= SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx-1];
			icon.AssociatedPlayerUnitData 		= thisPlayerUnitData;
			
			// The icon sprite is named after the unit number in the unit's collection. A -1 id
			// means no such sprite, and the unknown sprite from unit 1's collection is shown
			// instead.
			tk2dSpriteCollectionData thisIconSpriteCollection 	= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(thisPlayerUnitData.UnitNum);
			int thisIconSpriteId				= thisIconSpriteCollection.GetSpriteIdByName(thisPlayerUnitData.UnitNum.ToString());
			if(thisIconSpriteId != -1){
				icon.Icon.SetSprite(thisIconSpriteCollection, thisIconSpriteId);
			}else{
				icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId); //in case of new job class...
			}
			
			UnitData thisGameUnitData	= SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(thisPlayerUnitData.UnitNum);
			// Units in the team shown get "TEAM". Units that would push the team being modified
			// over its cost limit get "COST", using the same sum as the tap check. Both grey the
			// icon.
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(thisPlayerUnitData, SolvaraMonoSingletonPanel<TeamPanel>.Instance.CurTeamShown)){
				icon.CenterTextMesh.text = "TEAM";
				icon.CenterTextMesh.color = ColorTextSet;
				icon.Icon.color = ColorIconGrey;
			}else if(thisGameUnitData.Cost + SolvaraMonoSingletonPanel<TeamPanel>.Instance.CurModifyingTeamCost > SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeamMaxCost()){
				icon.CenterTextMesh.text = "COST";
				icon.CenterTextMesh.color = ColorTextCost;
				icon.Icon.color = ColorIconGrey;
			}else{
				icon.CenterTextMesh.text = string.Empty;
				icon.Icon.color = Color.white;
			}
			
			// The lower text shows the current filter's value (see FilterString) in that filter's
			// colour.
			icon.LowerTextMesh.text = FilterString(thisPlayerUnitData);
			icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
			
			// Overlay priority is leader, then lock; otherwise the overlay is hidden.
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(thisPlayerUnitData)){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else if(thisPlayerUnitData.Lock){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else{
				icon.IconOverlay.gameObject.SetActive(false);
			}
		}else{
			// Hidden tiles keep no unit, so taps on them find none.
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
		
	}
	
	/// <summary>
	/// Tile i is user unit i. Units with MaxLvl 1 are greyed, matching the tap rejection in fusion
	/// mode.
	/// </summary>
	void HandleOnUnitIconNeedUpdate_SelectMainFusionUnitMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		if(iconIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count){
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);
			
			UserUnitData thisPlayerUnitData  	= SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx];
			icon.AssociatedPlayerUnitData 		= thisPlayerUnitData;
			
			tk2dSpriteCollectionData thisIconSpriteCollection 	= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(thisPlayerUnitData.UnitNum);
			int thisIconSpriteId				= thisIconSpriteCollection.GetSpriteIdByName(thisPlayerUnitData.UnitNum.ToString());
			if(thisIconSpriteId != -1){
				icon.Icon.SetSprite(thisIconSpriteCollection, thisIconSpriteId);
			}else{
				icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId); //in case of new job class...
			}
			
			UnitData fuserUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);
			if(fuserUnitData.MaxLvl == 1){
				icon.Icon.color = ColorIconGrey;
			}else{
				icon.Icon.color = Color.white;
			}
			
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(thisPlayerUnitData)){
				icon.CenterTextMesh.text = "TEAM";
				icon.CenterTextMesh.color = ColorTextSet;
			}else{
				icon.CenterTextMesh.text = string.Empty;
			}
			
			icon.LowerTextMesh.text = FilterString(thisPlayerUnitData);
			icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
			
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(thisPlayerUnitData)){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else if(thisPlayerUnitData.Lock){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else{
				icon.IconOverlay.gameObject.SetActive(false);
			}
		}else{
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}
	
	/// <summary>
	/// Tiles index _evolvableUnits, so AnimateIn or Refresh must have built it for this mode.
	/// </summary>
	void HandleOnUnitIconNeedUpdate_SelectMainEvolveUnitMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		if(iconIdx < _evolvableUnits.Count){
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);
			
			UserUnitData thisPlayerUnitData  	= _evolvableUnits[iconIdx];
			icon.AssociatedPlayerUnitData 		= thisPlayerUnitData;
			
			tk2dSpriteCollectionData thisIconSpriteCollection 	= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(thisPlayerUnitData.UnitNum);
			int thisIconSpriteId				= thisIconSpriteCollection.GetSpriteIdByName(thisPlayerUnitData.UnitNum.ToString());
			if(thisIconSpriteId != -1){
				icon.Icon.SetSprite(thisIconSpriteCollection, thisIconSpriteId);
			}else{
				icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId); //in case of new job class...
			}

			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(thisPlayerUnitData)){
				icon.CenterTextMesh.text = "TEAM";
				icon.CenterTextMesh.color = ColorTextSet;
			}else{
				icon.CenterTextMesh.text = string.Empty;
			}
			
			icon.LowerTextMesh.text = FilterString(thisPlayerUnitData);
			icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
			
			UnitData fuserUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);
			if(fuserUnitData.MaxLvl == 1){
				icon.Icon.color = ColorIconGrey;
			}else{
				icon.Icon.color = Color.white;
			}
			
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(thisPlayerUnitData)){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else if(thisPlayerUnitData.Lock){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else{
				icon.IconOverlay.gameObject.SetActive(false);
			}
		}else{
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}
	
	/// <summary>
	/// Team and locked units are greyed, since taps on them are rejected. The overlay shows leader,
	/// lock or the selected mark, in that order.
	/// </summary>
	void HandleOnUnitIconNeedUpdate_SellUnitsMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		if(iconIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count){
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);
			
			UserUnitData thisPlayerUnitData  	= SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx];
			icon.AssociatedPlayerUnitData 		= thisPlayerUnitData;
			
			tk2dSpriteCollectionData thisIconSpriteCollection 	= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(thisPlayerUnitData.UnitNum);
			int thisIconSpriteId				= thisIconSpriteCollection.GetSpriteIdByName(thisPlayerUnitData.UnitNum.ToString());
			if(thisIconSpriteId != -1){
				icon.Icon.SetSprite(thisIconSpriteCollection, thisIconSpriteId);
			}else{
				icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId); //in case of new job class...
			}
			
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(thisPlayerUnitData)){
				icon.CenterTextMesh.text = "TEAM";
				icon.CenterTextMesh.color = ColorTextSet;
				icon.Icon.color = ColorIconGrey;
			}else if(thisPlayerUnitData.Lock){
				icon.CenterTextMesh.text = string.Empty;
				icon.Icon.color = ColorIconGrey;
			}else{
				icon.CenterTextMesh.text = string.Empty;
				icon.Icon.color = Color.white;
			}
			
			icon.LowerTextMesh.text = FilterString(thisPlayerUnitData);
			icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
			
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(thisPlayerUnitData)){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else if(thisPlayerUnitData.Lock){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else if(_selectedUnits.Contains(thisPlayerUnitData)){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_selectedOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else{
				icon.IconOverlay.gameObject.SetActive(false);
			}
		}else{
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}
	
	/// <summary>
	/// Tile 0 shows units owned over box space. For example, "52/50" shows in red because 52 &gt;
	/// 50. Tile i &gt; 0 shows user unit i - 1.
	/// </summary>
	void HandleOnUnitIconNeedUpdate_ViewUnitsMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		if(iconIdx == 0){
			icon.gameObject.SetActive(true);
			icon.CenterTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count + "/" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace;
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace){
				icon.CenterTextMesh.color = SolvaraColor.Red;
			}else{
				icon.CenterTextMesh.color = Color.white;
			}
			icon.LowerTextMesh.text = "SPACE";
			icon.LowerTextMesh.color = Color.white;
			icon.Icon.gameObject.SetActive(false);
			icon.IconOverlay.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}else if(iconIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count + 1){
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);
			icon.Icon.color = Color.white;
			UserUnitData thisPlayerUnitData  	= SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx-1];
			icon.AssociatedPlayerUnitData 		= thisPlayerUnitData;
			
			tk2dSpriteCollectionData thisIconSpriteCollection 	= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(thisPlayerUnitData.UnitNum);
			int thisIconSpriteId				= thisIconSpriteCollection.GetSpriteIdByName(thisPlayerUnitData.UnitNum.ToString());
			if(thisIconSpriteId != -1){
				icon.Icon.SetSprite(thisIconSpriteCollection, thisIconSpriteId);
			}else{
				icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId); //in case of new job class...
			}
			
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(thisPlayerUnitData)){
				icon.CenterTextMesh.text = "TEAM";
				icon.CenterTextMesh.color = ColorTextSet;
			}else{
				icon.CenterTextMesh.text = string.Empty;
			}
			
			icon.LowerTextMesh.text = FilterString(thisPlayerUnitData);
			icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
			
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(thisPlayerUnitData)){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else if(thisPlayerUnitData.Lock){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else{
				icon.IconOverlay.gameObject.SetActive(false);
			}
		}else{
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}
	
	
	void HandleOnUnitIconNeedUpdate_SelectLeaderMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		// Tile i is user unit i, with no offset tile.
		if(iconIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count){
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);
			
			UserUnitData thisPlayerUnitData  	= SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx];
			icon.AssociatedPlayerUnitData 		= thisPlayerUnitData;
			
			tk2dSpriteCollectionData thisIconSpriteCollection 	= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(thisPlayerUnitData.UnitNum);
			int thisIconSpriteId				= thisIconSpriteCollection.GetSpriteIdByName(thisPlayerUnitData.UnitNum.ToString());
			if(thisIconSpriteId != -1){
				icon.Icon.SetSprite(thisIconSpriteCollection, thisIconSpriteId);
			}else{
				icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId); //in case of new job class...
			}
			// string.Compare returns 0 when the leader's MongoId equals this unit's, and that unit
			// gets the "TEAM" label.
			if(string.Compare(SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit.MongoId, thisPlayerUnitData.MongoId)==0){
				icon.CenterTextMesh.text = "TEAM";
				icon.CenterTextMesh.color = ColorTextSet;
			}else{
				icon.CenterTextMesh.text = string.Empty;
			}
			
			icon.LowerTextMesh.text = FilterString(thisPlayerUnitData);
			icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
			
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(thisPlayerUnitData)){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else if(thisPlayerUnitData.Lock){
				icon.IconOverlay.gameObject.SetActive(true);
				icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
				icon.IconOverlay.color = Color.white;
			}else{
				icon.IconOverlay.gameObject.SetActive(false);
			}
		}else{
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}
	/// <summary>
	/// Tile i shows unit number i + 1, with the number below it. Units never owned show the unknown
	/// sprite, and tiles carry no user unit.
	/// </summary>
	void HandleOnUnitIconNeedUpdate_PokedexMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		if(iconIdx <SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length){
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);
			icon.AssociatedPlayerUnitData = null;
			
			int unitNum = iconIdx + 1;
			tk2dSpriteCollectionData thisIconSpriteCollection 	= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum);
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.BinarySearch(unitNum)>=0){
				int thisIconSpriteId				= thisIconSpriteCollection.GetSpriteIdByName(unitNum.ToString());
				if(thisIconSpriteId != -1){
					icon.Icon.SetSprite(thisIconSpriteCollection, thisIconSpriteId);
				}else{
					icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId); //in case of new job class...
				}
			}else{
				icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
			}
			icon.Icon.color = Color.white;
			icon.CenterTextMesh.text = string.Empty;
			icon.LowerTextMesh.text = unitNum.ToString();
			icon.LowerTextMesh.color = Color.white;
			
			icon.IconOverlay.gameObject.SetActive(false);
		}else{
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}
	
	/// <summary>
	/// Shows each unit's shard count with the shard overlay. Under 100 shards, the icon and overlay
	/// are greyed.
	/// </summary>
	private void HandleOnUnitIconNeedUpdate_ViewShardsMode(int iconIdx, UnitSelectionGridUnitIcon icon){
		icon.AssociatedPlayerUnitData = null;
		if(iconIdx < _shardKeys.Count){
			int unitNum = _shardKeys[iconIdx];
			icon.gameObject.SetActive(true);
			icon.Icon.gameObject.SetActive(true);
			
			tk2dSpriteCollectionData thisIconSpriteCollection 	= SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum);
			int thisIconSpriteId				= thisIconSpriteCollection.GetSpriteIdByName(unitNum.ToString());
			if(thisIconSpriteId != -1){
				icon.Icon.SetSprite(thisIconSpriteCollection, thisIconSpriteId);
			}else{
				icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId); //in case of new unit...
			}
			
			int val = _shardValues[iconIdx];
			if(val < 100){
				icon.Icon.color = ColorIconGrey;
				icon.IconOverlay.color = ColorIconGrey;
			}else{
				icon.Icon.color = Color.white;
				icon.IconOverlay.color = Color.white;
			}
			icon.CenterTextMesh.text = string.Empty;
			icon.LowerTextMesh.text = val.ToString();
			icon.LowerTextMesh.color = Color.white;
			
			icon.IconOverlay.gameObject.SetActive(true);
			icon.IconOverlay.SetSprite(_shardOverlayIconSpriteId);
		}else{
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}
	
	
	
	/// <summary>
	/// The sell bar's activeSelf tells whether the 125 shift is in place, so the shift is applied
	/// or undone once per change into or out of SellUnits mode, not on every call. It must be read
	/// before the SetActive calls below.
	/// </summary>
	private void UpdateSellModeUI(){
		if(Mode == ModeEnum.SellUnits){
			if(!_sellBarUINode.activeSelf){ //just activated
				// Entering sell mode raises the mask and bar by 125, and shrinks the frame and the
				// visible scroll length by 125, making room for the bar.
				Vector3 maskPosition                    = _btmMaskTransform.localPosition;
				maskPosition.y                         += 125f;
				_btmMaskTransform.localPosition         = maskPosition;
				
				maskPosition                            = _sellBarTransform.localPosition;
				maskPosition.y                         += 125f;
				_sellBarTransform.localPosition         = maskPosition;
				
				maskPosition                         	= _backgroundFrame.dimensions;
				maskPosition.y                         -= 125f;
				_backgroundFrame.dimensions				= maskPosition;
				_unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength -= 125f;
			}
			_sellBarUINode.SetActive(true);
			_sellUnitsSelectedCountTextMesh.text = _selectedUnits.Count + "/10";
			// "n0" adds group separators in the current culture's format, such as 12,500 in
			// English.
			_sellUnitsCoinsCountTextMesh.text = CalCoinsFromSelling().ToString("n0");
		}else{
			if(_sellBarUINode.activeSelf){ //just deactivated
				// Leaving sell mode undoes the same 125 shift in reverse.
				Vector3 maskPosition                    = _btmMaskTransform.localPosition;
				maskPosition.y                         -= 125f;
				_btmMaskTransform.localPosition         = maskPosition;
				
				maskPosition                            = _sellBarTransform.localPosition;
				maskPosition.y                         -= 125f;
				_sellBarTransform.localPosition         = maskPosition;

				maskPosition                         	= _backgroundFrame.dimensions;
				maskPosition.y                         += 125f;
				_backgroundFrame.dimensions				= maskPosition;
				_unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength += 125f;
			}
			_sellBarUINode.SetActive(false);
		}
	}
	
	/// <summary>
	/// Checks in order: an empty selection, then a leader among the picks, then the rarity warning;
	/// only after these does the confirmation open.
	/// </summary>
	void HandleSellBtnOnClick(){
		if(_selectedUnits.Count <= 0){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Inventory", "No units selected", "Ok", null, true, false);
			return;
		}
		for(int i=0; i<_selectedUnits.Count; i++){
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(_selectedUnits[i])){
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Inventory", "Leader unit cannot be sold!", "Ok", null, true, false);
				return;
			}
		}
		bool rareUnitIncluded = false;
		for(int i=0; i<_selectedUnits.Count; i++){
			UnitData thisUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
			// Rarity 3 or above counts as rare and adds a red warning line (a TextMesh Pro colour
			// tag).
			if(thisUnitData.Rarity >= 3){
				rareUnitIncluded = true;
			}
		}
		string content = "";
		if(rareUnitIncluded) content = "\n<#ff5555>Selected units contains Rare Monster(s)!";
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Inventory", "Sell the selected units for " + CalCoinsFromSelling() + " coins?" + content, "Ok", "Cancel", true, true);
		// The handlers are added after the dialog is filled, and either button removes both.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleSellUnitsDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleSellUnitsDialogCancelBtnOnClick;
	}
	
	void HandleSellUnitsDialogOkBtnOnClick(){
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleSellUnitsDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleSellUnitsDialogCancelBtnOnClick;
		// Sends a copy of the selection. The list itself is cleared only in HandleOnSellComplete.
		SolvaraMonoSingleton<UserUnitDataService>.Instance.SellUnits(_selectedUnits.ToArray());
	}

	/// <summary>
	/// Runs on the service's OnSellComplete.
	/// </summary>
	void HandleOnSellComplete(UserUnitDataService.SellUnitsReturnData returnData){
		
		SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn();
		// The coin reward is computed from _selectedUnits before they are cleared below. Clearing
		// first would make it 0.
		SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = new RewardData[]{new RewardData(){Qty=CalCoinsFromSelling()}};
		
		_selectedUnits.Clear();
		Refresh();
	}
	
	void HandleSellUnitsDialogCancelBtnOnClick(){
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleSellUnitsDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleSellUnitsDialogCancelBtnOnClick;
	}
	
	
	///Utility Functions//
	public static string FilterString(UserUnitData userUnitData){
		// The shown stat is floor((base + gain × (level − 1)) × attribute multiplier). For
		// example, AtkBase 100, AtkGain 5, level 11 and multiplier 1.5 give (100 + 50) × 1.5 =
		// 225. LVL gives "level/max", RARE a Roman numeral (4 → "IV"), and ELEM and TIME show
		// nothing.
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
		// The current level comes from the unit's experience on its curve, limited by MaxLvl.
		int lvl =userUnitData.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
		switch(SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter){
		case InventoryFilterEnum.ATK:
			int curVal=Mathf.FloorToInt((unitData.AtkBase + (unitData.AtkGain* (lvl-1)))*UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, userUnitData.AttrType));
			return curVal.ToString();
		case InventoryFilterEnum.COST:
			return unitData.Cost.ToString();
		case InventoryFilterEnum.ELEM:
			return string.Empty;
		case InventoryFilterEnum.HP:
			curVal=Mathf.FloorToInt((unitData.HPBase + (unitData.HPGain* (lvl-1)))*UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, userUnitData.AttrType));
			return curVal.ToString();
		case InventoryFilterEnum.LVL:
			return lvl.ToString()+"/"+unitData.MaxLvl;
		case InventoryFilterEnum.RARE:
			return Utility.ToRoman(unitData.Rarity);
		case InventoryFilterEnum.REC:
			curVal=Mathf.FloorToInt((unitData.RecBase + (unitData.RecGain* (lvl-1)))*UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, userUnitData.AttrType));
			return curVal.ToString();
		case InventoryFilterEnum.SPD:
			curVal=Mathf.FloorToInt((unitData.SpdBase + (unitData.SpdGain* (lvl-1)))*UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, userUnitData.AttrType));
			return curVal.ToString();
		case InventoryFilterEnum.TIME:
			return string.Empty;
		default:
			return string.Empty;
		}
	}
	
	
	/// <summary>
	/// Each unit is worth SellValue + (level − 1) × SellValueLvl. With SellValue 100, SellValueLvl
	/// 10 and level 5 that is 140. An empty selection gives 0.
	/// </summary>
	private int CalCoinsFromSelling(){
		int total = 0;
		for(int i=0; i<_selectedUnits.Count; i++){
			UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
			
			total += unitData.SellValue + (_selectedUnits[i].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl)-1) * unitData.SellValueLvl;
		}
		return total;
	}

	/// <summary>
	/// Rebuilds the parallel lists from User.Shards in the dictionary's enumeration order, keeping
	/// only counts above 0. Keys are unit numbers as strings, read with int.Parse, which throws on
	/// a key that is not a number.
	/// </summary>
	private void UpdateShardList(){
		_shardKeys.Clear();
		_shardValues.Clear();
		foreach(KeyValuePair<string, int> pair in SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards){
			if(pair.Value > 0){
				_shardKeys.Add(int.Parse(pair.Key));
				_shardValues.Add(pair.Value);
			}
		}
	}
	
	
}
