/*
 * Pooled hit flash that is placed near a target with random jitter and plays a hit sound. Over
 * half a second it fades out while growing with a quintic ease-out, then returns itself to the
 * pool. The static counters are reset whenever the turn number changes and set the flash's z
 * depth.
 */
using System;
using System.Collections;
using UnityEngine;

public class AbilityHitEffect : PooledAnimationEffect
{
	public tk2dSprite Sprite;
	public AudioClip GetHitSfx;

	readonly float SCALE_UP_DURATION = 0.5f;
	readonly float FADE_OFF_DURATION = 0.5f;

	static int _turnLastCount = 0;
	static int _numCountOnFrame = 0;

	public override void Activate()
	{
		// The parameterless override always throws, so callers must use the overload that takes a
		// position.
		throw new Exception("User overloaded function instead!");
	}

	public void Activate(Vector3 position, ElementEnum element, float maxRadius = -1)
	{
		if (_turnLastCount != CoreGameManager.Instance.TurnNumber)
		{
			_turnLastCount = CoreGameManager.Instance.TurnNumber;
			_numCountOnFrame = 0;
		}
		if (maxRadius < 0)
		{
			// A negative maxRadius means the default, which is the sprite's boundsData[1].x.
			maxRadius = Sprite.CurrentSprite.boundsData[1].x;
		}

		// The target scale is maxRadius over half of that bounds width, times a random 0.8 to 1.0.
		// With the default radius this gives 2 × 0.8 to 1.0, which is 1.6 to 2.0.
		float scaleTo = maxRadius / (Sprite.CurrentSprite.boundsData[1].x / 2) * UnityEngine.Random.Range(0.8f, 1.0f);
		// Jitters the position by up to a quarter of maxRadius on each axis.
		position.x += UnityEngine.Random.Range(-maxRadius / 4, maxRadius / 4);
		position.y += UnityEngine.Random.Range(-maxRadius / 4, maxRadius / 4);
		position.z = -23 - 0.001f * _numCountOnFrame;
		transform.position = position;
		tk2dUIAudioManager.Instance.Play(GetHitSfx);
		this.StartCoroutine(this.ActivateCoroutine(scaleTo));
	}

	IEnumerator ActivateCoroutine(float scaleTo)
	{
		Vector3 scale = new Vector3(0, 0, 1);
		float t = 0;
		Color color = Sprite.color;

		while (t <= FADE_OFF_DURATION)
		{
			t += Time.deltaTime;
			color.a = Mathf.Lerp(1f, 0, t / FADE_OFF_DURATION);
			Sprite.color = color;

			// Both durations are 0.5 seconds, so the fade and the growth finish together, just
			// before recycling.
			scale.x = scale.y = Quintic.EaseOut(t, 0, scaleTo, SCALE_UP_DURATION);
			Sprite.scale = scale;

			yield return null;
		}
		ObjectPoolManager.RecycleToPool(this.gameObject);
	}
}
