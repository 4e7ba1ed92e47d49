/*
 * Drives the arena opponents tab. It lists opponents from the arena service in a pooled scroll
 * list, shows the player's victory aura level and countdown, and opens the pre-battle panel when
 * an opponent's battle button is pressed. Initialise does one-time wiring on its first call. On
 * every call it refreshes the aura display, resets the list to the top, reloads it and starts the
 * timer coroutine. The scroll area calls HandleOnUpdateArenaOpponentsScrollItem for each row it
 * fills. The refresh button either fetches a new list or, with no tickets, hands off to the shop
 * panel.
 */
using UnityEngine;
using System.Collections;

public class BattlersTab : SolvaraMonoBehaviour {
    [SerializeField]
    private GameObject _victoryAuraRootGO;
    [SerializeField]
    private TMPro.TextMeshPro _victoryAuraCountTextmesh;
    [SerializeField]
    private tk2dSprite _victoryAuraCountBacking;
    [SerializeField]
    private tk2dUIItem _victoryAuraViewMoreBtn;
    [SerializeField]
    private GameObject _victoryAuraBonusesRootGO;
    [SerializeField]
    private tk2dSlicedSprite _bonusBg;
    [SerializeField]
    private GameObject _victoryAuraDetailsGO;
    [SerializeField]
    private GameObject _victoryAuraDetailsArabicGO;
    [SerializeField]
    private tk2dUIItem _victoryAuraBonusesCloseBtn;
    [SerializeField]
    private TMPro.TextMeshPro _victoryAuraBonusesTimeTextmesh;
    [SerializeField]
    private TMPro.TextMeshPro[] _victoryAuraBonusesInfoTitleTextmesh;
    /// <summary>
    /// Bottom gradient colour of the first bonus title, captured on the first Initialise. It is
    /// used to reset titles after the current level's title has been turned red.
    /// </summary>
    private Color _victoryInfoTitleDefaultBottomColor;
    [SerializeField]
    private TMPro.TextMeshPro _permannentLvlBonusTextmesh;

    [SerializeField]
    private GameObject _emptyListTitleGO;
    [SerializeField]
    private Transform _emptyListHandSpriteTransform;
    [SerializeField]
    private tk2dUIItem _refreshBtn;
    [SerializeField]
    private tk2dUIQuickScrollableArea _arenaOpponentsScrollableArea;

    /// <summary>
    /// Text colour for rows that are finished (won or lost); _collectTextColor is used for rows
    /// still open to battle.
    /// </summary>
    private static Color _ongoingTextColor = new Color(1f, 0.8f, 0.42f, 0.68f);
    private static Color _collectTextColor = new Color (1f, 1f, 0.35f, 1f);

    private bool _isInitialised = false;
    

