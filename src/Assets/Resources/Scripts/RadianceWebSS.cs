/*
 * Runs a special skill that sends a glowing ball hopping between random spots around a fixed
 * midpoint and then back to its start, damaging each enemy it touches. Activate queues
 * ActivateCoroutine on the fixed-update controller, and user input stays blocked for the whole
 * sequence. For a WanJiaQiu caster, the unit's own sprite is detached and tweened, with the ball
 * riding on it. For any other caster, a separate ball is spawned and tweened while the unit stays
 * put. Both paths route the ball's collision event to HandleOnCollideWithUnit, which deals the
 * hits, and unsubscribe before the ball goes back to the pool.
 */
using System.Collections;

using UnityEngine;



public class RadianceWebSS : SpecialSkillBase

{

	/// <summary>
	/// Seeded in Init from the unit index plus the setup's random seed. It drives the landing
	/// angles, the distances and the offsets of each hit.
	/// </summary>
	private UnityRandom _random;



	public float BasePercentage;

	public float PercentGainPerLvl = 10f;

	public int NumberOfHits;

	public int NumberOfPositions = 7;

	public RadianceWebEntity RadiancePrefab;



	/// <summary>
	/// Fixed centre that every landing direction and distance is measured from; it is set in Init.
	/// </summary>
	private Vector2 midpoint;



	/// <summary>
	/// The percentage shown is BasePercentage + PercentGainPerLvl × (level − 1). For example, base
	/// 0.2, gain 0.05 and level 3 give 0.3, which is formatted as "30%". The creep text differs
	/// only in describing a summoned ball instead of the unit itself.
	/// </summary>
	public override string GetDescription(int skillLvl, bool creepVersion = false)

