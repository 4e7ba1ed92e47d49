/*
 * Lets the caster lend a share of its own stats to the active player unit for a set number of
 * turns. Activate queues a coroutine on the fixed-update controller that blocks input and, when
 * the caster is another unit, moves the aura over and waits for that tween. It then applies the
 * status from the caster's stats, plays a pooled boost effect on the active unit, deactivates the
 * skill, and re-enables input once the effect's particle duration has passed.
 */
using UnityEngine;
using System.Collections;

public class TranceSS : SpecialSkillBase
{
	#region Inspector Fields
	/// <summary>
	/// e.g: 25% of X
	/// </summary>
	public float BasePercentBonus = 0.1f;
	public float PercentGainPerLvl = 0.1f;
	public int Duration = 1;
	[BitMask (typeof(ModifierTypeEnum))]
	public ModifierTypeEnum Modifiers;
	public PowerBoostEffect PowerBoostPrefab;
	#endregion

	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Channels a mystical beam that causes the active unit to gain " + 
			(BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + ModifierTypeHelper.ToString(Modifiers) + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
	}

	public override void Activate ()
	{
		base.Activate ();
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator (ActivationCoroutine ());
	}

	IEnumerator ActivationCoroutine ()
	{
		CoreGameInputController.Instance.EnableUserInput = false;

		if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			_auraEffect.TransferToUnitTween (CoreGameManager.Instance.CurActivePlayerUnit);	
			yield return new WaitForSeconds (UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f);
		}

		float effectDuration = 0;
		// The percentage at default values: level 3 gives 0.1 + 0.1 * 2 = 0.3, shown as 30% in the
		// description.
		ModifierTypeHelper.SetStatusOnTargetUsingCasterStats (CoreGameManager.Instance.CurActivePlayerUnit, Modifiers, _unitEntity, name, BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), Duration);
		var effectGO = ObjectPoolManager.InstantiateGO (PowerBoostPrefab.gameObject, CoreGameManager.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
		var effect = effectGO.GetComponent <PowerBoostEffect> ();
		effectGO.transform.parent = CoreGameManager.Instance.CurActivePlayerUnit.transform;
		effect.Play (CoreGameManager.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
		effectDuration = effect.AuraParticleSys.duration;

		// Deactivate runs before the final wait, so only user input stays blocked while the effect
		// plays.
		Deactivate ();

		yield return new WaitForSeconds(effectDuration);

		CoreGameInputController.Instance.EnableUserInput = true;
	}
}
