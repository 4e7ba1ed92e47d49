/*
 * Plays a team heal. A big glow rises 300 units, then one small glow per occupied team slot
 * travels to that unit and gives way to a sparkle on arrival. IsRunning stays true from Play until
 * recycling, so callers can poll it. The small-glow and sparkly arrays are indexed by team slot,
 * so each needs at least as many entries as GetUnitsFromTeam returns.
 */
using UnityEngine;
using System.Collections;

public class RejuvenationEffect : MonoBehaviour 
{
	public ParticleSystem BigGlowParticleSys;
	public ParticleSystem[] SmallGlowParticleSys;
	public ParticleSystem[] SparklyParticleSys;
	
	[System.NonSerialized] public bool IsRunning;

	public Coroutine Play(UnitEntity unit)
	{
		IsRunning = true;
		// The tweens below move these children, so they are put back at the origin before each
		// play.
		BigGlowParticleSys.transform.localPosition = Vector3.zero;
		for(int i = 0; i < SmallGlowParticleSys.Length; ++i) { SmallGlowParticleSys[i].transform.localPosition = Vector3.zero; }
		return StartCoroutine(PlayCoroutine(unit));
	}
	
	IEnumerator PlayCoroutine(UnitEntity unit)
	{
		BigGlowParticleSys.Play();
		Go.to(BigGlowParticleSys.transform, 0.8f, new TweenConfig().position(new Vector3(0,300,0), true));
		yield return new WaitForSeconds(BigGlowParticleSys.duration * 0.7f);
		
		UnitEntity[] userUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unit.TeamIndex);
		for(int i = 0; i < userUnits.Length;++i)
		{
			// Empty slots are skipped, so their glows stay idle.
			if(userUnits[i] != null)
			{
				SmallGlowParticleSys[i].Play();
				Go.to(SmallGlowParticleSys[i].transform, 1.0f, new TweenConfig().position(userUnits[i].transform.position, false).setEaseType(EaseType.CubicInOut));
			}
		}
		
		// Arrival is taken at 0.85 s, before the 1 s tween ends, so the sparkles start just ahead
		// of the glows settling.
		yield return new WaitForSeconds(0.85f);
		
		for(int i = 0; i < userUnits.Length;++i)
		{
			if(userUnits[i] != null)
			{
				SmallGlowParticleSys[i].Stop();
				SparklyParticleSys[i].transform.position = userUnits[i].transform.position;
				SparklyParticleSys[i].Play();
			}
		}
		
		yield return new WaitForSeconds(1.0f);
		
		IsRunning = false;
		ObjectPoolManager.RecycleToPool(gameObject);
	}
}
