/*
 * Spawns NumberOfShots twister projectiles at the unit, one per DelayBetweenShots, each hitting
 * NumberOfHitsPerShot times. For creep owners, Init also hooks turn changes so that a warning
 * circle appears around the creep when this skill's cooldown reads 1. It hooks removal as well,
 * which clears the circle and drops the turn handler. The circle is also cleared when a volley
 * ends, and IsActive is a fixed time window set in Activate.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class TwisterFS : FriendshipSkillBase
{
	public float Radius = 40f;
	public int NumberOfHitsPerShot = 3;
	public int NumberOfShots = 8;
	public float DelayBetweenHits = 0.05f;
	public float DelayBetweenShots = 0.05f;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	public bool ActivateOtherFS;
	public TwisterProjectileEntity TwisterPrefab;
	public WarningIndicatorEntity WarningIndicatorPrefab;
	WarningIndicatorEntity curEntity;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// The damage shown is per twister over all its hits. For example, 3 hits at 0.4 + 0.05 ×
		// (3 − 1) = 0.5 give "150%".
		return "Conjures " + NumberOfShots + (NumberOfShots > 1 ? " twisters" : " twister") + " that hit all enemies in a small radius, " + (NumberOfShots > 1 ? "each " : string.Empty) + "dealing "
			+ (NumberOfHitsPerShot * (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's ATK in damage."
				+ (ActivateOtherFS ? " Teammates in the radius have their support skills triggered." : string.Empty);
	}

	private float _activeTillTime;
	public override bool IsActive
	{
		get
		{
			return Time.time < _activeTillTime;
		}
	}

	public override void Activate()
	{
		base.Activate();
		// With the defaults, 8 × 0.05 + 3 × 0.05 + 0.5 gives 1.05 seconds.
		_activeTillTime = Time.time + (NumberOfShots * DelayBetweenShots) + (NumberOfHitsPerShot * DelayBetweenHits) + 0.5f;
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(TwisterPrefab.gameObject, 5, false);
		CreepUnit creepUnit = unitEntity as CreepUnit;
		// Non-creep owners stop here, so only creeps get the warning indicator and its handlers.
		if (creepUnit == null)
		{
			return;
		}

		creepUnit.OnRemoveFromGame += HandleOnDeath;
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleOnTurnChange;
	}

	void OnDestroy()
	{
		// Reference is checked so that nothing is unsubscribed when the manager is already gone.
		if (SolvaraMonoSingleton<CoreGameManager>.Reference != null)
		{
			SolvaraMonoSingleton<CoreGameManager>.Reference.OnTurnChanged -= HandleOnTurnChange;
		}
	}

	void HandleOnTurnChange()
	{
		// find out which index the skill has so we can track its cooldown
		CreepUnit creepUnit = _unitEntity as CreepUnit;
		int index = -1;

		if(creepUnit == null)
		{
			return;
		}

		// The position of this skill in FSSkills is used as the index into AttackSkillsCooldown.
		for (int i = 0; i < creepUnit.FSSkills.Length; i++)
		{
			if (creepUnit.FSSkills[i].Equals(this))
			{
				index = i;
				break;
			}
		}

		if (index < 0)
		{
			return;
		}

		// The indicator is shown only when this skill's cooldown is exactly 1.
		if (creepUnit.AttackSkillsCooldown[index] != 1)
		{
			return;
		}

		// curEntity prevents a second indicator while one is already shown.
		if (curEntity == null && _unitEntity != null)
		{

			Vector3 pos = _unitEntity.transform.position;
			pos.z += 1f;

			curEntity = Instantiate(WarningIndicatorPrefab, pos, Quaternion.identity) as WarningIndicatorEntity;
			// The creep's half-diagonal is added to Radius. For example, Radius 40 with creep
			// radius 30 and half height 40 gives 40 + 50 = 90, and the sprite is 2.11 times that
			// across.
			float r = Radius + Mathf.Sqrt(creepUnit.Radius * creepUnit.Radius + creepUnit.HalfHeight * creepUnit.HalfHeight);

			curEntity.IndicatorSprite.dimensions = new Vector2(r * 2.11f, r * 2.11f);
			curEntity.MasksGO.SetActive(false);
			// Parenting the circle to the creep makes it follow the creep.
			curEntity.transform.parent = creepUnit.transform;
			curEntity.Activate(0.2f, 0.35f);

		}
	}
	void HandleOnDeath(UnitEntity unit)
	{
		if (curEntity)
		{
			curEntity.transform.parent = null;
			curEntity.CleanUp();
		}
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChange;
	}

	IEnumerator ActivateEnumerator()
	{
		for (int i = 0; i < NumberOfShots; i++)
		{
			// The first shot fires at once, and each later shot waits until the fixed steps added
			// together exceed DelayBetweenShots.
			if(i > 0)
			{
				float t = 0f;
				while (t <= DelayBetweenShots)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}

			//If the unit has died in the meantime, break, since the unit's transform would be absent otherwise
			if(_unitEntity == null)
			{
				break;
			}

			if(ActivateSkillSfx != null)
			{
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			}

			GameObject go = ObjectPoolManager.InstantiateGO(TwisterPrefab.gameObject,_unitEntity.transform.position, Quaternion.identity);
			TwisterProjectileEntity twister = go.GetComponent<TwisterProjectileEntity>();

			if(OnInitialiseFSProjectile != null)
			{
				OnInitialiseFSProjectile(twister);
			}

			twister.NumOfHits = NumberOfHitsPerShot;
			twister.DelayBetwHits = DelayBetweenHits;
			float r = Radius;

			// Player units widen the area by their radius and creeps by their half-diagonal, the
			// same measure the indicator uses.
			WanJiaQiu user = _unitEntity as WanJiaQiu;
			if (user)
			{
				r += user.Radius;
			}
			else
			{
				CreepUnit creep = _unitEntity as CreepUnit;
				r += Mathf.Sqrt(creep.Radius * creep.Radius + creep.HalfHeight * creep.HalfHeight);
			}

			// The radius reaches Init divided by 108, and the damage factor passed is the per-hit,
			// level-adjusted percentage.
			twister.Init(_unitEntity, 0f, Vector2.zero , r / 108f, 1f, DamageType.FS, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1)));
		}

		// Removes the warning circle once all shots are out or the owner is gone.
		if (curEntity)
		{
			curEntity.CleanUp();
		}
	}
}