    public void Initialise()
    {
        // One-time setup: scroll items, handlers and the empty-list tween are wired once, so later
        // calls only refresh the shown data.
        if(!_isInitialised)
        {
            _isInitialised = true;

            _victoryInfoTitleDefaultBottomColor = _victoryAuraBonusesInfoTitleTextmesh[0].colorGradient.bottomLeft;

            _arenaOpponentsScrollableArea.Initialise();

            // scrollItem is declared inside the loop, so each click handler captures its own item
            // rather than the last one. Items start hidden until the scroll area fills them.
            for (int i=0; i < _arenaOpponentsScrollableArea.ScrollListItemInstances.Length; i++)
            {
                var scrollItem = _arenaOpponentsScrollableArea.ScrollListItemInstances[i] as ArenaPanelBattlerScrollItem;
                scrollItem.BattleBtn.OnClick += ()=>
                {
                    HandleBattleBtnClicked(scrollItem);
                };

                scrollItem.gameObject.SetActive(false);
            }

            // Taller screens get 240 more units of visible list. A 1080 x 2160 screen has a ratio
            // of 2.0 and qualifies, while 1536 x 2048 (about 1.33) does not.
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
            {
                _arenaOpponentsScrollableArea.ScrollableArea.VisibleAreaLength = _arenaOpponentsScrollableArea.ScrollableArea.VisibleAreaLength + 240;
            }

            _arenaOpponentsScrollableArea.OnUpdateScrollItem += HandleOnUpdateArenaOpponentsScrollItem;
            _refreshBtn.OnClick += HandleRefreshOnClick;

            _victoryAuraViewMoreBtn.OnClick += ()=>
            {
                _victoryAuraBonusesRootGO.SetActive(true);

                // Arabic swaps in a separate details object with a wider 970 background and
                // reloads each of its text fonts through the assets manager. English and every
                // other language use the default details at 900 wide.
                switch (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage)
                {
                    case Language.Arabic:
                        _bonusBg.dimensions = new Vector2(970, 890);
                        _victoryAuraDetailsGO.SetActive(false);
                        _victoryAuraDetailsArabicGO.SetActive(true);
                        var arabicTextMeshes = _victoryAuraDetailsArabicGO.GetComponentsInChildren<TMPro.TextMeshPro>();
                        for (int i = 0; i < arabicTextMeshes.Length; ++i)
                        {
                            arabicTextMeshes[i].font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetFontData(false, arabicTextMeshes[i].font);
                        }
                        break;
                    case Language.English:
                        _bonusBg.dimensions = new Vector2(900, 890);
                        _victoryAuraDetailsGO.SetActive(true);
                        _victoryAuraDetailsArabicGO.SetActive(false);
                        break;
                    default:
                        _bonusBg.dimensions = new Vector2(900, 890);
                        _victoryAuraDetailsGO.SetActive(true);
                        _victoryAuraDetailsArabicGO.SetActive(false);
                        break;
                }
                
                var myCurrAuraLvl = SolvaraMonoSingleton<ArenaService>.Instance.MyVictoryAura;
                
                for (int i = 0; i < _victoryAuraBonusesInfoTitleTextmesh.Length; ++i)
                {
                    // Turns the current aura level's title red: level 2 highlights index 1, and
                    // any level of 5 or more also highlights the last title. A level of 0 or below
                    // matches no index, so all titles get the default colour.
                    if(i == (myCurrAuraLvl-1) || (i == (_victoryAuraBonusesInfoTitleTextmesh.Length - 1) && myCurrAuraLvl >= 5))
                    {
                        // The gradient is read into a local, changed and assigned back, because
                        // colorGradient returns a struct copy.
                        var titleGradient = _victoryAuraBonusesInfoTitleTextmesh[i].colorGradient;
                        titleGradient.bottomLeft = Color.red;
                        titleGradient.bottomRight = Color.red;
                        _victoryAuraBonusesInfoTitleTextmesh[i].colorGradient = titleGradient;
                    }
                    else
                    {
                        var titleGradient = _victoryAuraBonusesInfoTitleTextmesh[i].colorGradient;
                        titleGradient.bottomLeft = _victoryInfoTitleDefaultBottomColor;
                        titleGradient.bottomRight = _victoryInfoTitleDefaultBottomColor;
                        _victoryAuraBonusesInfoTitleTextmesh[i].colorGradient = titleGradient;
                    }
                }

                // The "00%" format multiplies by 100 and pads to two digits, so a multiplier of
                // 0.05 shows as "+05% HP" and 0.25 as "+25% HP".
                _permannentLvlBonusTextmesh.text = "+"
                    + SolvaraMonoSingleton<ArenaService>.Instance.CalBonusHpMultiplier(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl()).ToString("00%")
                    + " HP";
            };

            _victoryAuraBonusesCloseBtn.OnClick += ()=>
            {
                _victoryAuraBonusesRootGO.SetActive(false);
            };

            // Only checked on the first call. If the list is empty at that point, the hand sprite
            // starts a 0.7-second ping-pong tween that loops forever (-1 iterations).
            if(SolvaraMonoSingleton<ArenaService>.Instance.OpponentList.Count <= 0)
            {
                Go.to(_emptyListHandSpriteTransform, 0.7f, 
                      new TweenConfig().localPosition(new Vector3(10, -10), true).
                      setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));
            }
        }

        // Clamps a negative aura level to 0, so it shows as "0" and picks "iconVictoryAura0";
        // level 3 picks "iconVictoryAura3".
        var auraLvl = Mathf.Max(0, SolvaraMonoSingleton<ArenaService>.Instance.MyVictoryAura);
        _victoryAuraCountTextmesh.text = auraLvl.ToString();
        _victoryAuraCountBacking.SetSprite("iconVictoryAura" + auraLvl.ToString());

        // Resets the scroll to the top without firing scroll events and refreshes the pooled
        // items. It then sizes the list to the current opponent count.
        _arenaOpponentsScrollableArea.ScrollableArea.SetScrollPercentWithoutEvent(0);
        _arenaOpponentsScrollableArea.RefreshContent(true);
        _arenaOpponentsScrollableArea.SetContentLength(SolvaraMonoSingleton<ArenaService>.Instance.OpponentList.Count);

