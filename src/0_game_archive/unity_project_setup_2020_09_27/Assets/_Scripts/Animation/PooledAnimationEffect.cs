/*
 * Base pooled effect: Activate waits Duration seconds (1 by default) on a Unity coroutine, then
 * Deactivate recycles the object.
 */
using UnityEngine;
using System.Collections;
 
public class PooledAnimationEffect : BaseAnimationEffect 
{ 
	public float Duration = 1;
	
	public override void Activate()
	{
		StartCoroutine(RecycleToPoolCoroutine());
	}
	
	public override void Deactivate()
	{
		ObjectPoolManager.RecycleToPool(gameObject);
	}
	
	IEnumerator RecycleToPoolCoroutine()
	{
		yield return new WaitForSeconds(Duration);
		Deactivate();
	}
}
