/*
 * Makes the affected unit's friendship-skill attacks poison their targets. Initialise treats the
 * unit as a CreepUnit and subscribes HandleFSInit on each of its FS skills. Every projectile
 * entity those skills initialise gets HandlePoisonTarget for its hits, and EntityCleanUp detaches
 * both handlers when that entity cleans up. A hit either adds a PoisonStatus named after this
 * status or refreshes one this unit already applied. CleanUp detaches from the skills.
 */
using UnityEngine;

public class VenomousStatus : StatusData
{
    public int PoisonDuration;

    /// <summary>
    /// The 5 is fixed text; it matches PoisonStatus's default DamagePercent, which the created
    /// poison keeps.
    /// </summary>
    public override string Description { get { return "Attacks cause enemies to become poisoned (" + (5) + "% of Max. HP per turn) for " + PoisonDuration + " turns."; } }
    public override string ShortForm { get { return "VENOM"; } }
    public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }

    public override void Initialise(UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
    {
        base.Initialise(affectedUnit, originator, reinitFromSave);

        CreepUnit creepUnit = AffectedUnit as CreepUnit;
        for (int i = 0; i < creepUnit.FSSkills.Length; i++)
        {
            // Remove-then-add keeps one handler per skill if Initialise runs again.
            creepUnit.FSSkills[i].OnInitialiseFSProjectile -= HandleFSInit;
            creepUnit.FSSkills[i].OnInitialiseFSProjectile += HandleFSInit;
        }
    }

    private void HandleFSInit(FriendshipSkillEntity obj)
    {
        obj.AfterFSDamageTarget += HandlePoisonTarget;
        obj.OnCleanUp += EntityCleanUp;
    }

    private void HandlePoisonTarget(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {
        if (dmgObj.Target == null)
        {
            return;
        }

        // Matches only poison carrying this status's Name applied by this unit, so poison from
        // other sources is tracked separately.
        var poisonStatus = dmgObj.Target.StatusControl.Find<PoisonStatus>(Name, AffectedUnit);
        if (poisonStatus == null)
        {
            poisonStatus = new PoisonStatus();
            // Naming the poison after this status is what lets the lookup above find it on later
            // hits.
            poisonStatus.Name = Name;
            poisonStatus.Duration = PoisonDuration;
            // The poison's damage carries the venomous unit's element.
            poisonStatus.OriginatorElem = AffectedUnit.AssignedUnitData.Elem;
            dmgObj.Target.StatusControl.Add(poisonStatus, AffectedUnit);

            SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(
                dmgObj.WorldPos,
                "VENOM",
                SolvaraColor.ElementColor1[(int)AffectedUnit.AssignedUnitData.Elem],
                SolvaraColor.ElementColor2[(int)AffectedUnit.AssignedUnitData.Elem],
                .7f);
        }
        else
        {
            // Duration based status effects do not accumulate.
            poisonStatus.Duration = PoisonDuration;
            // Resetting Remaining restarts the countdown instead of adding turns: with 3 turns and
            // 1 left, it goes back to 3.
            poisonStatus.Remaining = poisonStatus.Duration;
        }
    }

    private void EntityCleanUp(FriendshipSkillEntity fsEntity)
    {
        // Detaches both handlers so the entity stops calling into this status after its clean-up.
        fsEntity.AfterFSDamageTarget -= HandlePoisonTarget;
        fsEntity.OnCleanUp -= EntityCleanUp;
    }

    public override void CleanUp()
    {
        CreepUnit creepUnit = AffectedUnit as CreepUnit;
        for (int i = 0; i < creepUnit.FSSkills.Length; i++)
        {
            // Only the skill subscriptions are removed here; entities already initialised detach
            // themselves in EntityCleanUp.
            creepUnit.FSSkills[i].OnInitialiseFSProjectile -= HandleFSInit;
        }

        base.CleanUp();
    }

    public override void UpdateTurnEnd()
    {
        base.UpdateDuration();
    }
}
