/*
 * Sends a particle effect from a healer unit to its target, tinted with the healer's element
 * colour, then plays a burst and returns the object to the pool. Play sets the start position and
 * colour, then hands PlayCoroutine to the fixed-update controller, which paces every wait in fixed
 * steps.
 */
using UnityEngine;
using System.Collections;

public class HealTargetEffect : SolvaraMonoBehaviour
{
	public ParticleSystem MainPS, BurstPS;
	
	public void Play(UnitEntity from, UnitEntity to, System.Action onTravelComplete)
	{
		transform.position = from.transform.position;
		MainPS.startColor = SolvaraColor.GetElementColor2(from.AssignedUnitData.Elem);
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(PlayCoroutine(from, to, onTravelComplete));
	}
	
	IEnumerator PlayCoroutine(UnitEntity from, UnitEntity to, System.Action onTravelComplete)
	{
		float t = 0f;
		
		if(to)
		{
			MainPS.Play();
			Go.to(transform, 0.7f, new TweenConfig().position(to.transform.position, false).setEaseType(EaseType.CubicInOut));
			// Counts fixed steps so the wait matches the 0.7 s tween; at a 0.02 s step that is
			// about 36 steps.
			while(t <= 0.7f){ yield return Utility.WaitForFixedUpdate; t += Time.fixedDeltaTime; }
		}
		
		// When to is null the travel is skipped, so the callback fires on the first step without
		// waiting.
		if(onTravelComplete != null) onTravelComplete();
		
		MainPS.Stop();
		if(to) BurstPS.Play();
		
		t = 0f;
		// Gives the burst about one more second to play before the object is recycled.
		while(t <= 1f){ yield return Utility.WaitForFixedUpdate; t += Time.fixedDeltaTime; }
		
		ObjectPoolManager.RecycleToPool(gameObject);
	}
}
