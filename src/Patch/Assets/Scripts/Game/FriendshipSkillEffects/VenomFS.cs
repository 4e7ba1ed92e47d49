/*
 * Gives the unit a VenomousStatus that lasts TurnsSkillActiveFor turns and carries a poison
 * duration. An aura effect plays for 1.5 times its transfer tween and is then deactivated.
 * Activating again while the status exists resets its remaining turns and leaves its poison
 * duration unchanged.
 */
using UnityEngine;

public class VenomFS : FriendshipSkillBase
{
	public UnitEntitySSAuraAnimationEffect AuraEffectPrefab;
	public int PoisonBaseDurationTurns = 2;
	public float DurationGainPerLvl = 0.5f;
	public int TurnsSkillActiveFor = 2;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// Poison length grows by one turn every two levels. With the defaults, level 1 gives 2
		// turns, levels 2 and 3 give 3, and level 4 gives 4.
		return "This unit's attacks in the next "+ TurnsSkillActiveFor + " turns cause enemies to become poisoned (5% of Max. HP per turn) for " + (PoisonBaseDurationTurns + Utility.FloatToInt((skillLvl % 2 == 1) ? (skillLvl - 1) * DurationGainPerLvl : (skillLvl) * DurationGainPerLvl)) + " turns.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
	}

	public override void Activate()
	{
		GameObject go = ObjectPoolManager.InstantiateGO(AuraEffectPrefab.gameObject);
		UnitEntitySSAuraAnimationEffect auraEffect = go.GetComponent<UnitEntitySSAuraAnimationEffect>();
		auraEffect.CasterUnit = _unitEntity;
		auraEffect.Activate();

		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, () =>
			{
				auraEffect.Deactivate();
			}));

		// The status is looked up by this skill's name and caster, so only this skill's own
		// earlier status is refreshed.
		VenomousStatus status = _unitEntity.StatusControl.Find<VenomousStatus>(name, _unitEntity);
		if (status == null)
		{
			status = new VenomousStatus();
			status.Name = name;
			status.Duration = TurnsSkillActiveFor;
			status.PoisonDuration = PoisonBaseDurationTurns + Utility.FloatToInt((_skillLvl % 2 == 1) ? (_skillLvl - 1) * DurationGainPerLvl : (_skillLvl) * DurationGainPerLvl);
			_unitEntity.StatusControl.Add(status,_unitEntity);
		}
		else
		{
			status.Duration = TurnsSkillActiveFor;
			status.Remaining = status.Duration;
		}
	}
}
