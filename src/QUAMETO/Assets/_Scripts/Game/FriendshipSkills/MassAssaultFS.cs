/*
 * Creep-only skill that makes every other teammate attack once. Activate marks the skill active,
 * sets the creep's speech bubble and queues a fixed-step coroutine. That coroutine blocks player
 * input and waits about a second. It then waits until no other teammate reports active, triggers
 * one attack per teammate and shows a toast. Finally it restores input and clears the active flag.
 * Teammates are read once at the start, so units that join later are not included.
 */
using UnityEngine;
using System.Collections;

public class MassAssaultFS : FriendshipSkillBase
{
	private bool _isActive;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "All teammates (excluding self) will activate their next attack.";
	}
	
	public override bool IsActive
	{
		get
		{
			return _isActive;
		}
	}
	
	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
	}
	
	public override void Activate()
	{
		//UI chat bubbles must be ready
		CreepUnit creep = _unitEntity as CreepUnit;
		// Non-creep units log an error, and the skill never becomes active for them.
		if (creep == null)
		{
			Debug.LogError("Mass Assault is a creep only skill");
			return;
		}
		creep.OverrideSpeechBubbleSpriteName = "SpeechBubbleSword";
		
		_isActive = true;
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}
	
	private IEnumerator ActivateEnumerator()
	{
		//1. disable player input
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		
		UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		float t = 0;
		// Roughly one second of fixed steps passes before teammates are checked.
		while (t <= 1f)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}
		
		//2. wait until all creeps with ai idle
		bool active = true;
		// Rescans on every fixed step; one step is always yielded, even when no teammate is busy.
		while (active)
		{
			active = false;
			for (int i = 0; i < teamUnits.Length; i++)
			{
				if (teamUnits[i] != null && teamUnits[i] != _unitEntity && teamUnits[i].IsActive)
				{
					active = true;
					break;
				}
			}
			yield return null;
		}
		
		//3. do attacks
		for (int i = 0; i < teamUnits.Length; i++)
		{
			if (teamUnits[i] != null && teamUnits[i] != _unitEntity)
			{
				CreepUnit creep = teamUnits[i] as CreepUnit;
					//activate least used skill or first if tie
					int skillToActivate = 0;
					int shortestCd = creep.AttackSkillsCooldown[skillToActivate];
					
					for (int j = 1; j < creep.AttackSkillsCooldown.Length; j++)
					{
						if (creep.AttackSkillsCooldown[j] < shortestCd)
						{
							skillToActivate = j;
							shortestCd = creep.AttackSkillsCooldown[j];
						}
					}
					
					creep.ExecuteCreepAtksIfAny(true, skillToActivate);
				
			}
		}
		
		//4. play animation
		SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "MASS ASSAULT",
		                                                             SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
		//5. enable player input and flag activated FS to false
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
		// Input comes back and IsActive drops only here, after every attack has been triggered.
		_isActive = false;
	}
}
