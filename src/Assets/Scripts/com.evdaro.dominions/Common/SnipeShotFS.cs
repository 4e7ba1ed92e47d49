/*
 * Fires a series of growing projectiles at the enemy that scores furthest away, and picks the
 * target again before every shot. Activate starts ActivateEnumerator on the fixed-update
 * controller. The enumerator spaces the shots and spawns each projectile from the pool built in
 * Init. It records each one in _curProjectiles, then polls until every projectile has been
 * deactivated and clears the list. IsActive stays true for half a second after activation and for
 * as long as that list holds any projectile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SnipeShotFS : FriendshipSkillBase
{
    public float Speed;
    public bool RotateToFacing;
    public bool ProjectilePersistThroughCollision;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;

    public ProjectileEntity ProjectilePrefab;

    public float Radius = 1f;
    public float RadiusMax = 1f;
    public int NumberOfShots = 2;
    public float DelayBetweenShots = 0.7f;

    private float _activeTillTime;
    /// <summary>
    /// ActivateEnumerator fills this list and empties it only at the end of its wait loop; IsActive
    /// relies on its count.
    /// </summary>
    private List<GrowingProjectileEntity> _curProjectiles = new List<GrowingProjectileEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Percent values are fractions shown with a percent format: a base of 1.2 plus 0.1 per
        // level, at level 3, gives 1.4, shown as "140%".
        return "Shoots " + NumberOfShots + " projectiles at the furthest enemy, each dealing " + 
            (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + 
            " of this unit's ATK as damage. Damage increases the further the projectile travels.";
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
        // Keeps IsActive true in the first half second, before the enumerator has necessarily
        // added a projectile.
        _activeTillTime = Time.time + 0.5f;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, 50, false);
    }

    private IEnumerator ActivateEnumerator()
    {
        for (int i = 0; i < NumberOfShots; i++)
        {
            // Waits before every shot but the first. Each yielded tick adds fixedDeltaTime, and
            // the loop exits only once the sum passes DelayBetweenShots.
            if (i > 0)
            {
                var duration = 0f;
                while (duration <= DelayBetweenShots)
                {
                    yield return null;
                    duration += Time.fixedDeltaTime;
                }
            }

            // Unity's bool conversion is false for a destroyed caster, which ends the enumerator
            // at once.
            if (!_unitEntity)
            {
                yield break;
            }

            UnitEntity enemyTarget = null;
            // Starting at -1 lets any enemy scoring above -1 win. The score is squared distance
            // minus squared radius, so an enemy 300 units away with radius 20 scores 90000 - 400 =
            // 89600, and the highest score is kept.
            float enemyTargetDistSqr = -1;
            var enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
            for (int enemyIdx = 0; enemyIdx < enemyUnits.Length; enemyIdx++)
            {
                if (enemyUnits[enemyIdx] != null)
                {
                    var distSqr = (_unitEntity.transform.position - enemyUnits[enemyIdx].transform.position).sqrMagnitude
                        - enemyUnits[enemyIdx].Radius * enemyUnits[enemyIdx].Radius;
                    if (distSqr > enemyTargetDistSqr)
                    {
                        enemyTarget = enemyUnits[enemyIdx];
                        enemyTargetDistSqr = distSqr;
                    }
                }
            }
            if (enemyTarget == null)
            {
                // With no enemy left the loop stops, but the wait below still covers shots already
                // fired.
                break;
            }
            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            var facing = (Vector2)(enemyTarget.transform.localPosition - _unitEntity.transform.localPosition);
            facing = facing.normalized;

            var go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position);
            var projectile = go.GetComponent<GrowingProjectileEntity>();
            projectile.Init(_unitEntity, facing, Speed, 
                ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity),
                RotateToFacing, 0, ProjectilePersistThroughCollision, Radius, DamageType.FS);
            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile((FriendshipSkillEntity)projectile);
            }
            _curProjectiles.Add(projectile);

            // This wait follows every shot, the last included. It adds to the wait at the top of
            // the next iteration, so consecutive shots are separated by two delays.
            if (DelayBetweenShots > 0)
            {
                var duration = 0f;
                while (duration <= DelayBetweenShots)
                {
                    yield return null;
                    duration += Time.fixedDeltaTime;
                }
            }
        }

        // wait till all projectiles are gone
        var _hasActiveProjectile = _curProjectiles.Count > 0;
        // Each pass breaks at the first active projectile. Only a pass that reaches the last entry
        // without finding one ends the loop, and every pass yields one tick.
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

        // Emptying the list here is what lets IsActive fall back to false.
        _curProjectiles.Clear();
    }
}
