/*
 * Controls the events button on the adventure map, which stands for world 0. Start waits until
 * persistent data is initialised, then finds that world. It hides the button when no chapter's
 * first stage is unlocked, unless ShowEvenIfNoOpenStages is set. When a chapter's cycle is open it
 * shows the pulsing exclamation notice, then hooks the click and starts the bounce at a random
 * point.
 */
using UnityEngine;
using System.Collections;
using TMPro;

[SelectionBase]
public class AdventureMapEventBtn : SolvaraMonoBehaviour 
{
	public Animation AnimationComp;
	public tk2dUIItem UIItem;
	public tk2dSprite IconSprite;
	public TextMeshPro TextMesh;
	public TextMeshPro ModeTitle;
	public GameObject ModeTitleGO;
    public GameObject OutstandingStageNotificationGO;
    public Transform OutstandingStageNotificationTransform;
    public tk2dSprite OutstandingStageSprite;
    public bool ShowEvenIfNoOpenStages;

	WorldData _world;	

	IEnumerator Start()
	{
		// The coroutine checks once per frame, because the world list below needs initialised
		// data.
		while(!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}

		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds.Length; i++) 
		{
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds[i].Id == 0)
			{
				_world = SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds[i];
				break;
			}
		}

        // With ShowEvenIfNoOpenStages set, the button stays visible whatever the requirements.
        if(!ShowEvenIfNoOpenStages)
        {
		    if(_world == null || !HasRequirements())
		    {
			    gameObject.SetActive(false);
		    }
        }

        if(HasOpenStage())
        {
			AnimateHasOutstandingStage();
		}
		UIItem.OnClick += HandleOnClick;

		AnimationState animClip = AnimationComp["MapIconBounce"];
		animClip.time = Random.Range(0f, animClip.length);
		AnimationComp.Play();
	}

	bool HasOpenStage()
	{
		for(int i = 0; i < _world.Chapters.Length; i++)
		{
			ChapterData chapter = _world.Chapters[i];
			// Only the first chapter with an open cycle decides the result, and later chapters are
			// not examined. For a limited-time chapter, it counts as open when no start time is
			// set or time remains.
			if(StageDataUtility.IsChapterCycleOpen(chapter))
			{
				if(chapter.IsLimitedTime)
				{
					bool startTimeIsSet, endTimeIsSet;
					int timeRemaining;
					StageDataUtility.ProcessTimeLimitedEvent(_world, chapter, out startTimeIsSet, out endTimeIsSet, out timeRemaining);
					if(!startTimeIsSet || timeRemaining > 0)
					{
						return true;
					}
					return false;
				}
				return true;
			}
		}
		return false;
	}

	bool HasRequirements()
	{
		for(int i = 0; i < _world.Chapters.Length; i++)
		{
			ChapterData chapter = _world.Chapters[i];
			// One chapter whose first stage passes its requirements is enough to keep the button
			// visible.
			if(chapter.Stages.Length > 0 &&
				StageDataUtility.IsRequirementCleared(chapter.Stages[0].Requirements, 0))
			{
				return true;
			}
		}
		return false;
	}
	void HandleOnClick()
	{
        if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel || StackablePanelStacks.Stacks[0])
            return;
	}

	void AnimateHasOutstandingStage()
	{
        OutstandingStageNotificationGO.SetActive(true);
        Go.to(OutstandingStageNotificationTransform, 2f, new TweenConfig().localRotation(new Vector3(0,0,10), false).setEaseType(EaseType.Punch).setIterations(-1));

		// The sprite id is cached in a static field that all event buttons share.
		if(_exclaimationIconSpriteId < 0)
		{
			_exclaimationIconSpriteId = OutstandingStageSprite.GetSpriteIdByName("speechBubbleIconExclaimation");
		}
		OutstandingStageSprite.SetSprite(_exclaimationIconSpriteId);
	}
	static int _exclaimationIconSpriteId = -1;
}
