/*
 * For the rest of the player turn, makes the active unit's strikes deal more damage and remove one
 * random positive status from each enemy struck. Activate blocks input and sends the caster's aura
 * to the active unit. After the tween it plays a boost effect, hooks the unit's BeforeStrikeHit
 * event and the game's player-turn-end event, and restores input. Deactivate unhooks both, so the
 * boost lasts until the turn ends.
 */
using UnityEngine;

public class NullifyingStrikeSS : SpecialSkillBase
{
    public PowerBoostEffect PowerBoostPrefab;
    public float BasePercentBoost;
    public float PercentGainPerLvl;

    /// <summary>
    /// Remembers the unit the handler was attached to, so Deactivate unhooks that same unit even if
    /// the active unit has changed since.
    /// </summary>
    private WanJiaQiu _skillActiveOnUnit;
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Active unit's strikes deal " + (BasePercentBoost + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " more damage and removes a random positive status from each enemy when striking them for 1 turn.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        // Logs an error for a caster that is not a WanJiaQiu, but the skill stays initialised.
        WanJiaQiu originUnit = unitEntity as WanJiaQiu;
        if (originUnit == null)
        {
            Debug.LogError("NullifyingStrikeSS is User unit only skill");
            return;
        }
    }

    public override void Activate()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        _auraEffect.TransferToUnitTween(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, () =>
        {
            GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
            PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
            effectGO.transform.parent = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform;
            effect.Play(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

            _skillActiveOnUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
            _skillActiveOnUnit.BeforeStrikeHit += HandleCollisionWithEnemyUnit;
            SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd += Deactivate;
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        }));
    }

    public override void Deactivate()
    {
        _skillActiveOnUnit.BeforeStrikeHit -= HandleCollisionWithEnemyUnit;
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd -= Deactivate;
        base.Deactivate();
    }

    private void HandleCollisionWithEnemyUnit(DamageObject dmgObj)
    {
        if (dmgObj.Target == null)
        {
            return;
        }
        // Starts at a random index and wraps around, so the first eligible status found is a
        // random one. Example: with 4 statuses and ran 2, the order checked is 2, 3, 0, 1. With no
        // statuses the loop body never runs.
        int ran = _random.Range(0, dmgObj.Target.StatusControl.Statuses.Count);
        for (int i = 0; i < dmgObj.Target.StatusControl.Statuses.Count; i++)
        {
            int index = (i + ran) % dmgObj.Target.StatusControl.Statuses.Count;
            // Only positive statuses whose Duration is not -1 qualify, and the break means at most
            // one is removed per hit.
            if (dmgObj.Target.StatusControl.Statuses[index].BuffType == StatusData.BuffTypeEnum.Positive && dmgObj.Target.StatusControl.Statuses[index].Duration != -1)
            {
                Vector3 toastWorldPos = dmgObj.Target.transform.position;
                toastWorldPos.x += UnityEngine.Random.Range(-60f, 60f);
                toastWorldPos.y += UnityEngine.Random.Range(-60f, 60f);
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(toastWorldPos, "-" + dmgObj.Target.StatusControl.Statuses[index].ShortForm, SolvaraColor.Green, SolvaraColor.Green, 0.8f);
                dmgObj.Target.StatusControl.Remove(dmgObj.Target.StatusControl.Statuses[index]);
                break;
            }
        }
        // The extra damage is floored: an OriginalDmg of 250 at 0.3 adds 75. It is added even when
        // no status was removed.
        dmgObj.AdditionalDmg += Mathf.FloorToInt(dmgObj.OriginalDmg * (BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1)));
    }
}
