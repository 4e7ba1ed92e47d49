/*
 * Shows the arena leaderboard tab. At the top are the player's own league, rating, name, level,
 * wins and rank; below them, the arena service's top-ranked list fills a pooled scroll list.
 * Initialise wires the list once and refreshes everything on every call. Pressing a row's inspect
 * button fetches that player's defense team and opens the ranked user detail panel with it.
 */
using UnityEngine;

public class RankingsTab : SolvaraMonoBehaviour {
    [SerializeField]
    private tk2dUIQuickScrollableArea _arenaRankingScrollableArea;

    [SerializeField]
    private tk2dSprite _leagueIcon;
    [SerializeField]
    private TMPro.TextMeshPro _ratingTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro _nameTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro _lvlNWinsTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro _rankCountTextMesh;


    private bool _isInitialised = false;
    

    public void Initialise()
    {
        // One-time setup: each inspect handler captures its own scroll item, and items start
        // hidden. Screens taller than 1.75 height to width get 240 more units of visible list.
        if(!_isInitialised)
        {
            _isInitialised = true;

            _arenaRankingScrollableArea.Initialise();

            for (int i=0; i < _arenaRankingScrollableArea.ScrollListItemInstances.Length; i++)
            {
                var scrollItem = _arenaRankingScrollableArea.ScrollListItemInstances[i] as ArenaPanelRankingScrollItem;
                scrollItem.InspectBtn.OnClick += ()=>
                {
                    HandleViewBtnClicked(scrollItem);
                };

                scrollItem.gameObject.SetActive(false);
            }

            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
            {
                _arenaRankingScrollableArea.ScrollableArea.VisibleAreaLength = _arenaRankingScrollableArea.ScrollableArea.VisibleAreaLength + 240;
            }

            _arenaRankingScrollableArea.OnUpdateScrollItem += HandleOnUpdateArenaRankingsScrollItem;
        }

        _leagueIcon.SetSprite("iconLeague" + SolvaraMonoSingleton<ArenaService>.Instance.MyLeague.ToString());
        _ratingTextMesh.text = SolvaraMonoSingleton<ArenaService>.Instance.MyRating.ToString();
        _nameTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
        _lvlNWinsTextMesh.text = "Lv " + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() 
                                                            + " / " 
                                                            + SolvaraMonoSingleton<ArenaService>.Instance.MyWins
                                                            + " Wins";

        // A rank of 0 or less shows "-". Otherwise "n0" adds group separators, so 12345 shows as
        // "12,345" under an English culture.
        if(SolvaraMonoSingleton<ArenaService>.Instance.MyRank <= 0)
        {
            _rankCountTextMesh.text = "-";
        }
        else
        {
            _rankCountTextMesh.text = SolvaraMonoSingleton<ArenaService>.Instance.MyRank.ToString("n0");
        }

        // Resets to the top without scroll events, refreshes the pooled items and sizes the list
        // to the top-ranked list's count.
        _arenaRankingScrollableArea.ScrollableArea.SetScrollPercentWithoutEvent(0);
        _arenaRankingScrollableArea.RefreshContent(true);
        _arenaRankingScrollableArea.SetContentLength(SolvaraMonoSingleton<ArenaService>.Instance.ArenaRankingTopList.Count);
    }


    /// <summary>
    /// rowIdx indexes ArenaRankingTopList directly; a row past its count hides the pooled item.
    /// </summary>
    private void HandleOnUpdateArenaRankingsScrollItem (int rowIdx, SolvaraMonoBehaviour scrollItem)
    {
        var opponents = SolvaraMonoSingleton<ArenaService>.Instance.ArenaRankingTopList;

        if (rowIdx < opponents.Count)
        {
            var opponentLoopingIdx = rowIdx;
            var opponent = opponents[opponentLoopingIdx];

            var item = scrollItem as ArenaPanelRankingScrollItem;
            item.AttachedRankingOpponent = opponent;
            item.RankingTextMesh.text = opponent.Rank.ToString();
            item.LeagueIcon.SetSprite("iconLeague" + opponent.League);
            item.RatingTextMesh.text = opponent.Rating.ToString();
            item.NameTextMesh.text = opponent.Name;
            item.LvlNWinsTextMesh.text = "Lv " + opponent.CalculateCurLvl() + " / " + opponent.ArenaWins.ToString("n0") + " Wins";

            item.gameObject.SetActive(true);
        }
        else
        {
            scrollItem.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// The spinner is shown while the defense team is requested by the row's MongoId.
    /// </summary>
    private void HandleViewBtnClicked(ArenaPanelRankingScrollItem item)
    {
        SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0, 10f);

        var searchId = item.AttachedRankingOpponent.MongoId;
        SolvaraMonoSingleton<ArenaService>.Instance.GetUserDefenseTeam(searchId, (string id, UserUnitData[] obj)=>
        {
            // Ignores a reply whose id does not exactly match (ordinal compare) the id this click
            // asked for.
            if(!id.Equals(searchId, System.StringComparison.Ordinal))
                return;

            SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
            // The name and units are set before AnimateIn, which reads them to fill the detail
            // panel.
            SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.NameToDisplay = item.AttachedRankingOpponent.Name;
            SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.UnitsToDisplay = obj;
            SolvaraMonoSingletonPanel<ArenaRankedUserDetailPanel>.Instance.AnimateIn();
        });
    }
}
