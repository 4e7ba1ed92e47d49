/*
 * Makes one numbered battle tower stage node, labelled "Stage N" from its NodeId. It pulses when N
 * is the player's current stage. Clicking moves the player to the node, then opens the battle
 * tower panel on this stage's Stage tab. If the cached season or stage data is stale, it first
 * fetches the current stage summary.
 */
using UnityEngine;

[SelectionBase]
public class AdventureMapBattleTowerStageNode : AdventureMapNode 
{
    public int StageNum
    {
        get
        {
            return NodeId;
        }
    }

	public override void Initialise()
	{
        TextMesh.text = "Stage " + StageNum;

        // Only the node whose number equals the saved current stage gets the outstanding-stage
        // animation.
        if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum == StageNum)
        {
            AnimateHasOutstandingStage();
        }

		UIItem.OnClick += HandleOnClick;
	}
		
	void HandleOnClick()
	{
        AdventureMap.Instance.HandlePlayerMoveToNode(this, delegate() 
        {
            // A refetch is needed when the service's season differs from its data season or no
            // stage data is loaded. The panel opens inside the fetch callback, so it shows after
            // the summary arrives.
            if(SolvaraMonoSingleton<BattleTowerService>.Instance.CurSeason != SolvaraMonoSingleton<BattleTowerService>.Instance.CurDataSeason ||
                SolvaraMonoSingleton<BattleTowerService>.Instance.CurStageData == null)
            {
                SolvaraMonoSingleton<BattleTowerService>.Instance.GetCurStageSummary(true, delegate(bool a) 
                {
                    BattleTowerPanel.Instance.StageNumToDisplay = StageNum;
                    BattleTowerPanel.Instance.AnimateIn(0f);
                    BattleTowerPanel.Instance.HandleSetTab(BattleTowerPanel.Tabs.Stage);
                });
            }
            else
            {
                BattleTowerPanel.Instance.StageNumToDisplay = StageNum;
                BattleTowerPanel.Instance.AnimateIn(0f);
                BattleTowerPanel.Instance.HandleSetTab(BattleTowerPanel.Tabs.Stage);
            }
        });
	}
}
