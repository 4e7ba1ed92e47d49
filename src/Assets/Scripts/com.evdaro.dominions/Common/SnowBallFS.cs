/*
 * Rolls snowballs at randomly chosen enemies. Once a ball has rolled long enough it arms, and on
 * hitting an enemy it spawns an area explosion. Activate launches ActivateEnumerator, which fires
 * NumberOfShots projectiles and starts a DelayedExplosionProjectile coroutine for each. That
 * coroutine grows the ball, then hooks the collision and pre-damage events until the ball is
 * deactivated. Projectiles and explosions are both collected in _curEntities, which IsActive scans
 * and clears once nothing in it is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SnowBallFS : FriendshipSkillBase
{
    public float Speed;
    public bool RotateToFacing;
    public float DelayBeforeExploding;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public float ExplosionPercentageOfAttack;
    public float ExplosionPercentGainPerLvl;
    public int ExplosionNumberOfHitsPerShot;
    public float ExplosionDelayBetweenHits;
    public bool ExplosionActivateOtherFS;

    public ProjectileEntity ProjectilePrefab;
    public ExplosionEntity ExplosionPrefab;
    public ExplosionEntity ExplosionLargePrefab;

    public float Radius = 1f;
    public float ExplosionRadius = 300f;
    public int NumberOfShots = 8;
    public float DelayBetweenShots = 0.7f;

    /// <summary>
    /// Init seeds this from the setup seed, the wave number and the unit index, so target picks
    /// repeat for the same combination.
    /// </summary>
    private UnityRandom _rand;
    private float _activeTillTime;
    private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Roll " + NumberOfShots + (NumberOfShots > 1? " snow balls": " snow ball")
         + " at foes, dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") +
         " of unit's ATK in damage to the first target hit. If the snow ball gathers sufficient momentum, it "
             + "explodes upon contact, dealing " + (ExplosionPercentageOfAttack + ExplosionPercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")
             + " of unit's ATK in damage to all targets around it.";
    }

    public override bool IsActive
    {
        get
        {
            if (Time.time < _activeTillTime)
            {
                return true;
            }
            for (int i = 0; i < _curEntities.Count; i++)
            {
                if (_curEntities[i].gameObject.activeSelf)
                {
                    return true;
                }
            }
            // The list is dropped only when no tracked entity is active, so deactivated objects
            // stop being checked.
            _curEntities.Clear();
            return false;
        }
    }

    public override void Activate()
    {
        base.Activate();
        // The busy window spans the whole volley: 8 shots at 0.7 seconds give 5.6 seconds. After
        // that, IsActive depends on live entities.
        _activeTillTime = Time.time + NumberOfShots * DelayBetweenShots;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(ProjectilePrefab.gameObject, 2, false);
        // The same 180 threshold in HandleCollideWithUnit decides which explosion prefab is
        // instantiated, so it must match the pool created here.
        if (ExplosionRadius > 180)
        {
            ObjectPoolManager.CreatePool(ExplosionLargePrefab.gameObject, 2, false);
        }
        else
        {
            ObjectPoolManager.CreatePool(ExplosionPrefab.gameObject, 2, false);
        }
        _rand = new UnityRandom(CoreGameManager.Setup.RandomSeed + CoreGameManager.Instance.WaveNumber + unitEntity.UnitIdx);
    }

    private IEnumerator ActivateEnumerator()
    {
        var opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
        // The enemy array is fetched once for the whole volley; each shot skips its null slots.
        var targets = CoreGameManager.Instance.GetUnitsFromTeam(opposingTeam);

        for (int bulletNum = 0; bulletNum < NumberOfShots; bulletNum++)
        {
            UnitEntity target = null;
            // The random start index makes the scan circular: with four slots and a start of 2,
            // the order is 2, 3, 0, 1.
            int rand = _rand.Range(0, targets.Length);
            for (int i = 0; i < targets.Length; i++)
            {
                int idx = (i + rand) % targets.Length;
                if (targets[idx] == null)
                {
                    continue;
                }

                // Prefers the first enemy farther than the distance the ball rolls before arming.
                // Speed 500 and DelayBeforeExploding 0.4 give 200 units, compared squared as
                // 40000.
                if ((targets[idx].transform.position - _unitEntity.transform.position).sqrMagnitude > (Speed * DelayBeforeExploding)*(Speed * DelayBeforeExploding))
                {
                    target = targets[idx];
                    break;
                }
            }
            if (target == null)
            {
                // This fallback has no break, so each non-null enemy overwrites target and the
                // last one in the circular order is kept. In the 2, 3, 0, 1 order with all slots
                // filled, that is slot 1.
                for (int i = 0; i < targets.Length; i++)
                {
                    int idx = (i + rand) % targets.Length;
                    if (targets[idx] == null)
                    {
                        continue;
                    }

                    target = targets[idx];
                }
            }
            // Also reached when the enemy array is empty, since both scans then run zero times.
            if (target == null)
            {
                yield break;
            }
            

            var targetDir = (Vector2)(target.transform.position - _unitEntity.transform.position);
            targetDir = targetDir.normalized;

            if (ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }

            var go = ObjectPoolManager.InstantiateGO(ProjectilePrefab.gameObject, _unitEntity.transform.position);
            var projectile = go.GetComponent<ProjectileEntity>();
            projectile.Init(_unitEntity, targetDir, Speed,
                ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity),
                RotateToFacing, 0, false, Radius, DamageType.FS);
            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile((FriendshipSkillEntity)projectile);
            }
            _curEntities.Add(projectile);
            // Each projectile gets its own arming coroutine, which runs independently of the shot
            // spacing below.
            CoreGameFixedUpdateController.Instance.AddFixedEnumerator(DelayedExplosionProjectile(projectile, DelayBeforeExploding));


            // Waits after every shot, the last included. A delay of zero or less fires the next
            // shot without waiting.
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
    }

    private IEnumerator DelayedExplosionProjectile(ProjectileEntity projectile, float duration)
    {
        // Over the arming time the radius grows linearly from Radius to Radius + 1, for example
        // from 1 to 1.5 halfway. A ball deactivated early skips arming, and a duration of zero
        // arms it at once.
        var t = 0f;
        while (t < duration && projectile.gameObject.activeSelf)
        {
            t += Time.fixedDeltaTime;
            projectile.SetRadius(Radius + 1 * t / duration);
            yield return null;
        }
        if (projectile.gameObject.activeSelf)
        {
            // Handlers are attached only if the ball survived the arming time.
            projectile.OnCollideWithUnit += HandleCollideWithUnit;
            projectile.BeforeFSDamageTarget += HandleBeforeExplodingProjectileDamageTarget;
        }
        while (projectile.gameObject.activeSelf)
        {
            yield return null;
        }
        // Removing a handler that was never added does nothing for C# events, so this line also
        // holds for balls that never armed.
        projectile.OnCollideWithUnit -= HandleCollideWithUnit;
        projectile.BeforeFSDamageTarget -= HandleBeforeExplodingProjectileDamageTarget;
    }

    private void HandleBeforeExplodingProjectileDamageTarget(FriendshipSkillEntity projectile, DamageObject dmgObj, bool isDirect)
    {
        // Clears the target of each damage object the armed ball is about to apply.
        dmgObj.Target = null;
    }

    private void HandleCollideWithUnit(UnitEntity unit, ProjectileEntity projectile)
    {
        // Teammates are ignored, so only enemies set off the explosion.
        if (unit.TeamIndex == _unitEntity.TeamIndex)
        {
            return;
        }

        GameObject explosionPrefab = null;
        if (ExplosionRadius > 180f)
        {
            explosionPrefab = ObjectPoolManager.InstantiateGO(ExplosionLargePrefab.gameObject, projectile.transform.position);
        }
        else
        {
            explosionPrefab = ObjectPoolManager.InstantiateGO(ExplosionPrefab.gameObject, projectile.transform.position);
        }
        var explosion = explosionPrefab.GetComponent<ExplosionEntity>();
        if (OnInitialiseFSProjectile != null)
        {
            OnInitialiseFSProjectile((FriendshipSkillEntity)explosion);
        }
        // Explosion damage uses its own percent pair: a base of 2.0 plus 0.5 per level, at level
        // 3, gives 3.0 as the ATK multiplier.
        explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, ExplosionPercentageOfAttack + ExplosionPercentGainPerLvl * (_skillLvl - 1), _unitEntity);
        explosion.NumberOfHits = ExplosionNumberOfHitsPerShot;
        explosion.DelayBetwHits = ExplosionDelayBetweenHits;
        explosion.ActivateOthersFS = ExplosionActivateOtherFS;
        explosion.FirstHitDelay = 0.15f;
        // The area is ExplosionRadius plus the caster's radius, not the target's: 300 with a
        // caster radius of 30 gives 330.
        explosion.Init(_unitEntity, ExplosionRadius + _unitEntity.Radius);

        // Tracking the explosion keeps IsActive true while it is still active.
        _curEntities.Add(explosion);
    }
}