	{

		if (creepVersion)

		{

			return "Summons a ball of energy that moves to "

				+ NumberOfPositions.ToString() + " random positions around the field "

				+ "before returning to its original position, leaving behind a web "

				+ "of light that deal " + ((BasePercentage + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%")

				+ " of its SPD in damage " + NumberOfHits + " times to all enemies hit.";

		}

		else

		{

			return "This unit moves to "

				+ NumberOfPositions.ToString() 

				+ " random positions around the field before returning to its original "

				+ "position, leaving behind a web of light that deal " + ((BasePercentage + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%")

				+ " of its SPD in damage " + NumberOfHits + " times to all enemies hit.";

		}



		

	}



	public override void Init(UnitEntity unitEntity, int skillLvl)

	{

		base.Init(unitEntity, skillLvl);

		_random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		// One pooled ball is prepared up front so the coroutine can take it from the pool.
		ObjectPoolManager.CreatePool(RadiancePrefab.gameObject, 1, false);

		midpoint = new Vector2(540f, 800f);

	}



	public override void Activate()

	{

		base.Activate();

		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());

	}



	IEnumerator ActivateCoroutine()

	{

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

		Vector3 origPos = _unitEntity.transform.position;

		float t = 0f;



		WanJiaQiu userUnit = _unitEntity as WanJiaQiu;

		if (userUnit)

		{

			// The sprite is unparented before the unit's GameObject is deactivated, so it stays
			// visible and can be tweened on its own. It is reattached at the end of this branch.
			_unitEntity.SpriteParentTransform.parent = null;

			_unitEntity.gameObject.SetActive(false);

			Tween tween = null;

			GameObject go = ObjectPoolManager.InstantiateGO(RadiancePrefab.gameObject, userUnit.SpriteParentTransform.position + new Vector3(0f,0f,1f), Quaternion.identity);

			RadianceWebEntity radEntity = go.GetComponent<RadianceWebEntity>();

			TrailRenderer trail = Object.Instantiate(radEntity.TrailPrefabs[(int)_unitEntity.AssignedUnitData.Elem], userUnit.SpriteParentTransform.position + new Vector3(0f,0f,0.01f), Quaternion.identity) as TrailRenderer;

			trail.time = 2f;

			trail.transform.parent = radEntity.transform;

			// Parenting the ball to the sprite makes it follow every tween of the sprite. Its
			// collider matches the unit's radius.
			radEntity.transform.parent = userUnit.SpriteParentTransform;

			radEntity.ParticleSys.gameObject.SetActive(false);

			(radEntity.collider as SphereCollider).radius = _unitEntity.Radius;



			radEntity.OnCollideWithUnit += HandleOnCollideWithUnit;



			for (int i = 0; i < NumberOfPositions; i++)

			{

				// Gets the signed angle of the current position around the midpoint. Vector2.Angle
				// is unsigned (0–180), so it is negated on the right side. Adding 110–160 degrees
				// then rotates onward; for example, a point straight to the right gives −90, and
				// adding 130 gives 40, a direction up and to the left.
				Vector2 vectorOfUnitFromMidpt = _unitEntity.SpriteParentTransform.position - (Vector3)midpoint;

				float angleOfUnitFromMidpt = Vector2.Angle(vectorOfUnitFromMidpt, Vector2.up);



				if (vectorOfUnitFromMidpt.x > 0f)

				{

					angleOfUnitFromMidpt *= -1f;

				}



				float angleToTravel = (angleOfUnitFromMidpt + _random.Range(110f, 160f)) % 360f;

				Vector2 directionToTravel = Quaternion.AngleAxis(angleToTravel, Vector3.forward) * Vector3.up;



				// The distance is drawn between 280 and maxRand, which drops by 10 before every
				// draw. So at most 20 draws are made, and the last one drawn is kept even if a
				// wall overlaps it.
				bool isLandingSpotClear = true;

				float maxRand = 480f;



				Vector3 landingPos;

				do

				{

					maxRand -= 10f;

					landingPos = midpoint + directionToTravel * _random.Range(280f, maxRand);



					// Only colliders that map to a WallEntity block the spot; other units standing
					// there are ignored.
					Collider[] colliders = Physics.OverlapSphere(landingPos, (_unitEntity.Radius +_unitEntity.HalfHeight)/2f);

					for (int j = 0; j < colliders.Length; j++)

					{

						WallEntity hitWall = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderWallEntity(colliders[j]);

						if (hitWall == null)

							continue;

						

						isLandingSpotClear = false;

						break;

					}



				} while (!isLandingSpotClear && maxRand > 280f);



				// A tween still running from the previous hop is destroyed, so two tweens never
				// move the sprite at the same time.
				if (tween != null && tween.state == TweenState.Running)

				{

					tween.destroy();

				}



				tween = Go.to(_unitEntity.SpriteParentTransform, 0.7f, new TweenConfig().position(new Vector3(landingPos.x, landingPos.y, _unitEntity.transform.position.z), false).setEaseType(EaseType.QuartOut));

				t = 0f;

				// Waits out the 0.7 s hop by counting fixed timesteps, one per yield.
				while (t <= 0.7f)

				{

					yield return null;

					t += Time.fixedDeltaTime;

				}



			}



			// Stops the last hop before the return trip to the position recorded at the start.
			tween.destroy();

			Go.to(_unitEntity.SpriteParentTransform, 0.7f, new TweenConfig().position(origPos, false).setEaseType(EaseType.QuadOut));



			t = 0f;

			while (t <= 0.7f)

			{

				yield return null;

				t += Time.fixedDeltaTime;

			}



			// Unsubscribes before the unit is restored, so later collisions of the pooled ball no
			// longer reach this skill.
			radEntity.OnCollideWithUnit -= HandleOnCollideWithUnit;



			_unitEntity.gameObject.SetActive(true);



			_unitEntity.SpriteParentTransform.parent = _unitEntity.transform;

			ObjectPoolManager.RecycleToPool(go, 0.55f);

		}

		else

		{

			// Non-player casters spawn a free ball just above the unit, raised by its radius, with
			// a fixed collider radius of 100. The unit itself does not move.
			GameObject go = ObjectPoolManager.InstantiateGO(RadiancePrefab.gameObject, _unitEntity.SpriteParentTransform.position + new Vector3(0f,_unitEntity.Radius,-1.0f), Quaternion.identity);

			RadianceWebEntity radEntity = go.GetComponent<RadianceWebEntity>();

			TrailRenderer trail = Object.Instantiate(radEntity.TrailPrefabs[(int)_unitEntity.AssignedUnitData.Elem], radEntity.transform.position + new Vector3(0f,0f,0.01f), Quaternion.identity) as TrailRenderer;

			trail.time = 2f;

			trail.transform.parent = radEntity.transform;

			(radEntity.collider as SphereCollider).radius = 100f;



			radEntity.OnCollideWithUnit += HandleOnCollideWithUnit;



			// Gives the spawned ball 0.7 s before its first hop.
			t = 0f;

			while (t <= 0.7f)

			{

				yield return null;

				t += Time.fixedDeltaTime;

			}



			for (int i = 0; i < NumberOfPositions; i++)

			{

				Vector2 vectorOfUnitFromMidpt = radEntity.transform.position - (Vector3)midpoint;

				float angleOfUnitFromMidpt = Vector2.Angle(vectorOfUnitFromMidpt, Vector2.up);



				if (vectorOfUnitFromMidpt.x > 0f)

				{

					angleOfUnitFromMidpt *= -1f;

				}



				float angleToTravel = (angleOfUnitFromMidpt +_random.Range(110f, 160f)) % 360f;

				Vector2 directionToTravel = Quaternion.AngleAxis(angleToTravel, Vector3.forward) * Vector3.up;



				bool isLandingSpotClear = true;

				float maxRand = 480f;



				Vector3 landingPos;

				do

				{

					maxRand -= 10f;

					landingPos = midpoint + directionToTravel * _random.Range(280f, maxRand);



					// The landing check uses the same radius of 100 as the ball's collider.
					Collider[] colliders = Physics.OverlapSphere(landingPos, 100f);

					for (int j = 0; j < colliders.Length; j++)

					{

						WallEntity hitWall = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderWallEntity(colliders[j]);

						if (hitWall == null)

							continue;

						isLandingSpotClear = false;

						break;

					}



				} while (!isLandingSpotClear && maxRand > 280f);



				Go.to(radEntity.transform, 0.7f, new TweenConfig().position(new Vector3(landingPos.x, landingPos.y, radEntity.transform.position.z), false).setEaseType(EaseType.QuadOut));



				t = 0f;

				while (t <= 0.7f)

				{

					yield return null;

					t += Time.fixedDeltaTime;

				}



				yield return null;

			}



			// Shortening the trail before the return trip makes it fade sooner behind the ball.
			trail.time = 0.3f;



			Go.to(radEntity.transform, 0.7f, new TweenConfig().position( origPos, false).setEaseType(EaseType.QuadOut));



			t = 0f;

			while (t <= 0.7f)

			{

				yield return null;

				t += Time.fixedDeltaTime;

			}



			radEntity.OnCollideWithUnit -= HandleOnCollideWithUnit;

			ObjectPoolManager.RecycleToPool(go, 0.3f);

		}



		// Deactivate runs before the final 0.55 s wait, and user input is re-enabled only after
		// that wait.
		Deactivate();

		t = 0f;

		while (t <= 0.55f)

		{

			yield return null;

			t += Time.fixedDeltaTime;

		}



		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;

	}



	/// <summary>
	/// Runs for each collision the ball reports, and allies are skipped. Each enemy takes
	/// NumberOfHits separate damage objects, placed at random points within its radius. Each one is
	/// sized as the level-scaled percentage of the caster's SPD.
	/// </summary>
	void HandleOnCollideWithUnit(UnitEntity unit)

	{

		if (unit.TeamIndex == _unitEntity.TeamIndex)

			return;



		for (int i=0;i<NumberOfHits;i++)

		{

			DamageObject dmgObj = _unitEntity.CreateDamageObj(unit, (Vector2)unit.transform.position + _random.PointInACircle() * unit.Radius, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.SPD, BasePercentage + PercentGainPerLvl * (_skillLvl - 1), _unitEntity), DamageType.SS);

			_unitEntity.DealDamageToTargetInDmgObj(dmgObj);	

		}

	

	}

}
