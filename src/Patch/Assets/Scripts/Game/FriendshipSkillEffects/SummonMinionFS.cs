/*
 * Summons one or two extra minions for a creep's team, copying stats from non-boss creeps of the
 * current wave. Init builds the template list and hooks the removal event of each teammate,
 * including creeps added mid-game, so a removed unit leaves its position in a queue. Activation
 * runs as a fixed-step enumerator. It counts living teammates, picks templates with a per-unit
 * seeded random, and places each minion at the oldest queued position or at a random field point.
 * It then checks for creep overlap and hands the batch to the game manager. IsActive stays true
 * from the enumerator's start until one step after the spawn.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SummonMinionFS : FriendshipSkillBase
{
	private UnityRandom _random;

	public int MaxCreepPerWave = 10;

	private List<Vector3> _spawnablePositions = new List<Vector3>();
	private List<CreepUnitData> _summonableMinions = new List<CreepUnitData>();

	private bool _isActive;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Summons minions to its aid.";
	}

	public override bool IsActive
	{
		get
		{
			return _isActive;
		}
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);

		// Seeding with the unit index plus the stage seed gives each unit its own repeatable
		// sequence, so the same setup picks the same minions and positions.
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

		CreepUnitData[] creepWaveData = CoreGameManager.Setup.StageData.CreepWaves[SolvaraMonoSingleton<CoreGameManager>.Instance.WaveNumber].Creeps;
		for (int i = 0; i < creepWaveData.Length;i++)
		{
			// Bosses are excluded, and so is the wave entry whose position in the array equals
			// this unit's UnitIdx.
			if (!creepWaveData[i].IsBoss && i != _unitEntity.UnitIdx)
			{
				_summonableMinions.Add(creepWaveData[i]);
			}
		}

		UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] == null)
			{
				continue;
			}

			// HandleUnitDeath unsubscribes itself, so each unit adds at most one queued position.
			units[i].OnRemoveFromGame += HandleUnitDeath;
		}

		// Creeps spawned later, including the ones summoned here, are hooked as well, so their
		// spots also become reusable.
		SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepWhileGameInProgress += delegate(CreepUnit[] creepUnits)
		{
			for (int i = 0; i < creepUnits.Length;i++)
			{
				if (creepUnits[i] == null)
				{
					continue;
				}

				creepUnits[i].OnRemoveFromGame += HandleUnitDeath;
			}
		};
	}

	public override void Activate()
	{
		base.Activate();
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateFixedUpdate());
	}

	IEnumerator ActivateFixedUpdate()
	{
		_isActive = true;

		int activeCreepsInWave = 0;
		bool isThereExistingMinion = false;
		UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		// Any non-null teammate counts toward the cap, and a single non-boss among them is enough
		// to mark a minion as present.
		for (int i = 0; i < teamUnits.Length;i++)
		{
			if (teamUnits[i] != null)
			{
				activeCreepsInWave++;

				if (!isThereExistingMinion)
				{
					CreepUnit creep = teamUnits[i] as CreepUnit;
					if (!creep.IsBoss)
					{
						isThereExistingMinion = true;
					}
				}
			}
		}

		if (activeCreepsInWave < MaxCreepPerWave)
		{
			// With a non-boss ally alive, one minion is summoned; otherwise two are summoned, so a
			// lone boss gets two.
			CreepUnitData[] creepUnits = new CreepUnitData[isThereExistingMinion ? 1 : 2];

			for (int i = 0; i < creepUnits.Length;i++)
			{
				CreepUnitData creepData = _summonableMinions[_random.Range(0,_summonableMinions.Count)];
				// A fresh data object is built so that the wave template is not changed, and its
				// capture data is left empty.
				creepUnits[i] = new CreepUnitData();
				creepUnits[i].UnitNum = creepData.UnitNum;
				creepUnits[i].SpriteRadius = creepData.SpriteRadius;
				creepUnits[i].ColliderType = creepData.ColliderType;
				creepUnits[i].Radius = creepData.Radius;
				creepUnits[i].HalfHeight = creepData.HalfHeight;
				creepUnits[i].Lvl = creepData.Lvl;
				creepUnits[i].Atk = creepData.Atk;
				creepUnits[i].HP = creepData.HP;
				creepUnits[i].Rec = creepData.Rec;
				creepUnits[i].FS = creepData.FS;
				creepUnits[i].Passives = creepData.Passives;
				creepUnits[i].CaptureData = new CreepUnitCaptureData[0];

				Vector3 spawnPosition;
				if (_spawnablePositions.Count > 0)
				{
					// The queue is consumed oldest first. Stored positions are field-local, which
					// matches the GameField offset added in the overlap test, and z is forced to
					// the creep layer.
					spawnPosition = new Vector3(_spawnablePositions[0].x,_spawnablePositions[0].y,LayerGuide.CREEP_UNITS_Z_POS);
					_spawnablePositions.RemoveAt(0);
				}
				else
				{
					spawnPosition = new Vector3(_random.Range(155,900),_random.Range(250,1200),LayerGuide.CREEP_UNITS_Z_POS);
				}

				Collider[] hits = null;
				int numTries = 0;
				bool intersect = false;

				do {
					numTries++;
					intersect = false;

					// Box colliders are tested with 1.25 times their half height and other
					// colliders with 2.25 times their radius, around the field-space position.
					hits = Physics.OverlapSphere(spawnPosition + SolvaraMonoSingleton<GameField>.Instance.transform.position,creepUnits[i].ColliderType == ColliderTypeEnum.Box ? creepUnits[i].HalfHeight * 1.25f : creepUnits[i].Radius * 2.25f);
					for (int j = 0; j < hits.Length; j++)
					{
						CreepUnit intersectCreep = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCreepUnit(hits[j]);
						if (intersectCreep)
						{
							intersect = true;
							break;
						}
					}

				}while (intersect && numTries < 20);

				// If a creep collider is still hit, the whole activation ends and no minion from
				// this batch spawns, including any already prepared.
				if (intersect)
				{
						_isActive = false;
						yield break;
				}

				creepUnits[i].X = (int)spawnPosition.x;
				creepUnits[i].Y = (int)spawnPosition.y;
			}

			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position,"SUMMON MINION",SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem],SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem],0.7f);
			SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepUnits(creepUnits,true,true);
		}

		// Waiting one step keeps IsActive true through the step in which the units are
		// instantiated.
		yield return null;

		_isActive = false;
	}

	private void HandleUnitDeath(UnitEntity unit)
	{
		// The local position is stored so it can later be used directly as a spawn coordinate
		// relative to the field.
		_spawnablePositions.Add(unit.transform.localPosition);
		unit.OnRemoveFromGame -= HandleUnitDeath;
	}
}
