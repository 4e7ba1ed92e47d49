/*
 * Heals every non-null unit returned for this unit's team by a share of this unit's recovery stat,
 * and attaches a pooled healing-wave effect to each one. All heals are applied at once; the
 * coroutine then only holds IsActive true for the length of the wave animation.
 */
using UnityEngine;
using System.Collections;

public class MassHealingFS : FriendshipSkillBase
{
	public float BasePercentage;
	public float PercentGainPerLvl = 10f;

	public HealingWaveEntity HealingWavePrefab;
	private bool _isActive;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Heal each teammate for " + (BasePercentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's REC.";
	}
	
	public override bool IsActive
	{
		get
		{
			return _isActive;
		}
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool (HealingWavePrefab.gameObject, 10, false);
	}

	public override void Activate ()
	{
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}
	
	private IEnumerator ActivateEnumerator()
	{
		_isActive = true;
		UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		
		for (int i = 0; i < teamUnits.Length; i++)
		{
			if (teamUnits[i] != null)
			{
				GameObject go = ObjectPoolManager.InstantiateGO (HealingWavePrefab.gameObject, teamUnits[i].transform.position, Quaternion.identity);
				// Parenting makes the wave follow the healed unit.
				go.transform.parent = teamUnits[i].transform;
				HealingWaveEntity healingWaveEffect = go.GetComponent<HealingWaveEntity>();
				// The amount is recalculated for each teammate from current stats; 500 recovery at
				// a 0.5 base plus 0.1 per level gives 0.6 at level 2, which is 300 before
				// conversion.
				int recoveryAmt = Utility.FloatToInt(_unitEntity.TotHuiFu 
					* (BasePercentage + (PercentGainPerLvl * (_skillLvl - 1))));
				healingWaveEffect.Init(teamUnits[i]);
				teamUnits[i].RecoverHealth(_unitEntity, this, recoveryAmt);
			}
		}
		float t = 0;
		// Holds the active flag for the animation length, counted in fixed steps.
		while (t <= HealingWaveEntity.AnimationDuration)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}
		
		_isActive = false;
	}
}
