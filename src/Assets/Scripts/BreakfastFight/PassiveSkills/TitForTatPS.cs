/*
 * When a teammate creep dies, this creep fires its support skill several times in a row. Init
 * subscribes to the deaths of non-boss creep teammates, and to creeps spawned later. HandleOnDeath
 * undoes those subscriptions when this unit dies. Each death unsubscribes from that creep and
 * queues a coroutine on the fixed-update controller. The coroutine blocks user input and waits
 * until this unit is idle. It then activates the lowest-cooldown support skill
 * ActivateTotalNumOfTimes times, spaced by ActivationInterval. Input is re-enabled on both exits.
 */
using System.Collections;
using UnityEngine;

public class TitForTatPS : PassiveSkillBase {
	public float ActivationInterval = 0.5f;
	public int ActivateTotalNumOfTimes = 3;

	public override string GetDescription(int skillLvl, bool creepVersion = false) {
		return "This unit's support skill is activated " + ActivateTotalNumOfTimes + " times when a teammate is killed.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);
		UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
		for (int i = 0; i < teamUnits.Length; i++) {
			// The unit itself, non-creeps and bosses are skipped, so their deaths never trigger
			// the skill.
			if (teamUnits[i] == unitEntity) {
				continue;
			}
			CreepUnit creep = teamUnits[i] as CreepUnit;
			if (creep == null || creep.IsBoss) {
				continue;
			}
			creep.OnDeath += HandleIfKilled;
		}
		unitEntity.OnDeath += HandleOnDeath;
		// Creeps spawned mid-game are also watched; this path does not filter out bosses.
		SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepWhileGameInProgress += HandleNewCreepsInstantiated;
	}

	private void HandleNewCreepsInstantiated(CreepUnit[] creepUnits) {
		for (int i = 0; i < creepUnits.Length; i++) {
			if (creepUnits[i] == null) {
				continue;
			}
			creepUnits[i].OnDeath += HandleIfKilled;
		}
	}

	private void HandleOnDeath(UnitEntity unit) {
		UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		for (int i = 0; i < teamUnits.Length; i++) {
			if (teamUnits[i] == _unitEntity) {
				continue;
			}
			CreepUnit creep = teamUnits[i] as CreepUnit;
			if (creep == null) {
				continue;
			}
			creep.OnDeath -= HandleIfKilled;
		}
		SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepWhileGameInProgress -= HandleNewCreepsInstantiated;
	}

	private void HandleIfKilled(UnitEntity unit) {
		CreepUnit creepUnit = unit as CreepUnit;
		if (creepUnit != null) {
			// Unsubscribing from the dead creep makes each death trigger the sequence once.
			creepUnit.OnDeath -= HandleIfKilled;
		}
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(HandleIfKilledCoroutine());
	}

	private IEnumerator HandleIfKilledCoroutine() {
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		// Waits while this unit is still busy, so the extra activations do not overlap its current
		// action.
		while (_unitEntity.IsActive) {
			yield return null;
		}
		int timesActivated = 0;
		while (timesActivated < ActivateTotalNumOfTimes) {
			// The interval wait only comes between activations: with 3 activations and 0.5
			// interval, there are two waits of about half a second of fixed time.
			if (timesActivated > 0) {
				float t = 0f;
				while (t <= ActivationInterval) {
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
			CreepUnit creep = _unitEntity as CreepUnit;
			if (creep != null) {
				int shortestCDIdx = 0;
				// Picks the skill with the lowest cooldown, skipping any named "Creep SS"; slot 0
				// is replaced if it has that name. With cooldowns [2, 1, 3] and no such names,
				// index 1 is chosen.
				for (int i = 1; i < creep.AttackSkillsCooldown.Length; i++) {
					if (creep.FSSkills[i].name.Equals("Creep SS")) {
						continue;
					}
					if (creep.FSSkills[shortestCDIdx].name.Equals("Creep SS") || creep.AttackSkillsCooldown[shortestCDIdx] > creep.AttackSkillsCooldown[i]) {
						shortestCDIdx = i;
					}
				}
				creep.FSSkills[shortestCDIdx].Activate();
			}
			else {
				// A unit that is not a creep gets no activations; input is restored before the
				// early exit.
				SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
				yield break;
			}
			timesActivated++;
		}
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "TIT FOR TAT", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
	}
}
