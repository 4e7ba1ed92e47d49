/*
 * Plays the bleed particles, then after their duration stops them, and after one more duration
 * returns the object to the pool. Both waits are queued on the fixed-update controller rather than
 * run as coroutines.
 */
using UnityEngine;

public class BleedEffect : BaseAnimationEffect
{
	[SerializeField]
	ParticleSystem _bleedPS;

	public override void Activate()
	{
		if (_bleedPS)
		{
			_bleedPS.Play();
		}
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(_bleedPS.duration, ()=>{Deactivate();}));
	}

	public override void Deactivate()
	{
		if (_bleedPS)
		{
			_bleedPS.Stop();
		}
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(_bleedPS.duration, ()=>{ObjectPoolManager.RecycleToPool(this.gameObject);}));
	}
}
