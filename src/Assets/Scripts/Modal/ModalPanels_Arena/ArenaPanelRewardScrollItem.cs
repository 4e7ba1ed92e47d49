/*
 * Row view for a league reward list; the four reward arrays hold each slot's object, icon, overlay
 * and text.
 */
using TMPro;
using UnityEngine;

public class ArenaPanelRewardScrollItem : SolvaraMonoBehaviour
{
    public TextMeshPro LeagueNameTextMesh;
    public tk2dSprite LeagueIcon;
    public GameObject LeagueRankGO;
    public TextMeshPro LeagueRankTextMesh;
    public TextMeshPro LeagueRatingTextMesh;
    public GameObject[] RewardsGO;
    public tk2dSprite[] RewardsIcon;
    public tk2dSprite[] RewardsIconOverlay;
    public TextMeshPro[] RewardsTextMesh;
}
