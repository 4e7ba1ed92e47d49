/*
 * Shows another arena player's name and team in a stackable panel. A caller sets UnitsToDisplay
 * and NameToDisplay first, then calls AnimateIn. AnimateIn fills up to four portrait slots and
 * passes the same units to the team detail item.
 */
using UnityEngine;

public class ArenaRankedUserDetailPanel : StackablePanel<ArenaRankedUserDetailPanel>{
    [SerializeField] 
    private TeamPanelUnitDisplay[] _displayedUnits;
    [SerializeField]
    private TeamPanelScrollItem _teamDetail;

    public UserUnitData[] UnitsToDisplay{get; set;}
    public string NameToDisplay{get; set;}

    private bool _isInitialised = false;
    

    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);

        // The back button is wired only on the first show, so repeated AnimateIn calls do not
        // stack extra handlers.
        if(!_isInitialised)
        {
            _isInitialised = true;

            _backBtn.OnClick += ()=>{
                AnimateOut (true);
            };
        }

        // Expects UnitsToDisplay to hold at least four entries. A null entry, or a unit with no
        // portrait sprite, hides its slot.
        for (int i = 0; i < 4; ++i)
        {
            if(UnitsToDisplay[i] == null)
            {
                _displayedUnits[i].gameObject.SetActive(false);
            }
            else
            {
                var sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(UnitsToDisplay[i].UnitNum);

                if(sprite != null)
                {
                    _displayedUnits[i].gameObject.SetActive(true);
                    _displayedUnits[i].Sprite.sprite = sprite;

                    var xScale = _displayedUnits[i].SpriteTransform.localScale.x;
                    var xBounds = _displayedUnits[i].Sprite.sprite.bounds.size.x;

                    var scale = _displayedUnits[i].Shadow.scale;
                    // The shadow width follows the portrait width. A sprite 2 units wide, a shadow
                    // bounds width of 4 and a local x scale of 1 give 2 / 4 * 1.2 * 1 = 0.6.
                    scale.x = xBounds / _displayedUnits[i].Shadow.CurrentSprite.boundsData[1].x * 1.2f * xScale;

                    _displayedUnits[i].Shadow.scale = scale;
                }
                else
                {
                    _displayedUnits[i].gameObject.SetActive(false);
                }
            }
        }

        // Marks the title as not to be translated, since it holds a player name.
        _teamDetail.TeamTitleTextMesh.doNotTranslate = true;
        _teamDetail.TeamTitleTextMesh.text = NameToDisplay;
        _teamDetail.SetDisplayTeam(UnitsToDisplay);
    }
}
