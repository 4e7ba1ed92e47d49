/*
 * Friendship skill that lobs NumberOfShots pooled CatapultEntity projectiles at the enemy nearest
 * the unit. The projectile's blast radius and damage percentage grow with that enemy's squared
 * distance. Init prepares the projectile pool. Activate sets a time window and queues
 * ActivateEnumerator on the fixed-update controller, which spawns one projectile per
 * DelayBetweenShots. Each projectile is kept in _curEntities, so IsActive stays true while any of
 * them is still active after the window ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CatapultFS : FriendshipSkillBase 
{
	public float MinRadius=65;
	public float MaxRadius=250;
	public float MinRadiusRange = 100;
	public float MaxRadiusRange = 350;
	public float MinDamageMultiplier = 1;
	public float MaxDamageMultiplier = 2;
	public int NumberOfShots=1;
	public float DelayBetweenShots=0.7f;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	
	public CatapultEntity CatapultPrefab;
	
	private float _activeTillTime;
	/// <summary>
	/// Every projectile this skill has spawned since IsActive last found them all inactive and
	/// emptied the list.
	/// </summary>
	private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Lob "+NumberOfShots+(NumberOfShots>1 ? " projectiles" : " projectile")+" at the nearest enemy, dealing "
			+((PercentageOfUnitAttack+(PercentGainPerLvl*(skillLvl-1))).ToString("#0.#%"))+" of ATK as damage. Damage and area increases with distance travelled.";
	}
	
	public override bool IsActive
	{
		get
		{
			if( Time.time<_activeTillTime ){
				return true;
			}else{
				// Once the time window has passed, any tracked projectile whose GameObject is
				// still active keeps the skill active. When none are, the list is cleared.
				for( int a=0; a<_curEntities.Count; a++ ){
					if( _curEntities[a].gameObject.activeSelf==true ){
						return true;
					}
				}
				
				_curEntities.Clear();
				return false;
			}
		}
	}
	
	public override void Activate ()
	{
		base.Activate ();

		// With the defaults, one shot gives a window of 1*0.7 + 0.5 = 1.2 s after Activate.
		_activeTillTime = Time.time+(NumberOfShots*DelayBetweenShots)+0.5f;
		
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator( ActivateEnumerator() );
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool( CatapultPrefab.gameObject, 2 );
	}
	
	IEnumerator ActivateEnumerator()
	{
		int _opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
		UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(_opposingTeam);
		
		UnitEntity nearest = null;
		float lastNearestSqrMagnitude = float.MaxValue;
		
		// Linear scan for the smallest squared distance. Null slots are skipped, and if no enemy
		// remains the coroutine ends without firing.
		for( int i=0; i<targets.Length; i++ )
		{
			if( targets[i]==null ){
				continue;
			}
			float sqrMag = (targets[i].transform.position-_unitEntity.transform.position).sqrMagnitude;
			if( sqrMag<lastNearestSqrMagnitude )
			{
				nearest = targets[i];
				lastNearestSqrMagnitude = sqrMag;
			}
		}
		
		if( nearest==null ){
			yield break;
		}
		
		// Both bounds add the unit's own squared Radius. Mathf.Lerp clamps (d² -
		// minRangeSqr)/maxRangeSqr to 0..1. With Radius 0 and the defaults, an enemy 200 away
		// gives (40000-10000)/122500 ≈ 0.245, so radius ≈ 65 + 0.245*185 ≈ 110 and the multiplier
		// ≈ 1.245. Anything nearer than MinRadiusRange gets the minimums.
		float minRangeSqr = ( MinRadiusRange*MinRadiusRange )+( _unitEntity.Radius*_unitEntity.Radius );
		float maxRangeSqr = ( MaxRadiusRange*MaxRadiusRange )+( _unitEntity.Radius*_unitEntity.Radius );
		
		float radius = Mathf.Lerp( MinRadius, MaxRadius, (lastNearestSqrMagnitude-minRangeSqr)/maxRangeSqr );
		// A level-scaled ATK fraction (level 1 uses PercentageOfUnitAttack alone) multiplied by
		// the distance multiplier, then handed to CatapultEntity.Init.
		float damage = ( PercentageOfUnitAttack+( PercentGainPerLvl*( _skillLvl-1 ) ) )
			*Mathf.Lerp( MinDamageMultiplier, MaxDamageMultiplier, (lastNearestSqrMagnitude-minRangeSqr)/maxRangeSqr );
		
		int bulletNum = 0;
		while( bulletNum<NumberOfShots )
		{
			// Stops the volley if the unit has been destroyed during the wait between shots.
			if( _unitEntity==false )
			{
				yield break;
			}
			
			// For a WanJiaQiu user, each shot after the first re-picks the nearest enemy from the
			// same targets array and recomputes radius and damage. Other units keep firing at the
			// first target.
			if( bulletNum>0 && ( _unitEntity as WanJiaQiu )!=null )
			{
				nearest = null;
				lastNearestSqrMagnitude = float.MaxValue;
		
				for( int i=0; i<targets.Length; i++ )
				{
					if( targets[i]==null ){
						continue;
					}
					float sqrMag = (targets[i].transform.position-_unitEntity.transform.position).sqrMagnitude;
					if( sqrMag<lastNearestSqrMagnitude )
					{
						nearest = targets[i];
						lastNearestSqrMagnitude = sqrMag;
					}
				}
		
				if( nearest==null ){
					yield break;
				}
				
				minRangeSqr = ( MinRadiusRange*MinRadiusRange )+( _unitEntity.Radius*_unitEntity.Radius );
				maxRangeSqr = ( MaxRadiusRange*MaxRadiusRange )+( _unitEntity.Radius*_unitEntity.Radius );
		
				radius = Mathf.Lerp( MinRadius, MaxRadius, (lastNearestSqrMagnitude-minRangeSqr)/maxRangeSqr );
				damage = ( PercentageOfUnitAttack+( PercentGainPerLvl*( _skillLvl-1 ) ) )
					*Mathf.Lerp( MinDamageMultiplier, MaxDamageMultiplier, (lastNearestSqrMagnitude-minRangeSqr)/maxRangeSqr );
			}
			
			if( nearest==null )
			{
				yield break;
			}
			
			// The projectile starts at the unit and receives the target's position at the moment
			// of firing, along with MinRadius.
			GameObject go = ObjectPoolManager.InstantiateGO( CatapultPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
			
			CatapultEntity catapult = go.GetComponent<CatapultEntity>();

			catapult.Init(_unitEntity, nearest.transform.position, damage, radius, MinRadius);
			
			if( ActivateSkillSfx!=null ){
				tk2dUIAudioManager.Instance.Play( ActivateSkillSfx );
			}
			
			if( OnInitialiseFSProjectile!=null )
			{
				OnInitialiseFSProjectile((FriendshipSkillEntity)catapult);
			}
			
			_curEntities.Add(catapult);
			
			// Waits in fixed steps, adding Time.fixedDeltaTime per yield while t <=
			// DelayBetweenShots. With 0.7 and a 0.02 step, that is 36 yields.
			if( DelayBetweenShots>0 )
			{
				float t = 0;
				while( t<=DelayBetweenShots ){
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
			
			bulletNum++;
		}
	}
}
