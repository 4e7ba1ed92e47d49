/*
 * Plays an aura around a unit, tinted with the given colour and scaled to the unit's radius, then
 * recycles after one particle duration.
 */
using UnityEngine;
using System.Collections;

public class PowerBoostEffect : MonoBehaviour 
{
	public ParticleSystem AuraParticleSys;
	
	public Coroutine Play(UnitEntity unit, Color auraColour)
	{
		AuraParticleSys.startColor = auraColour;	
		// A radius of 65 gives scale 1. A radius of 130 gives scale 2 and start size 150; any
		// radius below 65 keeps size 75.
		float texMult = unit.Radius/65.0f;
		AuraParticleSys.transform.localScale = new Vector3(texMult, texMult, 1);
		AuraParticleSys.startSize = 75 * Mathf.Clamp(texMult, 1.0f, 2);
		return StartCoroutine(PlayCoroutine());
	}
	
	IEnumerator PlayCoroutine()
	{
		AuraParticleSys.Play();
		yield return new WaitForSeconds(AuraParticleSys.duration);
		ObjectPoolManager.RecycleToPool(gameObject);
	}
}
