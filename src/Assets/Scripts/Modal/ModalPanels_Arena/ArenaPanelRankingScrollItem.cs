/*
 * Row view for a ranking list, holding the attached opponent and the text, icon and button
 * references set per row.
 */
using TMPro;

public class ArenaPanelRankingScrollItem : SolvaraMonoBehaviour
{
    public ArenaOpponentData AttachedRankingOpponent { get; set; }
    public TextMeshPro RankingTextMesh;
    public TextMeshPro NameTextMesh;
    public TextMeshPro LvlNWinsTextMesh;
    public tk2dSprite LeagueIcon;
    public TextMeshPro RatingTextMesh;
    public tk2dUIItem InspectBtn;
}
