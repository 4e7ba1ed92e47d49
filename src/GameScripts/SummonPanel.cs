/*
 * Drives a summon screen where a looping horizontal carousel picks the summon type, and two
 * buttons buy one summon or a batch in that type's currency. The carousel position is an integer
 * index from 0 to 100. It maps to a scroll percent of index/100, and the summon type is the index
 * modulo the number of types. AnimateIn wires events once, then recenters the index and starts a
 * per-frame coroutine that snaps the scroll to the index, reads swipes, fades items and refreshes
 * the batch button. Purchases go through UserUnitDataService, whose OnGachaComplete event opens
 * the summon animation and refreshes the batch button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

/*
 * SummonPanel.cs
 * 
 * Description: Handles functionality for the SummonPanel prefab
 * 
 */

public class SummonPanel : NonStackablePanel<SummonPanel>
{
    [SerializeField]
    private Renderer _adImageRenderer;
    [SerializeField]
    private tk2dUIItem _viewOffersBtn;
    public tk2dUIQuickScrollableArea SummonTypesQuickScroll;
    private tk2dUIScrollableArea _summonTypesScrollableArea;
    private SummonPanelSummonTypeScrollItem _activeSummonScrollItem;
    [SerializeField]
    private tk2dUIItem _leftBtn;
    [SerializeField]
    private Transform _leftBtnSpriteTransform;
    [SerializeField]
    private tk2dUIItem _rightBtn;
    [SerializeField]
    private Transform _rightBtnSpriteTransform;
    [SerializeField]
    private tk2dUIItem _summon1Btn;
    [SerializeField]
    private TextMeshPro _summon1TextMesh;
    [SerializeField]
    private TextMeshPro _summon1CostTextMesh;
    [SerializeField]
    private tk2dSprite _summon1CurrencySprite;
    [SerializeField]
    private tk2dUIItem _summonXBtn;
    [SerializeField]
    private TextMeshPro _summonXTextMesh;
    [SerializeField]
    private TextMeshPro _summonXCostTextMesh;
    [SerializeField]
    private tk2dSprite _summonXCurrencySprite;
    [SerializeField]
    private GameObject _guarantee4StarGO;
    [SerializeField]
    private GameObject _summonCountGO;
    [SerializeField]
    private TextMeshPro _summonCountTextMesh;

    /// <summary>
    /// Number of summon types; it is the modulus that turns the carousel index into a type index
    /// everywhere.
    /// </summary>
    private int TotalSummonTypes { get { return _summonTypesSpriteNames.Length; } }
    public tk2dUIItem SummonBtn { get { return _summon1Btn; } }
    public SummonPanelSummonTypeScrollItem ActiveSummonScrollItem
    {
        get {
            // Returns the instance one slot past the current index, wrapping over the instance
            // count; e.g. with index 50 and three instances it is instance 0 (51 % 3).
            return SummonTypesQuickScroll.ScrollListItemInstances[(_curScrollIdxShown + 1) % SummonTypesQuickScroll.ScrollListItemInstances.Length] as SummonPanelSummonTypeScrollItem;
        }
    }

    #region Mono
    
