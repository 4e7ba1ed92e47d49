/*
 * Sets up one node on the adventure map and reacts when it is clicked. Initialise reads the
 * persistent user and chapter data to decide whether the node is shown. Chapter and world-portal
 * nodes hide until the first stage's requirement is cleared, and live-duel nodes hide when duels
 * are disabled. Visible chapter nodes get their name, mode title, icon and, when the next
 * uncleared stage is already unlocked, a swinging exclamation badge. Only nodes that stay visible
 * subscribe to clicks; a click asks AdventureMap to move the player to this node and then runs
 * NodeReaction, which opens the matching panel or switches world.
 */
using UnityEngine;
using TMPro;

[SelectionBase]
public class AdventureMapNode : SolvaraMonoBehaviour 
{
    /// <summary>
    /// Chooses both the Initialise branch and the NodeReaction branch.
    /// </summary>
    public AdvMapNodeType NodeType;
    public tk2dUIItem UIItem;
    public Animation AnimationComp;
    public tk2dSprite IconSprite;
    public TextMeshPro TextMesh;
    public TextMeshPro ModeTitle;
    public GameObject ModeTitleGO;
    public GameObject OutstandingStageNotificationGO;
    public Transform OutstandingStageNotificationTransform;
    public tk2dSprite OutstandingStageSprite;
    /// <summary>
    /// Only used by WorldPortal nodes: on click it is passed to ChangeWorld together with WorldId
    /// and NodeId.
    /// </summary>
    public AdvMapNodeType GoToNodeType;
    /// <summary>
    /// For chapter nodes WorldId and NodeId identify the world and the chapter Id looked up by
    /// FindChapterData; for portals they describe the destination instead.
    /// </summary>
    public int WorldId;
    public int NodeId;

