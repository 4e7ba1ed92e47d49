/*
 * Throws a set number of spinning projectiles one after another, each aimed at a randomly chosen
 * enemy. Activate sets a time window and starts ActivateEnumerator on the fixed update controller.
 * The enumerator waits DelayBetweenShots before every shot except the first and picks a target
 * each time. It spawns a pooled projectile whose damage is a percentage of the caster's ATK.
 * IsActive reports the skill as busy during the window or while tracked projectiles remain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Spinning assault.
/// Triggers X number of bullet shots shortly in succession
/// </summary>
public class SpinningAssaultSS : SpecialSkillBase 
{
	#region Tweaker Parameters
	public int NumberOfShots = 8;
	public AudioClip ActivateSkillSfx;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	public float ProjectileLifetime;
	public float DelayBetweenShots;
	#endregion
	
	#region Prefabs
	public SpinningProjectileEntity ProjectilePrefab;
	#endregion
	
	float _activeTillTime;
	public override bool IsActive {
		get {
			// With 8 shots and a 0.2 s delay, the window is 0.5 + 1.6 = 2.1 s after activation.
			if(Time.time < _activeTillTime)
			{
				return true;
			}
			else if(_curProjectiles.Count > 0)
			{
				return true;
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// Cleared at the end of ActivateEnumerator, leaving IsActive to depend on the time window
	/// alone.
	/// </summary>
	List<SpinningProjectileEntity> _curProjectiles = new List<SpinningProjectileEntity>();
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Throws " + NumberOfShots + " spinning " + ( NumberOfShots > 1 ? "staves" : "staff") + " at random enemies, dealing " + 
			( PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK as damage to all enemies hit." ;
	}
	
	public override void Activate ()
	{
		base.Activate ();
		
		_activeTillTime = Time.time + .5f + NumberOfShots * DelayBetweenShots;
		
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		
		ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject,NumberOfShots);
	}
	
	IEnumerator ActivateEnumerator()
	{
		yield return Utility.WaitForFixedUpdate;
		
		int bulletNum = 0;
		
		// Loop through and create bullets based on set delay
		while(bulletNum < NumberOfShots)
		{
			if(bulletNum > 0)
			{
				float t = 0;
				while(t <= DelayBetweenShots)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
			
			// if casting unit is dead, end skill
			if(!_unitEntity)
			{
				yield break;
			}

			// Pick a random enemy to shoot at
			
			// Determine the angle to shoot based on its sprite facing
			float angle = 0;
			UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
			int rand = UnityRandom.Instance.Range(0,enemyUnits.Length);
			if(enemyUnits[rand] != null && enemyUnits[rand].transform != null)
			{
				// Shoot
				Vector2 targetDir = enemyUnits[rand].transform.position - _unitEntity.transform.position;
				// Vector2.Angle is unsigned (0 to 180° from up), so it is negated when the target
				// is to the right. Rotating up by a positive angle about z turns it left: a target
				// straight right gives 90°, flipped to -90°, which rotates up to (1, 0).
				angle = Vector2.Angle(targetDir,Vector2.up);
				if(targetDir.x > 0)
					angle *= -1f;
			}
			else
			{
				// If the random slot is empty, the slots are walked in a circle from the next
				// index back to the start, and the first live enemy is used. If none is found, the
				// angle stays 0 and the shot goes straight up.
				for(int i = (rand + 1) % enemyUnits.Length; i != rand; i = (i + 1) % enemyUnits.Length)
				{
					if(enemyUnits[i] != null && enemyUnits[i].transform != null)
					{
						Vector2 targetDir = enemyUnits[i].transform.position - _unitEntity.transform.position;
						angle = Vector2.Angle(targetDir,Vector2.up);
						if(targetDir.x > 0)
							angle *= -1f;
						break;
					}
				}
			}
			
			// Play activation sound
			if(ActivateSkillSfx != null)
			{
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			}
			
			Vector2 facing = Quaternion.AngleAxis(angle,Vector3.forward) * Vector3.up;
			GameObject go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject,_unitEntity.transform.position, Quaternion.identity);
			
			SpinningProjectileEntity projectile = go.GetComponent<SpinningProjectileEntity>();
			
			projectile.Duration = ProjectileLifetime;
			projectile.Init(	
			                _unitEntity,
			                facing,
			                700,
			                ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity), 
			                true,
			                100, 
			                true, 
			                1f,
			                DamageType.SS);
			
			
			bulletNum ++;
		}
		
		// Polls once per frame; it stops when the scan reaches the last entry with no active
		// projectile found before it.
		bool _hasActiveProjectile = true;
		while(_hasActiveProjectile)
		{
			for(int i = 0; i < _curProjectiles.Count; i++)
			{
				if(_curProjectiles[i].gameObject.activeSelf)
				{
					_hasActiveProjectile = true;
					break;
				}
				else if(i == _curProjectiles.Count - 1)
				{
					_hasActiveProjectile = false;
				}
			}
			
			yield return null;
		}
		_curProjectiles.Clear();
	}

}
