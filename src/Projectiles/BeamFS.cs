/*
 * Spawns beams from the owning unit, either spread evenly around it or, when Direct is set, with
 * the first beam of each wave turned toward an enemy and the rest spaced evenly from there.
 * Activate sets an active window from the wave and hit timings and queues ActivateFixedUpdate on
 * the fixed-update controller. Targets are chosen once, before the first wave. Each wave then
 * spawns NumberOfShots pooled BeamProjectileEntity objects, optionally pausing between beams and
 * between waves. Init must run first so the pool holds NumberOfShots * NumberOfWaves beams.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeamFS: FriendshipSkillBase
{
	public ModifierTypeEnum DamageModifier;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	
	public float Radius = 40;
	
	public float AngleOffset;
	public int NumberOfHitsPerShot = 3;
	public int NumberOfShots = 8;
	public float Length;
	public bool Direct;
	public float DelayBetweenShots;
	public int NumberOfWaves = 1;
	public float DelayBetweenWaves = 0.5f;
	public float DelayBetweenHits = 0.05f;
	public bool ActivateOthersFS;
	
	public BeamProjectileEntity BeamSpritePrefab;
	
	private float _activeTillTime;
	
	/// <summary>
	/// Pairs an enemy with its squared distance, which is used to order targets within Length.
	/// </summary>
	private struct TargetData
	{
		public UnitEntity Unit;
		public float TargetDistance;
	}
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		// The wording depends on the beam count: one beam, a beam plus its opposite, or a ring.
		// Each quoted figure is the per-hit percentage times the hits per shot.
		if(Direct)
		{
			if(NumberOfShots == 1)
			{
				return "Aims "+NumberOfWaves+(NumberOfWaves > 1 ? " concentrated beams of light at random enemies" : " concentrated beam of light at a random enemy") +", damaging all enemies in its path. Deals " + ((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl-1))*NumberOfHitsPerShot).ToString("#0.#%") + " of this unit's "+DamageModifier.ToString()+" in damage.";
			}
			else if(NumberOfShots == 2)
			{
				return "Fires an energy beam at a random enemy and its opposite direction "+NumberOfWaves + (NumberOfWaves > 1 ? " times" : " time") +", damaging all enemies in its path. Each beam deals " + ((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl-1))*NumberOfHitsPerShot).ToString("#0.#%") + " of this unit's "+DamageModifier.ToString()+" in damage.";
			}
			else
			{
				return "Emits "+NumberOfShots+" beams of energy "+NumberOfWaves+(NumberOfWaves > 1 ? " times" : " time") +", searing everything in its path. Each beam deals "
					+ ((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl-1))*NumberOfHitsPerShot).ToString("#0.#%") + " of this unit's "+DamageModifier.ToString()+" as damage.";
			}
		}
		else
		{
			return "Emits " + NumberOfShots + " beams of energy "+NumberOfWaves+(NumberOfWaves > 1 ? " times" : " time") +", searing everything in its path. Each beam deals "
				+((PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl-1))*NumberOfHitsPerShot).ToString("#0.#%") + " of this unit's "+DamageModifier.ToString()+" as damage.";
		}
	}	
	
	public override bool IsActive {
		get {
			return Time.time < _activeTillTime;
		}
	}
	
	public override void Activate ()
	{
		base.Activate ();
		// The window is the gaps between waves, all hits of every wave, and half a second. Two
		// waves with a 0.5 wave delay and 3 hits at 0.05 give 0.5 + 0.3 + 0.5 = 1.3 seconds.
		_activeTillTime = Time.time + ((NumberOfWaves-1) * DelayBetweenWaves) + (NumberOfWaves * NumberOfHitsPerShot * DelayBetweenHits) + 0.5f;
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateFixedUpdate());
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(BeamSpritePrefab.gameObject, NumberOfShots*NumberOfWaves, false);
	}
	
	private IEnumerator ActivateFixedUpdate()
	{
		// Beams in a wave are spaced evenly around a full circle: 8 shots are 45 degrees apart,
		// and 2 shots point in opposite directions.
		float angleIncrements = (360f)/NumberOfShots;
		List<TargetData> targets = new List<TargetData>();
		
		if(Direct)//aim the beams directly at targeted unit
		{
			
			// With no Length, the single slot holds the nearest enemy. The slot is added empty
			// first, so with no valid enemy its Unit stays null and the wave loop stops at its
			// first beam.
			if(Length <= 0)
			{
				targets.Add(new TargetData());
				
				float enemyTargetDistSqr = float.PositiveInfinity;
				
				UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
				for(int i = 0; i < enemyUnits.Length; ++i)
				{
					if(enemyUnits[i] != null && enemyUnits[i].transform != null)
					{
						// Distance is the squared centre distance minus the squared enemy radius,
						// a rough edge-distance measure used only for comparison.
						float distSqr = (_unitEntity.transform.position - enemyUnits[i].transform.position).sqrMagnitude - (enemyUnits[i].Radius * enemyUnits[i].Radius);
						if(distSqr < enemyTargetDistSqr)
						{
							TargetData target = new TargetData();
							target.Unit = enemyUnits[i];
							targets[0] = target;
							enemyTargetDistSqr = distSqr;
						}
					}
				}
			}
			else
			{
				float maxDist = Length*Length;
				
				UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
				for(int i = 0; i < enemyUnits.Length; ++i)
				{
					if(enemyUnits[i] != null && enemyUnits[i].transform != null)
					{
						float distSqr = (_unitEntity.transform.position - enemyUnits[i].transform.position).sqrMagnitude - (enemyUnits[i].Radius * enemyUnits[i].Radius);

						// Only enemies whose measure falls under Length squared are kept.
						if(distSqr < maxDist)
						{
							TargetData target = new TargetData();
							target.Unit = enemyUnits[i];
							target.TargetDistance = distSqr;
							targets.Add(target);
						}
					}
				}
				
				if(targets.Count > 1)
				{
					// Sorted with the largest distance first, so the first wave aims at the
					// farthest enemy in range.
					targets.Sort((x,y)=>{return y.TargetDistance.CompareTo(x.TargetDistance);});
				}
				else if(targets.Count == 0)
				{
					// With no enemy in range, the first enemy slot is used as the target.
					TargetData target = new TargetData();
					target.Unit = enemyUnits[0];
					targets.Add(target);
				}
			}
		}
		
		
		int waveNum = 0;
		while(waveNum < NumberOfWaves)
		{
			float t = 0;
			if(waveNum > 0)
			{
				while(t <= DelayBetweenWaves)
				{
					yield return null;
					t+= Time.fixedDeltaTime;
				}
			}
			if(_unitEntity == null)
				break;
			
			if(ActivateSkillSfx != null)
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			
			float angle = AngleOffset;
			for(int bulletNum = 0; bulletNum < NumberOfShots; ++bulletNum)
			{
				if(Direct && bulletNum == 0)
				{
					if(targets.Count <= 0)
						yield break;
					// Waves cycle through the targets: with 3 targets, waves 0, 1, 2 and 3 aim at
					// entries 0, 1, 2 and 0.
					int idx = waveNum % targets.Count;
					if(targets[idx].Unit == null)
						yield break;
					
					Vector2 targetDir = (Vector2)(targets[idx].Unit.transform.position- _unitEntity.transform.position);
					// Uses the same signed-angle conversion as ArrowVolleyFS: negated for targets
					// on the right, so rotating about z points up at the target.
					angle = Vector2.Angle(targetDir, Vector2.up);
					if(targetDir.x > 0)
						angle *= -1;
				}
				
				GameObject go = ObjectPoolManager.InstantiateGO(BeamSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0, 0, angle));
				BeamProjectileEntity beam = go.GetComponent<BeamProjectileEntity>();
				if(OnInitialiseFSProjectile != null)
					OnInitialiseFSProjectile(beam);
				beam.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl-1)), _unitEntity);
				beam.NumberOfHits = NumberOfHitsPerShot;
				beam.DelayBetwHits = DelayBetweenHits;
				beam.ActivateOthersFS = ActivateOthersFS;
				beam.Init(_unitEntity, Radius, DamageType.FS, Length);
				// Each later beam in the wave turns by one increment from the previous one,
				// starting from AngleOffset or from the aimed angle.
				angle += angleIncrements;
				
				// An optional pause between beams, timed in accumulated fixed steps like the wave
				// delay.
				if(DelayBetweenShots > 0)
				{
					t = 0;
					while(t <= DelayBetweenShots)
					{
						yield return null;
						t+= Time.fixedDeltaTime;
					}
				}
			}
			++waveNum;
		}

		yield break;
	}
}
