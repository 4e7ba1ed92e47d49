/*
 * Buffs allies caught in a Spore Burst with the modifier types chosen in BuffTypes, by a
 * level-scaled percentage for Duration turns, at most once per ally per turn. Init wires
 * projectile-initialisation handlers only onto Spore Burst support skills, and each projectile
 * then reports the units it finds through FindUnitsInFS. A turn-change handler resets the per-turn
 * set and the toast flag. Both the turn and removal subscriptions are dropped when the unit leaves
 * the game.
 */
using UnityEngine;
using System.Collections.Generic;

public class PollenPS : PassiveSkillBase
{
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum BuffTypes;
    public float PercentGain = 10;
    public float PercentGainPerLvl = 1;
    public int   Duration = 2;
    [BitMask(typeof(PollenAffectedSkill))]
    public PollenAffectedSkill AffectedFS;
    
    private bool _hasActivatedToast = false;
    /// <summary>
    /// Unit indices already buffed this turn; cleared on every turn change.
    /// </summary>
    private HashSet<int> _unitsHandledInTurnAlready = new HashSet<int>();

    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {
        return "Allies in the radius of Spore Burst will increase their " + ModifierTypeHelper.ToString (BuffTypes) + " by " + (PercentGain + PercentGainPerLvl * (skillLvl - 1)).ToString ("#0.#%") + " for " + Duration + " turns."; 
    }

    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
        _hasActivatedToast = false;
        WanJiaQiu userUnit = unitEntity as WanJiaQiu;

        if (userUnit != null)
        {
            // A player unit needs both the SporeBurst flag and a SporeBurstFS support skill;
            // otherwise an error is logged and Init returns before the turn and removal handlers
            // are added.
            if ((AffectedFS & PollenAffectedSkill.SporeBurst) > 0 && userUnit.FSSkill as SporeBurstFS != null)
            {
                userUnit.FSSkill.OnInitialiseFSProjectile += HandleOnInitialiseProjectile; 
            }
            else
            {
                Debug.LogError ("Assigning PS on non related FS");
                return;
            }
        }
        else
        {
            CreepUnit creepUnit = unitEntity as CreepUnit;
            // Creeps hook only those of their support skills that are SporeBurstFS, and none if
            // the flag is unset, but they still get the turn and removal handlers.
            for (int i = 0; i < creepUnit.FSSkills.Length; i++)
            {
                if ((AffectedFS & PollenAffectedSkill.SporeBurst) > 0) 
                {
                    if (creepUnit.FSSkills[i] as SporeBurstFS != null)
                    {
                        creepUnit.FSSkills[i].OnInitialiseFSProjectile += HandleOnInitialiseProjectile;
                    }
                }
            }
        }

        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleOnTurnChanged;
        unitEntity.OnRemoveFromGame += HandleOnDeath;
    }

    private void HandleOnTurnChanged ()
    {
        _hasActivatedToast = false;
        _unitsHandledInTurnAlready.Clear ();
    }
    
    private void HandleOnDeath (UnitEntity unit)
    {
        // Dropping both subscriptions stops CoreGameManager and the unit from calling into this
        // skill after the unit is gone.
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChanged;
        _unitEntity.OnRemoveFromGame -= HandleOnDeath;
    }
    
    private void HandleOnInitialiseProjectile (FriendshipSkillEntity obj)
    {
        obj.FindUnitsInFS += HandleFindTargetsInFSEntity;
        obj.OnCleanUp += HandleFSEntityCleanUp;
    }

    private void HandleFSEntityCleanUp (FriendshipSkillEntity obj)
    {
        // Detaching the target handler means a finished projectile no longer reports units to this
        // skill.
        obj.FindUnitsInFS -= HandleFindTargetsInFSEntity;
        obj.OnCleanUp -= HandleFSEntityCleanUp;
    }

    private void HandleFindTargetsInFSEntity(FriendshipSkillEntity fsEntity, UnitEntity unitEntity)
    {
        // Only units on the caster's team qualify, and the set check means an ally found by two
        // projectiles in one turn, say unit 3 twice, is buffed once.
        if(unitEntity.TeamIndex == _unitEntity.TeamIndex && _unitsHandledInTurnAlready.Contains (unitEntity.UnitIdx) == false)
        {
            _unitsHandledInTurnAlready.Add (unitEntity.UnitIdx);
            // The percentage grows linearly: a 0.1 base plus 0.01 per level gives 0.12 at level 3.
            ModifierTypeHelper.SetStatusOnTarget(unitEntity, BuffTypes, _unitEntity, name, PercentGain + PercentGainPerLvl * (_skillLvl - 1), Duration); 
            //Toast once per turn
            if (_hasActivatedToast == false)
            {
                // The toast sits at the caster, not at the buffed ally.
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "POLLEN", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
                _hasActivatedToast = true;
            }
        }
    }
}
