/*
 * Scene references for one mission row in a scroll list: icon and overlay, quantity, title,
 * description, event title, collect button, and the MissionData it shows.
 */
using UnityEngine;
using TMPro;

public class MissionPanelScrollItem : SolvaraMonoBehaviour {

	public tk2dSprite Icon;
	public tk2dSprite IconOverlay;
	public TextMeshPro QtyTextMesh;
	public TextMeshPro MissionTitle;
	public TextMeshPro MissionDescription;
	public GameObject SpecialEventTitleGO;
	public tk2dUIItem CollectBtn;
	public TextMeshPro CollectBtnTextmesh;
	public tk2dSlicedSprite CollectBtnSlicedSprite;
	public MissionData AttachedMission{get;set;}
}
