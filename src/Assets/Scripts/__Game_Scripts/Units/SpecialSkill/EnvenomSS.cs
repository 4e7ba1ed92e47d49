/// <summary>
/// Gives the active player unit a limited number of poisoning strikes for the rest of the turn.
/// Activate moves the aura to the active unit if needed, sets _totalPoisonHits and subscribes to
/// that unit's AfterStrikeHit and to the end of the player turn. Each strike hit applies or
/// refreshes a three-turn poison until the count runs out; running out or the turn ending calls
/// Deactivate, which removes both subscriptions, so whichever happens first ends the skill.
/// </summary>
public class EnvenomSS : SpecialSkillBase
{
    public int BasePoisonHits = 1;
    public float GainPerLvl = 0.5f;

    private int _totalPoisonHits;
    /// <summary>
    /// Remembers which unit got the subscription, so Deactivate unsubscribes from that unit even if
    /// the active unit has changed since.
    /// </summary>
    private WanJiaQiu _skillActiveOnUnit;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Odd levels use (level - 1) and even levels use level, so with GainPerLvl 0.5 and base 1,
        // levels 1 to 4 give 1, 2, 2 and 3 hits.
        return "Active unit's first " + (BasePoisonHits + Utility.FloatToInt((skillLvl % 2) == 1 ? (skillLvl - 1) * GainPerLvl : (skillLvl) * GainPerLvl)) + " attacks will cause enemies to become poisoned (5% of Max. HP per turn) for 3 turns.";
    }

    public override void Activate()
    {
        if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
        {
            // Input stays locked while the aura travels to another unit, and is unlocked after 1.5
            // times the transfer duration.
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
            _auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(
                                    UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f,
                                    () =>
                                    {
                                        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
                                    }
                                ));
        }

        _totalPoisonHits = BasePoisonHits + Utility.FloatToInt((_skillLvl % 2) == 1 ? (_skillLvl - 1) * GainPerLvl : (_skillLvl) * GainPerLvl);
        _skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
        _skillActiveOnUnit.AfterStrikeHit += HandleStrikeHit;
        CoreGameManager.Instance.OnPlayerTurnEnd += Deactivate;
    }

    public override void Deactivate()
    {
        _skillActiveOnUnit.AfterStrikeHit -= HandleStrikeHit;
        CoreGameManager.Instance.OnPlayerTurnEnd -= Deactivate;
        base.Deactivate();
    }

    private void HandleStrikeHit(DamageObject dmgObj)
    {
        if (_totalPoisonHits > 0)
        {
            // Looks for a poison that this skill and caster already put on the target, so repeated
            // hits refresh one status and do not stack new ones.
            var status = dmgObj.Target.StatusControl.Find<PoisonStatus>(name, _unitEntity);
            if (status == null)
            {
                status = new PoisonStatus();
                status.Name = name;
                status.Duration = 3;
                // A new poison records the target's own element as its originator element.
                status.OriginatorElem = dmgObj.Target.AssignedUnitData.Elem;
                dmgObj.Target.StatusControl.Add(status, _unitEntity);
            }
            else
            {
                status.Name = name;
                status.Duration = 3;
                // Refreshing resets both the length and the turns left to 3.
                status.Remaining = 3;
            }
            _totalPoisonHits--;
        }


        // This check also runs when no hits were left, so a surplus hit still ends the skill.
        if (_totalPoisonHits <= 0)
        {
            Deactivate();
        }
    }
}
