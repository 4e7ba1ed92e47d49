/*
 * Builds the battle tower world. It initialises the placed nodes, then clones the stage template
 * once per stage up to the player's current stage, laying the clones out in rows of three that
 * climb upward. It then sizes the camera bounds and background art to the highest row and hides
 * the template.
 */
using UnityEngine;

[System.Serializable]
public class AdventureMapBattleTowerWorld : AdventureMapWorld
{
	public tk2dTiledSprite BackgroundTile;
	public tk2dSlicedSprite SkySprite;
	public AdventureMapBattleTowerStageNode StageBtnTemplate;

    /// <summary>
    /// Row offsets within a layer: slot 0, 1 and 2 sit at x 235, 550 and 843 and rise by 10, 70 and
    /// 225.
    /// </summary>
    int[] spawnXPos = {235, 550, 843};
    int[] spawnYPos = {10+0, 70+0, 225+0};

    int spawnyPosIncrNxtLayer = 462;
    int spawnYPosInit = 760;

    public override void Initialise()
    {
		// The guard keeps a second call from spawning the stages again and growing Nodes a second
		// time.
		if(_isInitialised)
		{
			return;
		}
		_isInitialised = true;

		for (int i = 0; i < Nodes.Length; i++)
        {
            Nodes[i].Initialise();
        }

        int stageToSpawn = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum;
        int cachedNodesCount = Nodes.Length;
		// Nodes grows by one slot per spawned stage, and each clone is stored after the original
		// nodes.
		System.Array.Resize(ref Nodes, Nodes.Length + stageToSpawn);

		int maxYPosReached = 0;
        for (int i = 0; i < stageToSpawn; i++)
        {
            int layerIndex = i%3;
            // For example, i = 0 gives y 760+0+10 = 770 at x 235, and i = 5 gives layer 2, y
            // 760+462+225 = 1447 at x 843.
            int yPos = spawnYPosInit + ((i/3) * spawnyPosIncrNxtLayer) + spawnYPos[layerIndex%3];
            Vector3 worldPos = new Vector3(spawnXPos[layerIndex], yPos, StageBtnTemplate.transform.position.z);
            AdventureMapBattleTowerStageNode newStageBtn = Instantiate(StageBtnTemplate, worldPos, Quaternion.identity) as AdventureMapBattleTowerStageNode;
            newStageBtn.gameObject.SetActive(true);

            newStageBtn.WorldId = GameGlobals.BATTLE_TOWER_WORLD_ID;
            newStageBtn.NodeId = i + 1;

            newStageBtn.Initialise();
            newStageBtn.transform.parent = StageBtnTemplate.transform.parent;
            Nodes[cachedNodesCount + i] = newStageBtn;

            maxYPosReached = yPos;
        }

        // The top is the highest row plus 600, but never below 1980. Six stages give 1447+600 =
        // 2047, and zero stages give 1980.
        CameraYBounds = Mathf.Max(maxYPosReached + 600, 1980);
        BackgroundTile.dimensions = new Vector2(1080/2, CameraYBounds/2);
        SkySprite.dimensions = new Vector2(640, CameraYBounds);

        // The template is hidden only after all clones have been made from it, so it does not show
        // as a node itself.
        StageBtnTemplate.gameObject.SetActive(false);
    }
}
