/// <summary>
/// Only supplies a description string and overrides nothing else.
/// </summary>
public class ValuablePS : PassiveSkillBase {
	public override string GetDescription(int skillLvl, bool creepVersion = false) {
		return "May be sold for an abundance of coins!";
	}
}
