/*
 * Lets this unit fire its own support skill when a teammate's support skill is about to activate,
 * at a level-scaled chance and at most MaxReactivation times per turn. Init subscribes to
 * BeforeFSActivate and OnDeath on every other non-null teammate, and a teammate's death
 * unsubscribes both. The per-turn counter resets lazily on the first teammate activation seen in a
 * new turn. A WanJiaQiu activates its support skill directly, while a CreepUnit picks one of its
 * FSSkills by cooldown.
 */
using UnityEngine;

/* Friendly Assistance: x% that teammate SS activates as well (limited times per turn). */
public class FriendlyAssistancePS : PassiveSkillBase
{
  public float BasePercentChance = 3;
  public float PercentGainPerLvl = 0.05f;
  public int MaxReactivation = 1;

  private int _timesActivatedThisTurn;
  private UnityRandom _random;
  /// <summary>
  /// Starts at -1 so the first activation seen, in any turn from 0 up, resets the counter.
  /// </summary>
  private int _turnNumber = -1;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return (BasePercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") +
           " chance to activate this unit's support skill when a teammate's support skill is activated. Max. of " +
           MaxReactivation + " additional support skill " + (MaxReactivation > 1 ? "activations" : "activation") +
           " per turn.";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    UnitEntity[] teammates = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
    for (int i = 0; i < teammates.Length; i++)
    {
      if (teammates[i] == null || teammates[i] == unitEntity)
        continue;
      teammates[i].BeforeFSActivate += HandleBeforeFSActivate;
      teammates[i].OnDeath += HandleOnDeath;
    }
  }

  private void HandleOnDeath(UnitEntity unitEntity)
  {
    unitEntity.BeforeFSActivate -= HandleBeforeFSActivate;
    unitEntity.OnDeath -= HandleOnDeath;
  }

  private void HandleBeforeFSActivate(FriendshipSkillBase skill, UnitEntity unit)
  {
    if (SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber > _turnNumber)
    {
      _turnNumber = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
      _timesActivatedThisTurn = 0;
    }

    // The roll is drawn even after the per-turn cap is reached, because it comes first in the
    // condition.
    if (_random.Range(0f, 1f) < BasePercentChance + PercentGainPerLvl * (_skillLvl - 1) &&
        _timesActivatedThisTurn < MaxReactivation)
    {
      var userUnit = _unitEntity as WanJiaQiu;

      if (userUnit)
      {
        // The flag is saved and restored around the call, so this bonus activation leaves the
        // unit's own activation state as it was.
        var wasFriendshipSkillActivated = userUnit.IsFriendshipSkillActivated;
        userUnit.ActivateFriendSkill(null);
        userUnit.IsFriendshipSkillActivated = wasFriendshipSkillActivated;
      }
      else
      {
        var creepUnit = _unitEntity as CreepUnit;
        if (creepUnit)
        {
          if (Debug.isDebugBuild)
            Debug.LogWarning("This skill should not be used on a creepUnit as it's too powerful.");

          //Select most used skill in AttackSkillsCooldown
          int mostUsedAtkIndex = 0;
          for (int i = 1; i < creepUnit.AttackSkillsCooldown.Length; i++)
          {
            if (creepUnit.FSSkills[i].name.Equals("Creep SS"))
              continue;

            if (creepUnit.FSSkills[mostUsedAtkIndex].name.Equals("Creep SS")
                || creepUnit.AttackSkillsCooldown[mostUsedAtkIndex] > creepUnit.AttackSkillsCooldown[i])
            {
              mostUsedAtkIndex = i;
            }
          }

          creepUnit.FSSkills[mostUsedAtkIndex].Activate();
        }
      }

      _timesActivatedThisTurn++;
    }
  }
}
