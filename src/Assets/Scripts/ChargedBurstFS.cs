/*
 * Friendship skill that sets off NumberOfShots pooled explosions centred on its unit. Each
 * explosion hits NumberOfHitsPerShot times for damage based on the stat chosen by DamageModifier.
 * For a CreepUnit, Init hooks turn changes and removal from the game. A single circular warning
 * indicator appears on turn changes where this skill's cooldown slot is 1. It is cleaned up after
 * the explosions are spawned or when the creep leaves play.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ChargedBurstFS : FriendshipSkillBase 
{
	public ModifierTypeEnum DamageModifier;
	public float Radius = 40;
	public int NumberOfHitsPerShot = 3;
	public int NumberOfShots = 8;
	public float DelayBetweenHits = 0.05f;
	public float DelayBetweenShots = 0.05f;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	
	public bool ActivateOtherFS;
	
	public ExplosionEntity ExplosionPrefab;
	
	public WarningIndicatorEntity WarningIndicatorPrefab;
	/// <summary>
	/// The one live warning indicator. HandleOnTurnChange makes a new one only while this is null.
	/// </summary>
	WarningIndicatorEntity curEntity;
	
	private float _activeTillTime;
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Ignites the surrounding air in a small radius "+
			NumberOfShots+
			(NumberOfShots>1 ? " times" : " time")+", dealing "+
			((NumberOfHitsPerShot*(PercentageOfUnitAttack+(PercentGainPerLvl*(skillLvl-1)))).ToString("#0.#%"))+
			" of this unit's "+ModifierTypeHelper.ToString(DamageModifier)+
			" in damage to each enemy caught in the explosion.";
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

		// With the defaults: 8*0.05 + 3*0.05 + 0.5 = 1.05 s.
		_activeTillTime = ( Time.time+(NumberOfShots*DelayBetweenShots)+(NumberOfHitsPerShot*DelayBetweenHits)+0.5f );
		
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator( ActivateEnumerator() );	
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool( ExplosionPrefab.gameObject, 10 );
		
		CreepUnit creep = unitEntity as CreepUnit;

		
		if( creep==null ){
			return;
		}
		creep.OnRemoveFromGame += HandleOnDeath;
		CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChange;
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
		CreepUnit creep = _unitEntity as CreepUnit;

		int skillIdx = -1;
		
		if( !creep )
		{
			return;
		}
		
		for( int i=0; i<creep.FSSkills.Length; i++ )
		{
			if( creep.FSSkills[i].Equals( this ) )
			{
				skillIdx = i;
				break;
			}
		}
		
		if( skillIdx<0 ){
			return;
		}
		
		if( creep.AttackSkillsCooldown[skillIdx]!=1 ){
			return;
		}
		
		if( curEntity==null && _unitEntity )
		{
			Vector3 indicatorPos = _unitEntity.transform.position;
			indicatorPos.z += 1;
			curEntity = Instantiate( WarningIndicatorPrefab, indicatorPos, Quaternion.identity ) as WarningIndicatorEntity;
			// For creeps, the reach adds the half-diagonal of the creep's radius and half-height,
			// the same value the explosions use. Radius 40 with a creep radius of 30 and
			// half-height of 40 gives 40 + 50 = 90, so the indicator is drawn 90*2.11 ≈ 190
			// across.
			float hypotenuse = Radius;
			if( creep!=null ){
				hypotenuse += Mathf.Sqrt( ( creep.Radius*creep.Radius )+( creep.HalfHeight*creep.HalfHeight ) );
			}
			
			curEntity.IndicatorSprite.dimensions = new Vector2( hypotenuse*2.11f, hypotenuse*2.11f );
			curEntity.MasksGO.SetActive(false);
			
			curEntity.transform.parent = creep.transform;
			curEntity.Activate( 0.2f, 0.35f );
		}
	}
	
	void HandleOnDeath( UnitEntity unit )
	{
		if( curEntity )
		{
			curEntity.transform.parent = null;
			curEntity.CleanUp();
		}
		CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChange;
	}
	
	IEnumerator ActivateEnumerator()
	{
		CreepUnit creep = _unitEntity as CreepUnit;

		// Every explosion after the first waits DelayBetweenShots in fixed steps, and the unit is
		// re-checked after each wait.
		for( int i=0; i<NumberOfShots; i++ )
		{
			if( i>0 )
			{
				float t = 0f;
				while( t<=DelayBetweenShots )
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}
			
			if( _unitEntity==null )
			{
				break;
			}
	
			if( ActivateSkillSfx!=null ){
				tk2dUIAudioManager.Instance.Play( ActivateSkillSfx );
			}
			
			GameObject go = ObjectPoolManager.InstantiateGO( ExplosionPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity );
			
			ExplosionEntity explosion = go.GetComponent<ExplosionEntity>();

			if( OnInitialiseFSProjectile!=null )
			{
				OnInitialiseFSProjectile((FriendshipSkillEntity)explosion);
			}
				
			// Damage comes from ModifierTypeHelper, using DamageModifier and the level-scaled
			// percentage rather than reading an attack stat here.
			explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier( DamageModifier, ( PercentageOfUnitAttack+(PercentGainPerLvl*(_skillLvl-1))), _unitEntity );
			explosion.NumberOfHits = NumberOfHitsPerShot;
			explosion.DelayBetwHits = DelayBetweenHits;
			explosion.ActivateOthersFS = ActivateOtherFS;
			
			float hypotenuse = Radius;
			if( creep!=null ){
				hypotenuse += Mathf.Sqrt( ( creep.Radius*creep.Radius )+( creep.HalfHeight*creep.HalfHeight ) );
			}
			explosion.Init( _unitEntity, hypotenuse );
		}
		
		// Removes the indicator once the loop ends, whether every explosion was spawned or the
		// unit vanished early.
		if( curEntity )
		{
			curEntity.CleanUp();
		}
	}
}
