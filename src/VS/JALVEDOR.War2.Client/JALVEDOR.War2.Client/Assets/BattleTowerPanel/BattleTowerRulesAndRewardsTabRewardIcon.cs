/*
 * Holds the button, sprites and quantity text of one reward icon.
 */
using UnityEngine;

public class BattleTowerRulesAndRewardsTabRewardIcon : SolvaraMonoBehaviour
{
	public tk2dUIItem Btn;
	public tk2dSprite Icon;
	public tk2dSprite IconOverlay;
	public TMPro.TextMeshPro QtyTextMesh;
}
