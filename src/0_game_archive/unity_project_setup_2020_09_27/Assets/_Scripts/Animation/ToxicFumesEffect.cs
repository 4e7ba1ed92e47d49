/*
 * Attaches fumes to CasterUnit, plays their particles and pulses a frame sprite's alpha up to 0.6
 * and back to 0. After one particle duration it stops the particles, and after another it recycles
 * the object. CasterUnit must be set before Activate.
 */
using UnityEngine;

public class ToxicFumesEffect : BaseAnimationEffect 
{
	[SerializeField] ParticleSystem _fumesPS;
	[SerializeField] tk2dSprite _frameSprite;
	
	public readonly float Duration = 1.5f;
	public UnitEntity CasterUnit{ get; set; }
	
	public override void Activate()
	{
		transform.parent = CasterUnit.transform;
		transform.localPosition = new Vector3(0,0,0.1f);
		
		if(_fumesPS)
		{
			_fumesPS.Play();
		}
		if(_frameSprite)
		{
			Color color = _frameSprite.color;
			color.a = 0.6f;
			// Fades in over 0.7 s, then after a 0.3 s delay fades out over 0.7 s, about 1.7 s in
			// all.
			Go.to(_frameSprite, 0.7f, new TweenConfig()
				.addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(color))
				.setEaseType(EaseType.QuadIn)
				.onComplete(a =>
				{
					color.a = 0;
					Go.to(_frameSprite, 0.7f, new TweenConfig()
					.addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(color))
					.setDelay(0.3f)
					.setEaseType(EaseType.QuadOut));
				}));
		}
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(_fumesPS.duration, delegate 
			{
				Deactivate();
			}));
	}
	
	public override void Deactivate()
	{
		if(_fumesPS)
		{
			_fumesPS.Stop();
		}
		// Waits another particle duration so that live particles can finish before recycling.
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(_fumesPS.duration, delegate 
		{
			ObjectPoolManager.RecycleToPool(gameObject);
		}));
	}
}
