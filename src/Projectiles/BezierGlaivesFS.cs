/*
 * Launches pairs of glaives on curved paths toward one chosen enemy, one pair per wave. Activate
 * sets a half-second window and queues ActivateCoroutine, which widens the window to cover all
 * waves and picks a single target, preferring distant enemies. Each wave then spawns two pooled
 * BezierWaveProjectileEntity objects mirrored about the direction to that target. Init must run
 * first to build a pool of two per wave and to seed the random generator from the unit index plus
 * the setup's random seed.
 */
using UnityEngine;
using System.Collections;

public class BezierGlaivesFS: FriendshipSkillBase
{
	public float Speed;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	public float TorqueGain;
	public float MaxTorque;
	
	public float Scale = 1;
	public int NumberOfWaves = 1;
	public float DelayBetweenWaves = 0.5f;
	public float AngleFromCenter;
	
	public BezierWaveProjectileEntity BezierWaveSpritePrefab;
	
	private float _activeTillTime;
	
	private UnityRandom _random;
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		// Two glaives are fired per wave, so 3 waves are described as 6 glaives.
		return "Shoots "+NumberOfWaves*2+" glaives on curved trajectories each dealing "+(PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl-1))).ToString("#0.#%")+" of this unit's ATK in damage to all enemies in their path.";	
	}	
	
	public override bool IsActive {
		get {
			return Time.time < _activeTillTime;
		}
	}
	
	public override void Activate ()
	{
		base.Activate ();
		_activeTillTime = Time.time + 0.5f;
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
	}
	
	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		
		ObjectPoolManager.CreatePool(BezierWaveSpritePrefab.gameObject, 2*NumberOfWaves, false);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}
	
	private IEnumerator ActivateCoroutine()
	{
		// The window becomes the gaps between waves plus one second, measured from when the
		// coroutine starts; 3 waves at 0.5 give 2 seconds.
		_activeTillTime = Time.time + ((NumberOfWaves-1) * DelayBetweenWaves) + 1f;
		
		UnitEntity target = null;
		int opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
		UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(opposingTeam);
		if(targets.Length > 0)
		{
			target = targets[_random.Range(0,targets.Length)];
		}
		// Up to 50 random draws try to improve the target while it is null or closer than 375
		// units. A null target takes any draw; otherwise a draw replaces it only if it is farther.
		// So the target ends at least 375 away if such a draw occurs, or else as the farthest
		// enemy drawn.
		for(int i = 0; i < 50 && (target == null || (target.transform.position - _unitEntity.transform.position).magnitude < 375f); ++i)
		{
			if(target == null)
			{
				target = targets[_random.Range(0,targets.Length)];
			}
			else
			{
				UnitEntity newTarget = targets[_random.Range(0,targets.Length)];
				if(newTarget != null)
				{
					if((newTarget.transform.position - _unitEntity.transform.position).magnitude > (target.transform.position - _unitEntity.transform.position).magnitude)
					{
						target = newTarget;
					}
				}
			}
		}
		
		int waveNum = 0;
		while(waveNum < NumberOfWaves)
		{
			if(waveNum > 0)
			{
				float t = 0;
				while(t <= DelayBetweenWaves)
				{
					yield return null;
					t+= Time.fixedDeltaTime;
				}
			}
			if(_unitEntity == null)
				break;
			
			// The target is fixed for all waves, so once it is gone the remaining waves are
			// skipped.
			if(target == null)
			{
				yield break;
			}
			
			if(ActivateSkillSfx != null)
				tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
			
			Vector2 targetDir = (Vector2)(target.transform.position - _unitEntity.transform.position);
			Vector3 targetDirNormalised = targetDir.normalized;
			// The signed angle to the target, negated on the right, sets the sprite rotation; each
			// glaive adds or subtracts AngleFromCenter from it.
			float angle = Vector2.Angle(targetDir, Vector2.up);
			if(targetDir.x > 0)
				angle *= -1;
			// Starting headings are the target direction rotated by plus and minus
			// AngleFromCenter, giving a mirrored pair that both take the same target.
			Vector2 facing = Quaternion.AngleAxis(AngleFromCenter, Vector3.forward) * targetDirNormalised;
			GameObject go = ObjectPoolManager.InstantiateGO(BezierWaveSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0, 0, angle + AngleFromCenter));
			BezierWaveProjectileEntity bezierWave = go.GetComponent<BezierWaveProjectileEntity>();
			if(OnInitialiseFSProjectile != null)
				OnInitialiseFSProjectile(bezierWave);
			bezierWave.Init(_unitEntity, target, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl-1)), _unitEntity), TorqueGain, MaxTorque, Scale);
			
			facing = Quaternion.AngleAxis(-AngleFromCenter, Vector3.forward) * targetDirNormalised;
			go = ObjectPoolManager.InstantiateGO(BezierWaveSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0, 0, angle -AngleFromCenter));
			bezierWave = go.GetComponent<BezierWaveProjectileEntity>();
			if(OnInitialiseFSProjectile != null)
				OnInitialiseFSProjectile(bezierWave);
			bezierWave.Init(_unitEntity, target, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl-1)), _unitEntity), TorqueGain, MaxTorque, Scale);
			
			
			++waveNum;
		}
		
	}
}
