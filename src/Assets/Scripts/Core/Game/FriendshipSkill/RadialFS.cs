/*
 * Fires NumberOfWaves waves of NumberOfShots pooled projectiles, spread over AngleSpread degrees
 * around the unit. Activate opens a half-second busy window and queues a fixed-update enumerator.
 * The enumerator can turn the fan toward a random enemy, spawns the projectiles with level-scaled
 * ATK damage and adds each one to _curProjectiles. It then polls every step until none of them is
 * active and clears the list. IsActive stays true during the window or while that list holds
 * projectiles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RadialFS : FriendshipSkillBase
{
    /// <summary>
    /// Passed to each projectile's Init as its radius.
    /// </summary>
    public float Radius = 1;
    /// <summary>
    /// The angle step is AngleSpread / NumberOfShots, so 360 over 8 shots gives 45° and an even
    /// ring. A spread of 90 over 3 shots gives offsets of 0, 30 and 60, which never reach 90.
    /// </summary>
    public float AngleSpread = 360;
    public int NumberOfShots = 8;
    public float Speed;
    public bool RotateToFacing;
    public bool ProjectilePersistThroughCollision;

    /// <summary>
    /// When set, each wave's fan starts from the direction of a randomly chosen enemy.
    /// </summary>
    public bool Direct;

    public int NumberOfWaves = 1;
    /// <summary>
    /// Counted in seconds, one fixed step per yield.
    /// </summary>
    public float DelayBetweenWaves = 10;

    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;

    public float AngleOffset;

    public float SplashRadius;

    public float DelayBetweenShots;
    public bool ActivateOthersFS;

    public ProjectileEntity ProjectilePrefab;

    float _activeTillTime;

    /// <summary>
    /// Keeps IsActive true until the enumerator clears it.
    /// </summary>
    List<ProjectileEntity> _curProjectiles = new List<ProjectileEntity>();

    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {
        // With one shot per wave, the text reports the total count of missiles, NumberOfWaves *
        // NumberOfShots.
        if (NumberOfShots == 1)
        {
            return string.Format ("Fires {0} large missiles, each dealing {1} of this unit's ATK as damage.",
                NumberOfWaves * NumberOfShots, 
                (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
        }
        else
        {
            return string.Format ("Shoots {0} wave(s) of {1} projectiles at fixed directions around this unit, each dealing {2} of this unit's ATK as damage.",
                NumberOfWaves, 
                NumberOfShots,
                (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));

        }
    }
    public override bool IsActive
    { 
        get 
        {
            if (Time.time < _activeTillTime)
            {
                return true;
            }

            if (_curProjectiles.Count > 0)
            {
                return true;
            }

            return false;
        }
    }

    public override void Activate ()
    {
        base.Activate ();
        // Covers the time before the first projectile is added to the list.
        _activeTillTime = Time.time + 0.5f;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
        // Warms a pool of 50 projectiles.
        ObjectPoolManager.CreatePool (ProjectilePrefab.gameObject, 50);
    }

    IEnumerator ActivateEnumerator()
    {
        yield return Utility.WaitForFixedUpdate;

        float angleIncrements = AngleSpread / NumberOfShots;

        for (int waveNum = 0; waveNum < NumberOfWaves; waveNum++)
        {
            if (waveNum > 0)
            {
                for (float t = 0; t <= DelayBetweenWaves; t += Time.fixedDeltaTime)
                {
                    yield return null;
                }
            }

            if (!_unitEntity)
            {
                yield break;
            }

            float directedAngleOffset = 0f;
            if (Direct)
            {
                // Pick an enemy, take its angle as the start of firing

                UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
                // A random index is tried first. If that entry is null or has no transform, a
                // circular scan from the next index takes the first valid enemy. If none is found,
                // the offset stays 0.
                int rand = UnityRandom.Instance.Range(0, enemyUnits.Length);
                if (enemyUnits[rand] != null && enemyUnits[rand].transform != null)
                {
                    Vector2 targetDir = enemyUnits[rand].transform.position - _unitEntity.transform.position;
                    // Vector2.Angle is unsigned (0 to 180) and is negated for targets to the
                    // right, so the angle turns the right way for AngleAxis about +z. For example,
                    // a target straight to the right gives -90, which turns up into right.
                    directedAngleOffset = Vector2.Angle(targetDir, Vector2.up);
                    if(targetDir.x > 0)
                        directedAngleOffset *= -1f;
                }
                else
                {
                    for(int i = (rand + 1) % enemyUnits.Length; i != rand; i = (i + 1) % enemyUnits.Length)
                    {
                        if (enemyUnits[i] != null && enemyUnits[i].transform != null)
                        {
                            Vector2 targetDir = enemyUnits[i].transform.position - _unitEntity.transform.position;
                            directedAngleOffset = Vector2.Angle(targetDir, Vector2.up);
                            if (targetDir.x > 0)
                                directedAngleOffset *= -1f;
                            break;
                        }
                    }

                }
            }

            // Each wave starts again from AngleOffset plus the aim offset.
            float angle = AngleOffset + directedAngleOffset;
            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }
            for (int bulletNum = 0; bulletNum < NumberOfShots; bulletNum++)
            {
                // Turns world up by angle around the z axis.
                Vector2 facing = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
                

                GameObject go = ObjectPoolManager.InstantiateGO (ProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
                ProjectileEntity projectile = go.GetComponent<ProjectileEntity> ();
                

                projectile.ActivateOthersFS = ActivateOthersFS;
                projectile.Init (
                    _unitEntity, 
                    facing, 
                    Speed,
                    ModifierTypeHelper.CalculateDamageBasedOnModifier (
                        ModifierTypeEnum.ATK, 
                        PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), 
                        _unitEntity), 
                    RotateToFacing, 
                    SplashRadius, 
                    ProjectilePersistThroughCollision,
                    Radius,
                    DamageType.FS);

                if (OnInitialiseFSProjectile != null)
                {
                    OnInitialiseFSProjectile(projectile);
                }

                // Added before any delay, so IsActive already counts it.
                _curProjectiles.Add (projectile);

                if (DelayBetweenShots > 0)
                {
                    for (float t = 0; t <= DelayBetweenShots; t += Time.fixedDeltaTime)
                    {
                        yield return null;
                    }
                }
                // The angle builds up across a wave's shots.
                angle += angleIncrements;
            }
        }
        // Each step stays true while any tracked projectile is active. It turns false only when
        // the scan reaches the last entry without finding an active one.
        bool _hasActiveProjectile = true;
        while (_hasActiveProjectile)
        {
            for (int i = 0; i < _curProjectiles.Count; i++)
            {
                if (_curProjectiles [i].gameObject.activeSelf)
                {
                    _hasActiveProjectile = true;
                    break;
                }
                else
                {
                    if (i == _curProjectiles.Count - 1)
                    {
                        _hasActiveProjectile = false;
                    }
                }
            }
            yield return null;
        }
        _curProjectiles.Clear ();
    }
}
