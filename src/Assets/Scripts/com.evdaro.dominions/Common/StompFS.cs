/*
 * Spawns a burst of stomp areas centred on the caster, one per shot, each hitting several times
 * for damage based on a configurable stat. Activate sets a time window covering all shots and hits
 * plus half a second, and starts ActivateEnumerator to space the shots. IsActive depends only on
 * that window, not on whether the stomps are still active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StompFS : FriendshipSkillBase
{
    public ModifierTypeEnum DamageModifier;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public bool ActivateOtherFS;

    public StompEntity ExplosionPrefab;

    public float Radius = 40;
    public int NumberOfHitsPerShot = 3;
    public int NumberOfShots = 8;
    public float DelayBetweenHits = 0.05f;
    public float DelayBetweenShots = 0.05f;

    private float _activeTillTime;
    
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The description total multiplies shots by hits by the level-adjusted percent: 8 × 3 ×
        // 0.1 shows "240%".
        return "Stomps on all enemies within a small radius, dealing " + 
            (NumberOfShots*NumberOfHitsPerShot*(PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + 
            " of this unit's " + ModifierTypeHelper.ToString(DamageModifier) + " in damage to each enemy." 
            + (ActivateOtherFS? " Teammates in the radius have their support skills triggered." : string.Empty);
    }

    public override bool IsActive
    {
        get
        {
            if (Time.time < _activeTillTime)
            {
                return true;
            }

            return false;
        }
    }

    public override void Activate()
    {
        base.Activate();
        // With the defaults: 8 × 0.05 + 3 × 0.05 + 0.5 = 1.05 seconds.
        _activeTillTime = Time.time + (NumberOfShots * DelayBetweenShots) + (NumberOfHitsPerShot * DelayBetweenHits) + 0.5f;
        
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(ExplosionPrefab.gameObject, 10, false);
    }

    private IEnumerator ActivateEnumerator()
    {
        for (int i = 0; i < NumberOfShots; i++)
        {
            if (i > 0)
            {
                var duration = 0f;
                while (duration <= DelayBetweenShots)
                {
                    yield return null;
                    duration += Time.fixedDeltaTime;
                }
            }

            // A destroyed caster compares equal to null under Unity's operator, which stops the
            // remaining shots.
            if (_unitEntity == null)
            {
                break;
            }

            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            // Each stomp is centred on the caster's position at the moment of that shot.
            var go = ObjectPoolManager.InstantiateGO(ExplosionPrefab.gameObject, _unitEntity.transform.position);
            var explosion = go.GetComponent<StompEntity>();
            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile((FriendshipSkillEntity)explosion);
            }
            explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + 
                PercentGainPerLvl * (_skillLvl - 1), _unitEntity);
            explosion.NumberOfHits = NumberOfHitsPerShot;
            explosion.DelayBetwHits = DelayBetweenHits;
            explosion.ActivateOthersFS = ActivateOtherFS;
            // The area adds the caster's radius: 40 with a caster radius of 30 gives 70.
            explosion.Init(_unitEntity, Radius + _unitEntity.Radius);
        }
    }
}
