/*
 * Drops a set number of pooled explosion objects at random spots, each dealing damage based on a
 * chosen stat of the caster. Init creates the pool and a random generator seeded from the unit
 * index and the game's seed, so positions repeat for the same setup. ActivateCoroutine disables
 * input and spawns one storm every 0.3 s of fixed time. It then polls until every storm object is
 * inactive before deactivating, clearing the list and restoring input. GetDescription only changes
 * the projectile wording by ElementModifier.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// Storm SS: Summon objects that rain down on random places
/// Each one deals damage just like regular attacks to all enemies hit (+ elemental bonuses)
/// </summary>
public class StormSS : SpecialSkillBase 
{
	public ElementEnum ElementModifier;
	public ModifierTypeEnum DamageModifier;
	public float BasePercentage;
	public float PercentGainPerLvl = 10f;
	public int NumberToSpawn;
	/// <summary>
	/// Passed to each storm's Init as its animation radius.
	/// </summary>
	public float AnimationRadius = 200;
	
	public StormExplosionEntity StormPrefab;
	
	UnityRandom _random;
	
	#region implemented abstract members of SpecialSkillBase
	
	/// <summary>
	/// Storms from the current activation, polled for completion and cleared afterward, so the next
	/// activation starts with an empty list.
	/// </summary>
	List<StormExplosionEntity> _activeEntities = new List<StormExplosionEntity>();
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		if(ElementModifier == ElementEnum.Fire)
			return "Summons " + NumberToSpawn + " fiery meteors that rain down on random locations, dealing " +
				(BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
		else if(ElementModifier == ElementEnum.Water)
			return "Summons " + NumberToSpawn + " glacial orbs that rain down on random locations, dealing " +
				(BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
		else if(ElementModifier == ElementEnum.Nature)
			return "Summons " + NumberToSpawn + " boulders that rain down on random locations, dealing " +
				(BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
		else if(ElementModifier == ElementEnum.Light)
			return "Summons " + NumberToSpawn + " luminous orbs that rain down on random locations, dealing " +
				(BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
		else if(ElementModifier == ElementEnum.Dark)
			return "Summons " + NumberToSpawn + " infernal orbs that rain down on random locations, dealing " +
				(BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
		else
			return "Summons " + NumberToSpawn + " orbs that rain down on random locations, dealing " +
				(BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage to all enemies hit.";
	}
	
	#endregion

	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		
		ObjectPoolManager.CreatePool(StormPrefab.gameObject,NumberToSpawn);
		
		// Create random
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}

	public override void Activate ()
	{
		base.Activate ();
		
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
	}
	
	IEnumerator ActivateCoroutine()
	{
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		for(int i = 0; i < NumberToSpawn; i++)
		{
			// Create object and set callback
			
			Vector3 spawnPosition = new Vector3(_random.Range(130f,920f), _random.Range(450f,1470f),-1);
			GameObject go = ObjectPoolManager.InstantiateGO(StormPrefab.gameObject,spawnPosition,Quaternion.identity);
			StormExplosionEntity storm = go.GetComponent<StormExplosionEntity>();
			
			storm.Init(_unitEntity,
			           spawnPosition, 
			           ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier,BasePercentage + PercentGainPerLvl * (_skillLvl - 1), _unitEntity), 
			           1,
			           AnimationRadius);
			
			_activeEntities.Add(storm);
			
			float t = 0;
			while(t <= .3f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
			
		}
		
		bool anyStormsActive = true;
		// The flag is reset each frame and set again only if some storm is still active, so the
		// loop ends on the first frame when all are inactive.
		while(anyStormsActive)
		{
			anyStormsActive = false;
			for(int i = 0; i < _activeEntities.Count; i++)
			{
				if(_activeEntities[i].gameObject.activeSelf)
				{
					anyStormsActive = true;
					break;
				}
			}
			
			yield return null;
		}
		
		Deactivate();
		_activeEntities.Clear();
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
	}
}
