/*
 * Steals a share of attack from enemy units of the caster's own element with a travelling wave,
 * and hands the total to whichever player unit is active when the wave finishes. Activate locks
 * input, spawns the wave and subscribes HandleWaveHitsUnit, which drains each qualifying unit it
 * reaches and adds the drained amount to _statStolen. A null hit ends the sweep: with nothing
 * stolen the skill unlocks input and deactivates at once; otherwise WaitForAuraTweenComplete
 * applies the buff, unlocks input and deactivates. Deactivate must run after Activate, because it
 * reads _waveGO.
 */
using UnityEngine;

public class DrawElementSS : SpecialSkillBase
{
    public WaveProjectileEntity WaveProjectilePrefab;
    public PowerBoostEffect PowerBoostPrefab;
    public PowerSapEffect PowerNerfEffect;

    /// <summary>
    /// Holds the stat modifiers, as bit flags, that SetStatusOnTarget applies both as the drain on
    /// each enemy and as the boost on the active unit.
    /// </summary>
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;

    public float BasePercent;
    public float PercentGainPerLvl = 10;
    public int Duration = 1;

    private GameObject _waveGO;
    /// <summary>
    /// Running total of attack drained during one activation; Activate resets it to 0 so totals
    /// from earlier casts never carry over.
    /// </summary>
    private int _statStolen = 0;

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // Pools five sap effects ahead of time, one of which is taken from the pool for each enemy
        // the wave drains.
        ObjectPoolManager.CreatePool(PowerNerfEffect.gameObject, 5);
    }

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Values are fractions that the "#0.#%" format scales by 100; for example BasePercent 0.2,
        // PercentGainPerLvl 0.05 and level 3 give 0.3, shown as "30%".
        return "Steals " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of ATK from each foe of this sphere's element and applies it to the active unit for " + Duration + (Duration > 1 ? " turns." : " turn.");
    }

    public override void Activate()
    {
        base.Activate();

        _statStolen = 0;
        // Input stays locked until the wave ends and either the no-steal branch or
        // WaitForAuraTweenComplete turns it back on.
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        _waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);

        var wave = _waveGO.GetComponent<WaveProjectileEntity>();
        // The handler is subscribed before Init, so the wave cannot report a hit before the skill
        // is listening.
        wave.WaveHitsUnit += HandleWaveHitsUnit;
        wave.Init(_unitEntity, 28f, 1.0f);
    }

    public override void Deactivate()
    {
        base.Deactivate();

        _waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
    }
    
    private void HandleWaveHitsUnit(UnitEntity unitAffected)
    {
        if (unitAffected == null)
        {
            // Unsubscribes as soon as the sweep ends; Deactivate removes the same handler again,
            // which has no effect on a C# event once it is gone.
            _waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
            if (_statStolen > 0)
            {
                // no shortcut assuming curActiveUnit is _unitEntity by the time this method is called 
                // since curActiveUnit could still be performing a long action.
                if (CoreGameManager.Instance.CurActivePlayerUnit != _unitEntity)
                {
                    _auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
                }

                SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(WaitForAuraTweenComplete());
            }
            else
            {
                SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
                Deactivate();
            }
            return;
        }

        // Only enemies of exactly the caster's element are drained; teammates and other elements
        // are ignored without shaking or visual effect.
        if (unitAffected.TeamIndex == _unitEntity.TeamIndex || unitAffected.AssignedUnitData.Elem != _unitEntity.AssignedUnitData.Elem)
        {
            return;
        }

        ShakeTarget(unitAffected);

        if (PowerNerfEffect != null)
        {
            var nerfEffect = ObjectPoolManager.InstantiateGO(PowerNerfEffect.gameObject).GetComponent<PowerSapEffect>();
            nerfEffect.Color = SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem);
            // Parenting the sap effect to the target with a local z of -1 keeps it on the unit and
            // drawn in front of its sprite.
            nerfEffect.transform.parent = unitAffected.transform;
            nerfEffect.transform.localPosition = new Vector3(0, 0, -1f);
            nerfEffect.Activate();
        }

        // Drain per unit is floored and clamped at 0; for example UGongJi 457 at a 0.3 ratio gives
        // 137.1, floored to 137.
        var statDrained = Mathf.Max(Mathf.FloorToInt(unitAffected.UGongJi * (BasePercent + PercentGainPerLvl * (_skillLvl - 1))), 0);
        _statStolen += statDrained;

        // The enemy receives the same ratio as a negative value, while the active unit later
        // receives the summed drained amount instead of a ratio.
        ModifierTypeHelper.SetStatusOnTarget(unitAffected, Modifiers, _unitEntity, name, -(BasePercent + PercentGainPerLvl * (_skillLvl - 1)), Duration);
    }

    private void ShakeTarget(UnitEntity target)
    {
        // A 0.25 second positional shake of the sprite parent, up to 30 units on x and y.
        Go.to(target.SpriteParentTransform, 0.25f, new TweenConfig().shake(new Vector3(30.0f, 30.0f, 0), ShakeType.Position));
    }

    private System.Collections.IEnumerator WaitForAuraTweenComplete()
    {
        // The wait only happens when the aura has to travel to another unit; when the caster is
        // the active unit the buff is applied at once.
        if (CoreGameManager.Instance.CurActivePlayerUnit != _unitEntity)
        {
            float timePassed = 0;
            // Runs as a fixed-update enumerator, so time is summed from fixed steps and the wait
            // lasts until 1.25 times the aura transfer duration is exceeded.
            while (timePassed <= (UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.25f))
            {
                yield return null;
                timePassed += Time.fixedDeltaTime;
            }
        }

        var effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, CoreGameManager.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
        var effect = effectGO.GetComponent<PowerBoostEffect>();
        effectGO.transform.parent = CoreGameManager.Instance.CurActivePlayerUnit.transform;
        effect.Play(CoreGameManager.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

        // Applies the whole _statStolen total to the current active unit for Duration turns, then
        // unlocks input and ends the skill.
        ModifierTypeHelper.SetStatusOnTarget(CoreGameManager.Instance.CurActivePlayerUnit, Modifiers, _unitEntity, name, _statStolen, Duration);
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        Deactivate();
    }
}
