/*
 * Pooled row view for the hall of fame list; the panel sets AttachedPlayer and fills these
 * references for each row.
 */
using TMPro;
using UnityEngine;

public class ArenaHallOfFamePanelScrollItem : SolvaraMonoBehaviour
{
    public ArenaHallOfFamerData AttachedPlayer { get; set; }
    public TextMeshPro TitleTextMesh;
    public TextMeshPro NameTextMesh;
    public tk2dSprite LeagueIcon;
    public TextMeshPro RatingTextMesh;
    public tk2dUIItem Btn;
    public tk2dBaseSprite GoldFrame;
    public TeamPanelUnitIcon[] UnitIcons;
    public ParticleSystem Particle;
}
