/// <summary>
/// Gives each support-skill projectile spawned by this unit a level-scaled chance to poison the
/// target it damages, tagged with this unit's element, or to refresh that poison. Init hooks
/// projectile initialisation on the player unit's support skill or on every creep support skill.
/// Each projectile is tracked and given damage and clean-up handlers, and IsActive holds while any
/// tracked projectile is active.
/// </summary>
public class PoisonSmogPS : PassiveSkillBase
{
    public float PercentChance = 10;
    public float PercentGainPerLvl = 1;
    public int NumTurns = 3;
    
    private UnityRandom _random;
    private Job _removeDelegates;
    private System.Collections.Generic.List<FriendshipSkillEntity> _curEntities = new System.Collections.Generic.List<FriendshipSkillEntity>();
    
    
    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {

        return "Support skill hits have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to inflict the 'Poison' status for " + NumTurns + (NumTurns > 1 ? " turns." : " turn."); 
    }

    public override bool IsActive
    {
        get 
        {
            // Returns true on the first active projectile; if none are active the list is cleared
            // before returning false.
            for (int i = 0; i < _curEntities.Count; i++)
            {
                if (_curEntities[i].gameObject.activeSelf)
                    return true;
            }
            _curEntities.Clear();
            return false;
        }
    }
    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        WanJiaQiu userUnit = unitEntity as WanJiaQiu;
        if (userUnit != null)
        {
            userUnit.FSSkill.OnInitialiseFSProjectile += (FriendshipSkillEntity obj) =>
            {
                _curEntities.Add(obj);
                // Clean-up detaches both handlers, so later initialisations of the same entity add
                // them only once.
                obj.AfterFSDamageTarget += ChanceToPoison;
                obj.OnCleanUp += EntityCleanUp;
            };
        }
        else
        {
            CreepUnit creepUnit = unitEntity as CreepUnit;
            for (int i = 0; i < creepUnit.FSSkills.Length; i++)
            {
                creepUnit.FSSkills[i].OnInitialiseFSProjectile += (FriendshipSkillEntity obj) =>
                {
                    _curEntities.Add(obj);
                    obj.AfterFSDamageTarget += ChanceToPoison;
                    obj.OnCleanUp += EntityCleanUp;
                };
            }
        }
    }
    
    void ChanceToPoison(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {
        if (dmgObj.Target == null) return;
        // Inclusive comparison: a draw equal to the chance still poisons.
        if (PercentChance + PercentGainPerLvl * (_skillLvl - 1) >= _random.Range(0f, 1f))
        {
            // The lookup is keyed on this skill's name and this unit, so poisons from other
            // sources stay separate and only this skill's own poison is refreshed.
            PoisonStatus s = dmgObj.Target.StatusControl.Find<PoisonStatus>(name, _unitEntity);
            if (s == null)
            {
                s = new PoisonStatus();
                s.Name = name;
                s.Duration = NumTurns;
                // The element recorded on the status comes from the unit that owns the skill.
                s.OriginatorElem = _unitEntity.AssignedUnitData.Elem;
                dmgObj.Target.StatusControl.Add(s, _unitEntity);
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "SMOG", SolvaraColor.ElementColor1[ (int) _unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int) _unitEntity.AssignedUnitData.Elem], 0.7f);
            }
            else
            {
                // A refresh updates the element and resets the remaining turns to NumTurns without
                // a toast; with the default of 3, a poison with 1 turn left goes back to 3.
                s.OriginatorElem = _unitEntity.AssignedUnitData.Elem;
                s.Duration = NumTurns;
                s.Remaining = s.Duration;
            }
        }
    }

    void EntityCleanUp(FriendshipSkillEntity fsEntity)
    {
        fsEntity.AfterFSDamageTarget -= ChanceToPoison;
        fsEntity.OnCleanUp -= EntityCleanUp;
    }
}
