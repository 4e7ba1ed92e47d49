/*
 * Lets the player pick up to ten material units to fuse into MainUnit, previewing the exp gain,
 * blessing changes and coin cost before handing the fusion to UserUnitDataService. MainUnit must
 * be set before AnimateIn, which dereferences it at once. AnimateIn wires the events once,
 * rebuilds the grid list from the user's units minus MainUnit, and starts a coroutine that eases
 * the exp preview. Grid callbacks draw icons and toggle the selection, and each successful toggle
 * calls UpdateUI to recompute exp, blessings and cost. Fusing goes through a confirm dialog,
 * FuseUnits, the completion event, the animation panel, and finally a coroutine that rebuilds the
 * grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FusionPanel : NonStackablePanel<FusionPanel>
{
	[SerializeField]
	private tk2dUIItem _sortBtn;
	[SerializeField]
	private TextMeshPro _sortBtnText;
	[SerializeField]
	private UnitStatsPane _statsPane;
	[SerializeField]
	private SpriteRenderer _unitSprite;
	[SerializeField]
	private tk2dSprite _unitSpriteShadow;
	[SerializeField]
	private TextMeshPro _gainedExpTextMesh;
	[SerializeField]
	private TextMeshPro _numMaterialSelectedTextMesh;
	[SerializeField]
	private TextMeshPro _coinsRequiredTextMesh;
	[SerializeField]
	private tk2dUIItem _fuseBtn;
	[SerializeField]
	private tk2dSlicedSprite _fusionBtnFrame;
	[SerializeField]
	private UnitsSelectionGrid _unitsGrid;
	[SerializeField]
	private tk2dSlicedSprite _backgroundFrame;
	[SerializeField]
	private Transform _btmMaskTransform;
	[SerializeField]
	private Transform _acceptBtnBarTransform;

	/// <summary>
	/// Guards the one-time event subscriptions and layout shift, so reopening the panel never adds
	/// duplicate handlers or shifts the layout twice.
	/// </summary>
	private bool _isInitialised;

	/// <summary>
	/// The user's units without MainUnit; a grid icon index is an index into this list.
	/// </summary>
	private List<UserUnitData> _gridUnitsList = new List<UserUnitData>();
	/// <summary>
	/// Material units picked for fusion, capped at 10 by HandleOnUnitIconClicked.
	/// </summary>
	private List<UserUnitData> _selectedUnits = new List<UserUnitData>();

	/// <summary>
	/// Cached in AnimateIn; CountCostForFusion reads its MaxLvl.
	/// </summary>
	private UnitData _mainUnitGameData;
	/// <summary>
	/// Blessing deltas from CountSelectedUnitsBlessings, which are negative when a Purify material
	/// is selected.
	/// </summary>
	private int _hpBless;
	private int _atkBless;
	private int _spdBless;
	private int _recBless;

	/// <summary>
	/// Exp total of the selected materials; _curExpLerp eases toward it each frame in
	/// RollExpBarCoroutine.
	/// </summary>
	private int _targetExpGained;
	private float _curExpLerp;

	/// <summary>
	/// Static, so the ids are looked up once per run and shared by every instance; -1 means not
	/// looked up yet.
	/// </summary>
	private static int _unknownIconSpriteId = -1;
	private static int _selectedOverlayIconSpriteId = -1;
	private static int _lockedOverlayIconSpriteId = -1;
	private static int _leaderOverlayIconSpriteId = -1;


	public UserUnitData MainUnit { get; set; }
	public int SelectedUnits { get { return _selectedUnits.Count; } }
	public tk2dUIItem FuseBtn { get { return _fuseBtn; } }
	public UnitsSelectionGrid UnitsGrid { get { return _unitsGrid; } }

	public override void AnimateIn (float offset = 0.0f)
	{
		if (_isShowing)
			return;

		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_unitsGrid.OnUnitClicked += HandleOnUnitIconClicked;
			_unitsGrid.OnUnitIconNeedUpdate += HandleOnUnitIconNeedUpdate;
			_unitsGrid.Initialise();

			_fuseBtn.OnClick += HandleFuseBtnOnClick;
			BackBtn.OnClick += HandleBackBtnOnClick;
			_sortBtn.OnClick += HandleSortBtnOnClick;

			if (_unknownIconSpriteId < 0)
			{
				_unknownIconSpriteId = _unitsGrid.IconTemplate.Icon.GetSpriteIdByName("unknown");
				_selectedOverlayIconSpriteId = _unitsGrid.IconTemplate.Icon.GetSpriteIdByName("selected");
				_lockedOverlayIconSpriteId = _unitsGrid.IconTemplate.Icon.GetSpriteIdByName("lock");
				_leaderOverlayIconSpriteId = _unitsGrid.IconTemplate.Icon.GetSpriteIdByName("leader");
			}

			// Only screens taller than 1.75 times their width take this branch. The bottom mask
			// and accept bar move down 255 units, while the background and the scroll area's
			// visible length grow by the same 255.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				Vector3 localPosition = _btmMaskTransform.localPosition;
				localPosition.y -= 255;
				_btmMaskTransform.localPosition = localPosition;
				localPosition = _acceptBtnBarTransform.localPosition;
				localPosition.y -= 255;
				_acceptBtnBarTransform.localPosition = localPosition;
				Vector3 localScale = (Vector3)(_backgroundFrame.dimensions);
				localScale.y += 255;
				_backgroundFrame.dimensions = localScale;
				_unitsGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength += 255;
			}

			SolvaraMonoSingleton<UserUnitDataService>.Instance.OnFusionComplete += HandleOnFusionComplete;
		}

		// Picks are kept when the description panel's back button returns here, so inspecting a
		// unit does not lose the selection.
		if (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall != this)
		{
			_selectedUnits.Clear();
		}

		_mainUnitGameData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);

		_gridUnitsList.Clear();
		_gridUnitsList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units);
		_gridUnitsList.Remove(MainUnit);
		// Rows of 5 icons, rounded up. For example, 12 units give 11/5+1 = 3 rows. Zero units give
		// -1/5+1 = 1 row, because integer division truncates toward zero.
		_unitsGrid.SetContentLength((_gridUnitsList.Count - 1) / 5 + 1);

		_sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		_sortBtnText.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

		Sprite sprite = null;
		sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(MainUnit.UnitNum);
		if (sprite != null)
		{
			_unitSprite.gameObject.SetActive(true);
			_unitSprite.sprite = sprite;
			// Fits the portrait to a height of 388 units but never enlarges it: a 500-tall sprite
			// scales to 0.776, and a 300-tall sprite stays at 1.
			float scale = Mathf.Min(388 / _unitSprite.sprite.bounds.size.y, 1);
			_unitSprite.transform.localScale = new Vector3(scale, scale, 1);
			_unitSpriteShadow.gameObject.SetActive(true);
			Vector3 shadowScale = _unitSpriteShadow.scale;
			// Divides the portrait width by the shadow sprite's boundsData[1].x so the shadow
			// spans the scaled portrait plus 10%.
			shadowScale.x = _unitSprite.sprite.bounds.size.x / _unitSpriteShadow.CurrentSprite.boundsData[1].x * 1.1f * scale;
			_unitSpriteShadow.scale = shadowScale;
		}
		else
		{
			_unitSprite.gameObject.SetActive(false);
			_unitSpriteShadow.gameObject.SetActive(false);
		}

		// The coroutine zeroes the exp and blessing fields before its first yield. UpdateUI must
		// run after it to fill them from any kept selection.
		StartCoroutine(RollExpBarCoroutine());

		UpdateUI();
		_unitsGrid.Refresh(true);
	}

	protected override void OnDestroy ()
	{
		// Unsubscribes only when the service's Reference is non-null.
		if (SolvaraMonoSingleton<UserUnitDataService>.Reference)
		{
			SolvaraMonoSingleton<UserUnitDataService>.Reference.OnFusionComplete -= HandleOnFusionComplete;
		}

		base.OnDestroy();
	}

	private void HandleSortBtnOnClick ()
	{
		// Cycles through the 9 filter values, wrapping from 8 back to 0.
		int nextFilter = (int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter + 1;
		nextFilter %= 9;
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = (InventoryFilterEnum)nextFilter;

		// Re-sorts the user's units under the new filter, then rebuilds the grid list so icon
		// order follows it.
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
		_gridUnitsList.Clear();
		_gridUnitsList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units);
		_gridUnitsList.Remove(MainUnit);
		_unitsGrid.Refresh(true);

		_sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		_sortBtnText.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
	}

	private void HandleOnUnitIconNeedUpdate (int iconIdx, UnitSelectionGridUnitIcon icon)
	{
		// Index 0 also resets the row count, so the grid tracks any change in list length.
		if (iconIdx == 0)
		{
			_unitsGrid.SetContentLength((_gridUnitsList.Count - 1) / 5 + 1);
		}

		if (iconIdx < _gridUnitsList.Count)
		{
			icon.gameObject.SetActive(true);
			UserUnitData unit = _gridUnitsList[iconIdx];
			icon.AssociatedPlayerUnitData = unit;

			tk2dSpriteCollectionData ss = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unit.UnitNum);
			int id = ss.GetSpriteIdByName(unit.UnitNum.ToString());

			// Falls back to the generic "unknown" sprite when the collection has no sprite named
			// after the unit number.
			if (id != -1)
				icon.Icon.SetSprite(ss, id);
			else
				icon.Icon.SetSprite(ss, _unknownIconSpriteId);

			// Team units are greyed out with no overlay. Other units show one overlay, checked in
			// this order: leader, then lock, then selected.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(unit))
			{
				icon.CenterTextMesh.text = "TEAM";
				icon.Icon.color = UnitsInventoryPanel.ColorIconGrey;
				icon.IconOverlay.gameObject.SetActive(false);
			}
			else
			{
				icon.CenterTextMesh.text = string.Empty;
				icon.Icon.color = Color.white;
				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(unit))
				{
					icon.IconOverlay.gameObject.SetActive(true);
					icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
				}
				else if (unit.Lock)
				{
					icon.IconOverlay.gameObject.SetActive(true);
					icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
				}
				else if (_selectedUnits.Contains(unit))
				{
					icon.IconOverlay.gameObject.SetActive(true);
					icon.IconOverlay.spriteId = _selectedOverlayIconSpriteId;
				}
				else
				{
					icon.IconOverlay.gameObject.SetActive(false);
				}
			}
			icon.LowerTextMesh.text = UnitsInventoryPanel.FilterString(unit);
			icon.LowerTextMesh.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
		}
		else
		{
			// Icons past the end of the list are hidden and unlinked from any unit.
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}

	private void HandleOnUnitIconClicked (int iconIdx, UnitSelectionGridUnitIcon icon)
	{
		bool failed = false;
		UserUnitData unitClicked = icon.AssociatedPlayerUnitData;

		// Locked, leader and team units can't be materials. A selected unit can always be
		// deselected, and a new one is added only while fewer than 10 are selected.
		if (unitClicked.Lock)
		{
			failed = true;
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(unitClicked))
		{
			failed = true;
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(unitClicked))
		{
			failed = true;
		}
		else if (_selectedUnits.Contains(unitClicked))
		{
			_selectedUnits.Remove(unitClicked);
			icon.IconOverlay.gameObject.SetActive(false);
		}
		else if (_selectedUnits.Count < 10)
		{
			_selectedUnits.Add(unitClicked);
			icon.IconOverlay.gameObject.SetActive(true);
			icon.IconOverlay.spriteId = _selectedOverlayIconSpriteId;
		}
		else
		{
			failed = true;
		}

		// A refused click plays a shake of +7, -14 and +7 relative moves over 0.2 seconds, which
		// returns the icon to its start. It is skipped while any tween on the icon is still
		// running, so rapid clicks can't stack the offsets and leave the icon displaced.
		if (failed)
		{
			var tweens = Go.tweensWithTarget(icon.transform, true);
			if (tweens.Count > 0)
				return;

			TweenChain chain = new TweenChain();
			chain.append(
				Go.to(icon.transform, 0.05f, new TweenConfig().localPosition(new Vector3(7f, 0f, 0f), true).setEaseType(EaseType.QuadOut))
			);
			chain.append(
				Go.to(icon.transform, 0.1f, new TweenConfig().localPosition(new Vector3(-14f, 0f, 0f), true).setEaseType(EaseType.QuadInOut))
			);
			chain.append(
				Go.to(icon.transform, 0.05f, new TweenConfig().localPosition(new Vector3(7f, 0f, 0f), true).setEaseType(EaseType.QuadIn))
			);
			chain.play();
		}
		else
		{
			// The icon overlay was already set directly above, so only the preview figures need
			// recomputing.
			UpdateUI();
		}
	}

	private void HandleFuseBtnOnClick ()
	{
		if (_selectedUnits.Count <= 0)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Fusion", "Select 1 or more units!", "Ok", null, true);

			return;
		}

		// A material of rarity 3 or more adds a red warning line to the confirm dialog.
		bool hasRareFuse = false;
		for(int i = 0; i < _selectedUnits.Count; i++)
		{
			UnitData singleUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
			if(singleUnitData.Rarity >= 3)
			{
				hasRareFuse = true;
			}
		}

		UnitData mainUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);
		// The cost depends on the main unit's current level; UpdateUI computes the same figure.
		int mainUnitLv = MainUnit.CalculateCurLvl(mainUnitData.ExpCurve, mainUnitData.MaxLvl);

		int coinsRequired = CountCostForFusion(mainUnitLv);
		if (coinsRequired > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Fusion", "Not enough coins!", "Ok", null, true);
			return;
		}

		// Snaps the eased exp preview to its target while the dialog is open.
		_curExpLerp = _targetExpGained;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Fusion", "Proceed with fusion?" + (hasRareFuse?"\n<#ff5555>Fused units contains Rare Monster(s)!":string.Empty), "Ok", "Cancel", true, true);
		// Both the OK and Cancel handlers remove both subscriptions, so each dialog opening leaves
		// at most one pair attached.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleFuseConfirmDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleFuseConfirmDialogCancelBtnOnClick;
	}

	private void HandleFuseConfirmDialogOkBtnOnClick ()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleFuseConfirmDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleFuseConfirmDialogCancelBtnOnClick;

		// The material unit numbers and a clone of the pre-fusion main unit go to the animation
		// panel before FuseUnits changes MainUnit.
		int[] materialUnitsNum = new int[_selectedUnits.Count];
		for (int i = 0; i < materialUnitsNum.Length; i++)
		{
			materialUnitsNum[i] = _selectedUnits[i].UnitNum;
		}
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.MaterialUnitsNum = materialUnitsNum;
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.MainUnitInitialClone = MainUnit.Clone();

		// The result arrives through OnFusionComplete, which AnimateIn subscribed to
		// HandleOnFusionComplete.
		SolvaraMonoSingleton<UserUnitDataService>.Instance.FuseUnits(MainUnit, _selectedUnits.ToArray());
	}

	private void HandleFuseConfirmDialogCancelBtnOnClick ()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleFuseConfirmDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleFuseConfirmDialogCancelBtnOnClick;
	}

	private void HandleOnFusionComplete (UserUnitDataService.FuseUnitReturnData returnData)
	{
		// Passes the fused MainUnit and the service's returned Multiplier to the animation panel.
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.MainUnitFused = MainUnit;
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.Multiplier = returnData.Multiplier;
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.AnimateIn();

		StartCoroutine(WaitForFusionAnimationCompleteCoroutine());
	}

	private IEnumerator WaitForFusionAnimationCompleteCoroutine ()
	{
		// Polls once per frame until the animation panel hides.
		while (SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		// Clears the picks and rebuilds the list from the user's current units before recomputing
		// the preview.
		_selectedUnits.Clear();
		_gridUnitsList.Clear();
		_gridUnitsList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units);
		_gridUnitsList.Remove(MainUnit);
		UpdateUI();
		// Reset after UpdateUI, so the stats pane eases from 0 toward the new target of 0.
		_curExpLerp = 0;
		_unitsGrid.SetContentLength((_gridUnitsList.Count - 1) / 5 + 1);
		// Assigns the scroll position back to itself after SetContentLength has changed the row
		// count.
		_unitsGrid.QuickScrollArea.ScrollableArea.Value = _unitsGrid.QuickScrollArea.ScrollableArea.Value;
		_unitsGrid.Refresh(true);
	}

	private void HandleBackBtnOnClick ()
	{
		// Returns to the inventory in main-unit selection mode, then drops MainUnit and empties
		// the grid.
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectMainFusionUnit;
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn(0);

		MainUnit = null;
		_gridUnitsList.Clear();
		_unitsGrid.Clear();
	}

	public void UpdateUI ()
	{
		UnitData mainUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);

		_targetExpGained = CountSelectedUnitsExp();
		CountSelectedUnitsBlessings(out _hpBless, out _atkBless, out _spdBless, out _recBless);
		// Stats get blessing counts times each attribute's per-unit multiplier, with exp taken
		// from the eased value.
		_statsPane.UpdateUIWithAddition(mainUnitData, MainUnit, Mathf.RoundToInt(_curExpLerp), _hpBless * mainUnitData.HPBlessMult, _atkBless * mainUnitData.AtkBlessMult, _spdBless * mainUnitData.SpdBlessMult, _recBless * mainUnitData.RecBlessMult);
		_gainedExpTextMesh.text = _targetExpGained.ToString();
		// Shows the selection count against the cap of 10, for example "3/10".
		_numMaterialSelectedTextMesh.text = _selectedUnits.Count + "/10";

		int mainUnitLv = MainUnit.CalculateCurLvl(mainUnitData.ExpCurve, mainUnitData.MaxLvl);
		int coinsRequired = CountCostForFusion(mainUnitLv);
		_coinsRequiredTextMesh.text = coinsRequired.ToString();

		if (coinsRequired > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins)
		{
			_coinsRequiredTextMesh.color = SolvaraColor.Red;
		}
		else
		{
			_coinsRequiredTextMesh.color = Color.white;
		}

		// The button turns red when the player can't afford the fusion or has nothing selected.
		// Clicking it still runs HandleFuseBtnOnClick, which explains why in a dialog.
		if (coinsRequired > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins || _selectedUnits.Count <= 0)
		{
			_fusionBtnFrame.SetSprite("sliceSpriteButtonRed");
		}
		else
		{
			_fusionBtnFrame.SetSprite("sliceSpriteButtonGreen");
		}
	}

	private IEnumerator RollExpBarCoroutine ()
	{
		UnitData unitGameData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);
		_hpBless = 0;
		_atkBless = 0;
		_spdBless = 0;
		_recBless = 0;
		_targetExpGained = 0;
		_curExpLerp = 0;
		int curVal = -1;
		int buf = 0;

		// Runs only while the panel is showing, so each AnimateIn starts a fresh loop.
		while (_isShowing)
		{
			// Exponential ease: each frame closes deltaTime×3 of the remaining gap, which is about
			// 5% per frame at 60 fps.
			_curExpLerp = Mathf.Lerp(_curExpLerp, _targetExpGained, (Time.deltaTime * 3f));
			buf = Mathf.RoundToInt(_curExpLerp);

			// curVal holds last frame's rounded value, so the pane is redrawn every frame until
			// the rounded exp reaches the target. This path floors the blessing products, while
			// UpdateUI passes them unfloored.
			if (curVal != _targetExpGained)
			{
				_statsPane.UpdateUIWithAddition(unitGameData, MainUnit, buf, Mathf.FloorToInt(_hpBless * unitGameData.HPBlessMult), Mathf.FloorToInt(_atkBless * unitGameData.AtkBlessMult), Mathf.FloorToInt(_spdBless * unitGameData.SpdBlessMult), Mathf.FloorToInt(_recBless * unitGameData.RecBlessMult));
			}
			curVal = buf;
			yield return null;
		}
	}
	
	private int CountSelectedUnitsExp ()
	{
		UnitData mainUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);

		int exp = 0;
		for (int i = 0; i < _selectedUnits.Count; i++)
		{
			UnitData singleUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
			// Each material gives its FusionExp plus floor(0.6 × its own exp), then ×1.5 floored
			// if its element matches the main unit's. For example, 100 + floor(0.6×50) = 130, or
			// 195 on a matching element.
			int unitExp = singleUnitData.FusionExp + Mathf.FloorToInt(_selectedUnits[i].Exp * 0.6f);
			if (singleUnitData.Elem == mainUnitData.Elem)
			{
				unitExp = Mathf.FloorToInt(unitExp * 1.5f);
			}

			exp += unitExp;
		}

		return exp;
	}

	private void CountSelectedUnitsBlessings (out int hpBless, out int atkBless, out int spdBless, out int recBless)
	{
		// Existing blessings on the main unit count toward each blessing skill's cap.
		int numExistBless = MainUnit.HpBless + MainUnit.AtkBless + MainUnit.SpdBless + MainUnit.RecBless;
		hpBless = 0;
		atkBless = 0;
		spdBless = 0;
		recBless = 0;

		List<UnitData> selectedUnitDataList = new List<UnitData>(10);
		for (int i = 0; i < _selectedUnits.Count; i++)
		{
			UnitData singleUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
			// Only materials with MaxLvl 1 and at least one passive are read; their first passive
			// decides Bless or Purify.
			if (singleUnitData.MaxLvl == 1 && singleUnitData.Passives.Length > 0)
			{
				if (singleUnitData.Passives[0].Contains("Bless"))
				{
					selectedUnitDataList.Add(singleUnitData);
				}
				else if(singleUnitData.Passives[0].Contains("Purify"))
				{
					// Purify sets each delta to minus the existing blessing. Bless materials are
					// added afterwards, so with both selected HP can end at -existing + 1.
					hpBless = -MainUnit.HpBless;
					atkBless = -MainUnit.AtkBless;
					spdBless = -MainUnit.SpdBless;
					recBless = -MainUnit.RecBless;
				}
			}
		}
		// Sorted by ascending rarity, so lower-rarity blessings claim the remaining cap first.
		selectedUnitDataList.Sort((x, y) => x.Rarity.CompareTo(y.Rarity));

		for (int i = 0; i < selectedUnitDataList.Count; i++)
		{
			UnitData unitData = selectedUnitDataList[i];
			BlessingPS blessingSkill = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ps, unitData.Passives[0]) as BlessingPS;
			// A blessing applies only while existing plus granted stays below that skill's
			// BlessMaxLevel. For example, with 3 existing and a max of 4, only the first of two
			// Bless materials counts.
			if (numExistBless < blessingSkill.BlessMaxLevel)
			{
				numExistBless++;
				if (blessingSkill.AttributeType == AttributeEnum.HP)
				{
					hpBless += 1;
				}
				else if (blessingSkill.AttributeType == AttributeEnum.ATK)
				{
					atkBless += 1;
				}
				else if (blessingSkill.AttributeType == AttributeEnum.SPD)
				{
					spdBless += 1;
				}
				else if (blessingSkill.AttributeType == AttributeEnum.REC)
				{
					recBless += 1;
				}
			}
		}
	}

	private int CountCostForFusion (int unitLv)
	{
		int coins = 0;
		for (int i = 0; i < _selectedUnits.Count; i++)
		{
			UnitData selectedUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
			// Each material costs 10 × the main unit's level while the main unit is below max
			// level, plus 10 × the material's own level. For example, a level-20 main unit with
			// materials at levels 5 and 1 costs 250 + 210 = 460.
			if(unitLv < _mainUnitGameData.MaxLvl)
			{
				coins += unitLv * 10;
			}
			coins += _selectedUnits[i].CalculateCurLvl(selectedUnitData.ExpCurve, selectedUnitData.MaxLvl) * 10;
		}

		return coins;
	}
}
