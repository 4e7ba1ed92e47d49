/*
 * Attaches an element-tinted aura to CasterUnit and can send copies of it to other units.
 * TransferToUnitTween moves this instance onto one unit. The two TransferToAll methods spawn one
 * pooled copy per ally or enemy and tween each copy to its unit. Copies are kept in _children so
 * that Deactivate stops them too, and each instance recycles itself 1.5 particle lifetimes after
 * stopping. CasterUnit must be set before Activate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitEntitySSAuraAnimationEffect : BaseAnimationEffect 
{
	public static float TransferTweenDuration = 0.75f;
	public UnitEntity CasterUnit{ get; set; }
	
	[SerializeField] ParticleSystem _particleSys;
	
	/// <summary>
	/// Holds the copies spawned by this instance; Deactivate clears it after deactivating them.
	/// </summary>
	List<UnitEntitySSAuraAnimationEffect> _children = new List<UnitEntitySSAuraAnimationEffect>();

	public override void Activate()
	{
		transform.parent = CasterUnit.transform;
		transform.localPosition = new Vector3(0,0,0.1f);
		if(_particleSys) 
		{
			_particleSys.startColor = SolvaraColor.GetElementColor2(CasterUnit.AssignedUnitData.Elem);
			_particleSys.Play();
		}
	}
	
	public void TransferToUnitTween(UnitEntity toUnit)
	{
		float to = 0.1f;
		// Creep targets get z -10 instead of 0.1, which puts the aura at a different depth.
		if(toUnit as CreepUnit != null) to = -10;
		transform.parent = toUnit.transform;
		// With false the target is an absolute local position, so the aura slides from where it is
		// into place over 0.75 s.
		Go.to(transform, TransferTweenDuration, new TweenConfig().localPosition(new Vector3(0,0,to), false).setEaseType(EaseType.CubicInOut));
	}
	
	public void TransferToAllAllyTween()
	{
		UnitEntity[] allAlly = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(CasterUnit.TeamIndex);
		for(int i = 0; i < allAlly.Length; ++i)
		{
			if(allAlly[i] == null) continue;
			// Skips empty slots and the caster, which keeps the original aura.
			if(allAlly[i] == CasterUnit) continue;
			
			// Clones this very object at the caster's position, then activates the clone there
			// before sending it off.
			GameObject go = ObjectPoolManager.InstantiateGO(gameObject, CasterUnit.transform.position, Quaternion.identity);
			UnitEntitySSAuraAnimationEffect child = go.GetComponent<UnitEntitySSAuraAnimationEffect>();
			child.CasterUnit = CasterUnit;
			child.Activate();
			child.TransferToUnitTween(allAlly[i]);
			_children.Add(child);
		}
	}
	
	public void TransferToAllEnemiesTween()
	{
		UnitEntity[] allEnemy = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(CasterUnit.TeamIndex));
		for(int i = 0; i < allEnemy.Length; ++i)
		{
			if(allEnemy[i] == null) continue;
			if(allEnemy[i] == CasterUnit) continue;
			
			GameObject go = ObjectPoolManager.InstantiateGO(gameObject, CasterUnit.transform.position, Quaternion.identity);
			UnitEntitySSAuraAnimationEffect child = go.GetComponent<UnitEntitySSAuraAnimationEffect>();
			child.CasterUnit = CasterUnit;
			child.Activate();
			child.TransferToUnitTween(allEnemy[i]);
			_children.Add(child);
		}
	}
	
	public override void Deactivate()
	{
		// Returns early when the object is already inactive, so a repeated call does nothing.
		if(!gameObject.activeSelf)
			return;
	
		if(_particleSys)
		{
			_particleSys.Stop(); 
		}
		
		for(int i = 0; i < _children.Count; ++i)
		{
			// Only copies that still exist and are active are deactivated; the rest are dropped
			// when the list is cleared.
			if(_children[i] != null && _children[i].gameObject.activeSelf)
				_children[i].Deactivate();
		}
		_children.Clear();
		// Without a particle system this instance is not recycled here.
		if(_particleSys)
		{
			// For example, a 2 s start lifetime recycles the object after 3 s.
			StartCoroutine(Utility.WaitForSecondsCallBackCoroutine(_particleSys.startLifetime * 1.5f, delegate 
			{
				ObjectPoolManager.RecycleToPool(gameObject);
			}));
		}
	}
	
	/// <summary>
	/// Adds Time.fixedDeltaTime on each frame yield, then calls Deactivate once t passes seconds.
	/// </summary>
	IEnumerator DeactivateAfterTime(float seconds)
	{
		float t = 0;
		while(t <= seconds){ yield return null; t += Time.fixedDeltaTime; }
		Deactivate();
	}
}
