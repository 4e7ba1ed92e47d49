/*
 * Init sizes and tints the sprites, then queues BeamCoroutine on CoreGameFixedUpdateController,
 * whose timers advance by Time.fixedDeltaTime. After the fade-in, BeamCoroutine runs a single
 * sphere cast and queues a separate DelayedDamageCoroutine for each unit it hits. It then waits
 * out the hits, fades and recycles itself, while the damage coroutines run on their own queue.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A straight beam of Length along the entity's up axis. It fades in, then hits every unit in its path
/// NumberOfHits times (DelayBetwHits apart) for Damage, fades out and goes back to its pool.
/// </summary>
public class BeamProjectileEntity : FriendshipSkillEntity
{
	public Transform BeamSpriteRootTransform;
	public tk2dSlicedSprite BeamTop;
	public tk2dSlicedSprite BeamBottom;
	public LayerMask SphereCastLayer = -1;

	[System.NonSerialized]
	public int Damage;
	[System.NonSerialized]
	public int NumberOfHits = 1;
	[System.NonSerialized]
	public float DelayBetwHits = 0.05f;
	[System.NonSerialized]
	public bool ActivateOthersFS;

	protected DamageType _damageType;
	protected float _radius;
	private float _beamLength;

	/// <summary>
	/// A length of 0 or less (a BeamFS or BeamSS whose Length is unset: it aims at the nearest enemy at any range)
	/// crosses the whole field.
	/// </summary>
	public virtual void Init(UnitEntity originator, float radius, DamageType dmgType, float length = 2000f)
	{
		if (length <= 0f)
		{
			length = 2000f;
		}
		_originator = originator;
		_damageType = dmgType;
		_radius = radius;
		_beamLength = length;
		// The top sprite is one diameter wide and the bottom 1.3 times wider: radius 20 gives
		// widths 40 and 52, both as long as the beam.
		var dims = BeamTop.dimensions;
		dims.x = radius * 2f;
		dims.y = length;
		BeamTop.dimensions = dims;
		dims.x *= 1.3f;
		BeamBottom.dimensions = dims;
		// Only the bottom sprite and the particles take the originator's element color.
		BeamBottom.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
		if (ParticleSys != null)
		{
			ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
		}
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(BeamCoroutine());
	}

	IEnumerator BeamCoroutine()
	{
		float fadeInTime = 0.3f;
		float fadeOutTime = 0.5f;
		// Full widths are saved here so both fades scale from them.
		float initialBeamTopX = BeamTop.dimensions.x;
		float initialBeamBottomX = BeamBottom.dimensions.x;

		// The shake covers the whole lifetime: 1 hit at 0.05 s gives 0.3 + 0.05 + 0.5 = 0.85 s.
		Go.to(BeamSpriteRootTransform, fadeInTime + NumberOfHits * DelayBetwHits + fadeOutTime, new TweenConfig().shake(new Vector3(5f, 5f), ShakeType.Position));
		if (ParticleSys != null)
		{
			ParticleSys.Play();
		}

		float t = 0f;
		// The alpha rises to 0.9 as the width grows from 0 toward full.
		while (t <= fadeInTime)
		{
			SetBeamAlphaAndWidth(Mathf.Lerp(0f, 0.9f, t / fadeInTime), t / fadeInTime, initialBeamTopX, initialBeamBottomX);
			yield return null;
			t += Time.fixedDeltaTime;
		}

		// The cast happens once, so units that enter the path later are never hit. Colliders that
		// map to no unit are skipped.
		var hits = Physics.SphereCastAll(transform.position, _radius, transform.up, _beamLength, (int)SphereCastLayer);
		for (int i = 0; i < hits.Length; i++)
		{
			var unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCastUnit(hits[i].collider);
			if (unit == null)
			{
				continue;
			}
			// DelayBetwHits is the gap between one unit's successive hits.
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(DelayedDamageCoroutine(DelayBetwHits, unit, hits[i].point));
		}

		t = 0f;
		// Waits as long as the hits take: 3 hits at 0.05 s is 0.15 s, then the particles stop and
		// the fade-out starts.
		while (t < NumberOfHits * DelayBetwHits)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}
		if (ParticleSys != null)
		{
			ParticleSys.Stop();
		}

		// The fade-out starts from the alpha the fade-in reached, not from a fixed value.
		float initialAlpha = BeamBottom.color.a;
		t = 0f;
		while (t < fadeOutTime)
		{
			SetBeamAlphaAndWidth(Mathf.Lerp(initialAlpha, 0f, t / fadeOutTime), 1f - t / fadeOutTime, initialBeamTopX, initialBeamBottomX);
			yield return null;
			t += Time.fixedDeltaTime;
		}

		ObjectPoolManager.RecycleToPool(gameObject);
	}

	/// <summary>
	/// The same alpha goes to both sprites, and width01 scales each from its saved full width.
	/// </summary>
	void SetBeamAlphaAndWidth(float alpha, float width01, float beamTopX, float beamBottomX)
	{
		var colorTop = BeamTop.color;
		colorTop.a = alpha;
		BeamTop.color = colorTop;
		var dimensionsTop = BeamTop.dimensions;
		dimensionsTop.x = beamTopX * width01;
		BeamTop.dimensions = dimensionsTop;

		var colorBtm = BeamBottom.color;
		colorBtm.a = alpha;
		BeamBottom.color = colorBtm;
		var dimensionsBtm = BeamBottom.dimensions;
		dimensionsBtm.x = beamBottomX * width01;
		BeamBottom.dimensions = dimensionsBtm;
	}

	/// <summary>
	/// Hits the unit NumberOfHits times, delay apart: damage to enemies, friendship skill of teammates when
	/// ActivateOthersFS
	/// </summary>
	protected IEnumerator DelayedDamageCoroutine(float delay, UnitEntity unit, Vector3 hitPos)
	{
		// The originator is never hit by its own beam.
		if (unit == _originator)
		{
			yield break;
		}
		// Teammates take no damage; with ActivateOthersFS, a WanJiaQiu teammate gets
		// ActivateFriendSkill once, not once per hit.
		if (unit.TeamIndex == _originator.TeamIndex)
		{
			var playerUnit = unit as WanJiaQiu;
			if (ActivateOthersFS && playerUnit != null)
			{
				playerUnit.ActivateFriendSkill(_originator);
			}
			yield break;
		}
		for (int i = 0; i < NumberOfHits; i++)
		{
			// Checked before each hit, so the hits stop once the target is gone or dead, or the
			// originator is gone.
			if (unit == null || unit.CurHp <= 0 || _originator == null)
			{
				yield break;
			}
			var dmgObj = _originator.CreateDamageObj(unit, hitPos, Damage, _damageType);
			if (BeforeFSDamageTarget != null)
			{
				// The last argument is true only on the final hit: 3 hits pass false, false, true.
				BeforeFSDamageTarget(this, dmgObj, i == NumberOfHits - 1);
			}
			_originator.DealDamageToTargetInDmgObj(dmgObj);
			if (AfterFSDamageTarget != null)
			{
				AfterFSDamageTarget(this, dmgObj, i == NumberOfHits - 1);
			}
			CreateHitEffect(dmgObj);

			float t = 0f;
			// The <= waits at least delay: 0.05 with a 0.02 step ends at t = 0.06, after 3 steps.
			while (t <= delay)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}
	}
}
