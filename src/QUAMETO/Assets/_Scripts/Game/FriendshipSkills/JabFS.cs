/*
 * Stabs the nearest enemy several times in quick succession. Each pooled jab is placed at the
 * target's near edge when it is within reach, or at the end of the unit's range when it is not.
 * Activate sets a fixed activity window and starts a fixed-step coroutine. That coroutine fills
 * _curSlashes, waits until every jab has deactivated and then empties the list; the list and the
 * window together drive IsActive. Only jabs that are within reach carry a damage object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JabFS : FriendshipSkillBase
{
	public float PercentageOfUnitAttack = 1f;
	public float PercentGainPerLvl = 0.1f;

	public int NumberOfShots = 7;
	public float DelayBetweenShots = 0.1f;
	public JabEntity StabSinglePrefab;//note that tweenamount is set after getting this prefab from the objpool so make sure it is not a prefab with prefilled tweenamount.
	
	public int Range = 250;//uses tweenamount
	public float AdditionalCreepRadiusToRangeMult = 0.5f;
	
	private List<JabEntity> _curSlashes = new List<JabEntity> ();
	
	private UnityRandom _random;

	private static readonly float _rangeOffsetHalf = 0;
	
	private bool _isActive;
	private float _activeTillTime;
	private TweenFlow _flow;

	public override bool IsActive
	{
		get
		{
			return Time.time < _activeTillTime || _curSlashes.Count > 0;
		}
	}
	
	public override float CreepNextAttackInSameTurnTimeDelay
	{
		get
		{
			// Matches the window set in Activate; with the defaults of 7 shots and a 0.1 s delay,
			// this is 0.7 + 0.7 = 1.4 s.
			return 0.7f + DelayBetweenShots * NumberOfShots;
		}
	}

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Stabs " + NumberOfShots + " times at the nearest enemy for " + (PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's ATK.";
	}

	public override void Activate()
	{
        base.Activate();
		
		_activeTillTime = Time.time + 0.7f + DelayBetweenShots * NumberOfShots;
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool (StabSinglePrefab.gameObject, NumberOfShots, false);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);		
	}
	
	private IEnumerator ActivateEnumerator()
	{
		UnitEntity enemyTarget = null;
		float enemyTargetDistSqr = float.PositiveInfinity;
		UnitEntity[] enemyUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx (_unitEntity.TeamIndex));

		int finalRange = Range;
		if (this._unitEntity as CreepUnit != null)
		{
			// Creeps reach further by a share of their radius; a radius of 100 with the 0.5
			// default adds 50, making the range 300.
			finalRange += (int)(_unitEntity.Radius * AdditionalCreepRadiusToRangeMult);
		}

		for (int i = 0; i < NumberOfShots; i++)//directly taken from slash filler
		{
			
			// The wait runs before every stab, the first one included, and is skipped entirely
			// when the delay is zero or less.
			if (DelayBetweenShots > 0)
			{
				float t = 0;
				while (t <= DelayBetweenShots)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}

			//re-eval target for each stab for better UX
			if (i == 0 || this._unitEntity as WanJiaQiu != null)
			{
				// Player units retarget on every stab, while other units keep their first target.
				// Ranking subtracts the squared radius from the squared centre distance, so a
				// large unit can win over a slightly nearer small one.
				enemyTargetDistSqr = float.PositiveInfinity;
				enemyUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx (_unitEntity.TeamIndex));
				for (int enemyIdx = 0; enemyIdx < enemyUnits.Length; enemyIdx++)
				{
					if (enemyUnits[enemyIdx] != null)
					{
						float distSqr = (_unitEntity.transform.position - enemyUnits[enemyIdx].transform.position).sqrMagnitude
							- enemyUnits[enemyIdx].Radius * enemyUnits[enemyIdx].Radius;
						if (distSqr < enemyTargetDistSqr)
						{
							enemyTarget = enemyUnits[enemyIdx];
							enemyTargetDistSqr = distSqr;
						}
					}
				}
			}
			
			if (enemyTarget == null)
			{
				break;
			}
			
			Vector3 targetDir = enemyTarget.transform.position - _unitEntity.transform.position;
			targetDir.z = 0;
			// Gap between the two units' edges in the XY plane; centres 400 apart with radii of 50
			// and 60 give 290.
			float airDistance = targetDir.magnitude - (_unitEntity.Radius + enemyTarget.Radius);

			Vector3 spawnPos = _unitEntity.transform.position;
			
			// Out of reach, the jab spawns along the line at range plus the unit's own radius from
			// its centre, for example 250 + 50 = 300; within reach, it spawns on the target's edge
			// facing this unit.
			if (airDistance > finalRange)
			{
				float rangeWRadiusSlashSpawnPos = finalRange + _unitEntity.Radius - _rangeOffsetHalf;//slash spawn pos is a bit different.
				spawnPos = (targetDir.normalized * rangeWRadiusSlashSpawnPos) + _unitEntity.transform.position;
				
			}
			else if (airDistance < finalRange)
			{
				spawnPos = -targetDir.normalized * enemyTarget.Radius + enemyTarget.transform.position;
			}
			
			//rotation
			float angle = Vector2.Angle (targetDir, -Vector2.right);
			if (targetDir.y > 0)
			{
				angle *= -1;
			}

			//add angle perturb and spawn pos perturb
			angle += _random.Range (-15, 15f);
			Vector3 perturb = Vector3.zero;
			if (enemyTarget != null)
			{
				// Position jitter is capped at half the target's radius or 15, whichever is
				// smaller; a radius of 20 allows up to 10 on each axis.
				float perturbMax = Mathf.Min(enemyTarget.Radius / 2, 15);
				perturb = new Vector3 (_random.Range (-perturbMax, perturbMax), _random.Range (-perturbMax, perturbMax), 0);
			}

			tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			
			GameObject go = ObjectPoolManager.InstantiateGO (StabSinglePrefab.gameObject, spawnPos + perturb, Quaternion.identity);
			go.transform.localEulerAngles = new Vector3(0, 0, angle);
			
			JabEntity jabEntity = go.GetComponent<JabEntity>();
			if (OnInitialiseFSProjectile != null)
			{
				OnInitialiseFSProjectile((FriendshipSkillEntity)jabEntity);
			}

			DamageObject dmgObj = null;
			// Only jabs that reach the target get a damage object; out-of-range jabs are visual
			// only and get null.
			if (airDistance < finalRange)
			{
				//re-eval damage at spawn time
				dmgObj = _unitEntity.CreateDamageObj(enemyTarget, spawnPos, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), DamageType.FS);
			}
			
			//calculate tweenamount
			if (airDistance < 0)
			{
				jabEntity.TweenAmount = _unitEntity.Radius;
			}
			else if (airDistance < finalRange)
			{
				jabEntity.TweenAmount = airDistance + _unitEntity.Radius;
			}
			else
			{
				jabEntity.TweenAmount = finalRange + _unitEntity.Radius;
			}

			jabEntity.Init(_unitEntity, dmgObj);
			_curSlashes.Add(jabEntity);
		}

		bool hasActiveEntities = _curSlashes.Count > 0;
		// Polls once per fixed step; the flag drops only when the scan reaches the last jab
		// without finding an enabled one.
		while (hasActiveEntities)
		{
			for (int i = 0; i < _curSlashes.Count; i ++)
			{
				if (_curSlashes[i].gameObject.activeSelf)
				{
					hasActiveEntities = true;
					break;
				}
				if (i == _curSlashes.Count - 1)
				{
					hasActiveEntities = false;
				}
			}

			
			yield return null;

		}
		// Clearing the list lets IsActive fall back to the time window alone.
		_curSlashes.Clear ();
	}
}
