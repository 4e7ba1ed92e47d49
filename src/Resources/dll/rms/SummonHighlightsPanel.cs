/*
 * Lists the highlighted premium-summon units in a scrolling list, each row showing portrait,
 * stats, rarity stars and a rate-up banner. AnimateIn fetches the highlight list from
 * UnitDataService first if it is not loaded, and shows the panel only on success. The first show
 * wires the buttons and scroll callback and sizes the list. Every show refreshes the list to the
 * current highlight count. HandleOnUpdateScrollItem fills rows by index, and the more-info button
 * opens UnitDescriptionPanel with a virtual unit.
 */
using UnityEngine;

public class SummonHighlightsPanel : NonStackablePanel<SummonHighlightsPanel>
{
	[SerializeField]
	private tk2dUIQuickScrollableArea _quickScroll;

	private bool _isInitialised;

	public override void AnimateIn(float offset = 0f)
	{
		if (SolvaraMonoSingleton<UnitDataService>.Instance.PremiumGachaHighlights == null)
		{
			// If the fetch reports false, AnimateInWhenReady is never called and the panel stays
			// hidden.
			SolvaraMonoSingleton<UnitDataService>.Instance.GetSummonShopHighlights(delegate(bool obj)
			{
				if (obj)
				{
					AnimateInWhenReady(offset);
				}
			});
		}
		else
		{
			AnimateInWhenReady(offset);
		}
	}

	public override void AnimateOut(bool setInactiveAfterAnimateOut)
	{
		// Every pooled item's shiny particles are stopped, including hidden rows.
		for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
		{
			(_quickScroll.ScrollListItemInstances[i] as SummonHighlightsPanelScrollItem).ShinyParticles.Stop();
		}
		base.AnimateOut(setInactiveAfterAnimateOut);
	}

	private void AnimateInWhenReady(float offset)
	{
		base.AnimateIn(offset);
		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += HandleBackBtnOnClick;
			_quickScroll.OnUpdateScrollItem += HandleOnUpdateScrollItem;
			_quickScroll.Initialise();
			// scrollItem is declared inside the loop, so each closure captures its own row rather
			// than the last one.
			for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
			{
				SummonHighlightsPanelScrollItem scrollItem = _quickScroll.ScrollListItemInstances[i] as SummonHighlightsPanelScrollItem;
				scrollItem.MoreInfoBtn.OnClick += delegate
				{
					HandleMoreInfoBtnClicked(scrollItem);
				};
			}
			// Screens taller than 1.75 times their width get 255 extra visible length. A 2340×1080
			// screen, with a ratio of about 2.17, qualifies.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				_quickScroll.ScrollableArea.VisibleAreaLength += 255f;
			}
		}
		_quickScroll.RefreshContent(true);
		// Sets the row count from the highlight list on every show, so a changed list is picked
		// up.
		_quickScroll.SetContentLength(SolvaraMonoSingleton<UnitDataService>.Instance.PremiumGachaHighlights.Count);
	}

	private void HandleBackBtnOnClick()
	{
		SolvaraMonoSingletonPanel<SummonPanel>.Instance.AnimateIn(0f);
	}

	private void HandleMoreInfoBtnClicked(SummonHighlightsPanelScrollItem scrollItem)
	{
		SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowVirtualUnit;
		// A display-only unit built from the row's unit id. Exp is set to int.MaxValue and each
		// skill exp field to 4.
		SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = new UserUnitData
		{
			UnitNum = scrollItem.AssociatedUnitData.Id,
			Exp = int.MaxValue,
			FSExp = 4,
			SSExp = 4,
			PS1Exp = 4,
			PS2Exp = 4,
			PS3Exp = 4
		};
		SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0f);
		// The back target is set after AnimateIn, so the description panel returns here.
		SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
	}

	private void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItemBase)
	{
		// Pooled rows past the end of the highlight list are hidden.
		if (rowIdx < SolvaraMonoSingleton<UnitDataService>.Instance.PremiumGachaHighlights.Count)
		{
			scrollItemBase.gameObject.SetActive(value: true);
			SummonHighlightsData summonHighlightsData = SolvaraMonoSingleton<UnitDataService>.Instance.PremiumGachaHighlights[rowIdx];
			SummonHighlightsPanelScrollItem summonHighlightsPanelScrollItem = scrollItemBase as SummonHighlightsPanelScrollItem;
			UnitData localGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(summonHighlightsData.UnitNum);
			// Highlights whose unit number has no local game data are hidden instead of filled.
			if (localGameUnitData == null)
			{
				summonHighlightsPanelScrollItem.gameObject.SetActive(value: false);
				return;
			}
			summonHighlightsPanelScrollItem.AssociatedUnitData = localGameUnitData;
			summonHighlightsPanelScrollItem.NameTextmesh.text = localGameUnitData.Name;
			summonHighlightsPanelScrollItem.StatsPane.UpdateUI(localGameUnitData, AttributeTypeEnum.Balance, localGameUnitData.MaxLvl, 0, 0, 0, 0, 0);
			Sprite portraitSpriteByUnit = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(summonHighlightsData.UnitNum);
			if (portraitSpriteByUnit != null)
			{
				summonHighlightsPanelScrollItem.UnitSprite.gameObject.SetActive(value: true);
				summonHighlightsPanelScrollItem.UnitSprite.sprite = portraitSpriteByUnit;
				summonHighlightsPanelScrollItem.UnitSpriteShadow.gameObject.SetActive(value: true);
				Vector3 scale = summonHighlightsPanelScrollItem.UnitSpriteShadow.scale;
				// Widens the shadow to 1.1 times the portrait width, using the shadow sprite's
				// boundsData[1].x as its base width. A portrait 2 wide over a shadow 1.6 wide
				// gives a scale x of 1.375.
				scale.x = summonHighlightsPanelScrollItem.UnitSprite.sprite.bounds.size.x / summonHighlightsPanelScrollItem.UnitSpriteShadow.CurrentSprite.boundsData[1].x * 1.1f;
				summonHighlightsPanelScrollItem.UnitSpriteShadow.scale = scale;
			}
			else
			{
				summonHighlightsPanelScrollItem.UnitSprite.gameObject.SetActive(value: false);
				summonHighlightsPanelScrollItem.UnitSpriteShadow.gameObject.SetActive(value: false);
			}
			for (int i = 0; i < summonHighlightsPanelScrollItem.RarityStarsGO.Length; i++)
			{
				// Turns on the first Rarity stars. With rarity 3 and five star objects, stars 0 to
				// 2 show.
				summonHighlightsPanelScrollItem.RarityStarsGO[i].SetActive(i < localGameUnitData.Rarity);
			}
			// Only rarity above 4 gets the shiny particles. Lower rarities deactivate and stop
			// them, since rows are reused.
			if (localGameUnitData.Rarity > 4)
			{
				summonHighlightsPanelScrollItem.ShinyParticles.gameObject.SetActive(value: true);
				summonHighlightsPanelScrollItem.ShinyParticles.Play();
			}
			else
			{
				summonHighlightsPanelScrollItem.ShinyParticles.gameObject.SetActive(value: false);
				summonHighlightsPanelScrollItem.ShinyParticles.Stop();
			}
			summonHighlightsPanelScrollItem.IncreasedRatesBanner.SetActive(summonHighlightsData.IncreasedRates);
		}
		else
		{
			scrollItemBase.gameObject.SetActive(value: false);
		}
	}
}