    /// <summary>
    /// Every early return that hides the node also skips the OnClick subscription at the end, so
    /// hidden nodes never react. Each call adds one more subscription, so running it twice would
    /// fire HandleOnClick twice per click; AdventureMapWorld calls it only once per world.
    /// </summary>
    public virtual void Initialise()
    {
        if (NodeType == AdvMapNodeType.AdventureChapter)
        {
            var chapterData = FindChapterData(WorldId, NodeId);

            // The chapter counts as locked when it is missing, has no stages, or its first stage's
            // requirement is not cleared.
            if (chapterData == null || chapterData.Stages == null || chapterData.Stages.Length <= 0 ||
                !StageDataUtility.IsRequirementCleared(chapterData.Stages[0].Requirements, 0))
            {
                gameObject.SetActive(false);
                return;
            }
            else
            {
                // Undefined and English keep the line breaks in the name; any other language gets
                // them replaced by spaces, so "Dark\nForest" shows as "Dark Forest".
                if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Undefined || 
                   SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English)
                {
                    TextMesh.text = chapterData.Name;
                }
                else
                {
                    TextMesh.text = chapterData.Name.Replace('\n', ' ');
                }

                // Advances past cleared stages to the first uncleared one. With 5 stages and the
                // first 2 cleared it stops at 2; with all 5 cleared it stops at 5, equal to
                // Length, and no badge is shown.
                var nextStageIndex = 0;
                while(nextStageIndex < chapterData.Stages.Length && StageDataUtility.IsStageCleared(chapterData.Stages[nextStageIndex], chapterData.CreationTimestamp))
                {
                    ++nextStageIndex;
                }

                // The badge appears only when that next stage exists and its requirement is
                // already met, i.e. the player can play it now.
                if(nextStageIndex < chapterData.Stages.Length && StageDataUtility.IsRequirementCleared(chapterData.Stages[nextStageIndex].Requirements, 0))
                {
                    AnimateHasOutstandingStage();
                }

                // ModeTitle is optional on the prefab. MultiOnly shows "CO OP", SingleOnly shows
                // "SP ONLY", and any other mode hides the whole title object.
                if(ModeTitle != null)
                {
                    if(chapterData.ModeAllowed == MutiplayerModeType.MultiOnly)
                    {
                        ModeTitle.text = "CO OP";
                    }
                    else if(chapterData.ModeAllowed == MutiplayerModeType.SingleOnly)
                    {
                        ModeTitle.text = "SP ONLY";
                    }
                    else
                    {
                        ModeTitleGO.SetActive(false);
                    }
                }

                // An empty or null icon name keeps whatever sprite the prefab already shows.
                if(!string.IsNullOrEmpty(chapterData.Icon))
                {
                    IconSprite.SetSprite(chapterData.Icon);
                }
            }
        }
        else if(NodeType == AdvMapNodeType.WorldPortal)
        {
            // A portal to world 0 is shown without any check; portals to other worlds need chapter
            // 1 of the target world to be unlocked.
            if(WorldId == 0)
            {
                // do nothing
            }
            else
            {
                var chapterData = FindChapterData(WorldId, 1);

                if (chapterData == null || chapterData.Stages == null || chapterData.Stages.Length <= 0 ||
                    !StageDataUtility.IsRequirementCleared(chapterData.Stages[0].Requirements, 0))
                {
                    gameObject.SetActive(false);
                    return;
                }
            }
        }
        else if(NodeType == AdvMapNodeType.LiveDuel && 
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableDuel)
        {
            gameObject.SetActive(false);
            return;
        }
        UIItem.OnClick += HandleOnClick;
    }

    /// <summary>
    /// Starts the bounce clip at a random point in its length so that nodes on one map do not
    /// bounce in step. The first check uses Unity's object test, so a missing or destroyed
    /// component is skipped.
    /// </summary>
    private void OnEnable()
    {
        if (AnimationComp
            && AnimationComp["MapIconBounce"] != null)
        {
            AnimationComp["MapIconBounce"].time =  Random.Range(0,AnimationComp["MapIconBounce"].length);
            AnimationComp.Play();
        }
    }

    void HandleOnClick()
    {
        // NodeReaction is passed as a callback, so the panel or world change happens only after
        // AdventureMap handles the move.
        SolvaraMonoSingleton<AdventureMap>.Instance.HandlePlayerMoveToNode(this,() => NodeReaction(NodeType), false, true);
    }

    /// <summary>
    /// The guard runs only when a tutorial panel exists and is not showing: then an open
    /// non-stackable panel or a non-null first stackable stack makes the click do nothing. While
    /// the tutorial is showing, or when there is no tutorial panel, the reaction always proceeds.
    /// </summary>
    private void NodeReaction(AdvMapNodeType type)
    {
        if(MainMenuTutorialPanel.Reference != null)
        {
            if(MainMenuTutorialPanel.Instance.IsShowing == false)
            {
                if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null ||
                   StackablePanelStacks.Stacks[0] != null)
                {
                    return;
                }
            }
        }

        if (type == AdvMapNodeType.Arena)
        {
            // Players below level 6 get a dialog instead of the Arena; level 6 and above open the
            // Arena panel.
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() < 6)
            {
                var dialogPanel = DialogPanel.Instance;
                dialogPanel.UpdatePanel("Arena", "You need to be level 6 before you can enter the Arena.", "OK", null);
                dialogPanel.AnimateIn();
            }
            else
            {
                ArenaPanel.Instance.AnimateIn();
            }
        }
        else if(type == AdvMapNodeType.CoOp)
        {
            CoOpPanel.Instance.SetDisplayType(CoOpPanel.DisplayType.Main);
            CoOpPanel.Instance.AnimateIn();
        }
        else if (type == AdvMapNodeType.Events)
        {
            // World Id 0 holds the events. If no world has that id, the panel is given null;
            // SelectedChapter is cleared so the panel opens at world level.
            WorldData eventWorld = null;
            for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds.Length; i++)
            {
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds[i].Id == 0)
                {
                    eventWorld = SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds[i];
                    break;
                }
            }

            AdventurePanel.Instance.SelectedWorld = eventWorld;
            AdventurePanel.Instance.SelectedChapter = null;
            AdventurePanel.Instance.AnimateIn();
        }
        else if (type == AdvMapNodeType.HallOfFame)
        {
            ArenaHallOfFamePanel.Instance.AnimateIn();
        }
        else if (type == AdvMapNodeType.LiveDuel)
        {
            LiveDuelPanel.Instance.AnimateIn();
        }
        else if (type == AdvMapNodeType.BattleTowerEnterPortal)
        {
            // When the battle tower is disabled for the user a "coming soon" dialog is shown and
            // the world is not changed.
            if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableBattleTower)
            {
                var dialogPanel = DialogPanel.Instance;
                dialogPanel.UpdatePanel("Battle Tower", "Battle tower is coming soon!", "OK", null);
                dialogPanel.AnimateIn();
            }
            else
            {
                // The stage summary is fetched again when the cached season differs from the data
                // season or no stage data is loaded. The callback here changes world whatever its
                // argument is.
                if(SolvaraMonoSingleton<BattleTowerService>.Instance.CurSeason != SolvaraMonoSingleton<BattleTowerService>.Instance.CurDataSeason ||
                    SolvaraMonoSingleton<BattleTowerService>.Instance.CurStageData == null)
                {
                    SolvaraMonoSingleton<BattleTowerService>.Instance.GetCurStageSummary(true, (a) => SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorldToBattleTower());
                }
                else
                {
                    SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorldToBattleTower();
                }
            }
        }
        else if (type == AdvMapNodeType.BattleTowerExitPortal)
        {
            // Leaving the tower goes back to world 0 and places the player at the tower's enter
            // portal, with node id 0.
            SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorld(0, AdvMapNodeType.BattleTowerEnterPortal, 0);
        }
        else if(type == AdvMapNodeType.AdventureChapter)
        {
            // Repeats the FindChapterData lookup but keeps the world as well, because the panel
            // needs both. If either is missing the click does nothing.
            WorldData selectedWorld = null;
            for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds.Length; i++)
            {
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds[i].Id == WorldId)
                {
                    selectedWorld = SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds[i];
                    break;
                }
            }

            ChapterData selectedChapter = null;
            if(selectedWorld != null)
            {
                for (int i = 0; i < selectedWorld.Chapters.Length; ++i)
                {
                    if (NodeId == selectedWorld.Chapters[i].Id)
                    {
                        selectedChapter = selectedWorld.Chapters[i];
                        break;
                    }
                }
            }

            if(selectedWorld == null || selectedChapter == null)
            {
                return;
            }

            AdventurePanel.Instance.SelectedWorld = selectedWorld;
            AdventurePanel.Instance.SelectedChapter = selectedChapter;
            AdventurePanel.Instance.AnimateIn();
        }
        else if (type == AdvMapNodeType.WorldPortal)
        {
            SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorld(WorldId,GoToNodeType, NodeId);
        }
    }

    /// <summary>
    /// Returns at the first chapter whose cycle is open, so later chapters are never inspected. A
    /// non-limited chapter gives true. A limited one gives true unless aprilFools is set and no
    /// hours remain in the day, e.g. aprilFools with 0 hours gives false and with 3 hours gives
    /// true.
    /// </summary>
    private bool HasOpenStage(WorldData world)
    {
        for(int i = 0; i < world.Chapters.Length; ++i)
        {
            var chapter = world.Chapters[i];
            if(StageDataUtility.IsChapterCycleOpen(chapter))
            {
                if(chapter.IsLimitedTime)
                {
                    bool aprilFools = false;
                    bool specialEvent = false;
                    int remainingHoursInDay = 0;
                    StageDataUtility.ProcessTimeLimitedEvent(world, chapter, out aprilFools, out specialEvent, out remainingHoursInDay);

                    return !aprilFools || (aprilFools && remainingHoursInDay > 0);
                }
                else
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Shows the badge and starts an endless punch rotation of 10 degrees about z, one cycle every
    /// 2 seconds. The sprite id is looked up by name once and cached in a static field, so every
    /// node's badge sprite must come from the same collection.
    /// </summary>
    protected void AnimateHasOutstandingStage()
    {
        OutstandingStageNotificationGO.SetActive(true);
        
        Go.to(OutstandingStageNotificationTransform, 2.0f,
            new TweenConfig()
            .localRotation(new Vector3(0f, 0f, +10f), useLocalSpace: false)
            .setEaseType(EaseType.Punch)
            .setIterations(-1));

        if(_exclaimationIconSpriteId < 0)
        {
            _exclaimationIconSpriteId = OutstandingStageSprite.GetSpriteIdByName("speechBubbleIconExclaimation");
        }
        OutstandingStageSprite.SetSprite(_exclaimationIconSpriteId);
    }

    /// <summary>
    /// Linear search: first the world with the matching Id, then its chapter with the matching Id.
    /// Returns null when either is not found.
    /// </summary>
    private ChapterData FindChapterData(int worldId, int chapterId)
    {
        WorldData world = null;
        for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds.Length; i++)
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds[i].Id == worldId)
            {
                world = SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds[i];
                break;
            }
        }

        if (world != null)
        {
            for (var i = 0; i < world.Chapters.Length; ++i)
            {
                if (chapterId == world.Chapters[i].Id)
                {
                    return world.Chapters[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Shared by all AdventureMapNode instances; -1 means the id has not been looked up yet.
    /// </summary>
    static int _exclaimationIconSpriteId = -1;

    /// <summary>
    /// Runs only in the editor while the node is selected. Outside play mode it writes NodeId into
    /// a chapter node's label, so the id is visible in the Scene view.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying) {
            if(NodeType == AdvMapNodeType.AdventureChapter)
            {
                TextMesh.text = NodeId.ToString();
            }
        }
    }
}
