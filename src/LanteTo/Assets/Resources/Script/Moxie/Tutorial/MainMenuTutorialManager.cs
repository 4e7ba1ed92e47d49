/*
 * Runs the main-menu tutorial. Once persistent data is initialised, Start reads the cleared
 * stages, owned units, gem records and preferences to pick one guided lesson, with an arena check
 * that can replace it, and runs the lesson as a Job held in _tutorialJob. A lesson is a coroutine
 * that shows a character sprite and typed text on the shared tutorial panel. It moves one control
 * at a time to the foreground's z minus 50, parks an animated pointer on it, and polls each frame
 * until the expected panel opens, then restores the control. Lessons chain by reassigning
 * _tutorialJob or, for team setup, by starting the quest lesson directly. The typing and pointer
 * helpers share the panel's text mesh, its pointer sprite and one pointer tween.
 */
#region

using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;

#endregion

/// <summary>
/// Unity runs the IEnumerator Start as a coroutine, so the lesson selection and the F10 watch below
/// run across frames rather than in a single call.
/// </summary>
public class MainMenuTutorialManager : SolvaraMonoBehaviour
{
    // Use this for initialization
    private IEnumerator Start()
    {
        // Every branch below reads User and UserPref, so nothing is chosen until the data
        // controller reports itself initialised. The coroutine yields one frame per check.
        while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
            yield return null;
        
        // The stage keys form a ladder, and the first uncleared key among 1-1-1, 1-1-2, 1-1-3 and
        // 1-2-1 picks the branch. Tracing the conditions, the final else is reached only when all
        // four are cleared. A branch whose sub-conditions all fail leaves _tutorialJob null, and
        // then the wait loop further down ends at once unless the arena check assigns a job.
        if(!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-1")) 
            _tutorialJob = Job.Make(StartAdventureTutorial(1));
        else if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-1") &&
                !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-2"))
        {
            // The fusion lesson needs a unit whose UnitNum is TutorialUnits.FUSION_UNIT. Without
            // one, the player goes straight to the second adventure stage.
            bool hasExpUnit = false;
            for (int unitCounter = 0; unitCounter < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; unitCounter++)
            {
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[unitCounter].UnitNum == TutorialUnits.FUSION_UNIT)
                {
                    hasExpUnit = true;
                    // The fusion coroutine hands _tutorialJob to StartAdventureTutorial(2) when it
                    // finishes, so both paths of this branch reach the same adventure step.
                    _tutorialJob = Job.Make(StartFusionTutorialCoroutine());
                    break;
                }
            }

            if (!hasExpUnit)
                _tutorialJob = Job.Make(StartAdventureTutorial(2));
        }
        else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-2") &&
                 !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-3"))
        {
            // Evolving needs both the material unit and the evolvable unit. The flags are set
            // independently per entry, so they can come from different units, and the loop stops
            // once both are seen. Example: units [EVOLVE_UNIT, other, EVOLVE_MAT_1] set
            // hasEvolvableUnit at index 0 and start the job at index 2.
            bool hasEvolveUnit = false;
            bool hasEvolvableUnit = false;
            for (int unitCounter = 0; unitCounter < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; unitCounter++)
            {
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[unitCounter].UnitNum == TutorialUnits.EVOLVE_MAT_1)
                    hasEvolveUnit = true;

                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[unitCounter].UnitNum == TutorialUnits.EVOLVE_UNIT)
                    hasEvolvableUnit = true;

                if (hasEvolveUnit && hasEvolvableUnit)
                {                    
                    _tutorialJob = Job.Make(StartEvolveTutorialCoroutine());
                    break;
                }
            }

