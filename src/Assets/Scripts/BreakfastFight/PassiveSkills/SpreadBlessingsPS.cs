/*
 * Each turn change may copy one of this unit's positive statuses onto a random teammate. Init
 * seeds a per-unit random generator and subscribes to turn changes and removal; HandleOnDeath
 * undoes both. A successful level-scaled roll queues a coroutine on the fixed-update controller.
 * The coroutine first gathers eligible statuses and stops if there are none. Otherwise it picks a
 * teammate by a wrapping scan and flies an aura to it. It then deep-copies one status at random
 * and adds the copy to the target.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class SpreadBlessingsPS : PassiveSkillBase {
    public float PercentChance;
    public float PercentGainPerLvl;
	public UnitEntitySSAuraAnimationEffect AuraEffect;
	private UnityRandom _random;

	public override string GetDescription(int skillLvl, bool creepVersion = false) {
		return "At the start of every turn, this unit has a " + ((PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")) + " chance to spread a random positive status on itself to a random teammate.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleOnTurnChanged;
		unitEntity.OnRemoveFromGame += HandleOnDeath;
	}

	private void HandleOnTurnChanged() {
		if (_random.Range(0f, 1f) < PercentChance + PercentGainPerLvl * (_skillLvl - 1)) {
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
		}
	}

	private IEnumerator ActivationCoroutine() {
		// get a list of positive statuses
		List<StatusData> positiveStatuses = new List<StatusData>();
		for (int i = _unitEntity.StatusControl.Statuses.Count - 1; i >= 0; i--) {
			// Keeps only non-null, named, positive statuses whose Duration is not -1.
			if (_unitEntity.StatusControl.Statuses[i] != null && _unitEntity.StatusControl.Statuses[i].Name != null && _unitEntity.StatusControl.Statuses[i].BuffType == StatusData.BuffTypeEnum.Positive && _unitEntity.StatusControl.Statuses[i].Duration != -1) {
				positiveStatuses.Add(_unitEntity.StatusControl.Statuses[i]);
			}
		}
		// Nothing is shown or spread when no status qualifies, so the aura only plays when there
		// is something to copy.
		if (positiveStatuses.Count == 0) {
			yield break;
		}

		// target
		UnitEntity target = null;
		
		// find a random target
		UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		// The start slot is random and the modulo wraps the scan, so the first non-null team slot
		// from there becomes the target, possibly this unit itself.
		int randomIdx = _random.Range(0, teamUnits.Length);
		for (int i = 0; i < teamUnits.Length; i++) {
			int idx = (i + randomIdx) % teamUnits.Length;
			if (target == null && teamUnits[idx] != null) {
				target = teamUnits[idx];
				break;
			}
		}

		// instantiate effect
		UnitEntitySSAuraAnimationEffect effect = ObjectPoolManager.InstantiateGO(AuraEffect.gameObject).GetComponent<UnitEntitySSAuraAnimationEffect>();
		effect.CasterUnit = _unitEntity;
		effect.Activate();

		// move to target
		float t = 0f;
		while (t <= 0.5f) {
			yield return null;
			t += Time.fixedDeltaTime;
		}
		effect.TransferToUnitTween(target);
		t = 0f;
		// Waits 1.5 times the transfer tween length so the aura arrives before it is deactivated.
		while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f) {
			yield return null;
			t += Time.fixedDeltaTime;
		}
		effect.Deactivate();

		// clone a random positive status
		JsonSerializerSettings settings = new JsonSerializerSettings();
		settings.TypeNameHandling = TypeNameHandling.All;
        StatusData status = positiveStatuses[_random.Range(0, positiveStatuses.Count)];
        StatusData newStatus = JsonConvert.DeserializeObject<StatusData>(JsonConvert.SerializeObject(status, Formatting.None, settings), settings);
		// Renaming ties the copy to this skill rather than to whatever created the source status.
		newStatus.Name = name;
		// Remaining is saved before Add and written back after it, so whatever Add sets, the copy
		// ends with the source's remaining turns.
		int remaining = newStatus.Remaining;
		target.StatusControl.Add(newStatus, _unitEntity);
		newStatus.Remaining = remaining;
	}

	private void HandleOnDeath(UnitEntity unit) {
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChanged;
		_unitEntity.OnRemoveFromGame -= HandleOnDeath;
	}
}
