using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class SkillTests : BattleTest
{
	// A unit's icon shows its special skill; it can be activated once its cooldown has run down, and then
	// cools down again.
	[Fact]
	public void ASpecialSkillIsActivatedFromItsIconOnceCooledDown()
	{
		StartStage();
		var icons = CoreGameBtmPanel.Instance.UnitIcons;
		icons[0].UIItem.SimulateClick();
		Run(0.5f);
		Assert.EndsWith("(Ready in 1 Turns)", DialogText);
		Assert.False(DialogPanel.Instance.OkBtn.gameObject.activeSelf);
		Press("CancelBtn");

		Shoot(Game.CreepUnits[0].transform.position);
		WaitForPlayerTurn(1);
		var unit = Game.CurActivePlayerUnit;
		Assert.Equal(0, unit.SpecialSkillTurnsBeforeUsable);
		icons[1].UIItem.SimulateClick();
		Run(0.5f);
		Press("OkBtn");
		RunUntil(() => unit.SSSkillBase.IsActive);

		Assert.Equal(unit.SSSkillBase.Cooldown, unit.SpecialSkillTurnsBeforeUsable);
		Assert.Equal(1, User.Records.ClientUpdated.ActiveSkillActivations);
	}

	// A unit without a special skill (none named in its data) shows no skill: a tap on its icon opens nothing.
	[Fact]
	public void TappingTheIconOfAUnitWithoutASpecialSkillOpensNothing()
	{
		ChangeAnswer("dataUnits", units => units["Units"][0]["SS"] = "");
		StartStage();
		CoreGameBtmPanel.Instance.UnitIcons[0].UIItem.SimulateClick();
		Run(0.5f);

		Assert.Null(Game.Team1PlayerUnits[0].SSSkillBase);
		Assert.False(DialogPanel.Instance.IsShowing);
	}

	// The striking unit bumps a teammate, whose friendship skill fires.
	[Fact]
	public void HittingATeammateFiresItsFriendshipSkill()
	{
		StartStage();
		Shoot(Game.Team1PlayerUnits[1].transform.position);
		WaitForPlayerTurn(1);

		Assert.Equal(1, User.Records.ClientUpdated.OneStageMostFriendsActivated);
	}

	// Emberling's JabFS stabs the nearest enemy 7 times; when the wave's last creep falls and is gone before the
	// last stab, the skill ends with the stabs already out and the next wave comes.
	[Fact]
	public void AFriendshipSkillWhoseTargetFallsLetsTheNextWaveCome()
	{
		var stage = StageAnswer();
		var creeps = (JArray)stage["StageData"]["CreepWaves"][0]["Creeps"];
		creeps.RemoveAt(0);
		creeps[0]["X"] = 270; // above Emberling, within the stabs' reach once struck
		creeps[0]["Y"] = 500;
		StartStage(stage);
		Shoot(Game.CreepUnits[0].transform.position);
		WaitForPlayerTurn(1);
		Shoot(Game.Team1PlayerUnits[0].transform.position);

		RunUntil(() => Game.WaveNumber == 1);
	}

	// ToughPS (each stock unit's passive) hooks BeforeTakingDamage: a friendship-skill hit above a fifth of the unit's
	// HP (330) is halved; a smaller one and a strike are not (a Nature creep hits this Water unit 1.5 times as hard).
	[Fact]
	public void ToughPassiveCutsBigSkillHitsOnly()
	{
		StartStage();
		var unit = Game.Team1PlayerUnits[1];
		var creep = Game.CreepUnits[0];

		creep.DealDamageToTargetInDmgObj(creep.CreateDamageObj(unit, unit.transform.position, 200, DamageType.FS));
		Assert.Equal(840, Game.Team1CurHP);
		creep.DealDamageToTargetInDmgObj(creep.CreateDamageObj(unit, unit.transform.position, 40, DamageType.FS));
		Assert.Equal(780, Game.Team1CurHP);
		creep.DealDamageToTargetInDmgObj(creep.CreateDamageObj(unit, unit.transform.position, 200, DamageType.Strike));
		Assert.Equal(480, Game.Team1CurHP);
	}

	// The first unit's BoostSS, activated on the second unit's turn, raises the active unit's ATK by 10%; the boost
	// runs out at the end of its turn.
	[Fact]
	public void AStatusRunsOutWithItsTurns()
	{
		StartStage();
		Shoot(Game.CreepUnits[0].transform.position);
		WaitForPlayerTurn(1);
		var unit = Game.CurActivePlayerUnit;
		CoreGameBtmPanel.Instance.UnitIcons[0].UIItem.SimulateClick();
		Run(0.5f);
		Press("OkBtn");
		RunUntil(() => unit.TotGongJi == 121);
		Assert.Equal("BoostSS", unit.StatusControl.Statuses.Single().Name);

		RunUntil(() => CoreGameInputController.Instance.EnableUserInput);
		Shoot(Game.CreepUnits[0].transform.position);
		WaitForPlayerTurn(2);

		Assert.Equal(110, unit.TotGongJi);
		Assert.Empty(unit.StatusControl.Statuses);
	}
}
