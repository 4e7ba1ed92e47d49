/*
 * Pooled effect that plays one particle system, then after Duration seconds stops it and returns
 * the object to the pool.
 */
using UnityEngine;
using System.Collections;

public class ParticleAnimationEffect : PooledAnimationEffect 
{
	public ParticleSystem ParticleSys;
	
	public override void Activate()
	{
		ParticleSys.Play();
		StartCoroutine(RecycleToPoolCoroutine());
	}
	
	protected IEnumerator RecycleToPoolCoroutine()
	{
		yield return new WaitForSeconds(Duration);
		ParticleSys.Stop();
		ObjectPoolManager.RecycleToPool(gameObject);
	}
}
