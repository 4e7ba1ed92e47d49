/// <summary>
/// Lets a player unit use its support skill a second time in a turn once a level-scaled delay has
/// passed after the first use. The activation handler records the turn of the first use and queues
/// a fixed-step coroutine. After the delay, that coroutine clears the unit's activation flag if the
/// same turn is still running for the unit's team.
/// </summary>
public class QuickRecoveryPS : PassiveSkillBase
{
    public float SecondsToReactivation = 3f;
    public float SecondsReducedPerLvl = 0.05f;
    
    /// <summary>
    /// -1 matches no turn number, so the first activation always starts the timer.
    /// </summary>
    private int _lastTurn = -1;

    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {
        return "Support skills can be activated another time in the same turn after " + (SecondsToReactivation - SecondsReducedPerLvl * (skillLvl - 1)).ToString("0.##") + " seconds.";
    }

    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
        unitEntity.AfterFSActivate += delegate (UnitEntity unit) 
        {
            // A second activation in the recorded turn only shows a toast and starts no new timer,
            // so there is at most one extra use per turn.
            if (_lastTurn == SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
            {
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(unitEntity.transform.position, "QUICK RECOVERY", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
                return;
            }           
            _lastTurn = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
            // The delay shrinks with level: 3 s minus 0.05 per level above 1 gives 2.8 s at level
            // 5.
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ReactivateFSAfterTimeCoroutine(SecondsToReactivation - SecondsReducedPerLvl * (skillLvl - 1)));
        };
    }

    private System.Collections.IEnumerator ReactivateFSAfterTimeCoroutine(float seconds)
    {
        float t = 0f;
        while (t <= seconds)
        {
            yield return null;
            t += UnityEngine.Time.fixedDeltaTime;
        }
        // If the turn has moved on or another team is active, the flag is left unchanged.
        if (_lastTurn != SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber || SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx != _unitEntity.TeamIndex)
            yield break;
        // Only player units carry the activation flag, so other units exit here.
        WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
        if(userUnit == null)
            yield break;
        if (userUnit.IsFriendshipSkillActivated)
        {
            userUnit.IsFriendshipSkillActivated = false;
        }
    }
}
