/*
 * Grants a chance each turn to buff a random stat on one teammate, with an animation. Init creates
 * the snow effect pool, seeds a per-unit random generator and subscribes to the turn-change and
 * removal events. On each turn change a level-scaled roll may start a coroutine on the
 * fixed-update controller. The coroutine picks a teammate and flies an aura to it. It then shows a
 * pooled snow effect over the target and applies an ATK, DEF, SPD or REC modifier. _isActive stays
 * true from a successful roll until the coroutine finishes, and IsActive reports it.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpiritOfChristmasPS : PassiveSkillBase {
	public float PercentChance;
	public float PercentGainPerLvl;
	public float PercentStatBoost;
	public int Duration;
	public UnitEntitySSAuraAnimationEffect AuraEffect;
	public ParticleAnimationEffect SnowEffect;
	/// <summary>
	/// Seeded from the unit index plus the setup seed, so a given setup and unit repeat the same
	/// sequence of rolls.
	/// </summary>
	private UnityRandom _random;
	private bool _isActive;

	public override string GetDescription(int skillLvl, bool creepVersion = false) {
		// The chance grows linearly with level: PercentChance 0.1 and PercentGainPerLvl 0.02 at
		// level 3 give 0.1 + 0.02 * 2 = 0.14, which the percent format prints as "14%".
		return "At the start of every turn, this unit has a " + ((PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")) + " chance to boost a random stat of one random teammate by " + (PercentStatBoost.ToString("#0.#%")) + " for " + Duration + " turns.";
	}

	public override bool IsActive {
		get {
			return _isActive;
		}
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(SnowEffect.gameObject);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleOnTurnChanged;
		// HandleOnDeath removes both subscriptions made here, so a removed unit stops rolling on
		// later turns.
		unitEntity.OnRemoveFromGame += HandleOnDeath;
	}

	private void HandleOnTurnChanged() {
		if (_random.Range(0f, 1f) < PercentChance + PercentGainPerLvl * (_skillLvl - 1)) {
			_isActive = true;
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
		}
	}

	private IEnumerator ActivationCoroutine() {
		// target
		UnitEntity target = null;

		// find a random target
		UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		// Scanning starts at a random slot and wraps with the modulo, so the first non-null slot
		// from there is chosen; with 4 slots and randomIdx 2, the order is 2, 3, 0, 1. The list is
		// the whole team, so this unit itself can be picked.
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
		// Each yield is one fixed step, so this waits about half a second of fixed time before the
		// aura starts moving.
		while (t <= 0.5f) {
			yield return null;
			t += Time.fixedDeltaTime;
		}
		effect.TransferToUnitTween(target);
		t = 0f;
		// Waits 1.5 times the transfer tween length so the tween has finished before the aura is
		// deactivated.
		while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f) {
			yield return null;
			t += Time.fixedDeltaTime;
		}

		// deactivate effect
		if (effect != null) {
			effect.Deactivate();
		}

		// spawn snow effect on target
		if (target == null) {
			_isActive = false;
			yield break;
		}
		// Places the snow above the target: half its sprite height plus 110 units over its
		// position.
		GameObject go = ObjectPoolManager.InstantiateGO(SnowEffect.gameObject, target.transform.position + new Vector3(0, target.Sprite.bounds.extents.y + 110, 0), Quaternion.identity);
		ParticleAnimationEffect snow = go.GetComponent<ParticleAnimationEffect>();
		SolvaraGoKit.TweenTk2dInstancesAlphaRecursively(snow.gameObject, 0.3f, 0f, 1f, null, 0, true, EaseType.Linear);
		SolvaraGoKit.TweenTk2dInstancesAlphaRecursively(snow.gameObject, 0.3f, 1f, 0.3f, null, 1.2f, true, EaseType.Linear);
		snow.Activate();

		// give logic effect
		switch (_random.Range(0, 4)) {
		case 0:
			ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.ATK, _unitEntity, name, PercentStatBoost, Duration);
			break;
		case 1:
			ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.DEF, _unitEntity, name, PercentStatBoost, Duration);
			break;
		case 2:
			ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.SPD, _unitEntity, name, PercentStatBoost, Duration);
			break;
		case 3:
			ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.REC, _unitEntity, name, PercentStatBoost, Duration);
			break;
		default:
			ModifierTypeHelper.SetStatusOnTarget(target, ModifierTypeEnum.ATK, _unitEntity, name, PercentStatBoost, Duration);
			break;
		}

		_isActive = false;
	}

	private void HandleOnDeath(UnitEntity unit) {
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChanged;
		_unitEntity.OnRemoveFromGame -= HandleOnDeath;
	}
}
