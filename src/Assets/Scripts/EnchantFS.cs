/*
 * Grants a timed stat boost to allies, either to all of them when MassCast is set or to a single
 * chosen target. Activate sets _isActive and queues ActivateEnumerator on the fixed-update
 * controller. The coroutine first picks the single target: the caster when CastOnSelf is set, a
 * filtered random creep for creep casters, or a random ally for any other caster. It then plays
 * the aura sequence: aura on the caster, a half-second wait, a tween to the target or targets, a
 * wait of 1.5 times the transfer duration, the status applied through ModifierTypeHelper, another
 * half-second wait and deactivation. Random picks come from a stream seeded by the unit index plus
 * the match seed.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class EnchantFS : FriendshipSkillBase
{
	/// Modifier type to enchant allies with.
	[BitMask(typeof(ModifierTypeEnum))]
	public ModifierTypeEnum EnchantType;

	/// <summary>
	/// Boost at level 1; a value of 0.2 with a gain of 0.05 at level 4 gives 0.35.
	/// </summary>
	public float PercentageBoost;
    public float PercentGainPerLvl;
	public int TurnDuration;
	public bool MassCast;
    /// <summary>
    /// CastOnSelf forces the caster as the single target; CanCastOnSelf only lets the caster into
    /// the random pool of a non-creep caster.
    /// </summary>
    public bool CastOnSelf;
    public bool CanCastOnSelf;
	public UnitEntitySSAuraAnimationEffect EnchantEffect;

	private UnityRandom _random;
    private bool _isActive;
    

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Strengthen " 
				+ (MassCast ? "all allies " : "an ally's ") 
				+  ModifierTypeHelper.ToString(EnchantType) 
				+ " by " + ((PercentageBoost + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")) 
				+ " for " + TurnDuration + (TurnDuration > 1 ? " turns." : " turn.");
    }

    public override bool IsActive
    {
        get { return _isActive; }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    public override void Activate()
    {
        _isActive = true;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    private IEnumerator ActivateEnumerator()
    {
        // The caster's own team, so the caster itself is in this array.
        var targets = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        UnitEntity enchantTarget = null;
        if(!MassCast)
        {
            if(CastOnSelf)
            {
                enchantTarget = _unitEntity;
            }
            else
            {
                // A creep caster chooses among creeps, and a boss takes priority over every other
                // candidate.
                var creep = _unitEntity as CreepUnit;
                if(creep)
                {
                    List<UnitEntity> nonNullTargets = new List<UnitEntity>();

                    // The first boss found clears any non-bosses collected so far, and after that
                    // only bosses are added, so [creepA, boss1, creepB, boss2] leaves [boss1,
                    // boss2].
                    bool containsBoss = false;
                    for(int i = 0; i < targets.Length; i++)
                    {
                        if(targets[i] == null) continue;
                        // Assumes every non-null unit on this team is a CreepUnit, because IsBoss
                        // is read through this cast.
                        var targetCreep = targets[i] as CreepUnit;
                        if (targetCreep.IsBoss)
                        {
                            if (!containsBoss)
                            {
                                nonNullTargets.Clear();
                            }

                            containsBoss = true;
                            nonNullTargets.Add(targetCreep);
                        }
                        else if (!containsBoss)
                        {
                            // For speed boosts, a creep qualifies only when at least one of its
                            // attack cooldowns is above 1; creeps whose cooldowns are all 1 or
                            // lower are skipped.
                            if (ModifierTypeHelper.Contains(EnchantType, ModifierTypeEnum.SPD))
                            {
                                for(int j = 0; j < targetCreep.AttackSkillsCooldown.Length; j++)
                                {
                                    if(targetCreep.AttackSkillsCooldown[j] > 1)
                                    {
                                        nonNullTargets.Add(targetCreep);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // For other boosts, a creep whose only friendship skill is an
                                // EnchantFS or a CrippleFS is left out; every other creep, the
                                // caster included, qualifies.
                                if (targetCreep.FSSkills.Length == 1 && (targetCreep.FSSkills[0] as EnchantFS != null || targetCreep.FSSkills[0] as CrippleFS != null))
                                {
                                    continue;
                                }
                                else
                                {
                                    nonNullTargets.Add(targetCreep);
                                }
                            }
                        }
                    }

                    // With no candidates enchantTarget stays null, the single-target branch below
                    // does nothing, and only the flag is cleared.
                    if(nonNullTargets.Count > 0)
                    {
                        enchantTarget = nonNullTargets[_random.Range(0, nonNullTargets.Count)];
                    }
                }
                else
                {
                    // A non-creep caster picks from every non-null ally, including itself only
                    // when CanCastOnSelf is set; 5 is just the list's starting capacity.
                    List<UnitEntity> userUnits = new List<UnitEntity>(5);
                    for(int i = 0; i < targets.Length; i++)
                    {
                        if(targets[i] != null)
                        {
                            if(targets[i] == _unitEntity)
                            {
                                if(CanCastOnSelf)
                                {
                                    userUnits.Add(targets[i]);
                                }
                            }
                            else
                            {
                                userUnits.Add(targets[i]);
                            }
                        }
                    }

                    if(userUnits.Count > 0)
                    {
                        enchantTarget = userUnits[_random.Range(0, userUnits.Count)];
                    }
                }
            }
        }

        // Mass cast ignores the selection above and boosts every non-null ally, the caster
        // included.
        if (MassCast)
        {
            var effect = ObjectPoolManager.InstantiateGO(EnchantEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
            effect.CasterUnit = _unitEntity;
            effect.Activate();
            
            float t = 0;

            while (t <= 0.5f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }

            effect.TransferToAllAllyTween();

            t = 0;

            while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }

            for (int i = 0; i < targets.Length; i++)
            {
                if(targets[i] == null) continue;

                ModifierTypeHelper.SetStatusOnTarget(targets[i], EnchantType, _unitEntity, name, PercentageBoost + PercentGainPerLvl * (_skillLvl - 1), TurnDuration);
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

            // No target means no aura, no sound and no status.
            if (enchantTarget)
            {
                var effect = ObjectPoolManager.InstantiateGO(EnchantEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
                effect.CasterUnit = _unitEntity;
                effect.Activate();
                
                float t = 0;

                while (t <= 0.5f)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }

                // When the target is the caster, the transfer tween, the sound and the transfer
                // wait are all skipped, so the status lands right after the first half-second
                // wait.
                if (enchantTarget != _unitEntity && enchantTarget != null)
                {
                    effect.TransferToUnitTween(enchantTarget);
                    if(ActivateSkillSfx != null)
                    {
                        tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
                    }
                    t = 0;
                    
                    while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
                    {
                        yield return null;
                        t += Time.fixedDeltaTime;
                    }
                }

                ModifierTypeHelper.SetStatusOnTarget(enchantTarget, EnchantType, _unitEntity, name, PercentageBoost + PercentGainPerLvl * (_skillLvl - 1), TurnDuration);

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

        // Cleared on every path, including the no-target case.
        _isActive = false;
    }
}
