/*
 * Wraps the unit's special skill as a friendship skill. Init loads, instantiates and initialises
 * the skill named by AssignedUnitData.SS. Activate triggers its aura and effect and reports active
 * until the special skill finishes or the timer reaches 10 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CreepSkillFS : FriendshipSkillBase
{
	SpecialSkillBase _creepSS;
	bool _isActive;
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return _creepSS.GetDescription(skillLvl, creepVersion);
	}
	
	public override bool IsActive {
		get{ return _isActive; }
	}
	
	public override void Activate ()
	{
		_isActive = true;
		base.Activate();
		
		_creepSS.ActivateAura();
		_creepSS.Activate();
		
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(WaitAndDeactivateCoroutine());
	}
		
	IEnumerator WaitAndDeactivateCoroutine()
	{
		float t = 0f;
		// t grows by Time.deltaTime per yield. After 10 s, a special skill that is still active is
		// forced to deactivate.
		while( _creepSS.IsActive && t<10f)
		{
			yield return null;
			t += Time.deltaTime;
		}
		
		if( _creepSS.IsActive ) _creepSS.Deactivate();
		_isActive = false;
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		
		var loadedObj = DynamicAssetsManager.Instance.LoadSkill( SkillType.ss, _unitEntity.AssignedUnitData.SS );
		if( loadedObj!=null )
		{
			_creepSS = GameObject.Instantiate(loadedObj) as SpecialSkillBase;
			
			if( ActivateSkillSfx!=null )
				tk2dUIAudioManager.Instance.Play( ActivateSkillSfx );
			
			_creepSS.Init(_unitEntity, _skillLvl);
			
			// Both the instance and this skill take the loaded asset's name.
			_creepSS.name = loadedObj.name;
			this.name = _creepSS.name;
		}
	}
}
