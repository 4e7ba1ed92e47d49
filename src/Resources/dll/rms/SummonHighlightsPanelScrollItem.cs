/*
 * A row view for SummonHighlightsPanel, holding a highlighted unit's display references and its
 * UnitData for the more-info button.
 */
using UnityEngine;

public class SummonHighlightsPanelScrollItem : SolvaraMonoBehaviour
{
	public SpriteRenderer UnitSprite;

	public tk2dSprite UnitSpriteShadow;

	public GameObject[] RarityStarsGO;

	public UnitStatsPane StatsPane;

	public TMPro.TextMeshPro NameTextmesh;

	public ParticleSystem ShinyParticles;

	public GameObject IncreasedRatesBanner;

	public tk2dUIItem MoreInfoBtn;

	public UnitData AssociatedUnitData { get; set; }
}
