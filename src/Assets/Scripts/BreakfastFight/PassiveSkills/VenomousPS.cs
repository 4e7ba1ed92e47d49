/// <summary>
/// After each strike hit by this unit, a level-scaled roll may poison the target. Statuses are
/// looked up by this skill's name and the caster. A new poison lasts 3 turns and takes its
/// OriginatorElem from the target's element. An existing one is renamed and reset to 3 remaining
/// turns. The toast shows on every success, for a new poison or a refresh.
/// </summary>
public class VenomousPS : PassiveSkillBase {
	private UnityRandom _random;
	public float PercentChance = 20f;
	public float ChanceGain = 3f;

	public override string GetDescription(int skillLvl, bool creepVersion = false) {
		return ((skillLvl - 1) * ChanceGain + PercentChance).ToString("#0.#%") + " chance to poison enemies upon striking.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		unitEntity.AfterStrikeHit += delegate(DamageObject obj) {
			if (_random.Range(0f, 1f) < PercentChance + ChanceGain * (skillLvl - 1)) {
				PoisonStatus poison = obj.Target.StatusControl.Find<PoisonStatus>(name, _unitEntity);
				if (poison == null) {
					poison = new PoisonStatus();
					poison.Name = name;
					poison.Duration = 3;
					poison.OriginatorElem = obj.Target.AssignedUnitData.Elem;
					obj.Target.StatusControl.Add(poison, _unitEntity);
				}
				else {
					poison.Name = name;
					poison.Duration = 3;
					poison.Remaining = 3;
				}
				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "POISON", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.75f);
			}
        };
	}
}
