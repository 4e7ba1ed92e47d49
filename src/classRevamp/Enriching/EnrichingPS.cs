using UnityEngine;

/* Enriching: Xpts when fused as material. */
public class EnrichingPS : PassiveSkillBase
{
  public EnrichingPS()
  {
  }

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return "Grants a large amount of Experience when used as fusion material.";
  }
}