            // Either flag can still be false only if the loop ran to the end without starting the
            // evolve job. The third adventure step then replaces the evolve lesson. The evolve
            // coroutine also chains to StartAdventureTutorial(3) when it completes.
            if (!hasEvolveUnit || !hasEvolvableUnit)
                _tutorialJob = Job.Make(StartAdventureTutorial(3));
            
        }
        else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-3") &&
                 !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-2-1"))
        {
            // Summoning is taught when the player holds at least 50 gems and the server record
            // shows under 50 gems spent on summons. Example: 60 gems and 0 spent starts it. If 50
            // or more has been spent, the team-setup conditions are checked. With fewer than 50
            // gems and under 50 spent, neither applies and the completion-stamp branch is reached.
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems >= 50 && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsUsedToSummonUnits < 50)
                _tutorialJob = Job.Make(StartGachaTutorialCoroutine());
            else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsUsedToSummonUnits >= 50 &&
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex == 0 &&
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count > 2 &&
                !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughTeamEquipTutorial)
            {
                // Team setup requires the summon spend, team 0 active, more than two units owned
                // and the team-equip flag unset. StartEquipMonsterTutorial sets that flag, so this
                // branch runs once. The loop counts filled slots of team 0, sums each filled
                // slot's unit cost from the local unit data, and records the first empty slot's
                // index.
                int numberOfEquippedMonsters = 0;
                int openSlot = -1;
                int teamCost = 0;
                for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[0].Length; i++)
                {
                    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[0][i] != null)
                    {
                        numberOfEquippedMonsters++;
                        teamCost += SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeamSlot(0,i).UnitNum).Cost;
                    }
                    else if (openSlot < 0) openSlot = i;
                }

                // The equip lesson runs while team 0 has at most two members and a total cost of
                // 15 or less. Example: slots [cost 5, empty, cost 6, empty] give 2 members, cost
                // 11 and openSlot 1, so slot 1 is highlighted. A third member, or a total cost of
                // 16, moves on to the quest lesson, which runs only while no achievement has been
                // claimed.
                if (numberOfEquippedMonsters <= 2 && teamCost <= 15)
                    _tutorialJob = Job.Make(StartEquipMonsterTutorial(openSlot));
                else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AchievementsClaimed == 0)
                    _tutorialJob = Job.Make(CollectAchievementTutorialCoroutine());
            }
            else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp == 0)
            {
                // When none of this stage's lessons apply, completion is recorded once, with a
                // zero timestamp marking a tutorial never completed. The server time is stored,
                // saved locally and reported through the unit data service, the same three steps
                // that close CollectAchievementTutorialCoroutine.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp =
                    SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
				SolvaraMonoSingleton<UserUnitDataService>.Instance.CompleteTutorial();
            }
        }
        else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp == 0)
        {
            // Reached only with all four stage keys cleared and no completion stamp yet, so a
            // player past the tutorial stages still gets the stamp, save and report.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp =
                SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
			SolvaraMonoSingleton<UserUnitDataService>.Instance.CompleteTutorial();
        }

        // This check is independent of the stage branches. A player at level 6 or above who has
        // never attempted an arena stage and has not seen the arena lesson gets it. The assignment
        // replaces whatever _tutorialJob held, so the wait below follows the arena job.
        if (!SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughArenaTutorial &&
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() >= 6 &&
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ArenaStagesAttempted <= 0)
            _tutorialJob = Job.Make(StartArenaTutorialCoroutine());

        // Polls each frame until F10 is pressed or the tracked job stops. The field is re-read
        // every frame, so when a lesson reassigns _tutorialJob to its successor, this loop keeps
        // waiting on the new job. A null field ends the loop immediately.
        while (!Input.GetKeyDown(KeyCode.F10) && _tutorialJob != null && _tutorialJob.Running)
            yield return null;
        
        // True only when F10 broke the loop. The running lesson is killed, the pointer and
        // character sprite are hidden, and the pointer is reparented under this object so it no
        // longer follows a highlighted control. The panel then animates out.
        if (_tutorialJob != null && _tutorialJob.Running)
        {
            _tutorialJob.Kill();
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = transform;
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.gameObject.SetActive(false);
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(true);
        }
    }

    /// <summary>
    /// Kills only the job currently held in _tutorialJob. Coroutines started with StartCoroutine on
    /// this component stop with it under Unity's rules.
    /// </summary>
    private void OnDestroy()
    {
        if (_tutorialJob != null)
            _tutorialJob.Kill();
    }

    #region <Tutorials and helper methods>

    /// <summary>
    /// Leads the player from the map into stage num of the tutorial chapter. num is 1, 2 or 3; it
    /// selects the dialog lines and indexes ScrollListItemInstances[num - 1]. Each hand-off waits
    /// on panel visibility: home screen, then the world portal if needed, then the chapter, the
    /// adventure panel and the friend list. The lesson ends with the pointer left on the pre-battle
    /// start button.
    /// </summary>
    private IEnumerator StartAdventureTutorial(int num)
    {
        // Waits while a fusion animation or unit description panel is showing. Reference is tested
        // first, so Instance is read only when a reference exists.
        while (SolvaraMonoSingletonPanel<FusionAnimationPanel>.Reference && SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing ||
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Reference && SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.IsShowing)
            yield return null;
        
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
        // Cached in a field because the chapter button is read again after several yields: for
        // lifting, pointer parenting and restoring its position.
        _tutorialChapterBtn = SolvaraMonoSingleton<AdventureMap>.Instance.TutorialChapter;
        // Both splines are used only for their second point, which MovePointerToCoroutine doubles
        // into the pointer's bobbing offset. path bobs the pointer by (20, -20) and revPath by
        // (20, 20); revPath is used with the pointer rotated 90 degrees on bottom-bar buttons.
        GoSpline path = new GoSpline(new[] { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) }, false);
        GoSpline revPath = new GoSpline(new[] { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) }, false);
        
        // A second wait, on the fusion animation only, after the panel has been animated in.
        while (SolvaraMonoSingletonPanel<FusionAnimationPanel>.Reference && SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing)
            yield return null;
        
        // If a non-stackable panel is covering the map, the lesson first points at the bottom
        // bar's home button and waits until no such panel is displayed. It then puts the button
        // back and unrotates the pointer.
        if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
        {
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
            // The character sprite sits at (250, 300) for this go-home dialog and at (350, 300)
            // for the map dialog below. Its z is kept as it was.
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 300, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
            Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);

            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "ADVENTURE";
            _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's go back to the <#ffff44>World Map</color>."));
            // Waits for the typing job to finish, then for a fresh press. GetMouseButtonDown is
            // true only on the frame the button goes down, so a button still held from skipping
            // the text does not count.
            while (!_textAppearSlowlyJob.Completed)
                yield return null;
            while (!Input.GetMouseButtonDown(0))
                yield return null;
            // Shrinks the foreground over 0.3 s and waits the same 0.3 s, so the next step starts
            // after the tween has finished.
            Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));
            yield return new WaitForSeconds(0.3f);
            var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position;
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = 
                SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform;
            // Keeps x and y and sets z to the foreground's z minus 50, the depth offset this class
            // uses to layer a highlighted control apart from the overlay. oldBtnPos keeps the
            // world position to put back.
            SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position = new Vector3(
                oldBtnPos.x, oldBtnPos.y, 
                SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

            StartCoroutine(MovePointerToCoroutine(revPath, new Vector2(160, 220)));
            while (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
                yield return null;

            // Once no non-stackable panel remains, the pointer is hidden and unrotated, and the
            // home button returns to its saved world position.
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
            SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position = oldBtnPos;
        }

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "ADVENTURE";
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(350, 300, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
            
        // Scale is set to zero before tweening to one, so the foreground grows in from nothing
        // even if it was already shown.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.localScale = Vector3.zero;
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));
        // Pinch zoom and the tk2d UI camera that serves this object are switched off for the map
        // part. uiCam is switched back on once the stage list is reached.
        SolvaraMonoSingleton<CameraPinchZoom>.Instance.enabled = false;

        tk2dUICamera uiCam = tk2dUIManager.Instance.Gettk2dUICameraForControl(gameObject);
        uiCam.enabled = false;

        // When the map shows a world other than 1, the lesson first highlights the portal node
        // returned by FindNode(0, WorldPortal, 1) and pans to it. It restricts map nodes to world
        // portals and waits until the current world id becomes 1.
        if (SolvaraMonoSingleton<AdventureMap>.Instance.CurWorldId != 1)
        {
            // The line starts typing before the node work, so typing, panning and the pointer
            // animation run together.
            _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hi, I'm Bob! Let's get started in Reyn Peninsular!"));
            var node = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(0, AdvMapNodeType.WorldPortal, 1);
            var btnPos = node.transform.position;
            node.transform.position = new Vector3(btnPos.x, btnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
            SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo(node.transform.position, true);

            // The player sprite's local z is set one below the node's. The pointer is put on the
            // AdventureMap layer and parented under the node so its local offsets follow it.
            var pos = SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition;
            pos.z = node.transform.localPosition.z - 1;
            SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition = pos;
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("AdventureMap");
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.renderer.enabled = false;
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = node.transform;
            // With path, the pointer starts at (150, -150) under the node and bobs toward (170,
            // -170).
            StartCoroutine(MovePointerToCoroutine(path, new Vector2(150, -150)));
            SolvaraMonoSingleton<AdventureMap>.Instance.DisableNodesExcept(AdvMapNodeType.WorldPortal);

            while (!_textAppearSlowlyJob.Completed)
                yield return null;

            while (SolvaraMonoSingleton<AdventureMap>.Instance.CurWorldId != 1)
                yield return null;
        }

        // Same lifting as for the portal, now on the cached chapter button. chapterBtnPos is the
        // only copy of its original position and is restored once the adventure panel opens.
        var chapterBtnPos = _tutorialChapterBtn.transform.position;
        _tutorialChapterBtn.transform.position = new Vector3(chapterBtnPos.x, chapterBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        var currPos = SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition;
        currPos.z =
            _tutorialChapterBtn.transform.localPosition.z - 1;
        SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition = currPos;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("AdventureMap");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.renderer.enabled = false;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = _tutorialChapterBtn.transform;
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(150, -150)));
        SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo(_tutorialChapterBtn.transform.position, true);
        // Special nodes are disabled here. The portal step above used
        // DisableNodesExcept(WorldPortal) instead.
        SolvaraMonoSingleton<AdventureMap>.Instance.DisableSpecialNodes();

        // num picks the line. A value outside 1 to 3 matches no case and leaves
        // _textAppearSlowlyJob pointing at the previous typing job.
        switch(num)
        {
            case 1:
            _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's check Collie Town out!"));
            break;

            case 2:
            _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You're awesome! Let's go on another adventure together!"));
            break;

            case 3:
            _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WOW! That was amazing! Don't forget little Bob when you're the top Battler in Spherea!"));
            break;
        }

        // The chapter is only highlighted. The lesson continues when the line has finished typing
        // and the adventure panel is showing.
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        
        while (!SolvaraMonoSingletonPanel<AdventurePanel>.Instance.IsShowing)
            yield return null;

        // The chapter button goes back to its saved position before the stage list is set up.
        _tutorialChapterBtn.transform.position = chapterBtnPos;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        // The stage list's scroll value is set to 1f before a row is lifted, so the highlighted
        // row is picked from that scroll position.
        SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollableArea.Value = 1f;
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.1f, new TweenConfig().scale(Vector3.zero));
        yield return new WaitForSeconds(0.1f);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(350, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);

        // Stage rows are indexed by num - 1: num 1 uses the first row, num 3 the third. The row is
        // lifted, its single-player button gets the pointer, and its co-op button is disabled so
        // only one start path is offered.
        var scrollItem = SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances[num - 1] as AdventurePanelStageScrollItem;

        scrollItem.transform.position = new Vector3(scrollItem.transform.position.x, scrollItem.transform.position.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

        // The UI camera turned off for the map part is enabled here. The pointer returns to the
        // MyUI layer because it now sits under a UI button instead of a map node.
        uiCam.enabled = true;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("MyUI");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.renderer.enabled = false;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = scrollItem.StartSPBtn.transform;
        scrollItem.StartCoOpBtn.enabled = false;
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(200, -100), SolvaraMonoSingletonPanel<AdventurePanel>.Instance.TweenDuration));

        while (SolvaraMonoSingletonPanel<AdventurePanel>.Instance.IsShowing)
            yield return null;

        // When the adventure panel closes, the foreground scales back in over 0.3 s for the
        // friend-list dialog, and the row's local z is set to -1.
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.one));
        SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances[num - 1].transform.localPosition = new Vector3(
            SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances[num - 1].transform.localPosition.x,
            SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances[num - 1].transform.localPosition.y,
            -1);

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        switch(num)
        {
            case 1:
            _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ross helped us pick an <#ffff44>ally</color> for our adventure! C'mon!"));
            break;

            case 2:
            _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("There are tons of Battlers on Spherea that you can adventure with!"));
            break;

            case 3:
            _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's make even more <#ffff44>friends</color> and grow powerful together!"));
            break;
        }

        // The friend list is handed the lift depth and the pointer sprite. The pointer tween then
        // starts at (450, -140) in the pointer's current parent space.
        SolvaraMonoSingletonPanel<FriendListPanel>.Instance.QuestTutorialSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite);
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(450, -140), SolvaraMonoSingletonPanel<FriendListPanel>.Instance.TweenDuration));

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // The last step waits for the pre-battle panel and hides the foreground object entirely.
        while (!SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsShowing)
            yield return null;

		// The pointer is parented to the start button before the button is lifted, so the offsets
		// of (280, -150) in the tween are in the button's space.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StartBtn;
        SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StartBtn.position = new Vector3(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StartBtn.position.x, 
            SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StartBtn.position.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        StartCoroutine(MovePointerToCoroutine(path, 
            new Vector2(280, -150), SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.TweenDuration));
    }

    /// <summary>
    /// Teaches fusion. It points at the bottom-bar units button, then the units panel's level-up
    /// button, then the base unit in the inventory grid, then the material units in the fusion
    /// panel. When the fusion animation appears, it hands _tutorialJob to
    /// StartAdventureTutorial(2).
    /// </summary>
    private IEnumerator StartFusionTutorialCoroutine()
    {
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
        GoSpline path = new GoSpline(new[] { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) }, false);
        GoSpline revPath = new GoSpline(new[] { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) }, false);

        SolvaraMonoSingleton<AdventureMap>.Instance.DisableSpecialNodes();
        // The pointer is hidden during the intro dialog. MovePointerToCoroutine reactivates it
        // whenever it places it.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "FUSION";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let me show you how to <#ffff44>level up</color> your <#ffff44>Battle Spheres</color>!"));
        
        while (!_textAppearSlowlyJob.Completed)
           yield return null;
            
        while (!Input.GetMouseButtonDown(0))
            yield return null;   
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));        
        yield return new WaitForSeconds(0.3f);
        // For bottom-bar buttons the pointer is rotated 90 degrees and bobs along revPath from
        // (160, 220). It is unrotated once the target panel shows.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
        var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform;
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y,
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        StartCoroutine(MovePointerToCoroutine(revPath, new Vector2(160, 220)));

        // Opening the units panel ends the bottom-bar step. The units button is put back and the
        // level-up button is lifted next.
        while (!SolvaraMonoSingletonPanel<UnitsPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = oldBtnPos;
        // Two copies of the level-up button's position are taken. The world position builds the
        // lifted vector, and the local position is written back once the inventory opens.
        var oldLvlUpBtnLocalPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform.localPosition;
        oldBtnPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform;
        SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y,
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        // The inventory filter is set to TIME and the user's units are re-sorted before the
        // inventory opens, so its grid is built from that order.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = InventoryFilterEnum.TIME;
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(215, -150), SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TweenDuration));

        while (!SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.IsShowing)
            yield return null;

        // The character sprite is reloaded and placed at (250, 350) when the inventory opens.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform.localPosition = oldLvlUpBtnLocalPos;
        // The inventory grid is given the lift depth and pointer for the base-unit pick.
        // TutorialUnitCleanUp on the same grid runs once the fusion panel opens.
        SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite);
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("First, select the <#ffff44>Battle Sphere</color> that you would like to <#ffff44>level up</color>."));

        // The foreground object is activated after its scale tween has been started.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.TweenDuration));

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // Choosing the base unit opens the fusion panel. The pointer then moves to (125, -145)
        // there, and the inventory grid's tutorial state is cleaned up.
        while (!SolvaraMonoSingletonPanel<FusionPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        // A relative local move of (0, 50, 0) with two ping-pong iterations makes the character
        // sprite hop up and come back, over 2 × 0.15 s.
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now, select the others that you want to <#ffff44>fuse</color> to the <#ffff44>Battle Sphere</color>."));  
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<FusionPanel>.Instance.TweenDuration));
        SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitCleanUp();

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!Input.GetMouseButtonDown(0))
            yield return null;   
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));        
        yield return new WaitForSeconds(0.3f);
        // The fuse button's parent is lifted rather than the button itself. The button starts
        // disabled until at least one unit is selected.
        var oldFuseBtnParentPos = SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.transform.parent.position;
        SolvaraMonoSingletonPanel<FusionPanel>.Instance.UnitsGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite);
        SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.transform.parent.position = new Vector3(oldFuseBtnParentPos.x, oldFuseBtnParentPos.y, 
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.enabled = false;
        // Each frame reacts only to a change in selection. The first selection enables fuse and
        // moves the pointer to it at (170, -130). Dropping back to zero disables fuse, reruns grid
        // setup and returns the pointer to (125, -145). The bool prevents the pointer from
        // restarting every frame while the state stays the same. The loop exits when the fusion
        // animation panel shows.
        var hasSelected = false;
        while (!SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing)
        {
            if (!hasSelected && SolvaraMonoSingletonPanel<FusionPanel>.Instance.SelectedUnits > 0)
            {
                hasSelected = true;
                SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.enabled = true;
                SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.transform;
                StartCoroutine(MovePointerToCoroutine(path, new Vector2(170, -130)));
            }
            else if (hasSelected && SolvaraMonoSingletonPanel<FusionPanel>.Instance.SelectedUnits <= 0)
            {
                hasSelected = false;
                SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.enabled = false;
                SolvaraMonoSingletonPanel<FusionPanel>.Instance.UnitsGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite);
                StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145)));
            }
            yield return null;
        }

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        // Replacing _tutorialJob keeps Start's F10 loop waiting on the adventure step. The
        // clean-up lines after it still run, because this coroutine continues past the assignment.
        _tutorialJob = Job.Make(StartAdventureTutorial(2));
        SolvaraMonoSingletonPanel<FusionPanel>.Instance.UnitsGrid.TutorialUnitCleanUp();
        // The fuse button's parent is restored last, from the world position saved before lifting.
        SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.transform.parent.position = oldFuseBtnParentPos;
    }

    /// <summary>
    /// Mirrors the fusion lesson for evolution. It points at the units button, the units panel's
    /// evolve button and the unit to evolve, then at materials in the evolve panel until the fusion
    /// animation panel shows. It then hands over to StartAdventureTutorial(3).
    /// </summary>
    private IEnumerator StartEvolveTutorialCoroutine()
    {
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
        GoSpline path = new GoSpline(new[] { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) }, false);
        GoSpline revPath = new GoSpline(new[] { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) }, false);

        SolvaraMonoSingleton<AdventureMap>.Instance.DisableSpecialNodes();
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "EVOLVE";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's find out how to <#ffff44>evolve</color> the <#ffff44>Battle Spheres</color> that you have!"));

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!Input.GetMouseButtonDown(0))
            yield return null;

        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));        
        yield return new WaitForSeconds(0.3f);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
        var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform;
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        StartCoroutine(MovePointerToCoroutine(revPath, new Vector2(160, 220)));

        while (!SolvaraMonoSingletonPanel<UnitsPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = oldBtnPos;
        // As with level-up, the evolve button's local position is saved for restoring and its
        // world position for lifting.
        var oldEvolveBtnLocalPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform.localPosition;
        oldBtnPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform;
        SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y,
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = InventoryFilterEnum.TIME;
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(215, -150), SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TweenDuration));

        while (!SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform.localPosition = oldEvolveBtnLocalPos;
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("First, select the <#ffff44>Battle Sphere</color> that you would like to <#ffff44>evolve</color>."));

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite);
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.TweenDuration));

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!SolvaraMonoSingletonPanel<EvolvePanel>.Instance.IsShowing)
            yield return null;

        // The same hop as in the fusion lesson plays when the evolve panel opens. The inventory
        // grid is cleaned up, and the pointer stays hidden until the material grid is set up after
        // the next press.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now, select the required number of other spheres to start <#ffff44>evolving</color>."));
        SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitCleanUp();

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!Input.GetMouseButtonDown(0))
            yield return null;

        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));        
        yield return new WaitForSeconds(0.3f);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        var oldEvolveBtnParentPos = SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.transform.parent.position;
        // Unlike the fusion grid, the evolve grid's setup also receives the panel's current
        // SelectedUnits collection, both here and when selection drops back to zero.
        SolvaraMonoSingletonPanel<EvolvePanel>.Instance.UnitsSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite, SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits);
        SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.transform.parent.position = new Vector3(oldEvolveBtnParentPos.x, 
            oldEvolveBtnParentPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.enabled = false;
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<EvolvePanel>.Instance.TweenDuration));

        // Selection tracking starts on the frame of the next press after the pointer appears.
        while (!Input.GetMouseButtonDown(0))
            yield return null;

        // -1 is a count that SelectedUnits.Count never has, so the first pass always takes one
        // branch. Example: count 0 takes the second branch (disable evolve, re-highlight the
        // grid). Count 1, and later 2, takes the first branch (enable evolve, pointer on it) again
        // on each new count. Returning to 0 takes the second branch again.
        var hasSelected = -1;
        while (!SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing)
        {
            if (SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count >= 1 && hasSelected != SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count)
            {
                hasSelected = SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count;
                SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.enabled = true;
                SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.transform;
                StartCoroutine(MovePointerToCoroutine(path, new Vector2(170, -130), SolvaraMonoSingletonPanel<EvolvePanel>.Instance.TweenDuration));
            }
            else if (SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count < 1 && hasSelected != SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count)
            {
                hasSelected = SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count;
                SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.enabled = false;
                SolvaraMonoSingletonPanel<EvolvePanel>.Instance.UnitsSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50, 
                    SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite, SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits);
                StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145)));
            }
            yield return null;
        }

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        // Unlike the end of the fusion lesson, the panel animates out here before the hand-over.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(true);
        _tutorialJob = Job.Make(StartAdventureTutorial(3));
        // The material grid is reset, the evolve button's parent returns to its saved world
        // position, and the background fader object is reactivated.
        SolvaraMonoSingletonPanel<EvolvePanel>.Instance.UnitsSelectionGrid.TutorialUnitCleanUp();
        SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.transform.parent.position = oldEvolveBtnParentPos;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.SetActive(true);
    }

    /// <summary>
    /// Teaches summoning. It points at the bottom-bar summon button, shows a second dialog on the
    /// summon panel, then lifts the panel's summon button and active scroll item until the summon
    /// animation panel shows. Start is then run again as the tracked job, so the next step is
    /// chosen from the updated records.
    /// </summary>
    private IEnumerator StartGachaTutorialCoroutine()
    {
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
        GoSpline path = new GoSpline(new[] { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) }, false);
        GoSpline revPath = new GoSpline(new[] { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) }, false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "SUMMONING";
        // The line mentions 50 gems, the same threshold Start uses to choose this lesson.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WOW! You've earned 50 <#ffff44>Gems</color> already! This will get you a powerful <#ffff44>Battle Sphere</color> for sure! C'mon!"));

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!Input.GetMouseButtonDown(0))
            yield return null;
        
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));        
        yield return new WaitForSeconds(0.3f);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
        var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.SummonBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.SummonBtn.transform;
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.SummonBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        StartCoroutine(MovePointerToCoroutine(revPath, new Vector2(160, 220)));

        // Opening the summon panel restores the bottom-bar button and brings the foreground back
        // for a second dialog before the summon-button step.
        while (!SolvaraMonoSingletonPanel<SummonPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.SummonBtn.transform.position = oldBtnPos;

        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I heard the <#ffff44>Battle Spheres</color> from the <#ffff44>Premium Summon</color> are awesome!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!Input.GetMouseButtonDown(0))
            yield return null;

        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));        
        yield return new WaitForSeconds(0.3f);
        // GachaTutorialSetup runs on the summon panel before its button is lifted.
        // GachaTutorialCompleted is called at the end, after positions are restored.
        SolvaraMonoSingletonPanel<SummonPanel>.Instance.GachaTutorialSetup();
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform;
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(210, -130), SolvaraMonoSingletonPanel<SummonPanel>.Instance.TweenDuration));
        // Local positions are saved so they can be written back exactly, even though lifting
        // writes world positions. oldBtnPos is reused for each control's world position in turn.
        var oldSummonBtnLocalPos = SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform.localPosition;
        var oldSummonScrollItemLocalPos = SolvaraMonoSingletonPanel<SummonPanel>.Instance.ActiveSummonScrollItem.transform.localPosition;
        oldBtnPos = SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform.position;
        SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        oldBtnPos = SolvaraMonoSingletonPanel<SummonPanel>.Instance.ActiveSummonScrollItem.transform.position;
        SolvaraMonoSingletonPanel<SummonPanel>.Instance.ActiveSummonScrollItem.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

        // The summon animation panel showing means a summon was made. The pointer and panel are
        // dismissed before Start is rerun.
        while (!SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.IsShowing)
            yield return null;
        
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(true);
        // Running Start as the new tracked job repeats the data wait and the whole selection, so
        // the team-setup or quest branch can follow the summon. That inner Start has its own F10
        // watch.
        _tutorialJob = Job.Make(Start());
        SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform.localPosition = oldSummonBtnLocalPos;
        SolvaraMonoSingletonPanel<SummonPanel>.Instance.ActiveSummonScrollItem.transform.localPosition = oldSummonScrollItemLocalPos;
        SolvaraMonoSingletonPanel<SummonPanel>.Instance.GachaTutorialCompleted();
    }

    /// <summary>
    /// Teaches placing a unit on team 0. It points at the units button, the team-setup button, the
    /// empty slot openSlot chosen by Start, and the new unit in the inventory, then returns to the
    /// team panel. It sets WentThroughTeamEquipTutorial and continues into the quest lesson.
    /// </summary>
    private IEnumerator StartEquipMonsterTutorial(int openSlot)
    {
        // Waits until both the summon animation and unit description panels are hidden. This
        // covers the case where Start is rerun at the end of the summon lesson.
        while (SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.IsShowing || SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
        GoSpline path = new GoSpline(new[] { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) }, false);
        GoSpline revPath = new GoSpline(new[] { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) }, false);

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "TEAM SETUP";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's learn how to place the new <#ffff44>Battle Sphere</color> on your team!"));

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!Input.GetMouseButtonDown(0))
            yield return null;

        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));        
        yield return new WaitForSeconds(0.3f);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
        var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform;
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        StartCoroutine(MovePointerToCoroutine(revPath, new Vector2(160, 220)));

        while (!SolvaraMonoSingletonPanel<UnitsPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = oldBtnPos;
        // The team-setup button uses the same pattern as the level-up and evolve buttons: its
        // local position is saved for restoring and its world position is used for lifting.
        var oldTeamSetupBtnLocalPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform.localPosition;
        oldBtnPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform;
        SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y,
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(215, -150), SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TweenDuration));

        while (!SolvaraMonoSingletonPanel<TeamPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform.localPosition = oldTeamSetupBtnLocalPos;
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Tap on the empty slot to place your new <#ffff44>Battle Sphere</color> there."));
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!Input.GetMouseButtonDown(0))
            yield return null;

        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));        
        yield return new WaitForSeconds(0.3f);
        SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollableArea.enabled = false;
        // openSlot, which Start set to team 0's first empty slot, indexes the slot icon in the
        // first team scroll item. That icon is lifted and pointed at while scrolling is locked.
        SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[openSlot].transform.position = new Vector3(SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[openSlot].transform.position.x,
            SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[openSlot].transform.position.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[openSlot].transform;
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<TeamPanel>.Instance.TweenDuration));
        // The inventory is sorted by TIME before it opens, as in the fusion and evolve lessons.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = InventoryFilterEnum.TIME;
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
        while (!SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollableArea.enabled = true;
        // Every slot icon in ScrollItems[0] gets local z -1, not just the one that was lifted.
        for (int i = 0; i < SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons.Length; i++)
            SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[i].transform.localPosition = new Vector3(SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[i].transform.localPosition.x,
                SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[i].transform.localPosition.y, -1);
        // The inventory grid is set up for the unit pick. When the team panel reopens, the pick is
        // over and the grid is cleaned up.
        SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite);
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now, select your new <#ffff44>Battle Sphere</color>."));
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.TweenDuration));

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!SolvaraMonoSingletonPanel<TeamPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
        SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitCleanUp();
        // Set before the closing line, so a later Start run skips the team-setup branch.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughTeamEquipTutorial = true;
        // The pointer is returned under this object, as Start does after F10.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = transform;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "TEAM SETUP";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Your team looks so much stronger now!"));
        
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // Uses GetMouseButton, which is true on every frame the button is held, unlike the
        // GetMouseButtonDown waits earlier.
        while (!Input.GetMouseButton(0))
            yield return null;

        // The quest lesson runs as a plain coroutine on this component rather than through
        // _tutorialJob, so once this job returns, Start's wait loop no longer tracks it.
        StartCoroutine(CollectAchievementTutorialCoroutine());
    }

    /// <summary>
    /// Leads the player to the quest board's lifetime list and highlights the first visible mission
    /// that is complete but unclaimed. It waits for the claim and for the reward panel to close,
    /// then writes the tutorial completion stamp, saves it and reports it.
    /// </summary>
    private IEnumerator CollectAchievementTutorialCoroutine()
    {
        GoSpline path = new GoSpline(new[] { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) }, false);
        GoSpline revPath = new GoSpline(new[] { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) }, false);
        // Declared without a value because the home-button step is optional. On each path, every
        // read comes after an assignment.
        Vector3 oldBtnPos;
        // If a non-stackable panel is open, the player is first led back home through the bottom
        // bar, as in the adventure lesson.
        if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
        {
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "QUESTS";
            _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's go collect your reward for completing the tutorial!"));
            while (!_textAppearSlowlyJob.Completed)
                yield return null;
            // Pauses 0.3 s after the line finishes, so the GetMouseButton wait below does not pass
            // immediately on a button still held from skipping the text.
            yield return new WaitForSeconds(0.3f);
            while (!Input.GetMouseButton(0))
                yield return null;

            Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));        
            yield return new WaitForSeconds(0.3f);
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
            oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position;
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform;
            SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
                SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
            StartCoroutine(MovePointerToCoroutine(revPath, new Vector2(160, 220)));

            while (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
                yield return null;

            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
            SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position = oldBtnPos;
            // With the panel closed, the foreground scales back in before the quest-board dialog.
            Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));
        }

        // AnimateIn runs here on both paths, after the optional home step.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "QUESTS";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Look at the <#ffff44>Quest Board</color> to review your progress and claim awesome rewards!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!Input.GetMouseButton(0))
            yield return null;

        Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));
        yield return new WaitForSeconds(0.3f);

        // The quest button sits under the bottom bar's AdditionalUI and is lifted and restored
        // like the other buttons.
        oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.QuestBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.QuestBtn.transform;
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.QuestBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(110, -130)));
        // Opening the mission panel moves the highlight from the quest button to the mission
        // panel's achievement button.
        while (!SolvaraMonoSingletonPanel<MissionPanel>.Instance.IsShowing)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.QuestBtn.transform.position = oldBtnPos;
        oldBtnPos = SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform;
        SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(200, -100)));
        // The achievement button is released only once the mission list shows Lifetime. Only its z
        // is restored; x and y keep their current values.
        while (SolvaraMonoSingletonPanel<MissionPanel>.Instance.MissionListType != MissionPanel.MissionListDisplay.Lifetime)
            yield return null;
        SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position = new Vector3(SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position.x, 
            SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position.y, oldBtnPos.z);
        
        MissionPanelScrollItem missionItem = null;
        MissionData missionData = null;
        // Only the first ScrollListDisplayCount row instances are scanned, in order. The first row
        // whose mission is complete and unclaimed gets the dialog and the pointer. missionData is
        // then polled for Claimed, and missionItem keeps the collect button to restore.
        for (int i = 0; i < SolvaraMonoSingletonPanel<MissionPanel>.Instance.QuickScrollableArea.ScrollListDisplayCount; i++)
        {
            missionItem = SolvaraMonoSingletonPanel<MissionPanel>.Instance.QuickScrollableArea.ScrollListItemInstances[i] as MissionPanelScrollItem;
            if (missionItem.AttachedMission.IsComplete && !missionItem.AttachedMission.Claimed)
            {
                missionData = missionItem.AttachedMission;
                Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));
                SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
                SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "ACHIEVEMENTS";
                _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Looks like we're done with this one... <#ffff44>Claim your reward</color>!"));
                // oldBtnPos now takes the collect button's world position, replacing the
                // achievement button's, and is written back once the mission reports Claimed.
                oldBtnPos = missionItem.CollectBtn.transform.position;
                SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = missionItem.CollectBtn.transform;
                missionItem.CollectBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
                    SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
                StartCoroutine(MovePointerToCoroutine(path, new Vector2(150, -100)));
                break;
            }
        }

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!missionData.Claimed)
            yield return null;

        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        missionItem.CollectBtn.transform.position = oldBtnPos;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "GOOD LUCK";
        // The user's NameForTranslation is concatenated into the line before it reaches
        // TextAppearSlowlyCoroutine, so any translation lookup sees the text with the name already
        // in it.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Awesome, <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>! I am sure you'll do well at the <#ffff44>496th games</color>! Time for you to be off on your own... don't worry Ross and I will be around!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;
        // Completion is recorded only after the reward panel has closed and the button is pressed
        // or held.
        while (SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.IsShowing)
            yield return null;
        while (!Input.GetMouseButton(0))
            yield return null;

        // Stamps completion with server time, saves locally and reports through CompleteTutorial.
        // Start's two fallback branches do the same when this lesson never ran.
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp =
            SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
        SolvaraMonoSingleton<UserUnitDataService>.Instance.CompleteTutorial();
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(true);
    }
    
    /// <summary>
    /// Teaches the arena to players at level 6 or above. After the news and web-view panels are out
    /// of the way, input is frozen while the player sprite walks to the arena node in world 0,
    /// through a world portal if needed. The arena node is then lifted and pointed at until the
    /// arena panel opens, and WentThroughArenaTutorial is saved.
    /// </summary>
    private IEnumerator StartArenaTutorialCoroutine()
    {
        // Both timestamps are divided by 86400 and compared. With integer timestamps, this groups
        // them into whole periods and waits until the last news view falls in the same period as
        // the server time. Example: 172800 and 200000 both give 2 and pass, while 100000 against
        // 200000 gives 1 and 2 and keeps waiting.
        while (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.NewsPanelLastViewTimestamp / 86400 !=
               SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime / 86400)
            yield return null;

        // As in the adventure lesson, Reference is checked first, so the web-view Instance is read
        // only when one exists.
        while (SolvaraMonoSingletonPanel<WebViewPanel>.Reference && SolvaraMonoSingletonPanel<WebViewPanel>.Instance.IsShowing)
            yield return null;
        
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
        // The background fader is hidden during the opening dialog and reactivated when the arena
        // button is lifted.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.SetActive(false);
        GoSpline path = new GoSpline(new[] { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) }, false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(300, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.localScale = Vector3.zero;
        Go.to (SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one));
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "ARENA";
        // The line embeds the player's name and the level from CalculateCurLvl, the same value
        // Start compared against 6.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wow, <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>, I've never seen anyone reach level " + 
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() + " so fast! You can now do battle in the 496th games' preparatory <#ffff44>Arena</color>!"));
        // Map input goes through tk2dUIManager.InputEnabled. It stays off during the scripted walk
        // and comes back once the player reaches the arena node. The UI camera stays off until the
        // arena panel appears.
        tk2dUIManager.Instance.InputEnabled = false;
        tk2dUICamera uiCamera = tk2dUIManager.Instance.Gettk2dUICameraForControl(gameObject);
        uiCamera.enabled = false;

        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        while (!Input.GetMouseButton(0))
            yield return null;

        // carryOn is captured by the lambdas passed to HandlePlayerMoveToNode, which set it when
        // the move calls back. Each walk resets the flag and polls it.
        bool carryOn = false;
        AdventureMapNode node = null;
        // From any world other than 0, the player first walks to that world's portal node found by
        // FindNode(CurWorldId, WorldPortal, 0).
        if (SolvaraMonoSingleton<AdventureMap>.Instance.CurWorldId != 0)
        {
            node = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(SolvaraMonoSingleton<AdventureMap>.Instance.CurWorldId, AdvMapNodeType.WorldPortal, 0);
            SolvaraMonoSingleton<AdventureMap>.Instance.HandlePlayerMoveToNode(node, () => { carryOn = true; }, false, true);
            yield return new WaitForSeconds(0.3f);

            while (!carryOn)
                yield return null;

            // ChangeWorld(0, WorldPortal, 1) switches the map to world 0. A 0.3 s pause follows
            // the walk start and another follows the switch.
            SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorld(0, AdvMapNodeType.WorldPortal, 1);
            yield return new WaitForSeconds(0.3f);
        }

        carryOn = false;
        // node is reassigned here to the arena node. arenaBtn below comes from the same
        // FindNode(0, Arena, 0) lookup, and node.transform receives oldBtnPos at the end.
        node = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(0, AdvMapNodeType.Arena, 0);
        SolvaraMonoSingleton<AdventureMap>.Instance.HandlePlayerMoveToNode(node, () => { carryOn = true; }, false, true);

        while (!carryOn)
            yield return null;

        // Input returns only after the walk completes. The arena node is then lifted and pointed
        // at with path from (150, -150) on the AdventureMap layer.
        tk2dUIManager.Instance.InputEnabled = true;
        var arenaBtn = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(0, AdvMapNodeType.Arena, 0);
        var oldBtnPos = arenaBtn.transform.position;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = arenaBtn.transform;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("AdventureMap");
        // The background fader is reactivated and reparented under the arena button at local (0,
        // 0, 1) on the AdventureMap layer, with its renderer off. oldBgPos keeps its original
        // local position so it can be returned under this object once the arena panel opens.
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.SetActive(true);
        var oldBgPos = SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.localPosition;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.renderer.enabled = false;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.parent = arenaBtn.transform;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.localPosition = new Vector3(0, 0, 1);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.layer = LayerMask.NameToLayer("AdventureMap");
        // The player sprite moves 650 units down local z while the arena button is lifted. After
        // the arena panel opens, it moves back up by 600.
        var pos = SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition;
        pos.z -= 650;
        SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition = pos;
        arenaBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, 
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
        StartCoroutine(MovePointerToCoroutine(path, new Vector2(150, -150)));
        while (!SolvaraMonoSingletonPanel<ArenaPanel>.Instance.IsShowing)
            yield return null;

        // Opening the arena panel ends the lesson. The foreground shrinks, the UI camera returns,
        // and the pointer and fader go back under this object on the MyUI layer.
        Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.zero));
        uiCamera.enabled = true;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("MyUI");
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = transform;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.parent = transform;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.localPosition = oldBgPos;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.layer = LayerMask.NameToLayer("MyUI");
        node.transform.position = oldBtnPos;
        pos = SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition;
        pos.z += 600;
        SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition = pos;
        // The flag Start checks is set and saved here, so the arena branch is not chosen again.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughArenaTutorial = true;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(true);
    }

    /// <summary>
    /// Types contentText into the panel's content text mesh at _charPerSec characters per unscaled
    /// second, translating it first for non-English users. Callers hold the returned coroutine in
    /// _textAppearSlowlyJob and poll Completed.
    /// </summary>
    private IEnumerator TextAppearSlowlyCoroutine(string contentText)
    {
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.text = string.Empty;
        StringBuilder sb = new StringBuilder();
        // Wait for animation
        yield return new WaitForSeconds(0.3f);
        // Translation runs only for a non-English preferred language and replaces contentText only
        // when the pack reports a full translation. Otherwise a warning is logged and the English
        // text is typed.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English)
        {        
            // fullyTranslated starts true and is passed by ref, so Translate can clear it when
            // part of the line has no translation.
            bool fullyTranslated = true;
            string translatedContentText = string.Empty;

            // The playername token is replaced only when the user has a name. In the China release
            // region it becomes the fixed string below instead of the user's name.
            if (string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name))
                translatedContentText = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, ref fullyTranslated);
            else
            {
                if (GameGlobals.Region == ReleaseRegion.China)
                    translatedContentText = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText,
                     ref fullyTranslated).ReplaceInsensitive("playername", "格斗者");
                else
                    translatedContentText = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, 
                     ref fullyTranslated).ReplaceInsensitive("playername", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name);
            }

            if (fullyTranslated)
            {
                // For Arabic, the translated string goes through Reverse, and the mesh is set
                // right-to-left, aligned top-right and coloured from its gradient's bottom-left
                // colour.
                if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic)
                {
                    contentText = translatedContentText.Reverse();
                    SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.isRightToLeft = true;
                    SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.alignment = TextAlignmentOptions.TopRight;
                    SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.color = SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.colorGradient.bottomLeft;
                    // Spacing is widened but capped, so repeated lines reach the cap instead of
                    // growing without limit. characterSpacing -10 becomes -5 and 0 stays 0;
                    // lineSpacing -30 becomes -20 and -10 stays -10. These settings remain on the
                    // shared text mesh for later lines.
                    SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.characterSpacing = Mathf.Min(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.characterSpacing + 5f, 0f);
                    SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.lineSpacing = Mathf.Min(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.lineSpacing + 10f, -10f);
                }
                else
                    contentText = translatedContentText;

                // The font is swapped through the assets manager, using the mesh's current font,
                // only when a full translation is shown.
                SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.font =
                    SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetFontData(false, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.font);
            }
            else
                Debug.LogWarning("Missing translation: " + contentText);
        }    
            
        // Wait for any user input to cut the seq
        int i = 0;
        // Each outer pass first checks for a held button, which prints the whole text at once.
        // Otherwise it waits whole frames until enough unscaled time has passed for at least one
        // character. Example at 40 characters per second: a 1/60 s frame gives 0.67, which rounds
        // to 1 character, and a 0.05 s frame gives 2.
        var printTimePassed = 0f;
        var charsToPrint = 0;
        // i counts the characters of contentText already appended to sb.
        while (i < contentText.Length)
        {
            if(Input.GetMouseButton(0))
            {
                // A skip shows the full string directly. The 0.3 s wait means this job completes
                // 0.3 s after the press rather than on the same frame.
                SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.text = contentText;
                yield return new WaitForSeconds(0.3f);
                break;
            }
            
            // The timer restarts every pass, so the count printed depends only on the frames
            // waited since the last print.
            printTimePassed = 0f;
            charsToPrint = 0;
            while(charsToPrint < 1)
            {
                yield return null;

                // Unscaled time keeps typing at the same speed when Time.timeScale changes.
                printTimePassed += Time.unscaledDeltaTime;
                charsToPrint = Mathf.RoundToInt(printTimePassed * _charPerSec);
            }
            
            // j is how far this pass prints, clamped to the string length.
            int j = Mathf.Clamp(i + charsToPrint, 0, contentText.Length);
            while(i < j)
            {
                // Rich-text tags are printed whole in one pass by extending j past them, so half a
                // tag never reaches the mesh. Example: at the '<' of '<#ffff44>', which is 9
                // characters, j grows by 8 to cover the rest of the tag. At the '<' of '</color>',
                // which is 8 characters with 'c' two places on, j grows by 7.
                if(contentText[i] == '<')
                {                    
                    if(contentText[i + 1] == '#')
                        j += 8;
                    else if(contentText[i + 2] == 'c')
                        j += 7;
                }

                // Re-clamped after each extension, so a tag near the end cannot push j past the
                // string.
                j = Mathf.Clamp(j, 0, contentText.Length);

                sb.Append(contentText[i]);
                i++;
            }
                 
            // The mesh receives the whole built prefix each pass, not just the new characters.
            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.text = sb.ToString();
            
        }        
    }

    /// <summary>
    /// Places the pointer sprite at toPos in its current parent's local space with z -20, then
    /// starts one endless ping-pong tween from there.
    /// </summary>
    private IEnumerator MovePointerToCoroutine(GoSpline path, Vector2 toPos, float duration = 0)
    {
        // Only one pointer tween is kept. A running one is destroyed before the sprite is placed,
        // so the old bob does not keep moving it.
        if (_animatePtrTween != null && _animatePtrTween.state == TweenState.Running)
            _animatePtrTween.destroy();
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.localPosition = new Vector3(toPos.x, toPos.y, -20);
        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(true);
        // The tween moves by twice the spline's second point, relative to the start, over 0.6 s,
        // repeating back and forth without end (-1). Example: with path and toPos (150, -150), the
        // pointer moves between (150, -150) and (170, -170).
        _animatePtrTween = Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform, 
            0.6f, new TweenConfig().localPosition(path.nodes[1] * 2f, true).setIterations(-1, LoopType.PingPong));
        // All the work is done before this single yield. The method is an iterator only so it can
        // be started with StartCoroutine.
        yield return null;
    }

    #endregion

    #region <Fields/Properties>
    /// <summary>
    /// The single bob tween shared by all pointer placements. MovePointerToCoroutine destroys it
    /// when it is still running.
    /// </summary>
    Tween _animatePtrTween;
    /// <summary>
    /// _tutorialJob is the lesson that Start and OnDestroy act on, and chained lessons reassign it.
    /// _textAppearSlowlyJob is the current typing job; each new line replaces it and callers poll
    /// its Completed.
    /// </summary>
    Job _tutorialJob, _textAppearSlowlyJob;
    /// <summary>
    /// Set by StartAdventureTutorial from the map's TutorialChapter and read across that lesson's
    /// yields.
    /// </summary>
    AdventureMapNode _tutorialChapterBtn;
    /// <summary>
    /// Typing speed for TextAppearSlowlyCoroutine, in characters per second of unscaled time.
    /// </summary>
    float _charPerSec = 40;
    #endregion
}
