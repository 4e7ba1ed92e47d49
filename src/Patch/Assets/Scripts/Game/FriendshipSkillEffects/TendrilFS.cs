/*
 * Fires a series of tendril entities from the unit toward the nearest enemy, one every
 * DelayBetweenTendrils of fixed time. Activate opens a time window and queues the enumerator. The
 * enumerator re-targets before each tendril, sets its damage from the unit's stat and skill level,
 * and keeps every spawned tendril in a list until all have gone inactive. IsActive holds while the
 * window is open or the list is non-empty, so it also covers tendrils that outlive the window.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TendrilFS : FriendshipSkillBase
{
	public ModifierTypeEnum DamageModifier;
	public float PercentageOfUnitAttack = 1;
	public float PercentGainPerLvl = 0.1f;
	public int NumberOfTendrils = 7;
	public float DelayBetweenTendrils = 0.1f;
	public int Length = 250;
	public bool ActivateOthersFS;
	public TendrilEntity TendrilPrefab;

	private bool _isActive;
	private float _activeTillTime;
	private List<TendrilEntity> _curTendrils = new List<TendrilEntity>();

	private UnityRandom _random;

	private TweenFlow _flow;

	public override bool IsActive
	{
		get
		{
			return Time.time < _activeTillTime || _curTendrils.Count > 0;
		}
	}

	public override float CreepNextAttackInSameTurnTimeDelay
	{
		get
		{
			// With the defaults, 0.7 + 0.1 × 7 gives 1.4 seconds before the next attack in the
			// same turn.
			return BaseSkillDelay + DelayBetweenTendrils * NumberOfTendrils;
		}
	}

	private const float BaseSkillDelay = 0.7f;
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// At level 3 the factor is 1 + 0.1 × 2 = 1.2, which is shown as "120%".
		return "Emits " + NumberOfTendrils + " short tendrils of light from its body targeted at the nearest enemy, "
			+ "damaging all enemies hit for " +  (PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's "
			+ DamageModifier.ToString() + ".";
	}

	public override void Activate()
	{
		base.Activate();
		// This window has the same length as CreepNextAttackInSameTurnTimeDelay.
		_activeTillTime = Time.time + BaseSkillDelay + DelayBetweenTendrils * NumberOfTendrils;
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		// One pooled object per tendril is created up front, so a full volley can come from the
		// pool.
		ObjectPoolManager.CreatePool(TendrilPrefab.gameObject,NumberOfTendrils,false);

		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}

	IEnumerator ActivateEnumerator()
	{
		for (int i = 0; i < NumberOfTendrils;i++)
		{
			UnitEntity enemyTarget = null;
			float enemyTargetDistSqr = float.PositiveInfinity;
			// Targets are looked up again for every tendril, so later tendrils follow enemies that
			// moved or that replaced a dead target.
			UnitEntity[] enemyUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
			for (int j = 0; j < enemyUnits.Length;j++)
			{
				// Better double'check that _unitEntity is not null, sometimes it gets destroyed during the calculation time due to tendrils being slow to spawn
				if (_unitEntity != null && _unitEntity.transform != null && enemyUnits[j] != null && enemyUnits[j].transform != null)
				{
					// Subtracting the squared radius favours larger enemies at equal centre
					// distance. The value can go negative and still compares correctly against the
					// best so far.
					float distSqr = (_unitEntity.transform.position - enemyUnits[j].transform.position).sqrMagnitude - (enemyUnits[j].Radius * enemyUnits[j].Radius);
					if (distSqr < enemyTargetDistSqr)
					{
						enemyTarget = enemyUnits[j];
						enemyTargetDistSqr = distSqr;
					}
				}
			}


			// When no target is left, the volley stops early and the enumerator moves on to
			// waiting for the tendrils already out.
			if(enemyTarget == null || enemyTarget.transform == null)
			{
				break;
			}

			float angle = 0f;
			Vector2 targetDir = enemyTarget.transform.position - _unitEntity.transform.position;
			// Vector2.Angle is unsigned (0 to 180), so it is negated for targets on the right,
			// because a positive rotation about the forward axis turns up toward the left. For
			// example, a target straight to the right gives 90, which becomes -90.
			angle = Vector2.Angle(targetDir,Vector2.up);
			if (targetDir.x > 0f)
			{
				angle *= -1f;
			}

			if(ActivateSkillSfx != null)
			{
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			}

			// Each tendril's aim is jittered by up to 8 degrees either way.
			Vector2 facing = (Quaternion.AngleAxis(angle + _random.Range(-8f, 8f), Vector3.forward) * Vector3.up);

			GameObject go = ObjectPoolManager.InstantiateGO(TendrilPrefab.gameObject,_unitEntity.transform.position, Quaternion.identity);
			// Even-numbered tendrils get a roll between 0 and 90 degrees, and odd-numbered ones
			// get a roll between 90 and 180.
			go.transform.localEulerAngles = new Vector3(0f, 0f, i % 2 == 0 ? _random.Range(0f, 90f) : _random.Range(90f, 180f));
			TendrilEntity tendril = go.GetComponent<TendrilEntity>();

			if(OnInitialiseFSProjectile != null)
			{
				OnInitialiseFSProjectile(tendril);
			}

			tendril.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier,PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1)),_unitEntity);
			tendril.ActivateOthersFS = ActivateOthersFS;
			// The caster's radius is added to Length before it is passed to the tendril.
			tendril.Init(_unitEntity,facing, Length + _unitEntity.Radius);
			_curTendrils.Add(tendril);

			float t = 0f;
			// The wait runs until the fixed steps added together exceed the delay.
			while (t <= DelayBetweenTendrils)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}


		// Pooled tendrils count as finished once their GameObject is inactive, and this loop polls
		// each step until none in the list is active.
		bool hasActiveEntities = _curTendrils.Count > 0;
		while(hasActiveEntities)
		{
			for (int i = 0; i < _curTendrils.Count; i++)
			{
				if (_curTendrils[i].gameObject.activeSelf)
				{
					hasActiveEntities = true;
					break;
				}
				else if (i == _curTendrils.Count - 1)
				{
					hasActiveEntities = false;
				}
			}
			yield return null;
		}

		// Clearing the list lets IsActive drop to false once the time window has also closed.
		_curTendrils.Clear();
	}
}
