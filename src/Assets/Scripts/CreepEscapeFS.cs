/*
 * Friendship skill that makes a living creep escape once every other friendship skill on it has
 * stopped reporting active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class CreepEscapeFS : FriendshipSkillBase
{
	public override string GetDescription (int skillLvl, bool  creepVersion = false)
	{
		return "Escapes when turn reaches 0!";	
	}
	
	bool _active;
	
	public override bool IsActive
	{
		get{ return _active; }
	}
	
	public override void Activate ()
	{
		// A dead unit skips activation and stays inactive.
		if( _unitEntity.CurHp <=0 ) return;
		
		_active = true;
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(WaitForEscapeFixedCoroutine());
	}
	
	IEnumerator WaitForEscapeFixedCoroutine()
	{
		CreepUnit creep = _unitEntity as CreepUnit;
		var ready = false;
		
		while( !ready )
		{
			yield return null;
			// Each fixed step scans FSSkills. Any other skill that is still active breaks the
			// scan, and reaching the last index without a break sets ready.
			for( int i=0; i<creep.FSSkills.Length; i++ )
			{
				if( creep.FSSkills[i]!=this && creep.FSSkills[i].IsActive )
				{
					break;
				}
				if( i==creep.FSSkills.Length-1 ) ready = true;
			}
		}
		
		if( ActivateSkillSfx!=null )
			tk2dUIAudioManager.Instance.Play( ActivateSkillSfx );
		
		creep.Escape();
	}
}
