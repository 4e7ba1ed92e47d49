/*
 * Fires a wave projectile from the caster that buffs allies or debuffs enemies it passes through,
 * depending on CastOnAllies. Activate disables input, spawns a pooled wave at the caster and
 * subscribes HandleWaveHitsUnit to the wave's hit event. Each hit on a unit of the chosen side
 * applies a timed modifier for Duration turns. The percentage is BasePercent plus
 * PercentGainPerLvl per level above 1. When the wave reports a null unit, input is re-enabled and
 * the skill deactivates.
 */
using UnityEngine;
using System.Xml.Serialization;

// Song SS:	Songstress will emit a sound wave in front of herself,  All units hit by the sound wave will receive/lose set of Atk/Def/HP depending on allies/enemy.
public class SongSS : SpecialSkillBase 
{
	public bool CastOnAllies;
	
	#region Tweaker Adjust Parameters
	
	public float BasePercent;
	
	
	/// <summary>
	/// Flags enum; more than one modifier type may be selected and is passed as a whole to
	/// ModifierTypeHelper.
	/// </summary>
	[BitMask(typeof(ModifierTypeEnum))]
	public ModifierTypeEnum Modifiers;
	public float PercentGainPerLvl = 10f;
	public int Duration = 1;
	
	public WaveProjectileEntity WaveProjectilePrefab;
	/// <summary>
	/// The spawned wave instance; Deactivate and the hit handler both reach it through this field,
	/// so it must be set by Activate first.
	/// </summary>
	GameObject waveGO;
	#endregion
	
	
	#region implemented abstract members of SpecialSkillBase
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		if(CastOnAllies)
		{
			if(Modifiers == ModifierTypeEnum.DEF)
			{
				// The "#0.#%" format multiplies by 100: BasePercent 0.2 with a gain of 0.05 at
				// level 3 gives 0.3, shown as "30%". DEF is worded as a flat gain, while other
				// allied modifiers say the gain is taken from this unit's stat.
				return "All teammates gain " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " " + ModifierTypeHelper.ToString(Modifiers) + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
			}
			else
			{
				return "All teammates gain " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + ModifierTypeHelper.ToString(Modifiers) + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
			}
		}
		else
		{
			return "All enemies lose " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " " + ModifierTypeHelper.ToString(Modifiers) + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
		}
	}

	#endregion
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
	}

	public override void Activate ()
	{
		base.Activate ();
		// Display wave
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject,_unitEntity.transform.position,Quaternion.identity);
		waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit += HandleWaveHitsUnit;

		waveGO.GetComponent<WaveProjectileEntity>().Init(_unitEntity,28f,1.5f,CastOnAllies,null,0,false);
	}

	public override void Deactivate ()
	{
		base.Deactivate ();
		// Removing a handler that is no longer subscribed does nothing in C#, so this is harmless
		// after the null-unit path has already unsubscribed.
		waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
	}
	
	
	// unitAffected will be null when max range is reached
	void HandleWaveHitsUnit (UnitEntity unitAffected)
	{
		if(unitAffected == null)
		{
			SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
			waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
			
			Deactivate();
		}
		// Determine effect on target unit.
		else if(CastOnAllies && unitAffected.TeamIndex != _unitEntity.TeamIndex || ( !CastOnAllies && unitAffected.TeamIndex == _unitEntity.TeamIndex))
		{
			return;
		}
		else
		{
			// Visual Cue
			ShakeTarget(unitAffected);
			
			if(CastOnAllies)
			{
				ModifierTypeHelper.SetStatusOnTargetUsingCasterStats(
					unitAffected,
					Modifiers,
					_unitEntity,
					name,
					BasePercent + PercentGainPerLvl * (_skillLvl - 1),
					Duration);
			}
			else
			{
				// The percentage is negated so the same helper reduces enemy stats instead of
				// raising them.
				ModifierTypeHelper.SetStatusOnTarget(
					unitAffected,
					Modifiers,
					_unitEntity,
					name,
					-(BasePercent + PercentGainPerLvl * (_skillLvl - 1) ),
					Duration);
				
				tk2dUIAudioManager.Instance.Play(SolvaraMonoSingleton<UIToastController>.Instance.GetHitSfx );
			}
		}
	}
	
	void ShakeTarget (UnitEntity target)
	{
		// Shakes only the sprite parent, by up to 30 units in x and y for 0.25 s, so the unit's
		// own transform does not move.
		Go.to(target.SpriteParentTransform, .25f, new TweenConfig().shake(new Vector3(30,30,0), ShakeType.Position, 0, true));
	}


}
