/*
 * Friendship skill that, once activated, makes each collision of its WanJiaQiu unit with an enemy
 * play a hit effect and sound and deal level-scaled ATK damage, until the player's turn ends.
 */
using UnityEngine;

public class ChargeFS : FriendshipSkillBase 
{
	public float PercentageOfUnitAttack = 1;
	public float PercentGainPerLvl = 0.1f;
	
	/// <summary>
	/// Set by Activate and cleared by HandleOnTurnChanged when the player's turn ends. The
	/// collision handler does nothing while this is false.
	/// </summary>
	private bool _enable;
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Deals "+((PercentageOfUnitAttack+(PercentGainPerLvl*(skillLvl-1))).ToString("#0.#%"))+" of ATK as damage"
			+" when bumped into enemies by other spheres.";
	}
	
	public override void Activate ()
	{
		base.Activate ();
		
		_enable = true;
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		CoreGameManager.Instance.OnPlayerTurnEnd += HandleOnTurnChanged;
		
		// Init requires the unit to be a WanJiaQiu. The lambda captures skillLvl from this call,
		// so collision damage always uses the level given at Init.
		WanJiaQiu userUnit = unitEntity as WanJiaQiu;
		userUnit.CollidedWithEnemyUnit += ( UnitEntity obj, Vector2 boundsPos ) =>
	{
			if( _enable==false )
			{
				return;
			}
			
			if( userUnit.HitPrefab!=null )
			{
				var go = ObjectPoolManager.InstantiateGO( userUnit.HitPrefab, new Vector3( boundsPos.x, boundsPos.y, WanJiaQiu.HIT_EFFECT_Z_LAYER ), Quaternion.identity );
				PooledAnimationEffect hitEffect = go.GetComponent<PooledAnimationEffect>();
				hitEffect.transform.position = new Vector3( boundsPos.x, boundsPos.y, WanJiaQiu.HIT_EFFECT_Z_LAYER );
				hitEffect.Activate();
			}
			
			tk2dUIAudioManager.Instance.Play( userUnit.StrikeHitSfx );
			DamageObject dmgObj = userUnit.CreateDamageObj( obj, boundsPos, PercentageOfUnitAttack+( PercentGainPerLvl*( skillLvl-1 ) ), DamageType.FS);
			userUnit.DealDamageToTargetInDmgObj(dmgObj);
		};
	}
	
	void HandleOnTurnChanged()
	{
		_enable = false;
	}
}
