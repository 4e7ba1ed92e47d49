/*
 * Lists the arena weekly reward tiers, one scroll row per tier, with the last tier in the list
 * shown first. Initialise wires the list once, then on each call scrolls to the top and sizes the
 * list to ArenaWeeklyRewardsList. Each row shows the tier's name, league icon, required rating and
 * an optional required rank. It also shows as many reward slots as the tier has, up to the row
 * item's slot count.
 */
using UnityEngine;

public class WeeklyRewardsTab : SolvaraMonoBehaviour {
    [SerializeField]
    private tk2dSpriteCollectionData _guiCollection;
    [SerializeField]
    private tk2dUIQuickScrollableArea _arenaRewardsScrollableArea;

    private bool _isInitialised = false;
    

    public void Initialise()
    {
        if(!_isInitialised)
        {
            _isInitialised = true;

            _arenaRewardsScrollableArea.Initialise();

            for (int i = 0; i < _arenaRewardsScrollableArea.ScrollListItemInstances.Length; i++)
            {
                _arenaRewardsScrollableArea.ScrollListItemInstances[i].gameObject.SetActive(false);
            }

            // Screens taller than 1.75 height to width get 240 more units of visible list.
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
            {
                _arenaRewardsScrollableArea.ScrollableArea.VisibleAreaLength = _arenaRewardsScrollableArea.ScrollableArea.VisibleAreaLength + 240;
            }

            _arenaRewardsScrollableArea.OnUpdateScrollItem += HandleOnUpdateArenaRewardsScrollItem;
        }

        _arenaRewardsScrollableArea.ScrollableArea.SetScrollPercentWithoutEvent(0);
        _arenaRewardsScrollableArea.RefreshContent(true);
        _arenaRewardsScrollableArea.SetContentLength(SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList.Count);
    }

    
    /// <summary>
    /// Rows are read in reverse, and the league icon uses the tier index. With 6 tiers, row 0 shows
    /// tier 5 with "iconLeague5", and row 5 shows tier 0.
    /// </summary>
    private void HandleOnUpdateArenaRewardsScrollItem (int rowIdx, SolvaraMonoBehaviour scrollItem)
    {
        var rewards = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList;

        if (rowIdx < SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList.Count)
        {
            var item = scrollItem as ArenaPanelRewardScrollItem;
            var loopingIdx = rewards.Count - rowIdx - 1;
            var reward = rewards[loopingIdx];

            item.gameObject.SetActive(true);

            item.LeagueNameTextMesh.text = reward.Name;
            item.LeagueIcon.SetSprite("iconLeague" + loopingIdx);
            item.LeagueRatingTextMesh.text = reward.ReqRating.ToString();

            // A required rank of 0 or less hides the rank line.
            if(reward.ReqRank > 0)
            {
                item.LeagueRankGO.SetActive(true);
                item.LeagueRankTextMesh.text = "Rank " + reward.ReqRank.ToString();
            }
            else
            {
                item.LeagueRankGO.SetActive(false);
            }

            // Reward slots past this tier's reward count are hidden, since items are reused across
            // rows.
            for(int i = 0; i < item.RewardsGO.Length; i++)
            {
                if(i < reward.Rewards.Length)
                {
                    var metaReward = reward.Rewards[i];

                    item.RewardsGO[i].SetActive(true);
                    item.RewardsTextMesh[i].text = metaReward.Qty.ToString();

                    // Unit rewards take their icon from the unit's own collection, using Params[0]
                    // as both the unit number and the sprite name. Other rewards use ItemIcon from
                    // the GUI collection.
                    if(metaReward.Type == RewardData.RewardTypeEnum.Unit)
                    {
                        var iconSpriteCol = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(metaReward.Params[0]);
                        item.RewardsIcon[i].SetSprite(iconSpriteCol, metaReward.Params[0].ToString());
                    }
                    else
                    {
                        item.RewardsIcon[i].SetSprite(_guiCollection, metaReward.ItemIcon);
                    }

                    // A null overlay hides the overlay sprite, so a reused item does not keep an
                    // earlier row's overlay.
                    var overlayIcon = metaReward.IconOverlay;
                    if(overlayIcon != null)
                    {
                        item.RewardsIconOverlay[i].gameObject.SetActive(true);
                        item.RewardsIconOverlay[i].SetSprite(overlayIcon);
                    }
                    else
                    {
                        item.RewardsIconOverlay[i].gameObject.SetActive(false);
                    }
                }
                else
                {
                    item.RewardsGO[i].SetActive(false);
                }
            }
        }
        else
        {
            scrollItem.gameObject.SetActive(false);
        }
    }
}
