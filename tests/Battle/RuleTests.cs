using UnityEngine;
using Xunit;

public class RuleTests : BattleTest
{
	// Fire beats Nature (+50%), Water beats Fire (-50% the other way), same elements hit evenly; the hit comes off
	// the target's HP.
	[Fact]
	public void ElementAdvantageShapesTheDamage()
	{
		StartStage();
		var fire = Game.Team1PlayerUnits[0];
		var water = Game.Team1PlayerUnits[1];
		var nature = Game.CreepUnits[0];
		var waterCreep = Game.CreepUnits[1];

		fire.DealDamageToTargetInDmgObj(fire.CreateDamageObj(nature, nature.transform.position, 100, DamageType.Strike));
		Assert.Equal(nature.TotMing - 150, nature.CurHp);
		fire.DealDamageToTargetInDmgObj(fire.CreateDamageObj(waterCreep, waterCreep.transform.position, 100, DamageType.Strike));
		Assert.Equal(waterCreep.TotMing - 50, waterCreep.CurHp);
		water.DealDamageToTargetInDmgObj(water.CreateDamageObj(waterCreep, waterCreep.transform.position, 100, DamageType.Strike));
		Assert.Equal(waterCreep.TotMing - 150, waterCreep.CurHp);
	}
}
