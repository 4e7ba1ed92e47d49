using System.Linq;
using UnityEngine;
using Xunit;

public class TurnTests : BattleTest
{
	// Emberling (Fire) drags and lets go at Sproutling (Nature): the strike deals its ATK plus 50% for the element.
	[Fact]
	public void ADraggedShotHitsACreepAndPassesTheTurn()
	{
		StartStage(NearStage());
		var unit = Game.CurActivePlayerUnit;
		var creep = Game.CreepUnits[0];
		Vector3 start = unit.transform.position;

		Shoot(creep.transform.position);
		WaitForPlayerTurn(1);

		Assert.Equal(creep.TotMing - unit.TotGongJi * 3 / 2, creep.CurHp);
		Assert.Equal(Game.CreepUnits[1].TotMing, Game.CreepUnits[1].CurHp);
		Assert.True((unit.transform.position - start).magnitude > 100f);
		Assert.Equal(Game.Team1PlayerUnits[1], Game.CurActivePlayerUnit);
	}

	// A wave whose last creep falls gives way to the next wave (the boss) once the player units stop.
	[Fact]
	public void ClearingAWaveBringsTheNextWave()
	{
		var stage = NearStage();
		var wave = (Newtonsoft.Json.Linq.JArray)stage["StageData"]["CreepWaves"][0]["Creeps"];
		wave.RemoveAt(1);
		wave[0]["HP"] = -250;
		StartStage(stage);

		Shoot(Game.CreepUnits[0].transform.position);
		WaitForPlayerTurn(1);

		Assert.Equal(1, Game.WaveNumber);
		Assert.Equal(new[] { 2 }, Game.CreepUnits.Select(c => c.AssignedCreepUnitData.UnitNum));
		Assert.True(Game.CreepUnits[0].IsBoss);
		Assert.Equal(Game.Team1PlayerUnits[1], Game.CurActivePlayerUnit);
	}
}
