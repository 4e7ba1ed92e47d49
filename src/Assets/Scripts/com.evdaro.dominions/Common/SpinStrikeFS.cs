/*
 * Throws spinning projectiles one after another at the nearest enemy, and picks the target again
 * before each throw. Activate starts ActivateEnumerator, which waits one fixed update and then
 * fires NumberOfShots projectiles spaced by DelayBetweenShots. It keeps them in _curProjectiles,
 * then polls until all are inactive before clearing the list. IsActive is true for half a second
 * after activation and while that list is non-empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpinStrikeFS : FriendshipSkillBase
{
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float ProjectileLifetime;
    public float DelayBetweenShots;

    public int NumberOfShots = 8;
    public SpinningProjectileEntity ProjectilePrefab;

    private float _activeTillTime;
    private List<SpinningProjectileEntity> _curProjectiles = new List<SpinningProjectileEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Throws " + NumberOfShots + " spinning " + (NumberOfShots > 1? "staves": "staff") +  " at the nearest enemy, dealing " +
            (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK as damage to all enemies hit.";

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

    public override void Activate()
    {
        base.Activate();
        _activeTillTime = Time.time + 0.5f;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // The pool is sized to the shot count, so one volley needs one instance per throw.
        ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, NumberOfShots, false);
    }

    private IEnumerator ActivateEnumerator()
    {
        // The first throw happens one fixed update after activation.
        yield return Utility.WaitForFixedUpdate;

        for (int bulletNum = 0; bulletNum < NumberOfShots; bulletNum++)
        {
            // The delay sits only between throws, so the wait loop follows the last throw
            // directly.
            if (bulletNum > 0)
            {
                var duration = 0f;
                while (duration <= DelayBetweenShots)
                {
                    yield return null;
                    duration += Time.fixedDeltaTime;
                }
            }

            if (!_unitEntity)
            {
                yield break;
            }

            UnitEntity enemyTarget = null;
            // Positive infinity lets the first valid enemy win. The smallest score, squared
            // distance minus squared radius, is kept: an enemy 100 away with radius 20 scores
            // 10000 - 400 = 9600.
            float enemyTargetDistSqr = float.PositiveInfinity;
            var enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
            for (int enemyIdx = 0; enemyIdx < enemyUnits.Length; enemyIdx++)
            {
                if (_unitEntity != null && _unitEntity.transform != null)
                {
                    if (enemyUnits[enemyIdx] != null && enemyUnits[enemyIdx].transform != null)
                    {
                        var distSqr = (_unitEntity.transform.position - enemyUnits[enemyIdx].transform.position).sqrMagnitude
                            - enemyUnits[enemyIdx].Radius * enemyUnits[enemyIdx].Radius;
                        if (distSqr < enemyTargetDistSqr)
                        {
                            enemyTarget = enemyUnits[enemyIdx];
                            enemyTargetDistSqr = distSqr;
                        }
                    }
                }

            }
            if (enemyTarget == null || enemyTarget.transform == null)
            {
                // Stops throwing when no enemy remains; projectiles already thrown are still
                // awaited below.
                break;
            }

            var targetDir = (Vector2)(enemyTarget.transform.position - _unitEntity.transform.position);
            // Vector2.Angle is unsigned, so it is negated for targets on the right. A target
            // straight to the right gives 90, which becomes -90.
            var angle = Vector2.Angle(targetDir, Vector2.up);
            if (targetDir.x > 0)
            {
                angle = angle * -1;
            }

            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            // Rotating the up vector by that signed angle about Z rebuilds the direction to the
            // target: -90 turns (0, 1) into (1, 0).
            var facing = (Vector2)(Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up);

            var go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position);
            var projectile = go.GetComponent<SpinningProjectileEntity>();
            // Each projectile's Duration is set to ProjectileLifetime before Init is called.
            projectile.Duration = ProjectileLifetime;
            // Speed is fixed at 700 and radius at 1 here rather than read from fields, and damage
            // is computed once at spawn.
            projectile.Init(_unitEntity, facing, 700, 
                ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity),
                true, 100, true, 1f, DamageType.FS);
            _curProjectiles.Add(projectile);
            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile((FriendshipSkillEntity)projectile);
            }
        }

        // wait till all projectiles are gone
        var _hasActiveProjectile = _curProjectiles.Count > 0;
        // Each pass yields one tick. The loop ends only when a pass reaches the last entry without
        // finding an active projectile.
        while (_hasActiveProjectile)
        {
            for (int i = 0; i < _curProjectiles.Count; i++)
            {
                if (_curProjectiles[i].gameObject.activeSelf)
                {
                    _hasActiveProjectile = true;
                    break;
                }
                if (i == _curProjectiles.Count - 1)
                {
                    _hasActiveProjectile = false;
                }
            }
            yield return null;
        }

        _curProjectiles.Clear();
    }
}
