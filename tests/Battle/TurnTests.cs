using System.Linq;
using UnityEngine;
using Xunit;

public class TurnTests : BattleTest
{
	// Emberling (Fire) drags and lets go at Sproutling (Nature): each strike deals its ATK plus 50% for the element
	// (the unit may bounce back onto the creep).
	[Fact]
	public void ADraggedShotHitsACreepAndPassesTheTurn()
	{
		StartStage();
		var unit = Game.CurActivePlayerUnit;
		var creep = Game.CreepUnits[0];
		Vector3 start = unit.transform.position;

		Shoot(creep.transform.position);
		WaitForPlayerTurn(1);

		int dealt = creep.TotMing - creep.CurHp;
		Assert.True(dealt > 0);
		Assert.Equal(0, dealt % (unit.TotGongJi * 3 / 2));
		Assert.True((unit.transform.position - start).magnitude > 100f);
		Assert.Equal(Game.Team1PlayerUnits[1], Game.CurActivePlayerUnit);
	}

	// A wave whose last creep falls gives way to the next wave (the boss) once the player units stop.
	[Fact]
	public void ClearingAWaveBringsTheNextWave()
	{
		StartStage();
		while (Game.WaveNumber == 0 && Game.TurnNumber < 10) StrikeFirstCreep();

		Assert.Equal(1, Game.WaveNumber);
		Assert.Equal(new[] { 2 }, Game.CreepUnits.Select(c => c.AssignedCreepUnitData.UnitNum));
		Assert.True(Game.CreepUnits[0].IsBoss);
		Assert.Equal(Game.CreepUnits[0].TotMing, Game.CreepUnits[0].CurHp);
	}

	// A deposit of the wave (there when the player's last turn dealt damage) heals the team of the unit that runs
	// through it by the team's REC.
	[Fact]
	public void AHealDepositRunThroughHealsTheTeam()
	{
		var stage = StageAnswer();
		stage["StageData"]["CreepWaves"][0]["Deposits"][0]["PercentChance"] = 100;
		var creep = stage["StageData"]["CreepWaves"][0]["Creeps"][1]; // beside the units, it jabs on the creeps' first turn
		creep["X"] = 810;
		creep["Y"] = 700;
		creep["FS"][0]["Cd"] = 1;
		StartStage(stage);
		StrikeFirstCreep();

		var deposit = Game.Deposits.Single();
		int hp = Game.Team1CurHP;
		Shoot(deposit.transform.position);
		RunUntil(() => deposit == null);
		Assert.Equal(hp + Game.Team1PlayerUnits.Where(u => u != null).Sum(u => u.TotHuiFu), Game.Team1CurHP);
	}

	// A Speed deposit speeds the unit that runs through it up by half its maximum speed, on top of its current speed,
	// to at most the speed of MAX_SPD.
	[Fact]
	public void ASpeedDepositRunThroughAddsToTheSpeed()
	{
		var stage = StageAnswer();
		stage["StageData"]["CreepWaves"][0]["Deposits"][0]["PrefabName"] = "Speed";
		stage["StageData"]["CreepWaves"][0]["Deposits"][0]["PercentChance"] = 100;
		var creep = stage["StageData"]["CreepWaves"][0]["Creeps"][1];
		creep["X"] = 810;
		creep["Y"] = 700;
		creep["FS"][0]["Cd"] = 1;
		StartStage(stage);
		StrikeFirstCreep();

		var deposit = Game.Deposits.Single();
		var unit = Game.CurActivePlayerUnit;
		float before = 0f;
		Shoot(deposit.transform.position);
		RunUntil(() => { if (deposit != null) before = unit.MovementControl.velocity.magnitude; return deposit == null; });
		float added = Mathf.Clamp(unit.TotSuDu + WanJiaQiu.BASE_SPD_TO_VEL, WanJiaQiu.MIN_SPD, WanJiaQiu.MAX_SPD) * 0.5f * WanJiaQiu.ATTACK_MOVE_SPD_TO_VEL_MULTIPLER;
		float expected = Mathf.Min(before + added, WanJiaQiu.MAX_SPD * WanJiaQiu.ATTACK_MOVE_SPD_TO_VEL_MULTIPLER);
		Assert.InRange(unit.MovementControl.velocity.magnitude, expected * 0.97f, expected * 1.01f);
	}
}
