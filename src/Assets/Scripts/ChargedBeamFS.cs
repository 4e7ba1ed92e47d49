/*
 * Friendship skill that fires rings or aimed volleys of pooled BeamProjectileEntity beams, each
 * hitting NumberOfHitsPerShot times. Init builds the beam pool and a seeded UnityRandom, and for a
 * CreepUnit also hooks turn changes and removal from the game. On each turn change where this
 * skill's cooldown slot reads 1, HandleOnTurnChange lays warning indicators along the beam
 * directions. ActivateEnumerator clears those indicators, then spawns NumberOfWaves waves of
 * NumberOfShots beams. HandleOnDeath removes the indicators if the creep leaves play.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ChargedBeamFS : FriendshipSkillBase 
{
	public float Radius = 40;
	public int NumberOfHitsPerShot = 3;
	public int NumberOfShots = 8;
	public int NumberOfWaves = 1;
	public float DelayBetweenHits = 0.05f;
	public float DelayBetweenWaves = 0.5f;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	public float AngleOffset;
	public bool Direct;
	public float DelayBetweenShots;
	
	public BeamProjectileEntity BeamSpritePrefab;
	
	public WarningIndicatorEntity WarningIndicatorPrefab;
	
	private float _activeTillTime;
	/// <summary>
	/// Seeded from UnitIdx plus the setup's RandomSeed. It is used only to pick the Direct target.
	/// </summary>
	private UnityRandom _random;
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Shoots "+((NumberOfShots*NumberOfWaves)+((NumberOfShots*NumberOfWaves)>1 ? " energy beams" : " energy beam"))+" each dealing "
			+(((PercentageOfUnitAttack+(PercentGainPerLvl*(skillLvl-1)))*NumberOfHitsPerShot).ToString("#0.#%"))+" of ATK as damage.";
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

		// With the defaults: (1-1)*0.5 + 1*3*0.05 + 0.5 = 0.65 s after Activate.
		_activeTillTime = ( Time.time+(( NumberOfWaves -1 )*DelayBetweenWaves )+( NumberOfWaves*NumberOfHitsPerShot*DelayBetweenHits )+0.5f );
		
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator( ActivateEnumerator() );
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool( BeamSpritePrefab.gameObject, NumberOfShots*NumberOfWaves );
		_random = new UnityRandom( unitEntity.UnitIdx+CoreGameManager.Setup.RandomSeed );
		
		CreepUnit creep = unitEntity as CreepUnit;
		
		if( creep==null ){
			return;
		}
		creep.OnRemoveFromGame += HandleOnDeath;
		CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChange;
		
		ObjectPoolManager.CreatePool( WarningIndicatorPrefab.gameObject, 5 );
	}
	
	void OnDestroy()
	{
		if( CoreGameManager.Reference )
		{
			CoreGameManager.Reference.OnTurnChanged -= HandleOnTurnChange;
		}
	}
	
	void HandleOnTurnChange()
	{
		if( !_unitEntity )
		{
			return;
		}
		
		int ss = -1;
		
		CreepUnit creep = _unitEntity as CreepUnit;
		if( !creep )
		{
			return;
		}
		
		// Finds this skill's index in the creep's FSSkills so its cooldown slot can be read. If
		// the skill is not found, no indicators are shown.
		for( int i=0; i<creep.FSSkills.Length; i++ )
		{
			if( creep.FSSkills[i].Equals( this ) )
			{
				ss = i;
				break;
			}
		}
		
		if( ss<0 ){
			return;
		}
		
		// Indicators are spawned only on turn changes where this cooldown slot is exactly 1.
		if( creep.AttackSkillsCooldown[ss]!=1 ){
			return;
		}
		
		// Spreads the shots evenly from AngleOffset: 8 shots give 45° steps. This matches the
		// non-Direct beam angles in ActivateEnumerator.
		float angleIncrements = 360f/NumberOfShots;
		float angle = AngleOffset;
		for( int i=0; i<NumberOfShots; i++ )
		{
			// Rotating up by angle about z gives the beam direction. Subtracting 90 from that
			// direction's Atan2 heading turns the indicator's up axis onto it.
			Vector2 offsetDir = Quaternion.AngleAxis( angle, Vector3.forward )*Vector3.up;
			Vector3 indicatorPos = _unitEntity.transform.position;
			indicatorPos.z += 1;
			WarningIndicatorEntity entity = Instantiate( WarningIndicatorPrefab, indicatorPos, Quaternion.Euler( 0, 0, Mathf.Atan2( offsetDir.y, offsetDir.x )*Mathf.Rad2Deg-90 ) ) as WarningIndicatorEntity;
			// The strip is Radius*2 wide and 2000 long, and is pushed out by the unit data's
			// Radius. Parenting it to the creep makes it follow the unit.
			entity.IndicatorSprite.dimensions = new Vector2( Radius*2, 2000 );
			
			entity.IndicatorSprite.transform.localPosition = new Vector3( 0, _unitEntity.AssignedUnitData.Radius, 0 );
			entity.transform.parent = creep.transform;
			entity.MasksGO.SetActive(false);
			
			_curEntities.Add(entity);
			
			angle += angleIncrements;
		}
		
		for( int i=0; i<_curEntities.Count; i++ )
		{
			_curEntities[i].Activate( 0.1f, 0.5f );
		}
	}
	
	void HandleOnDeath( UnitEntity unit )
	{
		for( int i=0; i<_curEntities.Count; i++ )
		{
			if( _curEntities[i]==null ){
				continue;
			}
			
			_curEntities[i].transform.parent = null;
			_curEntities[i].CleanUp();
		}
		
		_curEntities.Clear();
		CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChange;
	}	
	
	/// <summary>
	/// Warning indicators created by HandleOnTurnChange. Both ActivateEnumerator and HandleOnDeath
	/// clean them up and empty the list.
	/// </summary>
	List<WarningIndicatorEntity> _curEntities = new List<WarningIndicatorEntity>();
	IEnumerator ActivateEnumerator()
	{
		// Clears the indicators before firing, so they show only until the beams appear.
		for( int i=0; i<_curEntities.Count; i++ )
		{
			_curEntities[i].CleanUp();
		}
		
		_curEntities.Clear();
	
		float angleIncrements = 360f/NumberOfShots;
		
		UnitEntity target = null;
		if( Direct )
		{
			int _opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
			UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(_opposingTeam);
			
			// Picks a random enemy slot, then retries up to 50 more times while the pick is null.
			// If the target is still null, the first Direct beam ends the coroutine.
			if( targets.Length>0 )
			{
				target = targets[_random.Range( 0, targets.Length)];
			}
				
			for( int i=0; i<50 && target==null; i++ )
			{
				target = targets[_random.Range( 0, targets.Length)];
			}
		}
		
		for( int waveNum=0; waveNum<NumberOfWaves; waveNum++ )
		{
			if( waveNum>0 )
			{
				float t = 0f;
				while( t<=DelayBetweenWaves )
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
		
			// Skips the remaining waves if the unit is gone after the wait.
			if( _unitEntity==null )
			{
				break;
			}
			
			float angle = AngleOffset;
			for( int bulletNum=0; bulletNum<NumberOfShots; bulletNum++ )
			{
				if( Direct )
				{
					if( target==null )
					{
						yield break;
					}
					
					// Vector2.Angle is unsigned (0..180), so it is negated for targets on the
					// right. A target due right gives 90, then -90, which rotates up onto +x.
					// Every beam in a Direct volley aims at the same target.
					Vector2 targetDir = target.transform.position-_unitEntity.transform.position;
					angle = Vector2.Angle(targetDir, Vector2.up);
					if( targetDir.x>0 )
					{
						angle *= -1;
					}
				}
			
				if( ActivateSkillSfx!=null ){
					tk2dUIAudioManager.Instance.Play( ActivateSkillSfx );
				}
			
				GameObject go = ObjectPoolManager.InstantiateGO( BeamSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler( 0, 0, angle ) );
			
				BeamProjectileEntity beam = go.GetComponent<BeamProjectileEntity>();
			
				if( OnInitialiseFSProjectile!=null )
				{
					OnInitialiseFSProjectile((FriendshipSkillEntity)beam);
				}
			
				// Damage is floored to whole points: the level-scaled percentage times TotGongJi.
				// For example, 0.5*101 = 50.5 becomes 50.
				beam.Damage = Mathf.FloorToInt( ( PercentageOfUnitAttack+( PercentGainPerLvl*(_skillLvl-1)))*_unitEntity.TotGongJi );
				beam.NumberOfHits = NumberOfHitsPerShot;
				beam.DelayBetwHits = DelayBetweenHits;
			
				beam.Init( _unitEntity, Radius, DamageType.FS );
			
				angle += angleIncrements;
				
				if( DelayBetweenShots>0 )
				{
					float t = 0f;
					while( t<=DelayBetweenShots )
					{
						yield return null;
						t += Time.fixedDeltaTime;
					}
				}
			}
		}
	}
}
