/*
 * Fires a burst of homing projectiles from this unit, each aimed at a randomly picked enemy and
 * launched at an angle before it homes in. Activate opens a half-second activity window and queues
 * a fixed-step coroutine that spawns one pooled projectile per shot, with a wait between shots.
 * Every spawned projectile is tracked, so IsActive stays true until all of them have deactivated.
 * Target picks and fallback angles come from a generator seeded in Init, so Init must run before
 * Activate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HomingFS : FriendshipSkillBase
{
	public ModifierTypeEnum DamageModifier;
	public float Speed;
	public float TorqueGain;
	public float MaxTorque;
	public bool RotateToFacing;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	public float SplashRadius;
	public float VisualSize;
    public bool ActivateOthersFS;

	public int NumberOfShots = 1;
	public float DelayBetweenShots = 0.5f;
	public HomingProjectileEntity ProjectilePrefab;

	private List<HomingProjectileEntity> _activeProjectiles = new List<HomingProjectileEntity>();
	private UnityRandom _random;
	
	private float _activeTillTime;
	
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		// The percentage grows linearly from level 1; a 1.0 base with 0.1 per level gives 1.2 at
		// level 3, which the percent format shows as 120%.
		return "Shoots " + NumberOfShots + " guided projectiles which home to an enemy, each dealing " + (PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " in damage.";
	}
	
	public override bool IsActive
	{
		get
		{
			// Reports active for the first half second after Activate, even before any projectile
			// exists, and then while any tracked projectile is still enabled; once none are, the
			// list is emptied.
			if (Time.time < _activeTillTime)
			{
				return true;
			}
			for (int i = 0; i < _activeProjectiles.Count; i++)
			{
				if (_activeProjectiles[i].gameObject.activeSelf)
				{
					return true;
				}
			}
			_activeProjectiles.Clear ();
			return false;
		}
	}
	
	public override void Activate()
	{
		base.Activate();
		_activeTillTime = Time.time + 0.5f;
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
	}

	public override void Init (UnitEntity unitEntity, int skillLvl)
	{
		base.Init (unitEntity, skillLvl);
		ObjectPoolManager.CreatePool (ProjectilePrefab.gameObject, 20, false);
		_activeProjectiles.Clear ();
		// Seeding with the unit index plus the match seed makes each unit's sequence of picks
		// repeat for the same setup.
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}
	
	private IEnumerator ActivateEnumerator()
	{
        if (ActivateSkillSfx != null)
        {
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
        }

		int bulletNum = 0;
		while (bulletNum < NumberOfShots)
		{
			if (bulletNum > 0)
			{
				float t = 0;
				// Counts fixed steps rather than real time, and at least one step passes even with
				// zero delay; with 0.02 s steps, a 0.5 s delay takes about 26 of them.
				while (t <= DelayBetweenShots)
				{
					yield return null;
					t += Time.fixedDeltaTime;
				}
			}

			if(_unitEntity == null)//creep is destroyed
				break;

			int opposingTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx (_unitEntity.TeamIndex);
			UnitEntity[] targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam (opposingTeam);
			
			UnitEntity target = null;
			if (targets.Length > 0)
			{
                target = targets[_random.Range(0, targets.Length)];
			}

            int i = 0;
            // Slots in the team array can be null, so up to 50 more random picks are tried; target
            // stays null if none of them lands on a non-null slot.
            while (i < 50 && target == null)
            {
                target = targets[_random.Range(0, targets.Length)];
                i++;
            }
			
			Vector2 facing = Vector2.zero;
			if (target == null)
			{
				float angle = _random.Range(0, 360f);
				facing = Quaternion.AngleAxis (angle, Vector3.forward) * Vector3.up;
			}
			else
			{
				// The direction to the target is turned 135 degrees, with the sign alternating per
				// shot, so even and odd shots leave on opposite sides and curve in.
				facing = Quaternion.AngleAxis (bulletNum % 2 == 0 ? 135 : -135, Vector3.forward) * (target.transform.position - _unitEntity.transform.position).normalized;
			}
			GameObject go = ObjectPoolManager.InstantiateGO (ProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
			HomingProjectileEntity projectile = go.GetComponent<HomingProjectileEntity>();
			projectile.VisualSize = VisualSize;
			if (OnInitialiseFSProjectile != null)
			{
				OnInitialiseFSProjectile((FriendshipSkillEntity)projectile);
			}

            projectile.ActivateOthersFS = ActivateOthersFS;
            // Damage is worked out from the unit's stats when each shot spawns, so stat changes
            // between shots affect the later shots.
            projectile.Init (_unitEntity, target, facing, Speed, ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity), TorqueGain, MaxTorque, RotateToFacing, SplashRadius, false, DamageType.FS);
			_activeProjectiles.Add (projectile);

			bulletNum++;
		}
	}
}
