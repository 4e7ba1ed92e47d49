/*
 * Precision Assault skill: for the rest of the player turn the active player unit deals bonus
 * damage based on the caster's ATK and gains no speed from hitting enemies. Activate saves the
 * unit's SpeedMultPerEnemyHit, sets it to zero and hooks BeforeStrikeHit and OnPlayerTurnEnd;
 * Deactivate unhooks both and writes the saved value back. Each strike event adds damage and
 * spawns a slash effect tinted with the active unit's element colour.
 */
using UnityEngine;

public class PrecisionAssaultSS : SpecialSkillBase
{
	public float BasePercentBonus;

	public float PercentGainPerLvl = 10;

	public PrecisionAssaultEffect PrecisionAssaultPrefab;

	private int _addedAtk;

	/// <summary>
	/// Holds the active unit's speed gain per enemy hit from before activation, so Deactivate can
	/// restore it.
	/// </summary>
	private float _speedMultPerEnemyHit;

	private WanJiaQiu _affectedUnit;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Active unit's first strike inflicts " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of the caster's ATK as damage but loses all its momentum thereafter.";
	}

	public override void Activate()
	{
		// When another unit owns the skill, input stays off for 1.5 times the aura transfer tween
		// while the aura moves over.
		if (_unitEntity != SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
		{
			SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
			_auraEffect.TransferToUnitTween(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, delegate
			{
				SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
			}));
		}
		_affectedUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
		_affectedUnit.BeforeStrikeHit += HandleBeforeStrikeHit;
		// Saved before the next line zeroes it; reversing the order would store zero and lose the
		// unit's real value.
		_speedMultPerEnemyHit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.StatusControl.Parameters.SpeedMultPerEnemyHit;
		_affectedUnit.StatusControl.Parameters.SpeedMultPerEnemyHit = 0f;
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd += Deactivate;
	}

	private void HandleBeforeStrikeHit(DamageObject dmgObj)
	{
		// Bonus uses the caster's UGongJi, not the struck unit's: base 1.5, gain 0.25, level 3 and
		// 200 ATK give 2.0 × 200 = 400. It is added on every BeforeStrikeHit while subscribed.
		dmgObj.AdditionalDmg += Utility.FloatToInt(_unitEntity.UGongJi * (BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)));
		GameObject go = ObjectPoolManager.InstantiateGO(PrecisionAssaultPrefab.gameObject, dmgObj.WorldPos, Quaternion.identity);
		PrecisionAssaultEffect skillHitEffect = go.GetComponent<PrecisionAssaultEffect>();
		Color newColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_affectedUnit.AssignedUnitData.Elem);
		// Keeps the prefab's own alpha and takes only the element hue, then applies the same
		// colour to both slash sprites.
		newColor.a = skillHitEffect.SlashBtnSpriteLeft.color.a;
		skillHitEffect.SlashBtnSpriteLeft.color = newColor;
		skillHitEffect.SlashBtmSpriteRight.color = newColor;
		skillHitEffect.Play();
	}

	public override void Deactivate()
	{
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd -= Deactivate;
		_affectedUnit.BeforeStrikeHit -= HandleBeforeStrikeHit;
		// Restores the value saved in Activate, which must have run first.
		_affectedUnit.StatusControl.Parameters.SpeedMultPerEnemyHit = _speedMultPerEnemyHit;
		base.Deactivate();
	}
}
