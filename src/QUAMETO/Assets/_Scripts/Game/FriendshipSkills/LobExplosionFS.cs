/*
 * Lobs explosive projectiles at the nearest enemy, with the landing point clamped to the unit's
 * range. Player units pick a fresh target for every shot. Creeps instead fire at a location stored
 * earlier. That location is chosen at turn change when this skill's cooldown reads 1, and a
 * warning indicator is placed there. Only creeps subscribe to the death and turn events. IsActive
 * combines a time window set in Activate with the list of spawned entities, and that list is
 * filled by CreateProjectile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LobExplosionFS : FriendshipSkillBase
{
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;

	public float BulletSizeFactor = 1f;
	public float ExplosionRadius = 250;
	public int NumberOfHits;
	public int NumberOfShots = 1;
	public float DelayBetweenShots = 0.7f;
	public float LobUpHeight = 350f;
	public float LobDuration = 0.75f;

	public LobExplosionEntity EntityPrefab;

	private float _activeTillTime;
	private Vector3 _prevTurnTargetLocation;
	public WarningIndicatorEntity WarningIndicatorPrefab;
	public float Range = 250;
	private WarningIndicatorEntity _warningIndicator;
	private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();
	
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// Shown damage is the per-hit share multiplied by NumberOfHits; 3 hits at 0.5 read as
		// 150%.
		return "Lob " + NumberOfShots + " explosive " + (NumberOfShots > 1 ? "projectiles" : "projectile") + " at the nearest enemy, dealing " + (NumberOfHits * (PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1)))).ToString("#0.#%") + " of ATK as damage.";
	}

	public override bool IsActive
	{
		get
		{
			if (Time.time < _activeTillTime)
			{
				return true;
			}
			
			for (int i = 0; i < _curEntities.Count; i++)
			{
				if (_curEntities[i].gameObject.activeSelf)
					return true;
			}
			_curEntities.Clear();
			return false;
		}
	}
	
	public override void Activate()
	{
        base.Activate();

		// Covers every shot delay plus one extra, the lob flight and a 0.5 s margin; one shot with
		// a 0.7 s delay and a 0.75 s lob gives 2 × 0.7 + 0.75 + 0.5 = 2.65 s.
		_activeTillTime = Time.time + (NumberOfShots + 1) * DelayBetweenShots + LobDuration + 0.5f;

		// Player units aim each shot at whichever enemy is nearest at that moment; every other
		// unit fires at the stored location.
		if (_unitEntity as WanJiaQiu)
		{
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumeratorUserUnit());
		}
		else
		{
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumeratorCreepUnit());
		}
	}

	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool (EntityPrefab.gameObject, 2, false);
		
		// Non-creep units stop here; for creeps the turn handler is later removed in HandleOnDeath
		// or OnDestroy.
		CreepUnit creep = unitEntity as CreepUnit;
        if (creep == null)
        {
            return;
        }
        creep.OnRemoveFromGame += HandleOnDeath;
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleOnTurnChange;
    }

    private void OnDestroy()
    {
        if (SolvaraMonoSingleton<CoreGameManager>.Reference != null)
        {
            SolvaraMonoSingleton<CoreGameManager>.Reference.OnTurnChanged -= HandleOnTurnChange;
        }
    }

	private void HandleOnTurnChange()
    {
		//we must find our index when in the creeps skill array so we can access the cd on turn start
        CreepUnit creep = _unitEntity as CreepUnit;
        int skillCooldownIndex = -1;
        if (creep == null)
        {
            return;
        }
        // The cooldown array is indexed in the same order as FSSkills, so the skill's own position
        // is needed to read its cooldown.
        for (int i = 0; i < creep.FSSkills.Length; i++)
        {
            if (creep.FSSkills[i].Equals(this))
            {
                skillCooldownIndex = i;
                break;
            }
        }
        if (skillCooldownIndex < 0)
        {
            return;
        }
        // Acts only when this skill's cooldown reads exactly 1; any other value leaves the stored
        // location and the indicator untouched.
        if (creep.AttackSkillsCooldown[skillCooldownIndex] != 1)
        {
            return;
        }

        //find nearest
        var nearest = FindNearestTarget();
        if (nearest == null)
        {
            return;
        }
        
        // Calculate the a line target we'll show as an indicator for this turn & next turn.
        Vector3 lineOfFire = ConstraintTargetToRange(nearest);

        //save it for next turn
        _prevTurnTargetLocation = lineOfFire + _unitEntity.transform.position;

        //create indicator after number gets updated
        if (!_warningIndicator && _unitEntity)
        {
            // An indicator is built only if none exists and the unit is still present; an existing
            // indicator stays where it is, even though the stored location above is refreshed. The
            // new one sits at the target, one unit further along z, spans 2.1 times the explosion
            // radius (525 for a radius of 250), and is parented to the creep.
            Vector3 pos = lineOfFire + _unitEntity.transform.position;
            pos.z ++;
            _warningIndicator = Instantiate(WarningIndicatorPrefab, pos, Quaternion.identity) as WarningIndicatorEntity;
            _warningIndicator.IndicatorSprite.dimensions = new Vector2(ExplosionRadius * 2.1f, ExplosionRadius * 2.1f);
            _warningIndicator.SetLine(lineOfFire);
            _warningIndicator.MasksGO.SetActive(false);
            _warningIndicator.transform.parent = creep.transform;
            _warningIndicator.Activate(0.2f, 0.35f);
        }
	}

	private void HandleOnDeath(UnitEntity unit)
	{
		if (_warningIndicator != null)
		{
            // Detaches the indicator from the dying creep before asking it to clean up, then stops
            // listening for turn changes.
            _warningIndicator.transform.parent = null;
            _warningIndicator.CleanUp();
		}
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChange;
	}

	private IEnumerator ActivateEnumeratorUserUnit()
	{
		int bulletNum = 0;
		while (bulletNum < NumberOfShots)
		{
			// Each shot retargets the nearest enemy, and the burst ends early if the unit is gone
			// or no enemy remains.
			if (!_unitEntity)
			{
				yield break;
			}
			var nearest = FindNearestTarget();
			
			if (nearest == null)
			{
				yield break;
			}

			Vector3 targetPos = ConstraintTargetToRange(nearest) + _unitEntity.transform.position;//relative to parent

			CreateProjectile(targetPos);
			// The wait follows every shot, the last one included.
			if (DelayBetweenShots > 0)
			{
				float t = 0;
				while (t <= DelayBetweenShots)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
			bulletNum ++;
		}
	}

	private IEnumerator ActivateEnumeratorCreepUnit()
	{
		// While an indicator is up, the location stored at turn change is reused so the shots land
		// where the warning shows; otherwise a target is picked now.
		if (_warningIndicator)
		{
			//creep ai, send enum retains end target from last turn
		}
		else
		{
			var nearest = FindNearestTarget();
			if (nearest == null)
			{
				yield break;
			}
			
			Vector3 lineOfFire = ConstraintTargetToRange(nearest);
			_prevTurnTargetLocation = lineOfFire + _unitEntity.transform.position;
		}
		
		int bulletNum = 0;
		while (bulletNum < NumberOfShots)
		{
			if (!_unitEntity)
			{
				yield break;
			}

			// Every shot in the burst goes to the same stored point.
			CreateProjectile(_prevTurnTargetLocation);
			if (DelayBetweenShots > 0)
			{
				float t = 0;
				while (t <= DelayBetweenShots)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
			bulletNum ++;
		}

		// The indicator is cleaned up only after the final wait.
		if (_warningIndicator)
		{
			_warningIndicator.CleanUp();
		}
	}

	private Vector3 ConstraintTargetToRange(UnitEntity target)
	{
		//limit effects range
		Vector3 lineOfFire = (target.transform.localPosition - _unitEntity.transform.localPosition);
		float finalRange = Range;
		
		var creep = _unitEntity as CreepUnit;
		if (creep != null)
		{
			// Creeps add the diagonal of their half height and radius; a half height of 30 and a
			// radius of 40 add 50, so a 400-long offset is clamped to 300.
			finalRange += Mathf.Sqrt(creep.HalfHeight * creep.HalfHeight + creep.Radius * creep.Radius);
		}

		lineOfFire = Vector3.ClampMagnitude(lineOfFire, finalRange);
		return lineOfFire;
	}

	private UnitEntity FindNearestTarget()
	{
		int opposingTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx (_unitEntity.TeamIndex);
		var possibleTargetUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam (opposingTeam);
		UnitEntity target = null;
		// Ranks by plain centre distance and skips null slots; returns null when no enemy remains.
		float closestDistSqr = float.MaxValue;
		for (int i = 0; i < possibleTargetUnits.Length; i++)
		{
			if (possibleTargetUnits[i] == null)
			{
				continue;
			}
			float distSqr = (possibleTargetUnits[i].transform.position - _unitEntity.transform.position).sqrMagnitude;
			if (distSqr < closestDistSqr)
			{
				target = possibleTargetUnits[i];
				closestDistSqr = distSqr;
			}
		}
		return target;
	}

	private void CreateProjectile(Vector3 targetPos)
	{
		GameObject go = ObjectPoolManager.InstantiateGO (EntityPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
		
		// Damage is the level-scaled share of total attack, rounded down; 1.2 of 345 gives 414.
		LobExplosionEntity bulletEntity = go.GetComponent<LobExplosionEntity>();
		//at spawn time, reevaulate damage rather than at shot issue time.
		bulletEntity.Init(_unitEntity, targetPos, Mathf.FloorToInt((PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1))) * _unitEntity.TotGongJi), NumberOfHits, 
			ExplosionRadius, BulletSizeFactor);
		bulletEntity.LobDuration = LobDuration;
		bulletEntity.LobUpheight = LobUpHeight;
		
		if (ActivateSkillSfx != null)
		{
			tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
		}
		
		if (OnInitialiseFSProjectile != null)
		{
			OnInitialiseFSProjectile((FriendshipSkillEntity)bulletEntity);
		}
		
		// Tracking the entity keeps IsActive true past the time window for as long as the entity
		// stays enabled.
		_curEntities.Add(bulletEntity);
	}
}
