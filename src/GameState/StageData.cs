/*
 * Holds world, chapter and stage definitions read from JSON, together with the time rules that
 * decide when a chapter is open. ChapterData works out activate and deactivate timestamps by
 * rounding a time down to the start of its daily or weekly cycle and adding an offset.
 * StageDataUtility compares these with GeneralService's server timestamp to tell whether a chapter
 * is before opening, open or ended. It also checks stage access and clear status against the
 * user's progression dictionaries in PersistentDataController, and it tracks limited-duration
 * chapters through a saved start time per chapter.
 */
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class StageData
{
	[JsonProperty(PropertyName = "_id")]
	public string Id;
	public string Name;
	public int BossUnitId;
	public int BossLvl;
	public int[] DisplayedCreepsId;
	public int[] DisplayedCreepsLvl;
	public int StaminaReq;
	public int NumWaves;
	public int OrbReward;
	public int GemReward;
	public string InitBgPrefab;
	[Multiline]
	public string Description;
	public int[] TurnReqStars;
	[Tooltip("This is only set at runtime!")]
	public StageCreepWaveData[] CreepWaves;
	public RequirementToAccessStage[] Requirements;

	/// <summary>
	/// Difficulty 0, 1 or 2 selects which cleared-stages dictionary the Stage requirements are
	/// checked against.
	/// </summary>
	public bool HasPreReqForStage(int difficulty = 0)
	{
		return StageDataUtility.IsRequirementCleared(Requirements, difficulty);
	}
}


[Serializable]
public class ChapterData
{
	public string InspDispl;
	[JsonIgnore]
	public int DifficultyLvls
	{
		// The highest filled tier decides the result. StagesD4 with entries gives 3 whatever D2
		// and D3 hold, only StagesD2 gives 1, and none gives 0.
		get
		{
			if (StagesD4 != null && StagesD4.Length > 0)
			{
				return 3;
			}
			else if (StagesD3 != null && StagesD3.Length > 0)
			{
				return 2;
			}
			else if (StagesD2 != null && StagesD2.Length > 0)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}
	[JsonProperty(PropertyName = "_id")]
	public int Id;
	[Multiline(2)]
	public string Name;
	public string Icon;
	public MutiplayerModeType ModeAllowed;
	public int CreationTimestamp;
	public CycleTypeEnum CycleType;
	public int ActivateTime;
	public int DeactivateTime;
	public int ActivateTimeOffset;
	public int DeactivateTimeOffset;
	public int LimitedDuration;
	public int LimitedDurationResetCost;
	public float XPBonus;
	public float CoinBonus;
	public float StaminaDiscount;
	public int PromotionEndTime;
	public string DisplayImageUrl;
	public int SortPriority;
	public bool HideIfClosed;
	public StageData[] Stages;
	/// <summary>
	/// These per-difficulty stage arrays are not read from JSON, and only the base Stages array is.
	/// </summary>
	[JsonIgnore]
	public StageData[] StagesD2;
	[JsonIgnore]
	public StageData[] StagesD3;
	[JsonIgnore]
	public StageData[] StagesD4;

	public ChapterData()
	{
	}

	/// <summary>
	/// Copies each public field of copyMe's runtime type through reflection. Arrays such as Stages
	/// are reference types, so the copy shares them with the source.
	/// </summary>
	protected ChapterData(ChapterData copyMe)
	{
		Type t = copyMe.GetType();
		System.Reflection.FieldInfo[] fields = t.GetFields();
		foreach (System.Reflection.FieldInfo field in fields)
		{
			field.SetValue(this, field.GetValue(copyMe));
		}
	}

	[JsonIgnore]
	public bool IsLimitedTime
	{
		get
		{
			// Any positive LimitedDuration makes the chapter limited-time.
			return LimitedDuration > 0;
		}
	}

	public int GetNextActivateTime()
	{
		// For daily or weekly chapters that have ended, the next opening is one cycle length after
		// the current activate time.
		if (CycleType == CycleTypeEnum.Daily || CycleType == CycleTypeEnum.Weekly)
		{
			if (StageDataUtility.IsChapterCycleEnded(this))
			{
				return GetActivateTime() + StageDataUtility.TotalSecondsInCycle(CycleType);
			}
			else
			{
				return GetActivateTime();
			}
		}
		else if (CycleType == CycleTypeEnum.OneOff)
		{
			// For one-off chapters, int.MaxValue after the end means there is no next opening.
			// Other cycle types fall through and return 0.
			if (StageDataUtility.IsChapterCycleEnded(this))
			{
				return int.MaxValue;
			}
			else if (StageDataUtility.IsChapterCycleBeforeOpen(this))
			{
				return ActivateTimeOffset;
			}
			else
			{
				return DeactivateTimeOffset / 2;
			}
		}
		return 0;
	}

	/// <summary>
	/// Recurring cycles round a timestamp down to its cycle start and add ActivateTimeOffset. For
	/// example, a daily cycle at time 100000 gives (100000 / 86400) * 86400 = 86400, plus the
	/// offset. For cycle types that are neither daily nor weekly, the divisor is int.MaxValue, so
	/// the rounded part is 0 and only the offset is left.
	/// </summary>
	public int GetActivateTime()
	{
		if (CycleType == CycleTypeEnum.OneOff)
		{
			return ActivateTime;
		}
		else if (ActivateTime != 0)
		{
			// A future ActivateTime rounds to the cycle of that date, while a past or zero
			// ActivateTime uses the current cycle.
			if (GeneralService.Instance.ServerTimestamp < ActivateTime)
			// if did not exceed activate time, show closest activate time
			{
				return (ActivateTime / StageDataUtility.TotalSecondsInCycle(CycleType)) * StageDataUtility.TotalSecondsInCycle(CycleType) + ActivateTimeOffset;
			}
			else
			// if exceeded activate time, show today's activate time
			{
				return (GeneralService.Instance.ServerTimestamp / StageDataUtility.TotalSecondsInCycle(CycleType)) * StageDataUtility.TotalSecondsInCycle(CycleType) + ActivateTimeOffset;
			}
		}
		else
		{
			return (GeneralService.Instance.ServerTimestamp / StageDataUtility.TotalSecondsInCycle(CycleType)) * StageDataUtility.TotalSecondsInCycle(CycleType) + ActivateTimeOffset;
		}
	}

	public int GetDeactivateTime()
	{
		// The same rounding as GetActivateTime, but with DeactivateTime and DeactivateTimeOffset.
		// The branch that tests whether the server time is before ActivateTime rounds
		// DeactivateTime's own cycle.
		if (CycleType == CycleTypeEnum.OneOff)
		{
			return DeactivateTime;
		}
		else if (DeactivateTime != 0)
		{
			if (GeneralService.Instance.ServerTimestamp < ActivateTime)
			{
				return (DeactivateTime / StageDataUtility.TotalSecondsInCycle(CycleType)) * StageDataUtility.TotalSecondsInCycle(CycleType) + DeactivateTimeOffset;
			}
			else
			{
				// Taking the earlier of DeactivateTime and now keeps a deactivate date that has
				// already passed in its own cycle, so the chapter does not roll forward into
				// today's cycle.
				int time = Mathf.Min(DeactivateTime, GeneralService.Instance.ServerTimestamp);
				return (time / StageDataUtility.TotalSecondsInCycle(CycleType)) * StageDataUtility.TotalSecondsInCycle(CycleType) + DeactivateTimeOffset;
			}
		}
		else
		{
			return (GeneralService.Instance.ServerTimestamp / StageDataUtility.TotalSecondsInCycle(CycleType)) * StageDataUtility.TotalSecondsInCycle(CycleType) + DeactivateTimeOffset;
		}
	}
}


[Serializable]
public class WorldData
{
	public string Name;
	[JsonProperty(PropertyName = "_id")]
	public int Id;
	public WorldTypeEnum Type;
	public ChapterData[] Chapters;
	public string[] StageRequirements;

