/*
 * Shows the top-ranked arena players held in ArenaService.ArenaPrevRankingTopList as a recycled
 * scroll list. On the first AnimateIn it wires the back button and initialises the quick scroll.
 * It also subscribes the row-fill handler and hooks each pooled row's button to a detail panel. If
 * the list is already loaded the panel opens and the scroll refreshes. Otherwise the load spinner
 * is shown, the list is requested, and the callback runs HandleLoadIfReady again.
 * HandleOnUpdateScrollItem is then called per row and reads the same shared list every time.
 */
using UnityEngine;

public class ArenaHallOfFamePanel : NonStackablePanel<ArenaHallOfFamePanel>
{
    [SerializeField]
    tk2dUIQuickScrollableArea _quickScroll;
    [SerializeField]
    tk2dSlicedSprite _backgroundFrame;
    [SerializeField]
    Transform _btmMaskTransform;

    /// <summary>
    /// Guards the one-time wiring; handlers are added with +=, so running it on every open would
    /// stack duplicate handlers.
    /// </summary>
    bool _isInitialised = false;

    public override void AnimateIn(float offset = 0.0f)
    {
        if (!_isInitialised) {
            _isInitialised = true;
            _backBtn.OnClick += () => { AnimateOut(true); };

            _quickScroll.Initialise();
            _quickScroll.OnUpdateScrollItem += HandleOnUpdateScrollItem;

            // Each pooled row is bound once, and the closure captures that row instance, so a
            // click acts on whatever player HandleOnUpdateScrollItem last attached to it.
            for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++) {
                var scrollItem = _quickScroll.ScrollListItemInstances[i] as ArenaHallOfFamePanelScrollItem;
                scrollItem.Btn.OnClick += () => { HandleScrollItemMainBtnClick(scrollItem); };
            }

            // Screens taller than 1.75 times their width get 240 extra units of visible scroll
            // length; for example, height 2160 and width 1080 give 2.0, which qualifies.
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
                _quickScroll.ScrollableArea.VisibleAreaLength += 240;
            }
        }

        if (HandleLoadIfReady()) {
            base.AnimateIn(0f);
        } else {
            // The request is made only when the list is still null; the callback ignores the
            // success flag and simply checks again whether the list is now present.
            if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaPrevRankingTopList == null) {
                SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingleton<ArenaService>.Instance.GetArenaPrevTopRankings((success) => { HandleLoadIfReady(); });
            }
        }
    }

    /// <summary>
    /// Returns false and does nothing until the list exists; once it does, the spinner's AnimateOut
    /// is scheduled through ContinuationManager with TweenDuration, and RefreshContent(true) makes
    /// the scroll call HandleOnUpdateScrollItem for its rows.
    /// </summary>
    bool HandleLoadIfReady()
    {
        if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaPrevRankingTopList != null) {
            base.AnimateIn(0f);

            ContinuationManager.Add(TweenDuration, () => {
                SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
            });

            _quickScroll.RefreshContent(true);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Fills one pooled row for data index rowIdx; row 0 resets the content length to the list
    /// count so the scroll range follows the current list.
    /// </summary>
    void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItemBase)
    {
        if (rowIdx == 0) {
            _quickScroll.SetContentLength(SolvaraMonoSingleton<ArenaService>.Instance.ArenaPrevRankingTopList.Count);
        }  

        // Indexes at or past the count hide the row; for example, with 7 players, rowIdx 7 and
        // above are deactivated.
        if (rowIdx < SolvaraMonoSingleton<ArenaService>.Instance.ArenaPrevRankingTopList.Count) {
            var attachedOpponent = SolvaraMonoSingleton<ArenaService>.Instance.ArenaPrevRankingTopList[rowIdx];
            var scrollItem = scrollItemBase as ArenaHallOfFamePanelScrollItem;
            scrollItem.gameObject.SetActive(true);
            scrollItem.AttachedPlayer = attachedOpponent;
            scrollItem.TitleTextMesh.text = Utility.Ordinal(attachedOpponent.Rank);
            scrollItem.NameTextMesh.text = attachedOpponent.Name;
            scrollItem.LeagueIcon.SetSprite("iconLeague" + attachedOpponent.League);
            scrollItem.RatingTextMesh.text = attachedOpponent.Rating.ToString();

            // Set the units for the scroll item
            for (int j = 0; j < scrollItem.UnitIcons.Length; j++) {
                // A null team fills every icon slot with the "unknown" sprite from unit 1's
                // collection and clears the level text.
                if (attachedOpponent.LastVictoriousTeam == null) {
                    var iconSpriteCollection1 = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                    scrollItem.UnitIcons[j].IconSprite.SetSprite(iconSpriteCollection1, "unknown");
                    scrollItem.UnitIcons[j].LevelTextMesh.text = string.Empty;
                } else {
                    // A team shorter than the icon array leaves the extra slots with a null unit
                    // and the "blank" sprite; for example, 3 units and 5 icons give blank slots 3
                    // and 4.
                    scrollItem.UnitIcons[j].AssociatedUserUnit = j < attachedOpponent.LastVictoriousTeam.Length ? attachedOpponent.LastVictoriousTeam[j] : null;

                    if (j >= attachedOpponent.LastVictoriousTeam.Length || attachedOpponent.LastVictoriousTeam[j] == null) {
                        var iconSpriteCollection1 = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                        scrollItem.UnitIcons[j].IconSprite.SetSprite(iconSpriteCollection1, "blank");
                        scrollItem.UnitIcons[j].LevelTextMesh.text = string.Empty;
                    } else {
                        var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(attachedOpponent.LastVictoriousTeam[j].UnitNum);
                        scrollItem.UnitIcons[j].IconSprite.SetSprite(iconSpriteCollection, attachedOpponent.LastVictoriousTeam[j].UnitNum.ToString());
                        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(attachedOpponent.LastVictoriousTeam[j].UnitNum);
                        // The displayed level is derived from the local unit data's experience
                        // curve and max level, not read directly from the team entry.
                        var curLvl = attachedOpponent.LastVictoriousTeam[j].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
                        scrollItem.UnitIcons[j].LevelTextMesh.text = "Lv " + curLvl;
                    }
                }
            }

            // Ranks 1 to 3 get the particle and gold frame; other ranks stop and clear the
            // particle, because recycled rows would otherwise keep the effect from their previous
            // player.
            if (attachedOpponent.Rank <= 3) {
                scrollItem.Particle.Play();
                scrollItem.GoldFrame.gameObject.SetActive(true);
            } else {
                scrollItem.Particle.Stop();
                scrollItem.Particle.Clear();
                scrollItem.GoldFrame.gameObject.SetActive(false);
            }
        } else {
            scrollItemBase.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rows whose player has no team do nothing when clicked; otherwise the name and team are set
    /// on the detail panel before it animates in.
    /// </summary>
    void HandleScrollItemMainBtnClick(ArenaHallOfFamePanelScrollItem scrollItem)
    {
        if (scrollItem.AttachedPlayer.LastVictoriousTeam == null) {
            return;
        }

        SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.NameToDisplay = scrollItem.AttachedPlayer.Name;
        SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.UnitsToDisplay = scrollItem.AttachedPlayer.LastVictoriousTeam;
        SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.AnimateIn(0f);
    }
}
