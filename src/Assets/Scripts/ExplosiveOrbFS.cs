/*
 * Lobs a series of explosive projectiles at random enemies, one after another, each dealing damage
 * based on a chosen stat of the caster. Activate records an expected duration and queues
 * ActivateEnumerator. For each shot, that coroutine picks a random living enemy and spawns a
 * LobExplosionEntity at the caster, aimed at the closest point on the target's collider bounds,
 * then waits DelayBetweenShots of fixed time. IsActive stays true until that duration has passed
 * and every spawned projectile has been deactivated; it then clears the tracked list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExplosiveOrbFS : FriendshipSkillBase
{
	public ModifierTypeEnum DamageModifier;
	public int NumberOfShots = 1;
	public float DelayBetweenShots = 0.7f;
	public float PercentageOfUnitAttack;
	public float PercentGainPerLvl;
	public float MinExplosionRadius;
	public float MaxExplosionRadius;
	public LobExplosionEntity ExplosivePrefab;

    private float _activeTillTime;
    private UnityRandom _random;
    /// <summary>
    /// Projectiles fired by this skill, kept so IsActive can tell when all of them have finished.
    /// </summary>
    private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Lob " + NumberOfShots + " projectiles at random enemies, each dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage. Hit area increases with distance travelled by the projectile.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        // The pool is sized to one instance per shot.
        ObjectPoolManager.CreatePool(ExplosivePrefab.gameObject, NumberOfShots);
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
                // Pooled projectiles become inactive when they are recycled, so any active one
                // keeps the skill busy.
                if (_curEntities[i].gameObject.activeSelf)
                {
                    return true;
                }
            }

            _curEntities.Clear();
            return false;
        }
    }

    public override void Activate()
    {
        base.Activate();
        // Expected duration: 3 shots with a 0.7 s delay give 2.1 + 0.5 = 2.6 s.
        _activeTillTime = Time.time + NumberOfShots * DelayBetweenShots + 0.5f;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    private IEnumerator ActivateEnumerator()
    {
        var enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));

        for (int bulletNum = 0; bulletNum < NumberOfShots; bulletNum++)
        {
            // Stops firing if the caster has been destroyed.
            if (!_unitEntity) yield break;

            UnitEntity target = null;
            // Scans from a random start and wraps around: with 4 slots and a start of 2 it checks
            // 2, 3, 0, 1 and takes the first non-null enemy.
            int randomIdx = _random.Range(0, enemyUnits.Length);
            for (int i = 0; i < enemyUnits.Length; i++)
            {
                int idx = (i + randomIdx) % enemyUnits.Length;
                if (target == null && enemyUnits[idx] != null)
                {
                    target = enemyUnits[idx];
                    break;
                }
            }
            // With no enemies left, the remaining shots are dropped.
            if (target == null) yield break;

            // Stored as a Vector2, so the z of the bounds point is dropped.
            Vector2 boundsPos = target.collider.ClosestPointOnBounds(_unitEntity.transform.position);
            GameObject go = ObjectPoolManager.InstantiateGO(ExplosivePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            var explosive = go.GetComponent<LobExplosionEntity>();
            // The explosion radius is the travel distance divided by 6, clamped to the min and
            // max: a 12-unit lob gives 2 before clamping.
            explosive.Init(_unitEntity, boundsPos, ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity), 1, Mathf.Clamp((boundsPos - (Vector2)_unitEntity.transform.position).magnitude / 6f, MinExplosionRadius, MaxExplosionRadius));
            if(ActivateSkillSfx != null)
            {
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            }
            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile(explosive);
            }
            _curEntities.Add(explosive);
            // A zero delay fires every shot in the same step.
            if(DelayBetweenShots > 0)
            {
                float t = 0;
                while (t <= DelayBetweenShots)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }
        }
    }
}
