/*
 * Counts creep and boss kills and creep and boss captures as other code reports them, and counts
 * special-skill activations. When the game manager raises its stage-clear event, these tallies are
 * added to the progress of missions in the user's daily, lifetime and event mission lists. A
 * mission gets progress only if it records itself, is not yet complete and matches the stage just
 * played. Start subscribes to the event, so reports made before a stage clear are counted in that
 * clear's totals.
 */
using UnityEngine;

public class CoreGameMissionsController : SolvaraMonoSingleton<CoreGameMissionsController>
{
    /// <summary>
    /// Only the stage-clear handler reads these tallies. They are added to mission progress rather
    /// than assigned, so each clear adds the totals counted up to that point.
    /// </summary>
    int _missionCreepKill;
    int _missionBossKill;
    int _missionCreepCapture;
    int _missionBossCapture;
    int _skillUses;

    /// <summary>
    /// Boss and non-boss captures go to separate counters. The CaptureUnits mission types add the
    /// two together.
    /// </summary>
    public void ReportUnitCapture(CreepUnit creep)
    {
        if (creep.IsBoss)
        {
            _missionBossCapture++;
        }
        else
        {
            _missionCreepCapture++;
        }
    }

    /// <summary>
    /// Kills are split between bosses and other creeps in the same way. The KillEnemies mission
    /// types add both.
    /// </summary>
    public void ReportUnitDeath(CreepUnit creep)
    {
        if (creep.IsBoss)
        {
            _missionBossKill++;
        }
        else
        {
            _missionCreepKill++;
        }
    }

    public void ReportActivateSS(WanJiaQiu userUnit)
    {
        _skillUses++;
    }

    private void Start()
    {
        // The handler is registered in Start, so the CoreGameManager singleton must be reachable
        // by then.
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnStageClear += HandleOnStageClear;
    }

    private void HandleOnStageClear()
    {
        // Each of the three lists is checked for null on its own. A missing list is skipped and
        // the rest are still processed.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions != null)
        {
            for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Count; i++)
            {
                MissionData mission = SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i];
                IncrementSelfRecordingMissions(mission);
            }
        }
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions != null)
        {
            for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions.Count; i++)
            {
                MissionData mission = SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions[i];
                IncrementSelfRecordingMissions(mission);
            }
        }
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions != null)
        {
            for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; i++)
            {
                MissionData mission = SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i];
                IncrementSelfRecordingMissions(mission);
            }
        }
    }

    /// <summary>
    /// The guards run in order: a mission that does not record itself, is already complete, or does
    /// not fit the current stage is left unchanged. For example, a KillEnemiesStage mission with 5
    /// creep kills and 1 boss kill gains 6, while a Win mission gains exactly 1 per clear whatever
    /// the counters hold.
    /// </summary>
    private void IncrementSelfRecordingMissions(MissionData mission)
    {
        if (!mission.IsSelfRecordingMission)
        {
            return;
        }
        if (mission.IsComplete)
        {
            return;
        }
        if (!IsMissionRelevantToStage(mission))
        {
            return;
        }

        switch (mission.Type)
        {
            // An unhandled mission type only logs an error; its progress stays as it was.
            default:
                Debug.LogError("Mission type" + mission.Type.ToString() + " have not yet been coded!");
                break;
            case MissionType.KillCreepsChapter:
            case MissionType.KillCreepsStage:
                mission.CurValueClientSet += _missionCreepKill;
                break;
            case MissionType.WinChapter:
            case MissionType.WinStage:
                mission.CurValueClientSet += 1;
                break;
            case MissionType.KillBossChapter:
            case MissionType.KillBossStage:
                mission.CurValueClientSet += _missionBossKill;
                break;
            case MissionType.KillEnemiesChapter:
            case MissionType.KillEnemiesStage:
                mission.CurValueClientSet += _missionCreepKill + _missionBossKill;
                break;
            case MissionType.CaptureCreepsChapter:
            case MissionType.CaptureCreepsStage:
                mission.CurValueClientSet += _missionCreepCapture;
                break;
            case MissionType.CaptureBossChapter:
            case MissionType.CaptureBossStage:
                mission.CurValueClientSet += _missionBossCapture;
                break;
            case MissionType.CaptureUnitsChapter:
            case MissionType.CaptureUnitsStage:
                mission.CurValueClientSet += _missionCreepCapture + _missionBossCapture;
                break;
        }
    }

    /// <summary>
    /// Mission types are grouped by enum value, with each Begin value inclusive and each End value
    /// exclusive. In both ranges the stage data must exist and its requirements must be cleared at
    /// the current difficulty before any parameters are compared.
    /// </summary>
    private bool IsMissionRelevantToStage(MissionData mission)
    {
        if (mission.Type >= MissionType.CoreStageBegin && mission.Type < MissionType.CoreStageEnd)
        {
            if (CoreGameManager.Setup.StageData == null)
            {
                return false;
            }
            if (!StageDataUtility.IsRequirementCleared(CoreGameManager.Setup.StageData.Requirements, CoreGameManager.Setup.Difficulty))
            {
                return false;
            }
            if (mission.MissionParams != null && mission.MissionParams.Length >= 1)
            {
                try
                {
                    // The first parameter is compared as a string. A first parameter that is not a
                    // string becomes null through `as` and does not match, and any exception is
                    // logged and treated as no match.
                    return CoreGameManager.Setup.StageId.Equals(mission.MissionParams[0] as string);
                }
                catch
                {
                    Debug.LogError("Stage mission has wrong MissionParams");
                    return false;
                }
            }
            Debug.LogError("Stage mission is missing MissionParams");
            return false;
        }
        else if (mission.Type >= MissionType.CoreWorldChapterBegin && mission.Type < MissionType.CoreWorldChapterEnd)
        {
            if (CoreGameManager.Setup.StageData == null)
            {
                return false;
            }
            if (!StageDataUtility.IsRequirementCleared(CoreGameManager.Setup.StageData.Requirements, CoreGameManager.Setup.Difficulty))
            {
                return false;
            }
            if (mission.MissionParams != null && mission.MissionParams.Length >= 2)
            {
                try
                {
                    // Convert.ToInt32 accepts numeric or numeric-string parameters, so params [2,
                    // 5] match world 2, chapter 5. A value it cannot convert throws, and the catch
                    // turns that into false.
                    return CoreGameManager.Setup.WorldId == System.Convert.ToInt32(mission.MissionParams[0]) &&
                           CoreGameManager.Setup.ChapterId == System.Convert.ToInt32(mission.MissionParams[1]);
                }
                catch
                {
                    Debug.LogError("Chapter mission has wrong MissionParams");
                    return false;
                }
            }
            Debug.LogError("Chapter mission is missing MissionParams");
            return false;
        }

        // Mission types outside both ranges count as relevant to every stage.
        return true;
    }
}
