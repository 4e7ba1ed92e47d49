/*
 * Spawns NumToSpawn creeps when a creep owner dies, chosen from SpawnableCreeps with a per-unit
 * seeded random. Each spawn takes the unit number for the dying creep's element and a level scaled
 * from the creep's level. It is placed at a random field point clear of creep colliders, or at the
 * dying creep's spot if five tries all overlap.
 */
using System;

public class AfterlifePS : PassiveSkillBase
{
	public int NumToSpawn;
	public CreepUnitTemplateData[] SpawnableCreeps;
	public float RelativeLevel;
	UnityRandom _random;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "When killed, a weaker form of itself will find a way back from the afterlife.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		CreepUnit creep = unitEntity as CreepUnit;
		// Only creep owners are hooked, so other owners get nothing.
		if (creep != null)
		{
			creep.OnDeath += delegate(UnitEntity a)
			{
				// The check covers every boss on the team, including the dying creep itself if it
				// is a boss.
				if (SolvaraMonoSingleton<CoreGameManager>.Instance.WaveNumber == CoreGameManager.Setup.StageData.CreepWaves.Length - 1) //stop spawning if unit with afterlife allows final wave to be cleared
				{
					UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
					for (int i = 0; i < units.Length; i++)
					{
						CreepUnit creepUnit = units[i] as CreepUnit;
						if (creepUnit != null && creepUnit.IsBoss && creepUnit.CurHp <= 0)
						{
							return;
						}
					}
				}
				CreepUnitData[] spawns = new CreepUnitData[NumToSpawn];
				for (int i = 0; i < NumToSpawn; i++)
				{
					// UnitNums is indexed by element, so each template needs one entry per
					// element.
					int index = _random.Range(0, SpawnableCreeps.Length);
					var spawn = SpawnableCreeps[index].CreepUnit;
					spawn.UnitNum = SpawnableCreeps[index].UnitNums[(int)creep.AssignedUnitData.Elem];
					// The level is floored, so 0.5 × level 15 gives 7.
					spawn.Lvl = UnityEngine.Mathf.FloorToInt(RelativeLevel * creep.Level);
					UnityEngine.Vector3 spawnPos;
					bool intersect;
					int counter = 0;
					do
					{
						counter++;
						intersect = false;
						// Bosses use the boss layer depth and all others use the creep layer.
						spawnPos = new UnityEngine.Vector3(_random.Range(155, 900), _random.Range(250, 1200), spawn.IsBoss ? LayerGuide.BOSS_UNITS_Z_POS : LayerGuide.CREEP_UNITS_Z_POS);
						// The test radius is 1.25 times the half height for box colliders and 1.25
						// times the radius otherwise, around the field-space position.
						UnityEngine.Collider[] hits = UnityEngine.Physics.OverlapSphere(spawnPos + SolvaraMonoSingleton<GameField>.Instance.transform.position, spawn.ColliderType == ColliderTypeEnum.Box ? spawn.HalfHeight * 1.25f : spawn.Radius * 1.25f);
						for (int j = 0; j < hits.Length; j++)
						{
							CreepUnit intersectCreep = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCreepUnit(hits[j]);
							if (intersectCreep)
							{
								intersect = true;
								break;
							}
						}
					} while (intersect && counter < 5);
					// After five overlapping tries, the dying creep's own local position is used.
					if (intersect)
					{
						spawn.X = (int)creep.transform.localPosition.x;
						spawn.Y = (int)creep.transform.localPosition.y;
					}
					else
					{
						spawn.X = (int)spawnPos.x;
						spawn.Y = (int)spawnPos.y;
					}
					spawns[i] = spawn;
				}
				// All spawns go to the game manager in one batch under the "AFTERLIFE" label.
				SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepUnits(spawns, false, true, "AFTERLIFE");
			};
		}
	}
}