    /// <summary>
    /// Sets up listeners and scroll state on the first call only. Every call then recenters the
    /// carousel, restarts the snapping coroutine and arrow tweens, and shows or hides the ad image.
    /// </summary>
    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);

        if(!_isInitialised)
        {
            _isInitialised = true;

            /*
             * Setup SummonTypesQuickScroll
             */
            _summonTypesScrollableArea = SummonTypesQuickScroll.ScrollableArea;
            SummonTypesQuickScroll.Initialise();
            // Shifts the list one element spacing left; the fading in
            // MagnetScrollableAreaCoroutine adds that spacing back to find the centre slot.
            SummonTypesQuickScroll.transform.Translate(-SummonTypesQuickScroll.SpacingBetwElements, 0, 0, Space.Self);
            SummonTypesQuickScroll.OnUpdateScrollItem += HandleOnUpdateQuickScrollItem;

            // For any language but English, each item's text sprite switches to the sprite named
            // after its current one plus "_" and the language.
            if (PersistentDataController.Instance.User.PreferredLanguage != Language.English)
            {
                for (var i = 0; i < SummonTypesQuickScroll.ScrollListItemInstances.Length; i++)
                {
                    var item = SummonTypesQuickScroll.ScrollListItemInstances[i] as SummonPanelSummonTypeScrollItem;
                    var sprite = item.IconTextSprite;
                    sprite.SetSprite(sprite.CurrentSprite.name + "_" + PersistentDataController.Instance.User.PreferredLanguage);
                }
            }

            _viewOffersBtn.OnClick += delegate { SolvaraMonoSingletonPanel<SummonHighlightsPanel>.Instance.AnimateIn(0.0f); };
            _summon1Btn.OnClick += HandleSummon1OnClick;
            _summonXBtn.OnClick += HandleSummonMultiOnClick;
            _backBtn.OnClick += delegate { SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn(); };
            // The arrows only move the target index one step; the coroutine then eases the scroll
            // toward the new percent.
            _leftBtn.OnDown += delegate
            {
                _curScrollIdxShown--;
                _scrollPercent = _curScrollIdxShown / 100.0f;
                SummonTypesQuickScroll.RefreshContent(true);
            };
            _rightBtn.OnDown += delegate
            {
                _curScrollIdxShown++;
                _scrollPercent = _curScrollIdxShown / 100.0f;
                SummonTypesQuickScroll.RefreshContent(true);
            };

            SolvaraMonoSingleton<UserUnitDataService>.Instance.OnGachaComplete += HandleOnGachaComplete;

            // Starting in the middle of the 0–100 range lets the carousel move both ways.
            _curScrollIdxShown                  = 50;
            _initIdxShown                       = _curScrollIdxShown;
            _summonTypesScrollableArea.SetScrollPercentWithoutEvent(0.5f);
            _summon1TextMesh.text = string.Format("Summon <#ff80d7>1</color> Battle Sphere!");
            // For Arabic, the digit gets its own colour and size tags and is pushed onto its own
            // line, and the base colour is reopened after it.
            if (PersistentDataController.Instance.User.PreferredLanguage == Language.Arabic)
            {
                _summon1TextMesh.text = "<#762e00>" + _summon1TextMesh.text.Replace("1", "</color><#ff3555><size=50>1</size></color>\n<#762e00>");
            }
        }

        /*
         * Reset iteration number of summon types
         */
        _curScrollIdxShown                  = 50 + _curScrollIdxShown % TotalSummonTypes;
        // The index above is brought back to 50 or 51 while keeping its type, e.g. 57 becomes 51
        // (57 % 2 = 1), so each opening has room to step either way before the 0 and 100 limits;
        // the start index is matched so no stale press index remains.
        _initIdxShown                       = _curScrollIdxShown;
        _scrollPercent                      = _curScrollIdxShown / 100.0f;
        // Sets the scroll without raising its change event, and the refresh redraws items so they
        // show the recentered types at once.
        _summonTypesScrollableArea.SetScrollPercentWithoutEvent(_scrollPercent);
        SummonTypesQuickScroll.RefreshContent(true);

        /*
         * Setup main menu btm bar
         */
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Summon);

        /*
         * Setup UpdateSummonMultiBtn()
         */
        _prevScrollIdxShown                 = -1;

        // The coroutine runs while IsShowing; the -1 set above makes its first
        // UpdateSummonMultiBtn call rebuild the batch button.
        StartCoroutine(MagnetScrollableAreaCoroutine());

        /*
         * Setup arrow buttons hinting at possibility of selecting other Summon Types
         */
        _leftBtnSpriteTransform.localPosition   = Vector3.zero;
        // Loops the arrow sprite 20 units outward and back forever (-1 iterations, ping-pong),
        // starting from the zero position set just before.
        _leftBtnTween                           = Go.to(_leftBtnSpriteTransform, 0.5f, new TweenConfig().localPosition(new Vector3(-20, 0, 0), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));

        _rightBtnSpriteTransform.localPosition  = Vector3.zero;
        _rightBtnTween                          = Go.to(_rightBtnSpriteTransform, 0.5f, new TweenConfig().localPosition(new Vector3(20, 0, 0), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));

        // The ad texture is shown only when it exists and neither its width nor its height is 8;
        // otherwise the renderer is disabled.
        if (SolvaraMonoSingleton<UnitDataService>.Instance.SummonShopAdImage != null && SolvaraMonoSingleton<UnitDataService>.Instance.SummonShopAdImage.height != 8 && SolvaraMonoSingleton<UnitDataService>.Instance.SummonShopAdImage.width != 8)
        {
            _adImageRenderer.enabled = true;
            _adImageRenderer.material.mainTexture = SolvaraMonoSingleton<UnitDataService>.Instance.SummonShopAdImage;
        }
        else {
            _adImageRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Destroys and clears the arrow tweens made in AnimateIn, so it expects AnimateIn to have run
    /// since the previous AnimateOut.
    /// </summary>
    public override void AnimateOut(bool setInactiveAfterAnimateOut)
    {
        /*
         * Stop animating arrow buttons hinting at possibility of selecting other Summon Types
         */
        _leftBtnTween.destroy(); _leftBtnTween = null;
        _rightBtnTween.destroy(); _rightBtnTween = null;

        base.AnimateOut(setInactiveAfterAnimateOut);
    }

    protected override void OnDestroy() {
        // Removes the gacha listener added in AnimateIn, and only when the service's Reference is
        // still set.
        if(SolvaraMonoSingleton<UserUnitDataService>.Reference)
        {
            SolvaraMonoSingleton<UserUnitDataService>.Reference.OnGachaComplete -= HandleOnGachaComplete;
        }
        
        base.OnDestroy();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Buys one summon of the centred type. It first checks inventory capacity, then whether one
    /// summon of that type is affordable, and otherwise calls GachaUnit with a count of 1; results
    /// arrive later through HandleOnGachaComplete.
    /// </summary>
    private void HandleSummon1OnClick() {
        // The check is strictly greater, so a user holding exactly BoxSpace units may still
        // summon.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Too many units", "You have too many units (" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count + "/" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace + "). Please free your inventory or increase space.", "Units", "Expand", true, false);
            // DialogPanel is shared, so these listeners are added for each showing, and each
            // handler removes both of them.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleFreeBoxSpaceOkOnClick;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleFreeBoxSpaceCancelOnClick;
            return;
        }

        // Type 0 is paid with Gems, and any other type with Orbs.
        var summonTypeIdx   = _curScrollIdxShown % TotalSummonTypes;
        if (summonTypeIdx == 0 && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < GameGlobals.GemGachaCost)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Gems", "Not enough Gems!\nDo you wish to buy some?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleBuyGemsDialogOkBtn;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleBuyGemsDialogCancelBtn;
        }
        else if (summonTypeIdx == 1 && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs < GameGlobals.OrbGachaCost)
        {
            // This dialog has no cancel button and adds no listeners, so nothing needs removing.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Orbs", "Not enough Orbs!\nGet them from friends or daily rewards", "Ok", null, true, false);
        }
        else
        {
            if (summonTypeIdx == 0)
            {
                SolvaraMonoSingleton<UserUnitDataService>.Instance.GachaUnit(UserUnitDataService.GachaType.Gem, 1);
            }
            else
            {
                SolvaraMonoSingleton<UserUnitDataService>.Instance.GachaUnit(UserUnitDataService.GachaType.Orb, 1);
            }
        }
    }

    /// <summary>
    /// Same flow as HandleSummon1OnClick, except the cost is multiplied by _summonMultCount, the
    /// batch size last set by UpdateSummonMultiBtn, and that count is passed to GachaUnit.
    /// </summary>
    private void HandleSummonMultiOnClick() {
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Too many units", "You have too many units (" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count + "/" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace + "). Please free your inventory or increase space.", "Units", "Expand", true, false);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleFreeBoxSpaceOkOnClick;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleFreeBoxSpaceCancelOnClick;
            return;
        }
        
        var summonTypeIdx   = _curScrollIdxShown % TotalSummonTypes;
        // E.g. with a batch of 10, the Gems needed are ten times GemGachaCost.
        if (summonTypeIdx == 0 && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < GameGlobals.GemGachaCost * _summonMultCount)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Gems", "Not enough Gems!\nDo you wish to buy some?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleBuyGemsDialogOkBtn;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleBuyGemsDialogCancelBtn;
        }
        else if (summonTypeIdx == 1 && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs < GameGlobals.OrbGachaCost * _summonMultCount)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Orbs", "Not enough Orbs!\nGet them from friends or daily rewards", "Ok", null, true, false);
        }
        else
        {
            if (summonTypeIdx == 0)
            {
                SolvaraMonoSingleton<UserUnitDataService>.Instance.GachaUnit(UserUnitDataService.GachaType.Gem, _summonMultCount);
            }
            else
            {
                SolvaraMonoSingleton<UserUnitDataService>.Instance.GachaUnit(UserUnitDataService.GachaType.Orb, _summonMultCount);
            }
        }
    }

    /// <summary>
    /// Passes the summoned units to SummonAnimationPanel before opening it. It posts a chat
    /// broadcast for each unit whose local data has IsToastWhenSummon above zero, then forces a
    /// batch button refresh, because the balance changed while the carousel index did not.
    /// </summary>
    private void HandleOnGachaComplete(UserUnitDataService.GachaReturnData returnData) {
        SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.SummonedUnits     = returnData.Units;
        SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.AnimateIn();
        for(int i = 0; i < returnData.Units.Length; i++)
        {
            var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(returnData.Units[i].UnitNum);
            if (unitData.IsToastWhenSummon > 0)
            {
                SolvaraMonoSingleton<ChatService>.Instance.UnitBroadcast(returnData.Units[i], UserUnitChatBroadcastType.Summon);
            }
        }
        UpdateSummonMultiBtn(true);
    }

    /// <summary>
    /// Drops both dialog listeners before opening the shop on its Gems tab, so a later dialog does
    /// not also fire these.
    /// </summary>
    private void HandleBuyGemsDialogOkBtn()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleBuyGemsDialogOkBtn;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleBuyGemsDialogCancelBtn;
        
        SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
    }

    private void HandleBuyGemsDialogCancelBtn()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleBuyGemsDialogOkBtn;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleBuyGemsDialogCancelBtn;
    }

    /// <summary>
    /// The Ok button, labelled "Units", opens UnitsPanel so the user can free space.
    /// </summary>
    private void HandleFreeBoxSpaceOkOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleFreeBoxSpaceOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleFreeBoxSpaceCancelOnClick;

        SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn(0);
    }

    /// <summary>
    /// The cancel button, labelled "Expand", opens ShopPanel instead.
    /// </summary>
    private void HandleFreeBoxSpaceCancelOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleFreeBoxSpaceOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleFreeBoxSpaceCancelOnClick;

        SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(0);
    }


    // Quick Scroll

    private void HandleOnUpdateQuickScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
        // The quick scroll calls this for each item it refreshes; rowIdx modulo the type count
        // picks the icons, e.g. row 51 shows type 1.
        var item            = scrollItem as SummonPanelSummonTypeScrollItem;
        var iconSprite      = item.IconSprite;
        var iconTextSprite  = item.IconTextSprite;

        // Sprite ids are looked up once, from the first item's sprites, and reused for every later
        // item; the language is read only at that first call.
        if (_summonTypesIconSpriteIds == null)
        {
            _summonTypesIconSpriteIds = new int[_summonTypesSpriteNames.Length];
            _summonTypesIconTextSpriteIds = new int[_summonTypesSpriteNames.Length];
            for (var i = 0; i < _summonTypesSpriteNames.Length; i++)
            {
                _summonTypesIconSpriteIds[i] = iconSprite.GetSpriteIdByName(_summonTypesSpriteNames[i]);
                if (PersistentDataController.Instance.User.PreferredLanguage == Language.English)
                {
                    _summonTypesIconTextSpriteIds[i] = iconTextSprite.GetSpriteIdByName(_summonTypesSpriteNames[i]);
                }
                else
                {
                    // Note: Arabic should always use the Arabic sprites
                    _summonTypesIconTextSpriteIds[i] = iconTextSprite.GetSpriteIdByName(_summonTypesSpriteNames[i] + "_" + PersistentDataController.Instance.User.PreferredLanguage);
                }
            }
        }

        
        var summonTypeIdx   = rowIdx % _summonTypesSpriteNames.Length;
        iconSprite.spriteId = _summonTypesIconSpriteIds[summonTypeIdx];
        iconTextSprite.spriteId = _summonTypesIconTextSpriteIds[summonTypeIdx];
    }

    /// <summary>
    /// Runs once per frame while the panel is showing. While the background is pressed it follows
    /// the drag, and after release it turns a short swipe into one step and eases the scroll toward
    /// the target percent. Every frame it also fades items and refreshes the batch button.
    /// </summary>
    private IEnumerator MagnetScrollableAreaCoroutine() {
        while (IsShowing) {
            if (_summonTypesScrollableArea.backgroundUIItem.IsPressed) {
                // Record things
                _curScrollIdxShown = Mathf.RoundToInt(_summonTypesScrollableArea.Value * 100);
                _scrollPercent = _curScrollIdxShown / 100.0f;
                // A zero start position means no press is being tracked, so the first pressed
                // frame records the start index and position.
                if (_touchInitPosition == Vector2.zero) {
                    _initIdxShown = _curScrollIdxShown;
                    _touchInitPosition = Input.mousePosition;
                    _lastTouchPosition = Input.mousePosition;
                }
                _lastTouchPosition = Input.mousePosition;
            }
            else {
                //Snap by Swipe
                if (_initIdxShown == _curScrollIdxShown) {
                    float xdiff = _lastTouchPosition.x - _touchInitPosition.x;
                    // Moving left by more than 15% of the screen width steps to the next index,
                    // and moving right steps back, clamped to 0–100. E.g. on a 1080-pixel screen,
                    // a drag from x 600 to 400 gives -200, past -162, so the index rises by one.
                    // Frames with no press have both positions at zero, so xdiff is 0 and nothing
                    // changes.
                    if (xdiff < -Screen.width * 0.15f) {
                        _curScrollIdxShown = Mathf.Min(_curScrollIdxShown + 1, 100);
                        _scrollPercent = _curScrollIdxShown / 100.0f;
                    }
                    else if (xdiff > Screen.width * 0.15f) {
                        _curScrollIdxShown = Mathf.Max(_curScrollIdxShown - 1,0);
                        _scrollPercent = _curScrollIdxShown / 100.0f;
                    }
                }
                // Clearing both positions lets the next press capture its start again.
                _touchInitPosition = Vector3.zero;
                _lastTouchPosition = Vector3.zero;

                // Magnet
                _summonTypesScrollableArea.SwipeScrollingVelocity = 0;
                // Zeroing the swipe velocity above stops the area's own inertia. Each frame then
                // covers deltaTime*7 of the remaining distance, about 12% at 60 fps, so the scroll
                // settles on the target.
                _summonTypesScrollableArea.SetScrollPercentWithoutEvent(Mathf.Lerp(_summonTypesScrollableArea.Value, _scrollPercent, Time.deltaTime * 7));
                SummonTypesQuickScroll.RefreshContent(false);
            }
            // Add fading animation
            for (var i = 0; i < SummonTypesQuickScroll.ScrollListItemInstances.Length; i++)
            {
                var scrollItem = SummonTypesQuickScroll.ScrollListItemInstances[i] as SummonPanelSummonTypeScrollItem;
                // Alpha is 1 at the centre slot and falls linearly to 0.5 one spacing away.
                // Mathf.Lerp clamps, so farther items stay at 0.5; e.g. half a spacing away gives
                // 0.75.
                scrollItem.Alpha = Mathf.Lerp(1f, 0.5f, Mathf.Abs(SummonTypesQuickScroll.transform.position.x + SummonTypesQuickScroll.SpacingBetwElements - scrollItem.transform.position.x) / SummonTypesQuickScroll.SpacingBetwElements);
            }

            // Cheap on most frames, since it does nothing unless the index changed.
            UpdateSummonMultiBtn();
            yield return null;
        }
    }

    /// <summary>
    /// Rebuilds the batch button when the index differs from the last one shown, or when bruteForce
    /// is set. It sets _summonMultCount, the currency icons, the batch label and cost, and the
    /// badge showing how many single summons the balance affords.
    /// </summary>
    private void UpdateSummonMultiBtn(bool bruteForce = false) {
        if (_curScrollIdxShown != _prevScrollIdxShown || bruteForce) {
            _prevScrollIdxShown = _curScrollIdxShown;
            
            var summonTypeIdx   = _curScrollIdxShown % TotalSummonTypes;
            var summonCount     = 0;
            _summonMultCount    = 0;
            var n               = 0;
            // Gem batches are always 10 and show the guarantee badge; n is the batch cost.
            if (summonTypeIdx == 0) {
                summonCount = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems / GameGlobals.GemGachaCost;
                _summonMultCount = 10;
                n = GameGlobals.GemGachaCost * _summonMultCount;
                _summon1CurrencySprite.SetSprite("iconCurrencyGems");
                // Copying the sprite id keeps both currency icons the same.
                _summonXCurrencySprite.SetSprite(_summon1CurrencySprite.spriteId);
                _guarantee4StarGO.SetActive(true);
                if (PersistentDataController.Instance.User.PreferredLanguage != Language.English)
                {
                    // For non-English users, the first active tk2dSprite under the guarantee
                    // object is hidden.
                    var sprite = _guarantee4StarGO.GetComponentInChildren<tk2dSprite>();
                    if (sprite != null)
                    {
                        sprite.gameObject.SetActive(false);
                    }
                }
            }
            else {
                summonCount = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs / GameGlobals.OrbGachaCost;
                // With too few Orbs for even one summon the batch still shows 10; otherwise it is
                // the affordable count up to 10, e.g. 3 affordable gives a batch of 3 costing 3
                // times OrbGachaCost.
                if (summonCount <= 0)
                {
                    _summonMultCount = 10;
                }
                else
                {
                    _summonMultCount = Mathf.Clamp(summonCount, 0, 10);
                }
                n = GameGlobals.OrbGachaCost * _summonMultCount;
                _summon1CurrencySprite.SetSprite("iconCurrencyOrbs");
                _summonXCurrencySprite.SetSprite(_summon1CurrencySprite.spriteId);
                _guarantee4StarGO.SetActive(false);
            }
            
            _summonXTextMesh.text = string.Format("Summon <#ff80d7>" + _summonMultCount.ToString() + "</color> Battle Spheres!");

            if (PersistentDataController.Instance.User.PreferredLanguage == Language.Arabic)
            {
                // For Arabic, the count, matched by the text from Reverse() on it, gets its own
                // colour and size tags and a line break, as the single-summon label does.
                _summonXTextMesh.text = "<#762e00>" + _summonXTextMesh.text.Replace(_summonMultCount.ToString().Reverse(), "</color><#ff3555><size=45>" + _summonMultCount.ToString().Reverse() + "</size></color>\n<#762e00>");
            }

            if (summonCount > 0) {
                _summonCountGO.SetActive(true);
                // The badge caps at 99, so 150 affordable summons display as 99; at zero the badge
                // is hidden.
                _summonCountTextMesh.text = Mathf.Min(summonCount, 99).ToString();
            }
            else {
                _summonCountGO.SetActive(false);
            }
            _summonXCostTextMesh.text = n.ToString();
        }
    }

    #endregion
    #region Public Methods

    /// <summary>
    /// Locks the carousel on its current type by hiding both arrows and disabling drag input;
    /// GachaTutorialCompleted undoes exactly these three changes. It uses
    /// _summonTypesScrollableArea, which the first AnimateIn sets.
    /// </summary>
    public void GachaTutorialSetup() {
        _leftBtn.gameObject.SetActive(false);
        _rightBtn.gameObject.SetActive(false);
        _summonTypesScrollableArea.backgroundUIItem.enabled = false;
    }

    public void GachaTutorialCompleted() {
        _leftBtn.gameObject.SetActive(true);
        _rightBtn.gameObject.SetActive(true);
        _summonTypesScrollableArea.backgroundUIItem.enabled = true;
    }

    #endregion
    #region Private Fields
    /// <summary>
    /// The order defines the type index: index 0 is bought with Gems and index 1 with Orbs.
    /// </summary>
    private readonly string[] _summonTypesSpriteNames       = new string[] { "iconSummonFriendship", "iconSummonPremium" };

    private Tween _leftBtnTween;
    private Tween _rightBtnTween;

    /// <summary>
    /// Parallel to _summonTypesSpriteNames and filled lazily by HandleOnUpdateQuickScrollItem.
    /// </summary>
    private int[] _summonTypesIconSpriteIds;
    private int[] _summonTypesIconTextSpriteIds;
    
    /// <summary>
    /// Carousel position in 0–100 steps; the scroll percent is this value over 100, and the type is
    /// this value modulo the type count.
    /// </summary>
    private int _curScrollIdxShown          = 50;
    private float _scrollPercent            = 0.5f;
    /// <summary>
    /// The index when the current press began, used to tell a drag that moved the index from a
    /// short swipe.
    /// </summary>
    private int _initIdxShown               = 50;
    /// <summary>
    /// -1 never matches a real index, so it forces the next refresh.
    /// </summary>
    private int _prevScrollIdxShown         = -1;
    
    /// <summary>
    /// Batch size for the multi-summon button; it stays 0 until the first UpdateSummonMultiBtn.
    /// </summary>
    private int _summonMultCount = 0;

    private bool _isInitialised             = false;
    /// <summary>
    /// Vector2.zero here means no press is being tracked.
    /// </summary>
    private Vector2 _touchInitPosition      = Vector2.zero;
    private Vector2 _lastTouchPosition      = Vector2.zero;

    #endregion
}
