/*
 * Plays a fumes effect and poisons every enemy that is present when the skill starts. The enemy
 * array is read once before the effect plays. Poison is applied after the first half of the
 * effect's Duration has passed in fixed steps, and IsActive goes false only after the second half.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ToxicFumesFS : FriendshipSkillBase
{
	public int TurnDuration;
	public ToxicFumesEffect ToxicFumesPrefab;

	private bool _isActive;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Poisons all enemies for " + TurnDuration + " turns.";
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
		// One pooled object is enough because each activation uses a single fumes effect.
		ObjectPoolManager.CreatePool(ToxicFumesPrefab.gameObject, 1, false);
	}

	public override void Activate()
	{
		_isActive = true;
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	IEnumerator ActivateEnumerator()
	{
		// Because this array is captured first, enemies that appear during the fade-in are not
		// poisoned.
		UnitEntity[] enemies = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));

		GameObject go = ObjectPoolManager.InstantiateGO(ToxicFumesPrefab.gameObject);
		ToxicFumesEffect fumesEffect = go.GetComponent<ToxicFumesEffect>();
		fumesEffect.CasterUnit = _unitEntity;
		fumesEffect.Activate();

		float t = 0f;//wait for fumes animation to fade in
		while (t < fumesEffect.Duration / 2)
		{
			t += Time.fixedDeltaTime;
			yield return null;
		}

		for (int i = 0; i < enemies.Length;i++)
		{
			if (enemies[i] != null)
			{
				// A poisoned enemy does not get a second status. Its existing one is relabelled
				// and its remaining turns are reset to TurnDuration, so poison refreshes rather
				// than stacks.
				PoisonStatus status = enemies[i].StatusControl.Find<PoisonStatus>();
				if(status == null)
				{
					status = new PoisonStatus();
					// name is this component's Unity object name, used here as the status label.
					status.Name = name;
					status.Duration = TurnDuration;
					status.OriginatorElem = _unitEntity.AssignedUnitData.Elem;
					enemies[i].StatusControl.Add(status,_unitEntity);
				}
				else
				{
					status.Name = name;
					status.Duration = TurnDuration;
					status.Remaining = TurnDuration;
				}

				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(enemies[i].transform.position,"POISON",SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem],SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem],0.75f);
			}
		}

		t = 0f;//wait for fumes animation to finish
		while (t < fumesEffect.Duration / 2)
		{
			t += Time.fixedDeltaTime;
			yield return null;
		}

		_isActive = false;

		yield break;
	}
}
