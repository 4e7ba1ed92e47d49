/*
 * Quill Spray skill: triggers the unit's own support skill several times in a row and adds damage
 * to each of its hits based on the unit's blessing count for one attribute. The coroutine hooks
 * FSSkill's projectile creation, fires FSSkill the number of times given for the level, then waits
 * on IsActive until every spawned projectile is inactive. Each spawned projectile is tracked in
 * _curEntities and hooked for damage until it cleans up. The coroutine casts _unitEntity to
 * WanJiaQiu and reads FSSkill from it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuillSpraySS : SpecialSkillBase
{
	public AttributeEnum AttributeType;

	/// <summary>
	/// Activation counts per level, indexed by level minus one and clamped: with {2, 3, 4}, level 0
	/// uses 2 and level 5 uses 4.
	/// </summary>
	public int[] ActivateTotalNumOfTimes;

	public float ActivationInterval = 0.5f;

	public int DamagePerBlessing = 10;

	/// <summary>
	/// Support-skill projectiles spawned during the current activation.
	/// </summary>
	private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Triggers this unit's support skill " + ActivateTotalNumOfTimes[Mathf.Clamp(skillLvl - 1, 0, ActivateTotalNumOfTimes.Length - 1)] + " times. +" + DamagePerBlessing + " damage per " + AttributeType.ToString().ToUpper() + " blessing.";
	}

	/// <summary>
	/// True while any tracked projectile is active; once none are, the getter also empties the list
	/// as a side effect.
	/// </summary>
	public override bool IsActive
	{
		get
		{
			for (int i = 0; i < _curEntities.Count; i++)
			{
				if (_curEntities[i].gameObject.activeSelf)
				{
					return true;
				}
			}
			_curEntities.Clear();
			return false;
		}
	}

	public override void Activate()
	{
		base.Activate();
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateBumpSkillCoroutine());
	}

	private IEnumerator ActivateBumpSkillCoroutine()
	{
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		WanJiaQiu unit = _unitEntity as WanJiaQiu;
		// The total interval is split across the gaps: 0.5 over 3 activations gives 0.25 between
		// each. With one activation the divisor is zero, but no gap is waited so the value is
		// never read.
		float skillInterval = ActivationInterval / (ActivateTotalNumOfTimes[Mathf.Clamp(_skillLvl - 1, 0, ActivateTotalNumOfTimes.Length - 1)] - 1);
		// Hooked before the first Activate so every projectile from these calls is tracked and
		// boosted.
		unit.FSSkill.OnInitialiseFSProjectile += HandleOnInitialiseFSProjectile;
		for (int timesActivated = 0; timesActivated < ActivateTotalNumOfTimes[Mathf.Clamp(_skillLvl - 1, 0, ActivateTotalNumOfTimes.Length - 1)]; timesActivated++)
		{
			if (timesActivated > 0)
			{
				float t = 0f;
				while (t <= skillInterval)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
			unit.FSSkill.Activate();
		}
		// If no projectile was spawned, IsActive is false at once and the skill ends straight
		// away.
		while (IsActive)
		{
			yield return null;
		}
		unit.FSSkill.OnInitialiseFSProjectile -= HandleOnInitialiseFSProjectile;
		Deactivate();
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
	}

	private void HandleOnInitialiseFSProjectile(FriendshipSkillEntity fsEntity)
	{
		_curEntities.Add(fsEntity);
		fsEntity.BeforeFSDamageTarget += HandleBeforeFSDamageTarget;
		fsEntity.OnCleanUp += HandleEntityCleanUp;
	}

	private void HandleBeforeFSDamageTarget(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
	{
		// Flat bonus per hit: 3 blessings with DamagePerBlessing 10 add 30.
		dmgObj.AdditionalDmg += CalculateNumOfBlessing() * DamagePerBlessing;
	}

	private void HandleEntityCleanUp(FriendshipSkillEntity fsEntity)
	{
		// Unhooked on cleanup so a pooled projectile reused later gets no bonus from this skill.
		fsEntity.BeforeFSDamageTarget -= HandleBeforeFSDamageTarget;
		fsEntity.OnCleanUp -= HandleEntityCleanUp;
	}

	private int CalculateNumOfBlessing()
	{
		switch (AttributeType)
		{
		case AttributeEnum.ATK:
			return (_unitEntity as WanJiaQiu).AssignedUserUnitData.AtkBless;
		case AttributeEnum.HP:
			return (_unitEntity as WanJiaQiu).AssignedUserUnitData.HpBless;
		case AttributeEnum.REC:
			return (_unitEntity as WanJiaQiu).AssignedUserUnitData.RecBless;
		case AttributeEnum.SPD:
			return (_unitEntity as WanJiaQiu).AssignedUserUnitData.SpdBless;
		// Any other attribute gives no blessings and so no bonus.
		default:
			return 0;
		}
	}
}
