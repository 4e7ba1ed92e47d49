/*
 * Until the player turn ends, the active player unit gets a random chance before each strike hit
 * to fire its friend skill again, up to a per-activation cap, and its FSMultiplier is raised for
 * the same span. Activate does not call base.Activate. It subscribes Deactivate to
 * OnPlayerTurnEnd, and Deactivate reverses the hook and the multiplier on the stored unit. Input
 * is blocked only while the aura tween plays, which happens when the caster is not the active
 * unit.
 */
using UnityEngine;
using System.Collections;

public class DragonRageSS : SpecialSkillBase
{
    public float BasePercentChance;
    public float PercentChanceGrowth;
    public float DmgPercentBonusBase;
    public float DmgPercentBonusGain;
    public int BaseNumOfActivations;
    public float ActivationIncreasePerLvl;

    /// <summary>
    /// Reseeded on every activation, so each activation replays the same roll sequence for a given
    /// unit and setup seed.
    /// </summary>
    private UnityRandom _random;

    private float _chanceToActivate;
    /// <summary>
    /// Stored so Deactivate undoes changes on this unit even if the active unit has changed by turn
    /// end.
    /// </summary>
    private WanJiaQiu _skillActiveOnUnit;
    private int _maxNumOfActivations;
    private int _curNumOfActivations;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Chance is capped at 100% for display only; Activate stores the uncapped value.
        var chance = Mathf.Min(BasePercentChance + PercentChanceGrowth * (skillLvl - 1), 1f);
        // Activation count is floored, e.g. 2 + 0.5 * (4 - 1) = 3.5 becomes 3.
        var numActivations = Mathf.FloorToInt(BaseNumOfActivations + ActivationIncreasePerLvl * (skillLvl - 1));

        string additionalDmgBonus = string.Empty;
        if (DmgPercentBonusBase > 0f)
            additionalDmgBonus = " +" + (DmgPercentBonusBase + DmgPercentBonusGain * (skillLvl - 1)).ToString("#0.#%") + " additional damage to support skill.";
        
        return "Active unit gains a " + chance.ToString("#0.#%") + " chance to activate it's support skill when attacking enemies (Max. " + numActivations + " times)." + additionalDmgBonus;
    }

    public override void Activate()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        if (_unitEntity != SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
        {
            _auraEffect.TransferToUnitTween(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(WaitForAuraCompleteFixedEnum());
        }
        else SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;

        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        _chanceToActivate = BasePercentChance + PercentChanceGrowth * (_skillLvl - 1);
        _maxNumOfActivations = Mathf.FloorToInt(BaseNumOfActivations + ActivationIncreasePerLvl * (_skillLvl - 1));

        _curNumOfActivations = 0;
        _skillActiveOnUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
        _skillActiveOnUnit.BeforeStrikeHit += HandleCollisionWithEnemy;
        // Deactivate subtracts the same expression, so _skillLvl must not change while the skill
        // is active.
        _skillActiveOnUnit.StatusControl.Parameters.FSMultiplier += DmgPercentBonusBase + DmgPercentBonusGain * (_skillLvl - 1);

        // Ties the skill's end to the end of the player turn; Deactivate removes this subscription
        // itself.
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd += Deactivate;
    }

    private IEnumerator WaitForAuraCompleteFixedEnum()
    {
        var timer = 0f;
        while (timer <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
        {
            yield return null;
            timer += Time.fixedDeltaTime;
        }

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }

    public override void Deactivate()
    {
        // Counter is reset here and again on the next Activate.
        _curNumOfActivations = 0;
        _skillActiveOnUnit.BeforeStrikeHit -= HandleCollisionWithEnemy;
        _skillActiveOnUnit.StatusControl.Parameters.FSMultiplier -= DmgPercentBonusBase + DmgPercentBonusGain * (_skillLvl - 1);
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd -= Deactivate;


        base.Deactivate();
    }

    private void HandleCollisionWithEnemy(DamageObject dmgObj)
    {
        // Both a successful roll and a remaining activation are needed, e.g. with a cap of 3 at
        // most three extra friend skills fire per turn.
        if (_random.Range(0f, 1f) < _chanceToActivate && _curNumOfActivations < _maxNumOfActivations)
        {
            SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.IsFriendshipSkillActivated = false;  // so skill can activation can happen more than once
            SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.ActivateFriendSkill(null);

            _curNumOfActivations++;
        }
    }
}