        if(SolvaraMonoSingleton<ArenaService>.Instance.OpponentList.Count <= 0)
        {
            _emptyListTitleGO.SetActive(true);
        }
        else
        {
            _emptyListTitleGO.SetActive(false);
        }

        // The bonus details popup always starts closed when the tab is initialised.
        _victoryAuraBonusesRootGO.SetActive(false);

        // A new timer coroutine is started on each call. It keeps running while the arena panel is
        // showing and this component is enabled.
        StartCoroutine(TimersCoroutine());
    }


    /// <summary>
    /// Every half second, works out the time left on the aura from the stored expiry and the server
    /// timestamp, clamped at 0. Once expired, it forces the count and sprite to 0. For example, 125
    /// seconds left gives 2 minutes and 5 seconds, shown as "2:05". Minutes are not padded, so 3900
    /// seconds shows "65:00".
    /// </summary>
    private IEnumerator TimersCoroutine()
    {
        while(SolvaraMonoSingletonPanel<ArenaPanel>.Instance.IsShowing && enabled)
        {
            int secsLeft = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAuraExpiry - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
            secsLeft = Mathf.Max(secsLeft, 0);

            if(secsLeft <= 0)
            {
                _victoryAuraCountTextmesh.text = "0";
                _victoryAuraCountBacking.SetSprite("iconVictoryAura0");
            }

            int minsLeft = secsLeft / 60;
            secsLeft = secsLeft - minsLeft * 60;

            _victoryAuraBonusesTimeTextmesh.text = "Time Remaining: " + minsLeft + ":" + secsLeft.ToString("00");

            yield return new WaitForSeconds(0.5f);
        }
    }


    private void HandleRefreshOnClick()
    {
        // With at least one arena ticket, shows a loading spinner and requests a fresh opponent
        // list. With none, it opens the shop's ticket purchase instead.
        if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets > 0)
        {
            SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0, 20);
            SolvaraMonoSingleton<ArenaService>.Instance.GetArenaOpponents(true, ()=>
            {
                // On reply, resets and reloads the list the same way Initialise does, hides the
                // empty-list title and closes the spinner.
                _arenaOpponentsScrollableArea.ScrollableArea.SetScrollPercentWithoutEvent(0);
                _arenaOpponentsScrollableArea.RefreshContent(true);
                _arenaOpponentsScrollableArea.SetContentLength(SolvaraMonoSingleton<ArenaService>.Instance.OpponentList.Count);

                _emptyListTitleGO.SetActive(false);

                SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
            });
        }
        else
        {
            SolvaraMonoSingletonPanel<ShopPanel>.Instance.HandleBuyArenaTixOnClick();
        }
    }


    /// <summary>
    /// Called by the scroll area for each row it fills. rowIdx indexes OpponentList; a row at or
    /// past its count hides the pooled item.
    /// </summary>
    private void HandleOnUpdateArenaOpponentsScrollItem (int rowIdx, SolvaraMonoBehaviour scrollItem)
    {
        var opponents = SolvaraMonoSingleton<ArenaService>.Instance.OpponentList;

        if (rowIdx < opponents.Count)
        {
            var opponent = opponents[rowIdx];
            var opponentLeague = opponent.League;

            var item = scrollItem as ArenaPanelBattlerScrollItem;
            item.gameObject.SetActive(true);

            item.AttachedOpponent = opponent;

            item.NameTextMesh.text = opponent.Name;
            item.LvlNWinsTextMesh.text = "Lv " + opponent.CalculateCurLvl() + " / " + opponent.ArenaWins.ToString("n0") + " Wins";
            item.LeagueIcon.SetSprite("iconLeague" + opponentLeague);
            item.RatingTextMesh.text = opponent.Rating.ToString();
            item.FlashEarnings();
            // Rewards come from the weekly rewards entry at the player's own league index, not the
            // opponent's. Valor and stamina add the aura bonus, so a base valor of 3 with an
            // active aura of level 5 or more shows "+4".
            item.CoinEarnTextMesh.text = "+" + SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[SolvaraMonoSingleton<ArenaService>.Instance.MyLeague].MatchWonCoins;
            item.ValorEarnTextMesh.text = "+" + (SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[SolvaraMonoSingleton<ArenaService>.Instance.MyLeague].MatchWonValor 
                                                 + CalculateValorGainFromAura());
            item.StaminaEarnTextMesh.text = "+" + (SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[SolvaraMonoSingleton<ArenaService>.Instance.MyLeague].MatchWonStamina 
                                                + CalculateStaminaGainFromAura());

            // Fills each icon slot from the opponent's defense team. A slot past the team's
            // length, or holding null, shows the "blank" sprite from unit 1's collection with no
            // level text.
            for (int i=0; i < item.UnitIcons.Length; i++)
            {                
                item.UnitIcons[i].AssociatedUserUnit = i < opponent.ArenaDefenseTeam.Length ? opponent.ArenaDefenseTeam[i] : null;
                if (i >= opponent.ArenaDefenseTeam.Length || opponent.ArenaDefenseTeam[i] == null)
                {
                    var blankIconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                    item.UnitIcons[i].IconSprite.SetSprite(blankIconCollection, "blank");
                    item.UnitIcons[i].LevelTextMesh.text = string.Empty;
                }
                else
                {
                    var iconSpriteCol = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(opponent.ArenaDefenseTeam[i].UnitNum);
                    item.UnitIcons[i].IconSprite.SetSprite(iconSpriteCol, opponent.ArenaDefenseTeam[i].UnitNum.ToString());
                    
                    // The level is computed from the opponent unit's data using the local unit
                    // data's experience curve and max level.
                    var localUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(opponent.ArenaDefenseTeam[i].UnitNum);
                    var lvl = opponent.ArenaDefenseTeam[i].CalculateCurLvl(localUnitData.ExpCurve, localUnitData.MaxLvl);
                    item.UnitIcons[i].LevelTextMesh.text = "Lv " + lvl;
                }
            }

            // The battle button works only when both Defeated and DefeatedBy are false.
            item.BattleBtn.enabled = !(opponent.Defeated || opponent.DefeatedBy);

            // Items are reused across rows, so each branch sets the text, colour and sprite again.
            // The won branch and the open branch both run the recursive alpha tween on the button,
            // with 0.67 and 1 respectively.
            if (opponent.Defeated)
            {
                item.BattleBtnTextmesh.text = "WON!";
                item.BattleBtnTextmesh.color = _ongoingTextColor;
                item.BattleBtnSlicedSprite.SetSprite("sliceSpriteButtonBlue");

                SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(item.BattleBtn.gameObject, 0f, 0.67f, null, 0f, true, EaseType.Linear);
            }
            else if (opponent.DefeatedBy)
            {
                item.BattleBtnTextmesh.text = "LOST...";
                item.BattleBtnTextmesh.color = _ongoingTextColor;
                item.BattleBtnSlicedSprite.SetSprite("sliceSpriteButtonOrange");
            }
            else
            {
                item.BattleBtnTextmesh.text = "BATTLE!";
                item.BattleBtnTextmesh.color = _collectTextColor;
                item.BattleBtnSlicedSprite.SetSprite("sliceSpriteButtonGreen");

                SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(item.BattleBtn.gameObject, 0f, 1f, null, 0f, true, EaseType.Linear);
            }
        }
        else
        {
            scrollItem.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Hands the chosen opponent to the pre-battle panel in the arena team selection state and
    /// clears any friend, then shows the panel. The properties are set before AnimateIn so the
    /// panel opens with them.
    /// </summary>
    private void HandleBattleBtnClicked(ArenaPanelBattlerScrollItem item)
    {
        SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ArenaOpponent = item.AttachedOpponent;
        SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.PanelState = PreBattlePanel.State.SelectingArenaTeam;
        SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.FriendToBring = null;
        SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn();
    }


    /// <summary>
    /// Gives a stamina bonus of 1 while the aura has not expired (expiry later than server time)
    /// and its level is at least 3; otherwise 0.
    /// </summary>
    private int CalculateStaminaGainFromAura()
    {
        if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAuraExpiry > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp
           && SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAura >= 3)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }


    /// <summary>
    /// The valor bonus works the same way but needs aura level 5 or more, so levels 3 and 4 add
    /// stamina only.
    /// </summary>
    private int CalculateValorGainFromAura()
    {
        if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAuraExpiry > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp
           && SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAura >= 5)
        {
            return 1;
        }
        else
        {
            return 0;
        }

    }
}
