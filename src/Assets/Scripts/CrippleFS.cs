/*
 * Lowers one or more stats of enemy units for a number of turns, hitting either every enemy or
 * only the one nearest the caster. Activate only queues ActivateEnumerator on the fixed-update
 * controller. The coroutine plays an aura on the caster, waits about half a second, tweens the
 * aura onto the target or targets, and waits 1.5 times the transfer tween duration. It then
 * applies the debuff through SetStatusOnTarget, waits another half second and deactivates the
 * aura. IsActive mirrors _isActive, which is set at the coroutine's first step and cleared at its
 * end, so it stays true through every wait.
 */
using System.Collections;
using UnityEngine;
using System;

public class CrippleFS : FriendshipSkillBase
{
	/// <summary>
	/// Bitmask of the stats to lower; the same value feeds the description text and
	/// ModifierTypeHelper.SetStatusOnTarget.
	/// </summary>
	[BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
	/// <summary>
	/// Fraction removed at skill level 1; each level above 1 adds PercentGainPerLvl, so 0.2 with a
	/// gain of 0.05 at level 3 gives 0.3.
	/// </summary>
	public float PercentageDebuff;
	public float PercentGainPerLvl;
    public bool MassCast;
	public int TurnDuration;
	public UnitEntitySSAuraAnimationEffect EnchantEffect;

	/// Effect to play when the enemy is cripplled.
	public ParticleAnimationEffect PowerNerfEffect;

    private bool _isActive;
    

    /// <summary>
    /// The "#0.#%" format multiplies by 100 and keeps at most one decimal, so 0.3 prints as "30%"
    /// and 0.125 as "12.5%".
    /// </summary>
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Weaken " + (MassCast ? "all enemies " : "an enemy's ") + ModifierTypeHelper.ToString(Modifiers) + " by " + ((PercentageDebuff + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")) + " for " + TurnDuration + (TurnDuration > 1 ? " turns." : " turn.");
    }

    public override bool IsActive
    {
        get { return _isActive; }
    }

    public override void Activate()
    {
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    private IEnumerator ActivateEnumerator()
    {
        _isActive = true;

        // The opposing team's array can hold null slots, and both branches skip them.
        UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));

        if (MassCast)
        {
            var effect = ObjectPoolManager.InstantiateGO(EnchantEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
            effect.CasterUnit = _unitEntity;
            effect.Activate();
            
            float t = 0;

            // Counts fixed time step by step and exits only once the total passes 0.5 s; with a
            // fixedDeltaTime of 0.02 that takes about 26 steps.
            while (t <= 0.5f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }

            effect.TransferToAllEnemiesTween();

            t = 0;

            while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }

            // The status is applied only after the transfer wait, so it lands once the aura has
            // visibly reached the enemies.
            for (int i = 0; i < enemyUnits.Length; i++)
            {
                if(enemyUnits[i] == null) continue;

				if (PowerNerfEffect != null) 
                {
			        ParticleAnimationEffect psEffect = ObjectPoolManager.InstantiateGO (PowerNerfEffect.gameObject).GetComponent<ParticleAnimationEffect> ();
			        // The nerf effect is parented to the enemy so it follows that unit, and is
			        // placed one unit toward negative z from its origin.
			        psEffect.transform.parent = enemyUnits [i].transform;
			        psEffect.transform.localPosition = new Vector3 (0, 0, -1);
			        psEffect.Activate ();
		        }

                SetStatusOnTarget(enemyUnits[i]);
            }

            t = 0;

            while (t <= 0.5f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }

            if (effect != null)
                effect.Deactivate();
        }
        else
        {
            UnitEntity enemyTarget = null;
            // Starts at infinity so the first non-null enemy always becomes the initial candidate.
            float enemyTargetDistSqr = Mathf.Infinity;
            for (int i = 0; i < enemyUnits.Length; i++)
            {
                if (enemyUnits[i] != null)
                {
                    // Ranks enemies by squared centre distance minus squared radius; an enemy 5
                    // away with radius 2 scores 25 - 4 = 21.
                    float distSqr = (_unitEntity.transform.position - enemyUnits[i].transform.position).sqrMagnitude - enemyUnits[i].Radius * enemyUnits[i].Radius;
                    if (distSqr < enemyTargetDistSqr)
                    {
                        enemyTarget = enemyUnits[i];
                        enemyTargetDistSqr = distSqr;
                    }
                }
            }
            
            // If every slot was null, no aura or status is produced and the coroutine goes
            // straight to clearing _isActive.
            if (enemyTarget)
            {
                var effect = ObjectPoolManager.InstantiateGO(EnchantEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
                effect.CasterUnit = _unitEntity;
                effect.Activate();
                
                // Only the single-target branch plays ActivateSkillSfx; the mass-cast branch does
                // not.
                if(ActivateSkillSfx != null)
                {
                    tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
                }

                float t = 0;

                while (t <= 0.5f)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }

                // The transfer tween and its wait run only when the chosen target is a unit other
                // than the caster.
                if (enemyTarget != _unitEntity && enemyTarget != null)
                {
                    effect.TransferToUnitTween(enemyTarget);
                    t = 0;

                    while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
                    {
                        yield return null;
                        t += Time.fixedDeltaTime;
                    }
                }

                SetStatusOnTarget(enemyTarget);

                t = 0;

                while (t <= 0.5f)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }

                if (effect != null)
                    effect.Deactivate();
            }
        }

        _isActive = false;
    }

    private void SetStatusOnTarget(UnitEntity enemyTarget)
    {
        // The amount is negated before it is passed on, so a 0.3 debuff is sent as -0.3 for
        // TurnDuration turns.
        ModifierTypeHelper.SetStatusOnTarget(enemyTarget, Modifiers, _unitEntity, name, -PercentageDebuff - PercentGainPerLvl * (_skillLvl - 1), TurnDuration);
    }
}
