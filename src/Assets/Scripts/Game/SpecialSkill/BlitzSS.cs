/*
 * Sends one wave across the battlefield that deals a level-scaled share of ATK to enemies it
 * reaches. Activate disables input and starts the pooled wave. The wave reports each unit it hits
 * to HandleWaveHitsUnit, which shakes the target and plays a hit animation. A null report marks
 * the end: the handler then unsubscribes, deactivates the skill and re-enables input.
 */
using UnityEngine;

public class BlitzSS : SpecialSkillBase
{
    public float BasePercent;
    public float PercentGainPerLvl;
    public WaveProjectileEntity BlitzEffect;

    private GameObject _waveGO;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Unleashes an all-out attack on the battlefield, dealing " + (BasePercent + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's ATK in damage to all enemies.";
    }
	
    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(BlitzEffect.gameObject, 1, false);
    }

    public override void Activate()
    {
        base.Activate();

        CoreGameInputController.Instance.EnableUserInput = false;

        _waveGO = ObjectPoolManager.InstantiateGO(BlitzEffect.gameObject, _unitEntity.transform.position, Quaternion.identity);
        WaveProjectileEntity waveSprite = _waveGO.GetComponent<WaveProjectileEntity>();
        waveSprite.WaveHitsUnit += HandleWaveHitsUnit;

        // The particle system is detached and reset to unit scale, so the wave's transform does
        // not affect it during the first 0.5 s. The callback queued below reattaches it.
        waveSprite.ParticleSys.transform.parent = null;
        waveSprite.ParticleSys.transform.localScale = Vector3.one;

        waveSprite.Init(_unitEntity, 28f, 1.2f, false, UIToastController.Instance.GetElementColor(_unitEntity.AssignedUnitData.Elem), BasePercent + (PercentGainPerLvl * (_skillLvl - 1)));

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(0.5f, () => { waveSprite.ParticleSys.transform.parent = waveSprite.transform; })); //link the particle system back to the wave to avoid lag
    }

    private void HandleWaveHitsUnit(UnitEntity unitAffected)
    {
        if (unitAffected == null) //no more units to damage
        {
            // Unsubscribing here stops the pooled wave from calling this handler again on later
            // activations.
            _waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;

            Deactivate();
            CoreGameInputController.Instance.EnableUserInput = true;
            return;
        }

        // The wave also reports allies; they are skipped.
        if (unitAffected.TeamIndex == _unitEntity.TeamIndex)
            return;

        ShakeTarget(unitAffected);

        // The hit prefab is read from the user cast to WanJiaQiu, so this skill's owner must be
        // that type.
        GameObject go = ObjectPoolManager.InstantiateGO((_unitEntity as WanJiaQiu).HitPrefab, new Vector3(unitAffected.transform.position.x, unitAffected.transform.position.y, unitAffected.transform.position.z), Quaternion.identity);
        PooledAnimationEffect effect = go.GetComponent<PooledAnimationEffect>();
        effect.Activate();
    }

    private void ShakeTarget(UnitEntity target)
    {
        // A 0.25 s positional shake of the sprite parent, up to 30 units on x and y.
        Go.to(target.SpriteParentTransform, 0.25f, new TweenConfig()
            .shake(new Vector3(30, 30, 0), ShakeType.Position));
    }
}
