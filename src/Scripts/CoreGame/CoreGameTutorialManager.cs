/*
 * Sets up a demo game when the static RunDemoGame flag is set before this component wakes. It
 * loads a tutorial panel prefab and a preset demo stage from Resources, writes the stage and
 * team-1 units into the shared game setup, shows the tutorial panel and keeps team 1's HP from
 * dropping below 1. OnDestroy clears the flag so a later game runs normally.
 */
using UnityEngine;
using System.Collections;

public class CoreGameTutorialManager : MonoBehaviour {
    public static bool RunDemoGame = false; 

	void Awake ()
    {
        if (RunDemoGame)
        {
            GA.API.Design.NewEvent("UA: Demo Game Load Prefab");
            Object prefab = Resources.Load("tutorial/PanelCoreGameTutorial");
            GameObject tutorialObj = Instantiate(prefab) as GameObject;
            tutorialObj.transform.localPosition = new Vector3(10000, 10000, 10000);

            PresetStageSO stageSO = Resources.Load("tutorial/demoStageSetup") as PresetStageSO;
            CoreGameManager.Setup.StageData = stageSO.StageData;
            CoreGameManager.Setup.ChapterName = string.Empty;
            CoreGameManager.Setup.Team1StartingUnits = stageSO.UserUnits;
            CoreGameManager.Setup.TeamIdx = 1;
            CoreGameManager.Setup.PlayerIdx = 0;
            // The new array holds zeros, so every team-1 unit is assigned to player index 0.
            CoreGameManager.Setup.Team1UnitsPlayerIdx = new int[CoreGameManager.Setup.Team1StartingUnits.Length];

            SolvaraMonoSingletonPanel<CoreGameTutorialPanel2>.Instance.AnimateIn(0);
            GA.API.Design.NewEvent("UA: Demo Game Loaded Prefab");

            StartCoroutine(MaintainHPCoroutine());
        }
	}

    void OnDestroy()
    {
        RunDemoGame = false;
    }

    IEnumerator MaintainHPCoroutine()
    {
        // Unity's bool conversion on the component turns false once it is destroyed, which ends
        // the loop.
        while(this)
        {
            // This check runs every frame, so any HP below 1 is raised back to 1 and team 1 cannot
            // be defeated.
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP < 1)
            {
                SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP = 1;
            }
            yield return null;
        }
    }
}
