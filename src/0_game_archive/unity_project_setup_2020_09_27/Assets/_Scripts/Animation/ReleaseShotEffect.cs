/*
 * Shows a launch effect for a moving unit. Particles burst behind the unit, and a head-wave
 * sprite, reparented to the unit, is scaled, turned and faded by the unit's speed until the unit
 * slows down. The loop is driven by the fixed-update controller and ends with the sprite made
 * transparent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
 
using UnityEngine;

public class ReleaseShotEffect : SolvaraMonoBehaviour
{
	[SerializeField] ParticleSystem _releaseShotPS;
	[SerializeField] tk2dSprite _headWaveSprite;
	
	static readonly Vector3 _unitAnchor = new Vector3(0, 0, 0.01f);
	static readonly Vector3 _headWaveScaleFrom = new Vector3(0.6f, 1f, 0.01f);
	static readonly Vector3 _headWaveScaleTo = new Vector3(0.85f, 0.6f, 0.01f);
	static readonly Color _colorFrom = new Color(1, 0.3f, 0.3f, 0.7f);
	
	void Start() 
	{
		_headWaveSprite.color = SolvaraColor.Transparent;
	}

	public void Activate(WanJiaQiu userUnit)
	{
		transform.position = userUnit.transform.position + _unitAnchor;
		// Faces against the velocity: Atan2 gives the heading in degrees, and adding 180 turns it
		// backwards.
		transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(userUnit.MovementControl.velocity.y, userUnit.MovementControl.velocity.x) * Mathf.Rad2Deg + 180);
		_releaseShotPS.Play();
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine(userUnit));
	}
	
	IEnumerator ActivateCoroutine(WanJiaQiu curUserUnit)
	{
		{
			_headWaveSprite.transform.parent = curUserUnit.transform;
			// Relative to the unit, the sprite sits 0.01 in z on the opposite side from the
			// effect's anchor.
			_headWaveSprite.transform.localPosition = -_unitAnchor;
		}
		
		float sqrSpeed;
		// The loop stops once speed drops to 10 or below, which is a squared speed of 100.
		while((sqrSpeed = curUserUnit.MovementControl.velocity.sqrMagnitude) > 100)
		{
			yield return new WaitForEndOfFrame();
			// Lerp clamps t to 0..1. The sprite starts wide and short at low speed and reaches the
			// narrower, longer from-scale at squared speed 6,000,000 (about 2449). Its opacity
			// reaches the full 0.7 alpha at 1,200,000 (about 1095).
			_headWaveSprite.scale = Vector3.Lerp(_headWaveScaleTo, _headWaveScaleFrom, sqrSpeed/6000000);
			_headWaveSprite.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(curUserUnit.MovementControl.velocity.y, curUserUnit.MovementControl.velocity.x) * Mathf.Rad2Deg + 270);
			_headWaveSprite.color = Color.Lerp(SolvaraColor.Transparent, _colorFrom, sqrSpeed/1200000);
		}

		_headWaveSprite.color = SolvaraColor.Transparent;
	}
}
