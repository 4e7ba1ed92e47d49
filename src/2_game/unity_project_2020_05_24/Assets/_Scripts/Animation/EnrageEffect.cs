/*
 * Attaches an enrage effect to CasterUnit. It spawns a fire-coloured power-boost aura on the unit,
 * shows an "ENRAGE" toast halfway through the aura, and deactivates when the aura ends. Deactivate
 * stops its own particles and recycles after one particle lifetime. CasterUnit must be set before
 * Activate.
 */
using UnityEngine;

public class EnrageEffect : BaseAnimationEffect 
{
	[SerializeField] ParticleSystem _particleSys;
	[SerializeField] PowerBoostEffect _powerBoostPrefab;
	public UnitEntity CasterUnit{ get; set; }
	public override void Activate()
	{
		transform.parent = CasterUnit.transform;
		transform.localPosition = new Vector3(0,0,0.1f);
		{
			Vector3 pos = CasterUnit.transform.position;
			// Moves the aura 270 units along z from the unit.
			pos.z += 270;
			GameObject go = ObjectPoolManager.InstantiateGO(_powerBoostPrefab.gameObject, pos, Quaternion.identity);
			PowerBoostEffect pbEffect = go.GetComponent<PowerBoostEffect>();
			go.transform.parent = CasterUnit.transform;
			pbEffect.Play(CasterUnit, SolvaraColor.Fire2);
			// Both timers use the aura's duration; for a 2 s aura the toast appears at 1 s and
			// Deactivate runs at 2 s.
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(pbEffect.AuraParticleSys.duration * 0.5f, delegate 
				{
					SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(CasterUnit.transform.position, "ENRAGE", SolvaraColor.Red, SolvaraColor.Fire1, 1.2f);		
				}));
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(pbEffect.AuraParticleSys.duration, delegate 
				{
					Deactivate();	
				}));
		}
		if(_particleSys)
		{
			_particleSys.Play();
		}
	}
	public override void Deactivate()
	{
		if(_particleSys)
		{
			_particleSys.Stop();
		}
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(_particleSys.startLifetime, delegate 
		{
			ObjectPoolManager.RecycleToPool(gameObject);
		}));
	}
}
