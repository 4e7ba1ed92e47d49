/*
 * Adds a chance on each support-skill hit to make the struck enemy take more damage for a few
 * turns. Init hooks the projectile-created event: once for a player unit's single support skill,
 * or once per support skill for a creep unit. Each projectile created is tracked in _curEntities
 * and subscribed to the after-damage and cleanup events. IsActive reports whether any tracked
 * projectile is still active. ChanceToWeakenDef rolls per hit and adds or refreshes a status;
 * EntityCleanUp removes a projectile's subscriptions.
 */
using System;
using System.Collections.Generic;

public class StingingSmogPS : PassiveSkillBase {
	private UnityRandom _random;
	private Job _removeDelegates;
	private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();
	public float PercentChance = 10f;
	public float PercentGainPerLvl = 1f;
	public float DamageReductionPercent = 0.25f;
	public int NumTurns = 2;

	public override string GetDescription(int skillLvl, bool creepVersion =  false) {
		return "Support skill hits have a " + ((PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")) + " chance to increase damage inflicted on struck enemies by " + DamageReductionPercent.ToString("#0.#%") + " for " + NumTurns + (NumTurns > 1 ? " turns." : " turn.");
	}

	public override bool IsActive {
		get {
			// Returns true while any tracked projectile's GameObject is active; once none are, the
			// list is emptied so it does not keep finished projectiles.
			for (int i = 0; i < _curEntities.Count; i++) {
				if (_curEntities[i].gameObject.activeSelf) {
					return true;
				}
			}
			_curEntities.Clear();
			return false;
		}
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		WanJiaQiu player = unitEntity as WanJiaQiu;
		if (player != null) {
			player.FSSkill.OnInitialiseFSProjectile += delegate (FriendshipSkillEntity obj) {
				_curEntities.Add(obj);
				obj.AfterFSDamageTarget += ChanceToWeakenDef;
				obj.OnCleanUp += EntityCleanUp;
			};
		}
		else {
			// Any unit that is not a player is handled as a creep here.
			CreepUnit creep = unitEntity as CreepUnit;
			for (int i = 0; i < creep.FSSkills.Length; i++) {
				creep.FSSkills[i].OnInitialiseFSProjectile += delegate (FriendshipSkillEntity obj) {
					_curEntities.Add(obj);
					obj.AfterFSDamageTarget += ChanceToWeakenDef;
					obj.OnCleanUp += EntityCleanUp;
				};
			}
		}
	}

	private void ChanceToWeakenDef(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit) {
		if (dmgObj.Target == null) {
			return;
		}
		// Returns when the chance is below the roll, so the effect applies when the roll is at
		// most the level-scaled chance.
		if (PercentChance + PercentGainPerLvl * (_skillLvl - 1) < _random.Range(0f, 1f)) {
			return;
		}
		// Looked up by this skill's name and caster, so each caster keeps at most one such status
		// per target.
		DefenseBoostStatus status = dmgObj.Target.StatusControl.Find<DefenseBoostStatus>(name, _unitEntity);
		if (status == null) {
			status = new DefenseBoostStatus();
			status.Name = name;
			// The reduction multiplier is stored negated: 0.25 becomes -0.25, raising damage taken
			// instead of lowering it.
			status.AddedDmgReductionMult = -DamageReductionPercent;
			status.Duration = NumTurns;
			dmgObj.Target.StatusControl.Add(status, _unitEntity);
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "SMOG", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
        }
        else {
			// A repeat hit resets the value and restarts the countdown at NumTurns; no toast is
			// shown for a refresh.
			status.ResetValue(-DamageReductionPercent);
			status.Duration = NumTurns;
			status.Remaining = status.Duration;
		}
	}

	private void EntityCleanUp(FriendshipSkillEntity fsEntity) {
		fsEntity.AfterFSDamageTarget -= ChanceToWeakenDef;
		fsEntity.OnCleanUp -= EntityCleanUp;
	}
}
