/*
 * Fires a timed series of area explosions centred on the owning unit, each hitting enemies several
 * times. For creep owners it also shows a warning ring on the turn the skill is about to come off
 * cooldown. Activate sets an active window and queues ActivateEnumerator on the fixed-update
 * controller. That enumerator spawns one pooled ExplosionEntity per shot and removes the warning
 * ring after the last one. Init must run first: it builds the explosion pool and, for creeps only,
 * subscribes to turn changes and to the unit's removal so the ring can be shown and later torn
 * down.
 */
using UnityEngine;
using System.Collections;

public class BlazingBurstFS: FriendshipSkillBase
{
	public ModifierTypeEnum DamageModifier;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	
	public float Radius = 40;
	public int NumberOfHitsPerShot = 3;
	public int NumberOfShots = 8;
	public float DelayBetweenHits = 0.05f;
	public float DelayBetweenShots = 0.05f;
	public bool ActivateOtherFS;
	
	public int VisualIntensity = 1;
	public ExplosionEntity ExplosionPrefab;
	public WarningIndicatorEntity WarningIndicatorPrefab;
	
	private WarningIndicatorEntity curEntity = null;

	private float _activeTillTime;
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		// Percentages use the "#0.#%" format, which multiplies by 100. Base 0.5 with gain 0.1 at
		// level 3 and 3 hits gives (0.5 + 0.2) * 3 = 2.1, shown as "210%". Per-level gain starts
		// counting above level 1.
		return "Ignites the surrounding air in a small radius "+NumberOfShots+(NumberOfShots > 1 ? " times" : " time")+", dealing " + ((NumberOfHitsPerShot)*(PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl-1)))).ToString("#0.#%") + " of this unit's " + ModifierTypeHelper.ToString(DamageModifier) + " in damage to each enemy caught in the explosion." 
			+ (ActivateOtherFS ? " Teammates in the radius have their support skills triggered." : string.Empty);	
	}
	
	public override bool IsActive {
		get {
			return Time.time < _activeTillTime;
		}
	}
		
	public override void Activate ()
	{
		base.Activate ();
		// The window covers every shot delay, every hit delay and half a second; with the defaults
		// 8*0.05 + 3*0.05 + 0.5 = 1.05 seconds.
		_activeTillTime = Time.time + (NumberOfShots * DelayBetweenShots) + (NumberOfHitsPerShot * DelayBetweenHits) + 0.5f;
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(ExplosionPrefab.gameObject, 10, false);
		
		//if unit is creep, spawn a warning around creep to indicate the unit's radius on its next action
		CreepUnit creepUnit = unitEntity as CreepUnit;
		if(creepUnit == null)
			return;
		creepUnit.OnRemoveFromGame += HandleOnDeath;
		CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChange;
	}
	
	void OnDestroy()
	{
		if(CoreGameManager.Reference)
		{
			CoreGameManager.Reference.OnTurnChanged -= HandleOnTurnChange;
		}
	}
	
	private void HandleOnTurnChange ()
	{
		CreepUnit creepUnit = _unitEntity as CreepUnit;
		int skillIdx = -1;
		
		if(!creepUnit)
			return;
		
		// Finds the slot this skill occupies so the matching cooldown entry can be read; if it is
		// not found, no ring is shown.
		for(int i = 0; i < creepUnit.FSSkills.Length; ++i)
		{
			if(creepUnit.FSSkills[i].Equals(this))
			{
				skillIdx = i;
				break;
			}
		}
		
		if(skillIdx < 0)
			return;
		
		// The ring is shown only when this skill's cooldown counter reads exactly 1.
		if(creepUnit.AttackSkillsCooldown[skillIdx] != 1)
			return;
		
		// At most one ring exists at a time, and it is parented to the creep so it follows it.
		if(curEntity == null && _unitEntity)
		{
			Vector3 pos = _unitEntity.transform.position;
			pos.z += 1f;
			curEntity = Instantiate(WarningIndicatorPrefab, pos, Quaternion.identity) as WarningIndicatorEntity;
			// Ring radius adds the skill radius to the creep's diagonal from its radius and half
			// height. Radius 40 with creep radius 30 and half height 40 gives 40 + 50 = 90, so the
			// sprite is 189.9 across.
			float rad = Radius + Mathf.Sqrt(creepUnit.Radius*creepUnit.Radius + creepUnit.HalfHeight*creepUnit.HalfHeight);
			curEntity.IndicatorSprite.dimensions = new Vector2(rad*2.11f, rad*2.11f);
			curEntity.MasksGO.SetActive(false);
			curEntity.transform.parent = creepUnit.transform;
			curEntity.Activate(0.2f, 0.35f);
		}
	}
	
	private void HandleOnDeath(UnitEntity unit)
	{
		if(curEntity)
		{
			// Unparented before cleanup so it is no longer tied to the removed unit.
			curEntity.transform.parent = null;
			curEntity.CleanUp();
		}
		
		// Unsubscribes so later turn changes no longer reach this skill after its unit leaves the
		// game.
		CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChange;
	}
	
	private IEnumerator ActivateEnumerator()
	{
		for(int i = 0; i < NumberOfShots; ++i)
		{
			// Waits between shots by adding one fixed time step per yield. Because the test is <=,
			// a 0.05 delay at a 0.02 step takes three ticks.
			if(i > 0)
			{
				float t = 0;
				while(t <= DelayBetweenShots)
				{
					yield return null;
					t+= Time.fixedDeltaTime;
				}
			}
			// Stops the remaining shots if the owner is gone.
			if(_unitEntity == null)
				break;
			
			if(ActivateSkillSfx != null)
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			
			GameObject go = ObjectPoolManager.InstantiateGO(ExplosionPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
			ExplosionEntity explosion = go.GetComponent<ExplosionEntity>();
			if(OnInitialiseFSProjectile != null)
				OnInitialiseFSProjectile(explosion);
			explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl-1)), _unitEntity);
			explosion.NumberOfHits = NumberOfHitsPerShot;
			explosion.DelayBetwHits = DelayBetweenHits;
			explosion.ActivateOthersFS = ActivateOtherFS;
			
			// Explosion reach grows with the owner's size. A WanJiaQiu adds its Radius; any other
			// owner is treated as a creep and adds the same diagonal used for the warning ring.
			float radius = Radius;
			WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
			if(userUnit)
			{
				radius+= userUnit.Radius;
			}
			else
			{
				CreepUnit creepUnit = _unitEntity as CreepUnit;
				radius+= Mathf.Sqrt(creepUnit.Radius*creepUnit.Radius + creepUnit.HalfHeight*creepUnit.HalfHeight);
			}
			explosion.Init(_unitEntity, radius);
			explosion.VisualIntensity = VisualIntensity;
		}
		
		// Removes the warning ring once the shots are done or the owner is gone.
		if(curEntity)
		{
			curEntity.CleanUp();
		}
	}
}
