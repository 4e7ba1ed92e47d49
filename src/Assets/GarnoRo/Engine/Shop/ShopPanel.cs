/*
 * The shop panel switches between a main node and one list view each for gems, coins and valor
 * items, all drawn by a single quick-scroll list whose reused rows are refilled for the current
 * state. AnimateIn wires buttons and events on the first showing only, then redraws through
 * UpdateDisplay. HandleScrollAreaRequestUpdate fills each row from ShopService's coin or valor
 * lists or Unibiller's items, according to _selectionState. Buy clicks go through
 * ConfirmGemPurchase and ShowDialog, which hook the shared DialogPanel's OK and Cancel buttons and
 * store the action to run in _dialogOkAction. Gem store purchases report back through IAPService
 * and Unibiller events.
 */
using System;
using UnityEngine;
using TMPro;

public class ShopPanel : NonStackablePanel<ShopPanel>
{
	public enum SelectionStateEnum
	{
		Main,
		Gems,
		Coins,
		Valor
	}

	#region Inspector Variables

	/// <summary>
	/// Sprite collection the row icons are drawn from by sprite name: the gem icon, an item's
	/// CustomSprite, or a valor reward's ItemIcon.
	/// </summary>
	[SerializeField] private tk2dSpriteCollectionData _guiCollection = null;

	[SerializeField] private TextMeshPro _titleTextMesh = null;

	[SerializeField] private GameObject _mainNodeGO = null;

	[SerializeField] private tk2dUIItem _gemsBtn = null;

	[SerializeField] private tk2dUIItem _coinsBtn = null;

	[SerializeField] private tk2dUIItem _valorBtn = null;

	[SerializeField] private tk2dUIItem _staminaBtn = null;

	[SerializeField] private tk2dUIItem _boxSpaceBtn = null;

	/// <summary>
	/// One list serves the gem, coin and valor views; its row instances are reused, so each row is
	/// rebound every time the list asks for an update.
	/// </summary>
	[SerializeField] private tk2dUIQuickScrollableArea _quickScroll = null;

	[SerializeField] private TextMeshPro _valorPointsTextMesh = null;

	#endregion

	/// <summary>
	/// Guards the one-time wiring in AnimateIn; without it each showing would add another copy of
	/// every handler, and one click would run its handler several times.
	/// </summary>
	private bool _isInitialised;

	/// <summary>
	/// Reset to Main in AnimateOut, so reopening the panel starts at the main node.
	/// </summary>
	private SelectionStateEnum _selectionState = SelectionStateEnum.Main;

	/// <summary>
	/// The action the shared dialog's OK button runs; each ShowDialog overwrites it, so only the
	/// latest dialog's action can run.
	/// </summary>
	private Action _dialogOkAction;

	#region Public Methods and Operators

	public override void AnimateIn(float offset = 0.0f)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;

			_backBtn.OnClick    += HandleBackBtnOnClick;
			_gemsBtn.OnClick    += () => UpdateSelectionState(SelectionStateEnum.Gems);
			_coinsBtn.OnClick   += () => UpdateSelectionState(SelectionStateEnum.Coins);
			_valorBtn.OnClick   += () => UpdateSelectionState(SelectionStateEnum.Valor);
			_staminaBtn.OnClick += HandleBuyStaminaOnClick;
			_boxSpaceBtn.OnClick += HandleBuyBoxSpaceOnClick;

			_quickScroll.Initialise();
			_quickScroll.OnUpdateScrollItem += HandleScrollAreaRequestUpdate;

			// Each row keeps its BuyBtn handler for life, and the handler reads whatever item is
			// attached to that row when clicked, so buying follows the row's current content.
			// scrollItem is declared inside the loop, so each closure captures its own row.
			for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
			{
				ShopPanelScrollItem scrollItem = _quickScroll.ScrollListItemInstances[i] as ShopPanelScrollItem;
				scrollItem.BuyBtn.OnClick += () => HandleScrollItemBuyBtnOnClick(scrollItem);
			}

