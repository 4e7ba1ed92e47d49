/*
 * Runs the adventure map's extra buttons: the mail and mission buttons with their badge counts,
 * and three hotkeys that move the map to a special node. Initialise wires the click handlers,
 * draws both badges once, and subscribes to the mail and mission services so the badges are
 * redrawn whenever those services report a change. While a badge shows a count, its button plays a
 * looping punch rotation, and the event-mission label pulses while any event mission is unclaimed.
 * OnDestroy stops these tweens and unsubscribes from the services.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class AdventureMapAdditionalUI : SolvaraMonoBehaviour 
{
	[SerializeField] tk2dUIItem _mailBtn = null;
    [SerializeField] GameObject _mailCountNode = null;
    [SerializeField] TextMeshPro _mailCountTextMesh = null;

	[SerializeField] tk2dUIItem _missionBtn = null;
	[SerializeField] GameObject _missionCountNode = null;
    [SerializeField] TextMeshPro _missionCountTextMesh = null;
    [SerializeField] TextMeshPro _missionEventTextMesh = null;
    public tk2dUIItem QuestBtn { get { return _missionBtn; } }

    [SerializeField] tk2dUIItem _coOpHotkey = null;
    [SerializeField] tk2dUIItem _eventsHotkey = null;
    [SerializeField] tk2dUIItem _arenasHotkey = null;
		
    /// <summary>
    /// Each looping tween stays non-null while its animation runs, so the update methods start a
    /// second copy only when the field is null, and OnDestroy knows which tweens to stop.
    /// </summary>
    Tween _mailBtnPunchTween = null;
	Tween _missionBtnPunchTween = null;
    Tween _eventMissionTextPunchTween = null;

	/// <summary>
	/// Each call adds another set of click and service handlers, so it is meant to run once per
	/// instance.
	/// </summary>
	public void Initialise() 
	{
        _mailBtn.OnClick += delegate() 
        {
            // Mail does not open while a non-stackable panel is shown or while the first stackable
            // stack holds a panel.
            if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel || StackablePanelStacks.Stacks[0])
                return;

            MailPanel.Instance.AnimateIn(0);
        };

        _missionBtn.OnClick += delegate() 
        {
            // Unlike mail, only the non-stackable panel blocks the mission panel.
            if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
                return;

            MissionPanel.Instance.AnimateIn(0);
        };

        _coOpHotkey.OnClick += delegate() 
        {
            // The map moves to the node only if one of this type exists in the current world, and
            // the special node reaction runs as the completion callback after the move.
            AdventureMap.Instance.MoveToNodeIfExistInCurWorld(AdvMapNodeType.CoOp, delegate() 
            {
                AdventureMapSpecialNodeBtn.SpecialNodeReaction(AdvMapNodeType.CoOp);
            });
        };

        _eventsHotkey.OnClick += delegate() 
        {
            AdventureMap.Instance.MoveToNodeIfExistInCurWorld(AdvMapNodeType.Events, delegate() 
            {
                AdventureMapSpecialNodeBtn.SpecialNodeReaction(AdvMapNodeType.Events);
            });
        };

        _arenasHotkey.OnClick += delegate() 
        {
            AdventureMap.Instance.MoveToNodeIfExistInCurWorld(AdvMapNodeType.Arena, delegate() 
            {
                AdventureMapSpecialNodeBtn.SpecialNodeReaction(AdvMapNodeType.Arena);
            });
        };

        // Badges are drawn from current data first, then kept current by the service events below.
        UpdateMailCount();
        UpdateMissionCount();

		SolvaraMonoSingleton<MailService>.Instance.OnMailboxChangeComplete += HandleOnMailboxChangeComplete;
		// Accepting mail changes the list too, so the same recount handler serves both events.
		SolvaraMonoSingleton<MailService>.Instance.OnMailAcceptComplete += HandleOnMailboxChangeComplete;

		SolvaraMonoSingleton<MissionService>.Instance.OnMissionListUpdateComplete += HandleOnMissionListUpdateComplete;
	}

    void OnDestroy()
    {
        if(_eventMissionTextPunchTween != null)
        {
            _eventMissionTextPunchTween.destroy();
        }

		if(_missionBtnPunchTween != null)
		{
			_missionBtnPunchTween.destroy();
		}

        if(_mailBtnPunchTween != null)
        {
            _mailBtnPunchTween.destroy();
        }

		// Reference is checked first, so the handlers are only removed when the service singleton
		// is still there.
		if(SolvaraMonoSingleton<MailService>.Reference)
		{
			SolvaraMonoSingleton<MailService>.Instance.OnMailboxChangeComplete -= HandleOnMailboxChangeComplete;
			SolvaraMonoSingleton<MailService>.Instance.OnMailAcceptComplete -= HandleOnMailboxChangeComplete;
		}

		if(SolvaraMonoSingleton<MissionService>.Reference)
		{
			SolvaraMonoSingleton<MissionService>.Instance.OnMissionListUpdateComplete -= HandleOnMissionListUpdateComplete;
		}
    }

	/// <summary>
	/// The success flag and rewards are ignored; the badge is always rebuilt from the service's
	/// current mail list.
	/// </summary>
	void HandleOnMailboxChangeComplete (bool success, List<RewardData> rewards)
	{
		UpdateMailCount();
    }

	void HandleOnMissionListUpdateComplete (bool success, List<RewardData> rewards)
	{
        UpdateMissionCount();
    }

	void UpdateMailCount()
	{
        // The badge shows the raw number of mails, for example 3 mails gives "3"; zero hides it.
        if(SolvaraMonoSingleton<MailService>.Instance.MailList.Count > 0)
        {
            _mailCountNode.SetActive(true);
            _mailCountTextMesh.text = SolvaraMonoSingleton<MailService>.Instance.MailList.Count.ToString();

            // Only tween when count is not 0
            if(_mailBtnPunchTween == null)
            {
                // Rotation is reset to identity before the punch starts, so the wobble of up to 5
                // degrees on z centres on the rest pose.
                _mailBtn.transform.localRotation = Quaternion.identity;
                _mailBtnPunchTween = Go.to(_mailBtn.transform, 1.5f, new TweenConfig().localRotation(new Vector3(0f, 0f, 5f), false).setEaseType(EaseType.Punch).setIterations(-1));
            }
        }
        else
        {
            if(_mailBtnPunchTween != null)
            {
                // The tween is completed, destroyed and nulled, and the rotation is reset, so the
                // button stops level and a later count above zero can start a new tween.
                _mailBtnPunchTween.complete();
                _mailBtnPunchTween.destroy();
                _mailBtnPunchTween = null;
                _mailBtn.transform.localRotation = Quaternion.identity;
            }
            _mailCountNode.SetActive(false);
        }
    }

    public void UpdateMissionCount()
    {
        // Only missions that are complete and not yet claimed count, summed across the daily,
        // event and lifetime lists. For example, two complete dailies with one claimed plus one
        // complete unclaimed lifetime mission give 2.
        int completedCount = 0;

		for(int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Count; i++)
        {
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i].IsComplete && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i].Claimed)
            {
                completedCount++;
            }
        }

		for(int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; i++)
		{
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i].IsComplete && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i].Claimed)
			{
				completedCount++;
			}
		}

		for(int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions.Count; i++)
		{
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions[i].IsComplete && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions[i].Claimed)
			{
				completedCount++;
			}
		}

		// The event label uses a looser test than the count: any unclaimed event mission shows it,
		// even one that is not complete. It is hidden when no event missions exist or when all of
		// them are claimed.
		if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count > 0)
        {
            bool hasAnyUnclaimed = false;
            for(int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; i++)
            {
                if(!SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i].Claimed)
                {
                    hasAnyUnclaimed = true;
                    break;
                }
            }

            if(hasAnyUnclaimed)
            {
                _missionEventTextMesh.gameObject.SetActive(true);
                if(_eventMissionTextPunchTween == null)
                {
                    _eventMissionTextPunchTween = Go.to(_missionEventTextMesh, 1f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(62f)).setEaseType(EaseType.Punch).setIterations(-1));
                }
            }
            else
            {
                _missionEventTextMesh.gameObject.SetActive(false);
                if(_eventMissionTextPunchTween != null)
                {
                    _eventMissionTextPunchTween.destroy();
                    _eventMissionTextPunchTween = null;
                }
            }
        }
        else
        {
            _missionEventTextMesh.gameObject.SetActive(false);
            if(_eventMissionTextPunchTween != null)
            {
                _eventMissionTextPunchTween.destroy();
                _eventMissionTextPunchTween = null;
            }
        }

		// The mission badge mirrors the mail badge, except that the tween is destroyed without
		// first being completed.
		if(completedCount > 0)
		{
			_missionCountNode.SetActive(true);
            _missionCountTextMesh.text = completedCount.ToString();

			// Only tween when count is not 0
			if(_missionBtnPunchTween == null)
			{
				_missionBtn.transform.localRotation = Quaternion.identity;
				_missionBtnPunchTween = Go.to(_missionBtn.transform, 1.5f, new TweenConfig().localRotation(new Vector3(0f, 0f, 5f), false).setEaseType(EaseType.Punch).setIterations(-1));
			}
		}
		else
		{
			if(_missionBtnPunchTween != null)
			{
				_missionBtnPunchTween.destroy();
				_missionBtnPunchTween = null;
				_missionBtn.transform.localRotation = Quaternion.identity;
			}
			_missionCountNode.SetActive(false);
		}
    }
}
