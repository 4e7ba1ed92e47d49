/*
 * Plays every sky-ray particle system, then the sparkly heart system, and recycles the object once
 * both are done. Play returns the Unity coroutine, so callers can yield on it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

using UnityEngine;
 
public class LovingHeartsEffect : MonoBehaviour 
{
	public ParticleSystem[] SkyRayParticleSys;
	public ParticleSystem SparklyHeartParticleSys;
	
	public Coroutine Play()
	{
		return StartCoroutine(PlayCoroutine());
	}
	
	IEnumerator PlayCoroutine()
	{
		for(int i = 0; i < SkyRayParticleSys.Length; ++i)
		{
			SkyRayParticleSys[i].Play();
		}
		
		// The timing comes from the first ray system only, so the array must not be empty. The
		// hearts start at 70% of its duration.
		yield return new WaitForSeconds(SkyRayParticleSys[0].duration * 0.7f);
		
		SparklyHeartParticleSys.Play();
		
		yield return new WaitForSeconds(SparklyHeartParticleSys.duration + 1.0f);
		
		ObjectPoolManager.RecycleToPool(gameObject);
	}
}