			// Both subscriptions are removed again in OnDestroy.
			SolvaraMonoSingleton<IAPService>.Instance.OnTransactionComplete += HandleOnGemPurchaseComplete;
			Unibiller.onPurchaseFailed += HandleOnGemPurchaseFailed;
		}

		UpdateDisplay();
	}

	protected override void OnDestroy()
	{
		// IAPService is only unsubscribed from when its Reference is non-null; Instance is not
		// read otherwise.
		if (SolvaraMonoSingleton<IAPService>.Reference != null)
		{
			SolvaraMonoSingleton<IAPService>.Instance.OnTransactionComplete -= HandleOnGemPurchaseComplete;
		}
		Unibiller.onPurchaseFailed -= HandleOnGemPurchaseFailed;

		base.OnDestroy();
	}

	public override void AnimateOut(bool setInactiveAfterAnimateOut = true)
	{
		_selectionState = SelectionStateEnum.Main;

		base.AnimateOut(setInactiveAfterAnimateOut);
	}

	/// <summary>
	/// The state is stored even before the first showing; AnimateIn always calls UpdateDisplay,
	/// which then applies it.
	/// </summary>
	public void UpdateSelectionState(SelectionStateEnum selectionState)
	{
		_selectionState = selectionState;

		if (_isInitialised)
		{
			UpdateDisplay();
		}
	}

	/// <summary>
	/// Not attached to any button in this class; it uses the same gem check and confirmation as
	/// stamina and box space.
	/// </summary>
	public void HandleBuyArenaTixOnClick()
	{
		ConfirmGemPurchase("Arena", "Use " + GameGlobals.ArenaStaminaRefillCost + " gems to restore arena tickets?", GameGlobals.ArenaStaminaRefillCost, () =>
		{
			SolvaraMonoSingleton<ShopService>.Instance.PurchaseArenaTicketRestore((success, msg) =>
			{
				if (success)
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Tickets Refilled!", "Your arena tickets are refilled!", "Ok", null, true, false);
				}
			});
		});
	}

	#endregion

	/// <summary>
	/// Only Main shows the main node and hides the list; Valor alone shows the valor points. For
	/// Coins and Valor with no list loaded yet, ShopService is asked to pull one, and the list
	/// refreshes on the reply whether or not it succeeded; until then the refresh below finds null
	/// and shows zero rows.
	/// </summary>
	private void UpdateDisplay()
	{
		_mainNodeGO.SetActive(_selectionState == SelectionStateEnum.Main);
		_quickScroll.gameObject.SetActive(_selectionState != SelectionStateEnum.Main);
		_valorPointsTextMesh.gameObject.SetActive(_selectionState == SelectionStateEnum.Valor);

		if (_selectionState == SelectionStateEnum.Main)
		{
			_titleTextMesh.text = "SHOP";
			return;
		}

		if (_selectionState == SelectionStateEnum.Coins)
		{
			_titleTextMesh.text = "COINS";

			if (SolvaraMonoSingleton<ShopService>.Instance.CoinShopItems == null)
			{
				SolvaraMonoSingleton<ShopService>.Instance.PullCoinsShopItems(success => _quickScroll.RefreshContent(true));
			}
		}
		else if (_selectionState == SelectionStateEnum.Valor)
		{
			_titleTextMesh.text = "VALOR SHOP";
			_valorPointsTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints.ToString("n0");

			if (SolvaraMonoSingleton<ShopService>.Instance.ValorShopItems == null)
			{
				SolvaraMonoSingleton<ShopService>.Instance.PullValorShopItems(success => _quickScroll.RefreshContent(true));
			}
		}
		else
		{
			_titleTextMesh.text = "GEMS";
		}

		// Scrolling back to the top, without raising scroll events, keeps a new view from opening
		// at the previous view's offset.
		_quickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0.0f);
		_quickScroll.RefreshContent(true);
	}

	private void HandleBackBtnOnClick()
	{
		if (_selectionState != SelectionStateEnum.Main)
		{
			UpdateSelectionState(SelectionStateEnum.Main);
		}
		else
		{
			SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
		}
	}

	/// <summary>
	/// Called by the list for each row index it fills. All three attached items are cleared first,
	/// so a row reused from another view cannot keep a stale item that the buy handler would act
	/// on.
	/// </summary>
	private void HandleScrollAreaRequestUpdate(int idx, SolvaraMonoBehaviour scrollItemBase)
	{
		ShopPanelScrollItem scrollItem = scrollItemBase as ShopPanelScrollItem;
		scrollItem.AttachedCoinItem  = null;
		scrollItem.AttachedValorItem = null;
		scrollItem.AttachedGemItem   = null;

		var coinItems = SolvaraMonoSingleton<ShopService>.Instance.CoinShopItems;
		var valorItems = SolvaraMonoSingleton<ShopService>.Instance.ValorShopItems;
		PurchasableItem[] gemItems = Unibiller.AllPurchasableItems;
		int count = _selectionState == SelectionStateEnum.Coins ? (coinItems == null ? 0 : coinItems.Count)
			: _selectionState == SelectionStateEnum.Valor ? (valorItems == null ? 0 : valorItems.Count)
			: gemItems.Length;
		// The content length is only set while row 0 is filled. For example, Coins with 5 items
		// sets length 5, and rows with idx 5 or higher are hidden.
		if (idx == 0)
		{
			_quickScroll.SetContentLength(count);
		}
		if (count <= idx)
		{
			scrollItem.gameObject.SetActive(false);
			return;
		}

		if (_selectionState == SelectionStateEnum.Coins)
		{
			CoinShopItem item = coinItems[idx];
			scrollItem.AttachedCoinItem = item;
			scrollItem.TitleTextMesh.text = item.Title;
			scrollItem.DescriptionTextMesh.text = item.Description;
			scrollItem.PriceTextMesh.text = item.Price.ToString();
			if (!string.IsNullOrEmpty(item.CustomSprite))
			{
				scrollItem.Icon.SetSprite(_guiCollection, item.CustomSprite);
			}
		}
		else if (_selectionState == SelectionStateEnum.Valor)
		{
			ValorShopItem item = valorItems[idx];
			scrollItem.AttachedValorItem = item;
			scrollItem.TitleTextMesh.text = item.Title;
			scrollItem.DescriptionTextMesh.text = item.Description;
			scrollItem.PriceTextMesh.text = item.Price.ToString();
			if (!string.IsNullOrEmpty(item.CustomSprite))
			{
				scrollItem.Icon.SetSprite(_guiCollection, item.CustomSprite);
			}
			else if (item.Reward.Type == RewardData.RewardTypeEnum.Unit || item.Reward.Type == RewardData.RewardTypeEnum.Shard)
			{
				scrollItem.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(item.Reward.Params[0]), item.Reward.Params[0].ToString());
			}
			else
			{
				scrollItem.Icon.SetSprite(_guiCollection, item.Reward.ItemIcon);
			}
		}
		else
		{
			PurchasableItem item = gemItems[idx];
			scrollItem.AttachedGemItem = item;
			scrollItem.TitleTextMesh.text = item.name;
			scrollItem.DescriptionTextMesh.text = item.description;
			scrollItem.PriceTextMesh.text = item.localizedPriceString;
			scrollItem.Icon.SetSprite(_guiCollection, "iconRewardGem");
		}

		scrollItem.gameObject.SetActive(true);
	}

	/// <summary>
	/// Gem is checked before coin and valor. HandleScrollAreaRequestUpdate leaves at most one
	/// attached, so the order decides nothing in practice.
	/// </summary>
	private void HandleScrollItemBuyBtnOnClick(ShopPanelScrollItem scrollItem)
	{
		if (scrollItem.AttachedGemItem != null)
		{
			Unibiller.initiatePurchase(scrollItem.AttachedGemItem.Id);
		}
		else if (scrollItem.AttachedCoinItem != null)
		{
			CoinShopItem coinItem = scrollItem.AttachedCoinItem;
			ConfirmGemPurchase("Shop", "Buy " + coinItem.Title + " for " + coinItem.Price + " gems?", coinItem.Price, () =>
			{
				SolvaraMonoSingleton<ShopService>.Instance.PurchaseCoinShopItem(coinItem, success =>
				{
					if (success)
					{
						SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = new RewardData[] {new RewardData() {Type = RewardData.RewardTypeEnum.Coin, Qty = coinItem.Coins}};
						SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn(0f);
					}
				});
			});
		}
		else if (scrollItem.AttachedValorItem != null)
		{
			ValorShopItem valorItem = scrollItem.AttachedValorItem;
			ValorShopPurchaseRecord record;
			// The limit applies only when MaxPurchaseCount is above 0, and it counts only a record
			// from the current ArenaService period. With a max of 2, a record of 2 this period
			// blocks the purchase; the same record from an earlier period does not.
			if (valorItem.MaxPurchaseCount > 0 &&
			    SolvaraMonoSingleton<PersistentDataController>.Instance.User.ValorShopPurchases.TryGetValue(valorItem.ItemId, out record) &&
			    record.LastPurchaseSeason == SolvaraMonoSingleton<ArenaService>.Instance.Period && record.PurchaseCount >= valorItem.MaxPurchaseCount)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Valor Shop", "You have reached the purchase limit of this item for this season.", "Ok", null, true, false);
				return;
			}
			// Valor points are checked here, before confirming, because valor items skip
			// ConfirmGemPurchase and its gem check.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints < valorItem.Price)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Valor Shop", "Not enough valor points...\nEarn more in the Arena!", "Ok", null, true, false);
				return;
			}

			ShowDialog("Valor Shop", "Buy " + valorItem.Title + " for " + valorItem.Price + " valor points?", () =>
			{
				SolvaraMonoSingleton<ShopService>.Instance.PurchaseValorItem(valorItem, (success, returnData) =>
				{
					if (!success)
					{
						return;
					}

					// The points text is refreshed after the purchase. New units go to the summon
					// animation; otherwise the item's own Reward is shown as collected.
					_valorPointsTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints.ToString("n0");
					if (returnData.NewUnits != null && returnData.NewUnits.Length > 0)
					{
						SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.SummonedUnits = returnData.NewUnits;
						SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.AnimateIn();
					}
					else
					{
						SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = new RewardData[] {valorItem.Reward};
						SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn(0f);
					}
				});
			});
		}
	}

	private void HandleOnGemPurchaseComplete(PurchasableItem item)
	{
		// Acts only while the panel shows the Gems view; purchases that finish elsewhere show no
		// dialog here. The same holds for failures below.
		if (!_isShowing || _selectionState != SelectionStateEnum.Gems)
		{
			return;
		}

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Purchase Complete", "Thank you for your purchase!", "Ok", null, true, false);
	}

	private void HandleOnGemPurchaseFailed(PurchasableItem item)
	{
		if (!_isShowing || _selectionState != SelectionStateEnum.Gems)
		{
			return;
		}

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Purchase Failed", "Your purchase could not be completed.", "Ok", null, true, false);
	}

	private void HandleBuyStaminaOnClick()
	{
		ConfirmGemPurchase("Stamina", "Use " + GameGlobals.StaminaRefillCost + " gems to restore stamina?", GameGlobals.StaminaRefillCost, () =>
		{
			SolvaraMonoSingleton<ShopService>.Instance.PurchaseStaminaRestore((success, msg) =>
			{
				if (success)
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Stamina Refilled!", "Your stamina is refilled!", "Ok", null, true, false);
				}
			});
		});
	}

	private void HandleBuyBoxSpaceOnClick()
	{
		ConfirmGemPurchase("Box Space", "Use " + GameGlobals.BoxExpandCost + " gems to expand your unit box space?", GameGlobals.BoxExpandCost, () =>
		{
			SolvaraMonoSingleton<ShopService>.Instance.PurchaseBoxSpace((success, msg) =>
			{
				if (success)
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Box Space Expanded!", "You can now keep up to " + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace + " units!", "Ok", null, true, false);
				}
			});
		});
	}

	#region Dialog Handling

	/// <summary>
	/// With too few gems, the dialog's OK opens this panel in the Gems view instead of buying, and
	/// purchase never runs. For example, cost 50 with 30 gems gives the "not enough" dialog, and OK
	/// switches to Gems.
	/// </summary>
	private void ConfirmGemPurchase(string title, string message, int gemCost, Action purchase)
	{
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < gemCost)
		{
			ShowDialog(title, "Not enough gems...\nDo you wish to purchase some?", () =>
			{
				AnimateIn();
				UpdateSelectionState(SelectionStateEnum.Gems);
			});
		}
		else
		{
			ShowDialog(title, message, purchase);
		}
	}

	/// <summary>
	/// Each call adds both handlers to the shared DialogPanel's buttons; they come off only when
	/// one of the two handlers runs.
	/// </summary>
	private void ShowDialog(string title, string message, Action onOk)
	{
		_dialogOkAction = onOk;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(title, message, "Ok", "Cancel", true, true);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick     += HandleDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleDialogCancelBtnOnClick;
	}

	/// <summary>
	/// Unhooking comes before the action, so that a ShowDialog called by the action can hook fresh
	/// handlers without them being removed straight away.
	/// </summary>
	private void HandleDialogOkBtnOnClick()
	{
		HandleDialogCancelBtnOnClick();
		_dialogOkAction();
	}

	/// <summary>
	/// Only unhooks the buttons; _dialogOkAction stays set until the next ShowDialog replaces it.
	/// </summary>
	private void HandleDialogCancelBtnOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick     -= HandleDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleDialogCancelBtnOnClick;
	}

	#endregion
}
