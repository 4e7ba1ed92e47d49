/*
 * Button on the adventure map for a special destination: Arena, co-op, events, hall of fame, live
 * duel or battle tower. Initialise hides Arena buttons when duels are disabled; otherwise it
 * subscribes HandleOnClick to the tk2d click and plays any attached animation. The static
 * SpecialNodeReaction holds the dispatch for each type and can be called without an instance. It
 * uses the same open-panel guard and Arena level gate as AdventureMapNode.NodeReaction.
 */
using UnityEngine;

[SelectionBase]
public class AdventureMapSpecialNodeBtn : SolvaraMonoBehaviour 
{
    public AdvMapNodeType NodeType;
    public tk2dUIItem UIItem;
    public Animation AnimationComp;
    public GameObject OutstandingStageNotificationGO;
    public Transform OutstandingStageNotificationTransform;
    public tk2dSprite OutstandingStageSprite;

    public virtual void Initialise()
    {
        // Here Arena is the type hidden by DisableDuel, while AdventureMapNode hides LiveDuel on
        // the same flag.
        if(NodeType == AdvMapNodeType.Arena &&
           SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableDuel)
        {
            gameObject.SetActive(false);
            return;
        }

        UIItem.OnClick += HandleOnClick;

        if(AnimationComp != null)
        {
            AnimationComp.Play();
        }
    }

    /// <summary>
    /// The body is empty, so the subscription made in Initialise triggers nothing by itself.
    /// </summary>
    void HandleOnClick()
    {
    }

    /// <summary>
    /// Reads MainMenuTutorialPanel.Instance directly. When the tutorial is not showing, an open
    /// non-stackable panel or a non-null first stackable stack stops the reaction. Types without a
    /// branch below, such as AdventureChapter, WorldPortal or BattleTowerExitPortal, do nothing.
    /// </summary>
    public static void SpecialNodeReaction(AdvMapNodeType type)
    {
        if(MainMenuTutorialPanel.Instance.IsShowing == false)
        {
            if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null ||
               StackablePanelStacks.Stacks[0] != null)
            {
                return;
            }
        }

        if (type == AdvMapNodeType.Arena)
        {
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
            // Unlike the node version, there is no DisableBattleTower check, and the world changes
            // after a refetch only when the callback argument is true.
            if(SolvaraMonoSingleton<BattleTowerService>.Instance.CurSeason != SolvaraMonoSingleton<BattleTowerService>.Instance.CurDataSeason ||
                SolvaraMonoSingleton<BattleTowerService>.Instance.CurStageData == null)
            {
                SolvaraMonoSingleton<BattleTowerService>.Instance.GetCurStageSummary(true, (obj)=>{
                    if(obj) 
                        SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorldToBattleTower();
                });
            }
            else
            {
                SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorldToBattleTower();
            }
        }
    }

    /// <summary>
    /// Stops at the first chapter with an open cycle. A limited-time chapter counts as open unless
    /// aprilFools is set with 0 remaining hours.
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
    /// Same endless badge swing as on AdventureMapNode. The sprite id is cached in this class's own
    /// static field.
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
    /// Separate from AdventureMapNode's cache; -1 marks it as not looked up yet.
    /// </summary>
    static int _exclaimationIconSpriteId = -1;
}
