/*
 * Fires waves of straight projectiles in a fan aimed at a randomly chosen enemy. Activate opens a
 * half-second window and queues ActivateEnumerator on the fixed-update controller. Each wave picks
 * a fresh target, spawns the centre projectile and then symmetric side pairs, and records every
 * projectile in _curProjectiles. IsActive reads that list, so the skill stays active until every
 * spawned projectile has been deactivated. Init must run before Activate to seed the random
 * generator from the unit and build the projectile pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArrowVolleyFS: FriendshipSkillBase
{
	public float Speed;
	public bool RotateToFacing;
	public bool ProjectilePersistThroughCollision;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	public ProjectileEntity ProjectilePrefab;
	
	public float Radius = 1f;
	public float AngleSpread = 17.5f;
	public int NumberOfSideShots = 1;
	public int NumberOfWaves = 1;
	public float DelayBetweenWaves = 10f;
	
	private float _activeTillTime;
	
	private List<ProjectileEntity> _curProjectiles = new List<ProjectileEntity>();
	private UnityRandom _rand = new UnityRandom();
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		// Only the wording changes with the object's name; the counts are the same. There is one
		// centre projectile plus two per side shot, so NumberOfSideShots 1 gives 3.
		if(name.Contains("Arrow"))
			return "Fires a fan of " +(1 + NumberOfSideShots * 2)+" arrows centred on a random enemy " + NumberOfWaves + " " + (NumberOfWaves > 1 ? "times" : "time") + ", each dealing " +(PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl-1))).ToString("#0.#%")+" of this unit's ATK as damage.";
		else if(name.Contains("Feather"))
			return "Fires a fan of " +(1 + NumberOfSideShots * 2)+" feathers centred on a random enemy " + NumberOfWaves + " " + (NumberOfWaves > 1 ? "times" : "time") + ", each dealing " +(PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl-1))).ToString("#0.#%")+" of this unit's ATK as damage.";
		else
			return "Fires a fan of " +(1 + NumberOfSideShots * 2)+" projectiles centred on a random enemy " + NumberOfWaves + " " + (NumberOfWaves > 1 ? "times" : "time") + ", each dealing " +(PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl-1))).ToString("#0.#%")+" of this unit's ATK as damage.";
	}
	
	public override bool IsActive {
		get {
			if(Time.time < _activeTillTime)
				return true;
			// Returns true as soon as any recorded projectile object is still active. Only when
			// the scan reaches the last entry with none active is the list cleared, which ends the
			// outer loop.
			while(_curProjectiles.Count > 0)
			{
				for(int i = 0; i < _curProjectiles.Count; ++i)
				{
					if(_curProjectiles[i].gameObject.activeSelf)
						return true;
					
					
					if(i == _curProjectiles.Count - 1)
						_curProjectiles.Clear();
				}
			}
			return false;
		}
	}
	
	public override void Activate ()
	{
		base.Activate ();
		_activeTillTime = Time.time + 0.5f;// or for 0.5 sec whichever is the longer time
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		_rand = new UnityRandom(unitEntity.UGongJi);
		ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, 10, false);
	}
	
	private IEnumerator ActivateEnumerator()
	{
		// Waits one fixed update before the first wave.
		yield return Utility.WaitForFixedUpdate;
		int waveNum = 0;
		while(waveNum < NumberOfWaves)
		{
			if(waveNum > 0)
			{
				float t = 0;
				// The delay is counted in accumulated fixed time steps, so DelayBetweenWaves is in
				// seconds of fixed simulation time.
				while(t <= DelayBetweenWaves)
				{
					yield return null;
					t+= Time.fixedDeltaTime;
				}
			}
			if(!_unitEntity)
				yield break;
			UnitEntity target = null;
			
			
			UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
			// Starts at a random index and walks the array circularly, taking the first non-null
			// enemy. With 4 enemies and start 2, the order checked is 2, 3, 0, 1.
			int randomIdx = _rand.Range(0, enemyUnits.Length);
			for(int i = 0; i < enemyUnits.Length; ++i)
			{
				int idx = (i + randomIdx) % enemyUnits.Length;
				if(target == null && enemyUnits[idx] != null)
				{
					target =  enemyUnits[idx];
					break;
				}
			}
				
			// If no enemy is found, the whole skill ends and any remaining waves are skipped.
			if(target == null)
				yield break;
						
			float mainProjectileAngle = 0;
			
			Vector2 targetDir = (Vector2)(target.transform.position - _unitEntity.transform.position);
			// Vector2.Angle is unsigned, so it is negated when the target lies to the right;
			// rotating up about z by that angle then points at the target. A target straight to
			// the right gives 90, negated to -90, which turns up into (1, 0).
			mainProjectileAngle = Vector2.Angle(targetDir, Vector2.up);
			if(targetDir.x > 0)
				mainProjectileAngle *= -1;
			
		
			if(ActivateSkillSfx != null)
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
						
			Vector2 facing = Quaternion.AngleAxis(mainProjectileAngle, Vector3.forward) * Vector3.up;
			GameObject go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
			ProjectileEntity projectile = go.GetComponent<ProjectileEntity>();
			projectile.ActivateOthersFS = false;
			// Damage always uses ATK, scaled by the base percentage plus the per-level gain.
			projectile.Init(_unitEntity, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl-1)), _unitEntity),
				RotateToFacing, 0, ProjectilePersistThroughCollision, Radius, DamageType.FS);	
			if(OnInitialiseFSProjectile != null)
				OnInitialiseFSProjectile(projectile);
			_curProjectiles.Add(projectile);
					
			float angleOffset = AngleSpread;
			// Each side shot adds a mirrored pair at plus and minus the current offset, and the
			// offset grows by AngleSpread per pair. Two side shots with 17.5 give angles of 0,
			// ±17.5 and ±35 from the centre.
			for(int bulletNum = 0; bulletNum < NumberOfSideShots; ++bulletNum)
			{
				for(int i = 0; i < 2; ++i)
				{
					facing = Quaternion.AngleAxis(mainProjectileAngle + (i == 0 ? angleOffset : -angleOffset), Vector3.forward) * Vector3.up;
					go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
					projectile = go.GetComponent<ProjectileEntity>();
					projectile.ActivateOthersFS = false;
					projectile.Init(_unitEntity, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl-1)), _unitEntity),
						RotateToFacing, 0, ProjectilePersistThroughCollision, Radius, DamageType.FS);	
					if(OnInitialiseFSProjectile != null)
						OnInitialiseFSProjectile(projectile);
					_curProjectiles.Add(projectile);
				}
			
				angleOffset += AngleSpread;
			}
			++waveNum;
		}
	}
}
