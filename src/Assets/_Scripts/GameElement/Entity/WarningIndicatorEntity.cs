/*
 * Makes a warning indicator blink by moving the main sprite's alpha back and forth between two
 * bounds each frame, and stretches and rotates a line sprite toward a given offset. Activate
 * starts the blinking coroutine as a Job, CleanUp kills that job and then destroys the object, and
 * SetLine can be called on its own to aim the line.
 */
using UnityEngine;
using System.Collections;

public class WarningIndicatorEntity : GameEntity 
{
	public new tk2dSlicedSprite IndicatorSprite;
	public tk2dTiledSprite IndicatorLineSprite;
	public tk2dSprite IndicatorLineCoverSprite;
	public GameObject MasksGO;
	public tk2dUIMask LeftMask;
	public tk2dUIMask RightMask;

	Job _blinkingWarningJob;


	public void Activate(float lowestAlpha = 0.1f, float highestAlpha = 0.5f)
	{
		// Only one blink job runs at a time, so a call while it is running is ignored and its new
		// alpha bounds are not applied.
		if (_blinkingWarningJob == null || !_blinkingWarningJob.Running)
		{
			_blinkingWarningJob = Job.Make(this.BlinkingWarningCoroutine(lowestAlpha, highestAlpha));
		}
	}

	IEnumerator BlinkingWarningCoroutine(float lowestAlpha, float highestAlpha)
	{
		float time = 0;
		float blinkTime = 1.1f;
		float initialAlpha = lowestAlpha;
		float finalAlpha = highestAlpha;
		Color col = IndicatorSprite.color;
		// The loop runs until the component is destroyed, because a destroyed Unity object
		// compares as false.
		while (this)
		{
			time += Time.deltaTime;
			col.a = Mathf.Lerp(initialAlpha, finalAlpha, time / blinkTime);
			IndicatorSprite.color = col;
			// The line sprites get twice the main alpha, so bounds of 0.1 and 0.5 give them 0.2
			// and 1.0.
			col.a *= 2.0f;
			if (IndicatorLineSprite)
			{
				IndicatorLineSprite.color = col;
			}

			if (IndicatorLineCoverSprite)
			{
				IndicatorLineCoverSprite.color = col;
			}

			// Every 1.1 seconds the two end values swap, so the fade turns around instead of
			// jumping back.
			if (time >= blinkTime)
			{
				time = 0;
				float temp = initialAlpha;
				initialAlpha = finalAlpha;
				finalAlpha = temp;
			}
			yield return null;
		}
	}

	public void CleanUp()
	{
		if (_blinkingWarningJob != null)
		{
			_blinkingWarningJob.Kill();
		}
		Destroy(this.gameObject);
	}

	public void SetLine(Vector3 from)
	{
		IndicatorLineSprite.gameObject.SetActive(true);
		IndicatorLineCoverSprite.gameObject.SetActive(true);
		// Vector2.Angle gives an unsigned angle from 0 to 180, so it is negated for targets on the
		// right. For example, from = (1,1) gives 45, which becomes -45.
		float angle = Vector2.Angle(from, Vector2.up);
		if (from.x > 0)
		{
			angle *= -1;
		}
		// The height is divided by scale.y so that the drawn length equals from.magnitude.
		IndicatorLineSprite.dimensions = new Vector2(IndicatorLineSprite.dimensions.x, from.magnitude / IndicatorLineSprite.scale.y);
		IndicatorLineSprite.transform.localRotation = Quaternion.Euler(0, 0, angle);
	}
}
