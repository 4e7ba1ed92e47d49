/*
 * Friendship skill that breathes NumberOfWaves pooled cone projectiles from its unit. Each cone
 * hits NumberOfHitsPerShot times for a level-scaled share of ATK. ActivateEnumerator spawns one
 * cone per wave and, with AimAtNearest, first aims it at the nearest enemy. It waits
 * DelayBetweenWaves in fixed steps between waves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConeFS : FriendshipSkillBase 
{
	public int NumberOfHitsPerShot = 8;
	public int NumberOfWaves = 1;
	public float DelayBetweenHits = 0.02f;
	public float DelayBetweenWaves = 0.2f;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	/// <summary>
	/// The cone's rotation about z. With AimAtNearest, each wave overwrites this field, and it
	/// keeps the last aimed value afterwards.
	/// </summary>
	public float AngleOffset;
	public bool AimAtNearest;
	public ConeProjectileEntity ConePrefab;
	public bool ActivateOthersFS;
	
	private float _activeTillTime;
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Unleashes a conical breath of elemental fire that inflicts "+(NumberOfWaves*NumberOfHitsPerShot)+" rapid bouts of damage to enemies caught in the flames"+
			", each dealing "+((PercentageOfUnitAttack+(PercentGainPerLvl*(skillLvl-1))).ToString("#0.#%"))+" of this unit's ATK in damage.";
	}
	
	public override bool IsActive
	{
		get
		{
			return ( Time.time<_activeTillTime );
		}
	}
	
	public override void Activate ()
	{
		base.Activate ();

		// No extra margin is added here: the defaults give 1*0.2 + 8*0.02 = 0.36 s.
		_activeTillTime = (Time.time+(NumberOfWaves*DelayBetweenWaves))+(NumberOfHitsPerShot*DelayBetweenHits);
		
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator( ActivateEnumerator() );
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool( ConePrefab.gameObject, NumberOfWaves, true );
	}
	
	IEnumerator ActivateEnumerator()
	{
		for( int waveNum=0; waveNum<NumberOfWaves; waveNum++ )
		{
			if( _unitEntity==null )
			{
				break;
			}
			
			// With no enemy left to aim at, the coroutine ends and no further cones are spawned.
			if( AimAtNearest )
			{
				int _opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
				UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(_opposingTeam);
				
				UnitEntity nearest = null;
				float lastNearestSqrMagnitude = float.MaxValue;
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
				
				Vector2 targetDir = nearest.transform.position-_unitEntity.transform.position;
				// Unsigned angle from up, negated for targets on the right. An enemy due left
				// gives +90, so the cone points along -x.
				AngleOffset = Vector2.Angle(targetDir, Vector2.up);
				if( targetDir.x>0 )
				{
					AngleOffset *= -1;
				}
				
				
			}
			
			if( ActivateSkillSfx!=null ){
					tk2dUIAudioManager.Instance.Play( ActivateSkillSfx );
			}
			
			GameObject go = ObjectPoolManager.InstantiateGO( ConePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler( 0, 0, AngleOffset ) );
			
			ConeProjectileEntity cone = go.GetComponent<ConeProjectileEntity>();
			// Parenting keeps the cone attached to the unit as it moves.
			cone.transform.parent = _unitEntity.transform;
			// For example, level 3 with a base of 0.2 and a gain of 0.05 gives 0.2 + 2*0.05 = 0.3.
			cone.PercentOfUnitAtk = PercentageOfUnitAttack+((_skillLvl-1)*PercentGainPerLvl);
			cone.NumberOfHits = NumberOfHitsPerShot;
			cone.DelayBetwHits = DelayBetweenHits;
			cone.ActivateOthersFS = ActivateOthersFS;
			cone.Init( _unitEntity );
			
			// Listeners receive the cone after cone.Init, whereas ChargedBeamFS and ChargedBurstFS
			// notify before calling Init.
			if( OnInitialiseFSProjectile!=null )
			{
				OnInitialiseFSProjectile((FriendshipSkillEntity)cone);
			}
			
			if( DelayBetweenWaves>0 )
			{
				float t = 0f;
				while( t<=DelayBetweenWaves )
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
		}
	}
}
