/*
 * Pages horizontally through every team, one team per visible width. The first AnimateIn clones
 * the scroll item template once per team and wires buttons; every AnimateIn refreshes the icons
 * and starts MagnetScrollableAreaCoroutine, which eases the scroll area toward _scrollPercent each
 * frame. The arrows and finger drags only change _curTeamShown and _scrollPercent, so the
 * coroutine does the scrolling. An icon click records the team and slot, then opens
 * UnitsInventoryPanel; ChangeCurModifyingSlotToUnit later writes the chosen unit into that slot.
 */
using System.Collections;
using UnityEngine;

public class TeamPanel : NonStackablePanel<TeamPanel>
{
    public tk2dUIScrollableArea ScrollableArea { get { return _scrollableArea; } }
    public TeamPanelScrollItem[] ScrollItems { get { return _scrollItems; } }
    public int CurTeamShown { get { return _curTeamShown; } }
    public int CurTeamModifying { get; private set; }

    // Cost of the team being modified, without the unit in the slot being replaced
    public int CurModifyingTeamCost
    {
        get
        {
            var team = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(CurTeamModifying);
            var cost = 0;
            for (int i = 0; i < team.Length; i++)
            {
                // Null slots add nothing, and the slot being replaced is left out, so adding a
                // candidate's cost gives the team's cost after the swap.
                if (team[i] == null || i == _curModifyingSlot) continue;
                cost += SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(team[i].UnitNum).Cost;
            }
            return cost;
        }
    }

    [SerializeField] private tk2dUIScrollableArea _scrollableArea;
    [SerializeField] private TeamPanelScrollItem _scrollItemTemplate;
    public int XSpacing;
    [SerializeField] private tk2dUIItem _leftBtn;
    [SerializeField] private tk2dUIItem _rightBtn;

    /// <summary>
    /// Index 0 is the template item itself; the others are its clones.
    /// </summary>
    private TeamPanelScrollItem[] _scrollItems = new TeamPanelScrollItem[GameGlobals.NumTeamsTotal];
    /// <summary>
    /// Keeps the one-time setup from adding the handlers again when the panel is shown again.
    /// </summary>
    private bool _initialised;
    private int _curTeamShown;
    private int _curModifyingSlot;
    /// <summary>
    /// The target scroll value from 0 to 1 that the coroutine eases toward.
    /// </summary>
    private float _scrollPercent;

    public override void AnimateIn (float offset = 0f)
    {
        base.AnimateIn(offset);

        if (!_initialised)
        {
            _initialised = true;

            _backBtn.OnClick += () => SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
            // The arrows react on press (OnDown), not on release.
            _leftBtn.OnDown += OnLeftBtnClick;
            _rightBtn.OnDown += OnRightBtnClick;

            _scrollItems[0] = _scrollItemTemplate;
            for (int i = 1; i < GameGlobals.NumTeamsTotal; i++)
            {
                var newGo = Instantiate(_scrollItemTemplate) as TeamPanelScrollItem;
                newGo.transform.parent = _scrollItemTemplate.transform.parent;
                // Clone i sits at x = i * XSpacing, keeping the template's y and z.
                newGo.transform.localPosition = new Vector3(i * XSpacing, _scrollItemTemplate.transform.localPosition.y, _scrollItemTemplate.transform.localPosition.z);

                _scrollItems[i] = newGo;
            }

            for (int i = 0; i < _scrollItems.Length; i++)
            {
                for (int j = 0; j < _scrollItems[i].UnitIcons.Length; j++)
                {
                    // The loop variables are copied because a for-loop variable is shared by every
                    // lambda that captures it; without the copies every click would report the
                    // final indexes.
                    var teamIdx = i;
                    var slotIdx = j;
                    _scrollItems[i].UnitIcons[j].Btn.OnClick += () => HandleUnitIconOnClick(teamIdx, slotIdx);
                }
            }

            // Content is NumTeamsTotal widths long and one width is visible, so one team fills the
            // view.
            _scrollableArea.ContentLength = GameGlobals.NumTeamsTotal * XSpacing;
            _scrollableArea.VisibleAreaLength = XSpacing;

            // Only the first show starts on the active team; later shows keep the team last
            // viewed.
            _curTeamShown = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex;
        }

        // With 5 teams, team 2 gives 2 / 4 = 0.5.
        _scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
        _scrollableArea.SetScrollPercentWithoutEvent(_scrollPercent);

        for (int i = 0; i < _scrollItems.Length; i++)
        {
            // Clears any friend unit so each team shows only its own slots, NumTeamSlots icons
            // long.
            _scrollItems[i].FriendUnit = null;
            _scrollItems[i].SetDisplayUnitCount(GameGlobals.NumTeamSlots);
            _scrollItems[i].SetDisplayTeam(i);
        }

        StartCoroutine(MagnetScrollableAreaCoroutine());
    }

    public void ChangeCurModifyingSlotToUnit (UserUnitData unit)
    {
        // Stores the unit's MongoId, or null to empty the slot, at the team and slot recorded by
        // HandleUnitIconOnClick.
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[CurTeamModifying][_curModifyingSlot] = unit == null ? null : unit.MongoId;
        SolvaraMonoSingleton<UserUnitDataService>.Instance.UpdateTeamSetup();
    }

    private void HandleUnitIconOnClick (int teamIdx, int slotIdx)
    {
        // Both are read later by ChangeCurModifyingSlotToUnit and CurModifyingTeamCost.
        CurTeamModifying = teamIdx;
        _curModifyingSlot = slotIdx;

        SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectTeamMember;
        SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
    }

    private void OnRightBtnClick ()
    {
        // Clamped so the first and last teams cannot be passed.
        _curTeamShown = Mathf.Clamp(_curTeamShown + 1, 0, GameGlobals.NumTeamsTotal - 1);
        _scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
    }

    private void OnLeftBtnClick ()
    {
        _curTeamShown = Mathf.Clamp(_curTeamShown - 1, 0, GameGlobals.NumTeamsTotal - 1);
        _scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
    }

    private IEnumerator MagnetScrollableAreaCoroutine ()
    {
        while (IsShowing)
        {
            // Each arrow is hidden when no team lies in its direction.
            _rightBtn.gameObject.SetActive(_curTeamShown + 1 < GameGlobals.NumTeamsTotal);
            _leftBtn.gameObject.SetActive(_curTeamShown > 0);

            if (_scrollableArea.backgroundUIItem.IsPressed)
            {
                // While pressed, the target snaps to the nearest team: with 5 teams a value of 0.6
                // gives round(2.4) = 2, so the target is 0.5.
                _curTeamShown = Mathf.RoundToInt(_scrollableArea.Value * (GameGlobals.NumTeamsTotal - 1));
                _scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
            }
            else
            {
                // Clears swipe momentum so only the lerp moves the area once it is released.
                _scrollableArea.SwipeScrollingVelocity = 0f;
                // Each frame covers 5 * deltaTime of the remaining gap, about 8% at 60 fps.
                _scrollableArea.SetScrollPercentWithoutEvent(Mathf.Lerp(_scrollableArea.Value, _scrollPercent, Time.deltaTime * 5f));
            }

            yield return null;
        }
    }
}