	public WorldData()
	{
	}

	protected WorldData(WorldData copyMe)
	{
		Type t = copyMe.GetType();
		System.Reflection.FieldInfo[] fields = t.GetFields();
		foreach (System.Reflection.FieldInfo field in fields)
		{
			field.SetValue(this, field.GetValue(copyMe));
		}
	}
}


public class StageDataUtility
{
	public static bool IsRequirementCleared(RequirementToAccessStage[] requirements, int difficulty)
	{
		// A null list means there are no requirements, so access is granted. Otherwise every
		// requirement must pass.
		if (requirements == null)
		{
			return true;
		}
		for (int i = 0; i < requirements.Length; i++)
		{
			switch (requirements[i].Type)
			{
				case RequirementToAccessStage.RequirementType.Stage:
					// && binds tighter than ||, so each line pairs one difficulty with its
					// dictionary. A difficulty outside 0 to 2 matches no line, so Stage
					// requirements pass.
					if (difficulty == 0 && !PersistentDataController.Instance.User.Progression.StagesCleared.ContainsKey(requirements[i].Detail) ||
						difficulty == 1 && !PersistentDataController.Instance.User.Progression.StagesClearedD2.ContainsKey(requirements[i].Detail) ||
						difficulty == 2 && !PersistentDataController.Instance.User.Progression.StagesClearedD3.ContainsKey(requirements[i].Detail))
					{
						return false;
					}
					break;
				// Any type other than Stage logs a warning and denies access.
				default:
					Debug.LogWarning("Stage requirement type not coded yet!");
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks every chapter at the default difficulty 0. A world with no chapters counts as
	/// cleared.
	/// </summary>
	public static bool IsWorldCleared(WorldData worldData)
	{
		for (int i = 0; i < worldData.Chapters.Length; i++)
		{
			if (!IsChapterCleared(worldData.Chapters[i]))
			{
				return false;
			}
		}
		return true;
	}

	public static bool IsChapterCleared(ChapterData chapterData, int difficulty = 0)
	{
		for (int i = 0; i < chapterData.Stages.Length; i++)
		{
			// The chapter's CreationTimestamp is passed on, so clears recorded before the chapter
			// was created do not count.
			if (!IsStageCleared(chapterData.Stages[i], chapterData.CreationTimestamp, difficulty))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The dictionary values are compared as clear times, and a clear counts only when it is at or
	/// after the chapter's creation time. The key check covers difficulties 0 and 1 only, but the
	/// final comparison always reads the base StagesCleared dictionary.
	/// </summary>
	public static bool IsStageCleared(StageData stageData, int chapterCreationTime, int difficulty = 0)
	{
		if (difficulty == 0)
		{
			if (!PersistentDataController.Instance.User.Progression.StagesCleared.ContainsKey(stageData.Id))
			{
				return false;
			}
		}
		else if (difficulty == 1)
		{
			if (!PersistentDataController.Instance.User.Progression.StagesClearedD2.ContainsKey(stageData.Id))
			{
				return false;
			}
		}
		return PersistentDataController.Instance.User.Progression.StagesCleared[stageData.Id] >= chapterCreationTime;
	}

	public static bool IsChapterCycleOpen(ChapterData chapterData)
	{
		if (chapterData.CycleType == CycleTypeEnum.AlwaysOpen)
		{
			return true;
		}

		// Both bounds are strict. At exactly the activate timestamp the chapter is neither open
		// nor before opening.
		return    chapterData.GetActivateTime() < GeneralService.Instance.ServerTimestamp 
			   && chapterData.GetDeactivateTime() > GeneralService.Instance.ServerTimestamp;
	}

	public static bool IsChapterCycleBeforeOpen(ChapterData chapterData)
	{
		if (chapterData.CycleType == CycleTypeEnum.AlwaysOpen)
		{
			return false;
		}

		return GeneralService.Instance.ServerTimestamp < chapterData.GetActivateTime();
	}

	public static bool IsChapterCycleEnded(ChapterData chapterData)
	{
		if (chapterData.CycleType == CycleTypeEnum.AlwaysOpen)
		{
			return false;
		}

		// The chapter counts as ended only strictly after its deactivate time.
		return GeneralService.Instance.ServerTimestamp > chapterData.GetDeactivateTime();
	}

	public static int TotalSecondsInCycle(CycleTypeEnum cycle)
	{
		// A day is 86400 seconds and a week is 604800. Any other cycle gets int.MaxValue, so
		// integer division of a timestamp by it gives 0.
		if (cycle == CycleTypeEnum.Daily)
		{
			return 86400;
		}
		else if (cycle == CycleTypeEnum.Weekly)
		{
			return 604800;
		}
		return int.MaxValue;
	}

	public static void ProcessTimeLimitedEvent(
		WorldData world, 
		ChapterData chapter,
		out bool isStarted,
		out bool isEnded,
		out int remainingTime)
	{
		isStarted = false;
		isEnded = false;
		// With no saved start time, the event has not started and the full duration remains.
		remainingTime = chapter.LimitedDuration;

		int chapterStartTime = -1;
		// The saved start time is stored under the key "worldId-chapterId".
		string key = world.Id + "-" + chapter.Id;
		// TryGetValue sets the value to 0 when the key is missing, so the -1 above does not
		// survive, and 0 still fails the check below.
		PersistentDataController.Instance.User.LimitedDurationChapterStartTime.TryGetValue(key, out chapterStartTime);
		if (chapterStartTime > 0) // the limited time event has been started before
		{
			// Despite the names, these are cycle indexes whose length depends on CycleType. A
			// start time from an earlier cycle leaves the event treated as not started.
			int prevStartWeek = chapterStartTime / TotalSecondsInCycle(chapter.CycleType);
			int currWeek = GeneralService.Instance.ServerTimestamp / TotalSecondsInCycle(chapter.CycleType);
			
			if (prevStartWeek >= currWeek) // still within the same week
			{
				// For example, with a 3600-second duration started 1000 seconds ago, 2600 seconds
				// remain. Once the elapsed time passes the duration, the result is clamped to 0
				// and the event is marked ended.
				remainingTime = Mathf.Max(chapter.LimitedDuration - (GeneralService.Instance.ServerTimestamp - chapterStartTime), 0);
				if (remainingTime <= 0)
				{
					isStarted = true;
					isEnded = true;
				}
				else
				{
					isStarted = true;
				}
			}
		}
	}
}
