/*
 * When the owner dies, spawns a pooled explosion at its position that deals a level-scaled share
 * of its ATK once to enemies in range. The skill reports IsActive from that moment until the
 * explosion's GameObject is inactive, which a coroutine on the game's fixed-update controller
 * watches. For creeps the radius grows with body size, and the final radius chooses between the
 * small and large prefabs.
 */
using UnityEngine;
using System.Collections;

public class BrittlePS : PassiveSkillBase
{
    public ExplosionEntity ExplosionEntityPrefab;
    public ExplosionEntity ExplosionEntityLargePrefab;
    public float Radius = 150;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;

    private bool _isActive;
    /// <summary>
    /// True from the owner's death until the explosion object deactivates, so code reading IsActive
    /// can wait for the explosion to finish.
    /// </summary>
    public override bool IsActive
    {
        get { return _isActive; }
    }

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("When unit is knocked out, it shatters and deals {0} of its ATK in damage to all enemies around it.", (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        unitEntity.OnDeath += HandleOnDeath;
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        _isActive = true;
        float explosionRadius = Radius;
        CreepUnit creep = _unitEntity as CreepUnit;
        if (creep != null)
        {
            // Adds the creep's half-diagonal: a Radius of 30 and a HalfHeight of 40 add sqrt(900 +
            // 1600) = 50, so 150 becomes 200.
            explosionRadius += Mathf.Sqrt(creep.Radius * creep.Radius + creep.HalfHeight * creep.HalfHeight);
        }

        GameObject o = null;
        // A radius above 180 uses the large prefab, so the 200 from the example is large, while a
        // non-creep owner keeps the default 150 and uses the small one.
        if (explosionRadius > 180)
        {
            o = ObjectPoolManager.InstantiateGO(ExplosionEntityLargePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        }
        else
        {
            o = ObjectPoolManager.InstantiateGO(ExplosionEntityPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        }

        ExplosionEntity exEntity = o.GetComponent<ExplosionEntity>();
        // Damage is computed once here from the owner's ATK at the moment of death.
        exEntity.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK,
            PercentageOfUnitAttack + PercentGainPerLvl*(_skillLvl - 1), _unitEntity);
        exEntity.NumberOfHits = 1;
        exEntity.DelayBetwHits = 0.0f;
        exEntity.ActivateOthersFS = false;
        exEntity.Init(_unitEntity, explosionRadius);

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(WaitForExplosionCompleteFixCoroutine(exEntity));

    }

    private IEnumerator WaitForExplosionCompleteFixCoroutine(ExplosionEntity entity)
    {
        // Checks once per fixed step; the flag is only cleared after the pooled object has been
        // deactivated.
        while(entity.gameObject.activeSelf)
            yield return null;

        _isActive = false;
    }
}
