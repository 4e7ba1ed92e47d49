/*
 * Hits random enemies a fixed number of times, then sends a homing projectile from each hit back
 * to the caster to heal it. Init creates the object pools and a random generator seeded from the
 * unit index and the game's seed, so target picks repeat for the same setup. ActivateCoroutine
 * plays a charge-up particle, then for each hit deals damage, works out the heal and launches the
 * projectile, 0.1 s apart. Each projectile carries its heal amount in DirectDamageIncrease, and
 * HandleOnCollision applies it when the projectile reaches the caster. The coroutine waits for
 * every projectile to finish, forcing any left after 3 s, before deactivating and restoring input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoulHarvestSS : SpecialSkillBase 
{
	
	#region Tweakable Parameters
	
	public float BasePercentage;
	public float BasePercentageLifesteal;
	public float LifestealPercentGainPerLvl;
	public float PercentGainPerLvl = 10f;
	public int NumberOfTimesToHit = 7;
	
	public ParticleSystem HarvestPS;
	public HomingProjectileEntity HomingEntity;
	#endregion
	
	#region Private
	UnityRandom _random;
	/// <summary>
	/// Projectiles from the current activation, rebuilt at each activation and scanned by the wait
	/// loop and HandleOnCollision.
	/// </summary>
	List<HomingProjectileEntity> _curHomingEntities;
	GameObject _hitPrefab;
	#endregion
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		
		// Create Particle System Pool
		ObjectPoolManager.CreatePool(HarvestPS.gameObject,1);
		
		// Create HomingEntity Pool
		ObjectPoolManager.CreatePool(HomingEntity.gameObject,NumberOfTimesToHit);
		
		_random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		
		// Setup hit effect
		_hitPrefab = Resources.Load("hitFx/" + _unitEntity.AssignedUnitData.HitEffect) as GameObject;
		if(_hitPrefab != null)
		{
			ObjectPoolManager.CreatePool(_hitPrefab,NumberOfTimesToHit);
		}
	}

	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Deals " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of unit's ATK in damage " + NumberOfTimesToHit + " times to random enemies and recovers HP equal to " +
			(BasePercentageLifesteal + LifestealPercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of damage inflicted.";
	}

	public override void Activate ()
	{
		base.Activate ();
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
	}
	
	IEnumerator ActivateCoroutine()
	{	
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

		// Activate Center Particle
		GameObject harvestGO = ObjectPoolManager.InstantiateGO(HarvestPS.gameObject,new Vector3(_unitEntity.transform.position.x,_unitEntity.transform.position.y,_unitEntity.transform.position.z + 1),Quaternion.identity);
		ParticleSystem harvestPS = harvestGO.GetComponent<ParticleSystem>();
		harvestPS.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_unitEntity.AssignedUnitData.Elem);
		harvestGO.GetComponentInChildren<ParticleSystem>().startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_unitEntity.AssignedUnitData.Elem);
		harvestPS.Play();
		
		float t = 0;
		// Counts fixed steps, adding Time.fixedDeltaTime per yield, because the coroutine runs on
		// the fixed update controller.
		while(t <= harvestPS.duration)
		{
			yield return null;
			t+= Time.fixedDeltaTime;
		}
		
		// Setup list that holds homing entities
		_curHomingEntities = new List<HomingProjectileEntity>();
		
		// Get list of targets.
		int opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
		
		UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(opposingTeam);
		UnitEntity target = null;
		
		List<UnitEntity> nonNullTargets = new List<UnitEntity>();
		
		t = 0;
		for(int  i = 0; i < NumberOfTimesToHit; i++)
		{
			// The enemy array may hold null slots, so live units are gathered again before every
			// hit to skip units killed by earlier hits.
			nonNullTargets.Clear();
			for(int j = 0; j < targets.Length; j++)
			{
				if(targets[j] != null)
				{
					nonNullTargets.Add(targets[j]);
				}
			}
			if(nonNullTargets.Count > 0)
				target = nonNullTargets[_random.Range(0,nonNullTargets.Count)];
			
			if(target == null)
			{
				yield break;
			}
			
			// Create hit object on target
			float perturbMax = Mathf.Min(target.Radius /2f,100);
			Vector3 perturb = new Vector3(_random.Range(-perturbMax,perturbMax), _random.Range(-perturbMax,perturbMax), 0f);
			GameObject hitFxGO = ObjectPoolManager.InstantiateGO(_hitPrefab.gameObject,target.transform.position + perturb,Quaternion.identity);
			PooledAnimationEffect hitFx = hitFxGO.GetComponent<PooledAnimationEffect>();
			hitFx.Activate();
			
			tk2dUIAudioManager.Instance.Play(SolvaraMonoSingleton<UIToastController>.Instance.GetHitSfx );
			
			// Attack target
			DamageObject dmgObj = _unitEntity.CreateDamageObj(target,target.transform.position + perturb,BasePercentage + PercentGainPerLvl * (_skillLvl - 1), DamageType.SS);
			
			// Get value of Lifesteal
			int healAmt = Utility.FloatToInt((dmgObj.OriginalDmg + dmgObj.AdditionalDmg) * (BasePercentageLifesteal + LifestealPercentGainPerLvl * (_skillLvl - 1)));
			
			_unitEntity.DealDamageToTargetInDmgObj(dmgObj);
			
			// Get direction facing (alternating 45 degrees off the direction to the unit)
			Vector2 facing = Vector2.zero;
			// Rotates the direction toward the caster by +45° on even hits and -45° on odd ones,
			// so the returning projectiles fan out alternately.
			facing = Quaternion.AngleAxis( i%2 == 0 ? 45 : -45,Vector3.forward) * (_unitEntity.transform.position - target.transform.position).normalized;
			
			// Create homing entity, set listener
			GameObject homingGO = ObjectPoolManager.InstantiateGO(HomingEntity.gameObject,target.transform.position + perturb,Quaternion.identity);
			HomingProjectileEntity homingEntity = homingGO.GetComponent<HomingProjectileEntity>();
			
			homingEntity.VisualSize = 60f;
			homingEntity.Init(target,_unitEntity,
			                  facing, // facing
			                  800, // speed
			                  0, // how many passes
			                  30 // how wide it can turn
			                  , 80 // homing range
			                  , true // use direct dmg increase
			                  , 0f// dmg percent increase
			                  ,true // bypass shields
			                  , DamageType.FS);
			
			// The projectile's damage-increase field is reused to hold the heal amount that
			// HandleOnCollision reads back.
			homingEntity.DirectDamageIncrease = healAmt; // heal increase
			
			homingEntity.OnCollideWithUnit += HandleOnCollision;
			
			// Store in list
			_curHomingEntities.Add(homingEntity);
			
			t = 0f;
			while(t <= .1f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}
		
		// Wait until all homing entities are gone.
		bool hasActiveEntities = true;
		t = 0;
		// Each frame, the first projectile still active in its first 3 s keeps the loop waiting.
		// After 3 s, active projectiles are sent through HandleOnCollision, which heals and cleans
		// them up. The loop ends on a frame when the scan reaches the last entry and finds it
		// inactive.
		while(hasActiveEntities)
		{
			for(int i = 0; i < _curHomingEntities.Count; i++)
			{
				if(_curHomingEntities[i].gameObject.activeSelf)
				{
					if(t > 3)
					{
						HandleOnCollision(_unitEntity,_curHomingEntities[i]);
					}
					else
					{
						hasActiveEntities = true;
						break;
					}
				}
				else
				{
					if(i == _curHomingEntities.Count - 1)
					{
						hasActiveEntities = false;
					}
				}
			}
			t += Time.deltaTime;
			yield return null;
		}
		
		Deactivate();
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
	}
	
	void HandleOnCollision(UnitEntity unit,ProjectileEntity entity)
	{
		// Projectiles can touch other units on the way back; only contact with the caster heals
		// and ends them.
		if(unit != _unitEntity)
			return;
		
		// Only the matching projectile is unsubscribed, so the others keep listening for their own
		// arrival.
		for(int a = 0; a < _curHomingEntities.Count; a++)
		{
			if(_curHomingEntities[a] == entity as HomingProjectileEntity)
			{
				_curHomingEntities[a].OnCollideWithUnit -= HandleOnCollision;
			}
		}
		
		// Trigger Lifestealing on my entity
		unit.RecoverHealth(unit,this,entity.DirectDamageIncrease);
		
		entity.CleanUp();
	}
}
