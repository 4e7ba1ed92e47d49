using UnityEngine;
using Xunit;

public class AutoBattleTests : BattleTest
{
	// Menu > Auto battle on a cleared stage: the AI plays the player's turns without a touch.
	[Fact]
	public void AutoBattlePlaysThePlayersTurns()
	{
		StartStage();
		Vector3 start = Game.Team1PlayerUnits[0].transform.position;
		Press("MenuBtn");
		Press("_autoBattleBtn");
		WaitForPlayerTurn(2);

		Assert.True(Game.EnableAutoBattle);
		Assert.NotEqual(start, Game.Team1PlayerUnits[0].transform.position);
		Assert.True(Game.Team1PlayerUnits[1].HasMadeMoveYet);
	}
}
