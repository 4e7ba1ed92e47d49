/*
 * Makes a unit leap at the nearest opposing unit and deal area damage where it lands. Activate
 * sets a deadline one _animationDuration ahead and queues a fixed-update enumerator. That
 * enumerator picks the target and works out a landing offset limited by Range. If a teammate
 * already stands on that spot, it shortens the path to the first other unit returned by a sphere
 * cast. Only creep units then move: the root tweens along the path while the sprite parent rises
 * and drops. Halfway through, a pooled explosion is spawned that deals a level-scaled share of
 * ATK. IsActive and CreepNextAttackInSameTurnTimeDelay both follow that same duration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PounceFS : FriendshipSkillBase
{
    /// <summary>
    /// Leap distance limit: the mean of Radius and HalfHeight, times RadiusToMvtRangeMultiplier;
    /// e.g. Radius 40, HalfHeight 60, multiplier 2 gives (40 + 60) / 2 * 2 = 100.
    /// </summary>
    public float Range 
    { 
        get { return (_unitEntity.Radius + _unitEntity.HalfHeight) / 2f * RadiusToMvtRangeMultiplier; } 
    }

    /// <summary>
    /// Played at the halfway point, when the explosion is spawned.
    /// </summary>
    public AudioClip LandSfx;
    /// <summary>
    /// Mask for the blocked-landing sphere cast; it is also turned into a single layer index for
    /// the temporary landing collider.
    /// </summary>
    public LayerMask SphereCastLayer;

    /// <summary>
    /// Fraction of ATK at skill level 1; each level above 1 adds PercentGainPerLvl, so level 3 with
    /// the defaults gives 1 + 0.1 * 2 = 1.2, shown as "120%".
    /// </summary>
    public float PercentageOfUnitAttack = 1;
    public float PercentGainPerLvl = 0.1f;

    public float RadiusToMvtRangeMultiplier = 1f;
    /// <summary>
    /// Added to the creep's half-diagonal to size the explosion radius.
    /// </summary>
    public float HitRadius = 50;

    public ExplosionEntity ExplosionPrefab;

    bool _isActive;
    float _activeTillTime;
    float _animationDuration = 1f;
    public override bool IsActive
    {
        // Depends only on the deadline set in Activate, not on whether the enumerator has
        // finished.
        get { return Time.time < _activeTillTime; }
    }

    /// <summary>
    /// Makes the next creep attack in the same turn wait out the full leap.
    /// </summary>
    public override float CreepNextAttackInSameTurnTimeDelay { get { return _animationDuration; } }


    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {
        return string.Format ("Jump and pounce on an enemy, damaging all enemies " +
            "around its landing for {0} of this unit's ATK.", 
            (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Activate ()
    {
        base.Activate ();
        // The deadline is set before the enumerator is queued, so IsActive already reads true when
        // Activate returns.
        _activeTillTime = Time.time + _animationDuration;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
    }

    private IEnumerator ActivateEnumerator()
    {
        // Delays the target search by one step after Activate.
        yield return null;
        UnitEntity enemyTarget = FindNearestTarget();
        Vector3 finalTravelPath = Vector3.zero;
        Vector3 direction = enemyTarget.transform.position - _unitEntity.transform.position;
        float directionMagnitude = direction.magnitude;
        // Gap between edges along the line: centre distance minus this unit's half-extent minus
        // the target's radius; e.g. 300 - (40 + 60) / 2 - 50 = 200, which is then clamped to
        // Range.
        float distToMove = directionMagnitude - (_unitEntity.Radius + _unitEntity.HalfHeight) / 2f - enemyTarget.Radius;
        // If the units already touch or overlap, the path stays zero and the unit leaps in place.
        if (distToMove > 0)
        {
            finalTravelPath = direction / directionMagnitude * Mathf.Clamp(distToMove, 0, Range);
            bool isLandingSpotClear = true;

            Vector3 landingPos = finalTravelPath + _unitEntity.transform.position;
            // Probes the landing point with the same half-extent used for the edge gap above.
            Collider[] colliders = Physics.OverlapSphere (landingPos, (_unitEntity.Radius + _unitEntity.HalfHeight) / 2f);
            for (int i = 0; i < colliders.Length; i++)
            {
                UnitEntity overlappedUnit = CoreGameManager.Instance.GetColliderEntityUnit(colliders[i]);
                if (overlappedUnit == null)
                {
                    continue;
                }
                // Only a teammate other than this unit blocks the landing; enemies and colliders
                // that map to no unit are ignored.
                if (overlappedUnit != _unitEntity && overlappedUnit.TeamIndex == _unitEntity.TeamIndex)
                {
                    isLandingSpotClear = false;
                    break;
                }
            }

            if (!isLandingSpotClear)
            {
                // Find spot where I will collide with anything else
                direction.z = 0;

                // Casts this unit's radius along the flattened direction over the full, unclamped
                // gap. The first hit in the returned array that is neither the target nor this
                // unit replaces the path. The new path stops one half-extent short of the hit
                // point, or is zero if the hit point is closer than that.
                RaycastHit[] hits = Physics.SphereCastAll (_unitEntity.transform.position, _unitEntity.Radius, direction, distToMove, (int)SphereCastLayer);
                for (int i = 0; i < hits.Length; i++)
                {
                    UnitEntity unit = CoreGameManager.Instance.GetColliderCastUnit (hits [i].collider);
                    if (unit == null)
                    {
                        continue;
                    }
                    if (unit == enemyTarget)
                    {
                        continue;
                    }
                    if (unit == _unitEntity)
                    {
                        continue;
                    }
                    direction = hits [i].point - _unitEntity.transform.position;
                    directionMagnitude = direction.magnitude;
                    distToMove = directionMagnitude - (_unitEntity.Radius + _unitEntity.HalfHeight) / 2f;
                    if (distToMove < 0)
                    {
                        finalTravelPath = Vector3.zero;
                    }
                    else
                    {
                        finalTravelPath = direction / directionMagnitude * distToMove;
                    }
                    break;
                }
            }
        }

        float travelTime = _animationDuration;
        // Non-creep units end here, with no movement, no explosion and no temporary collider; only
        // the deadline from Activate applies.
        CreepUnit creep = _unitEntity as CreepUnit;
        if (creep == null)
        {
            yield break;
        }
        // A box collider on the SphereCastLayer layer is placed at the landing point for the
        // length of the leap and destroyed at the end.
        GameObject tempColliderGO = new GameObject (); // tempColliderGO GO will have the SphereCastLayer
        tempColliderGO.transform.position = (finalTravelPath + _unitEntity.transform.position);
        BoxCollider col = tempColliderGO.AddComponent<BoxCollider>();
        // A two-argument Vector3 leaves the z size at 0.
        col.size = new Vector3 (creep.Radius, creep.HalfHeight);
        tempColliderGO.layer = Utility.LayerMaskToInt(SphereCastLayer);
        if (creep != null)
        {
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

            // Moves the creep 20 units along negative local z for the leap; the final step adds
            // them back.
            Vector3 buf = creep.transform.localPosition;
            buf.z -= 20;
            creep.transform.localPosition = buf;

            // The root moves by finalTravelPath relative to where it starts, over the whole
            // duration.
            Go.to(creep.transform, travelTime, new TweenConfig().localPosition(finalTravelPath, true).setEaseType(EaseType.QuintOut));
            creep.EnableFloatAnimation = false;

            // The rise covers 90% of the duration and the drop starts at 50% and lasts 10%. With a
            // duration of 1, the drop runs from 0.5 s to 0.6 s while the rise is still easing in.
            // Both tweens add to the current position rather than setting it.
            float upHeight = 300f;
            Go.to(creep.SpriteParentTransform, _animationDuration * 0.9f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, upHeight, 0))).setEaseType(EaseType.QuintOut));
            Go.to(creep.SpriteParentTransform, _animationDuration * 0.1f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, -upHeight, 0))).setEaseType(EaseType.ExpoOut).setDelay(_animationDuration * 0.5f));
            // Flips the sprite's x scale to face along direction, which may be the sphere-cast
            // direction; a zero x keeps the current facing.
            if (direction.x > 0)
            {
                if (_unitEntity.Sprite.transform.localScale.x < 0)
                {   
                    buf = _unitEntity.Sprite.transform.localScale;
                    buf.x *= -1;
                    _unitEntity.Sprite.transform.localScale = buf;
                }   
            }
            else if (direction.x < 0)
            {
                if (_unitEntity.Sprite.transform.localScale.x > 0)
                {
                    buf = _unitEntity.Sprite.transform.localScale;
                    buf.x *= -1;
                    _unitEntity.Sprite.transform.localScale = buf;
                }
            }
            // Waits half the duration one fixed step per yield; at 0.02 s per step that is about
            // 26 yields.
            for (float t = 0; t <= _animationDuration * 0.5f; t += Time.fixedDeltaTime)
            {
                yield return null;
            }
            // On "landing"
            tk2dUIAudioManager.Instance.Play(LandSfx);
            // Spawned at the unit's position at this moment, which is partway along the tween, not
            // at the landing point.
            GameObject go = ObjectPoolManager.InstantiateGO (ExplosionPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            ExplosionEntity explosion = go.GetComponent<ExplosionEntity> ();

            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile(explosion);
            }

            explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier (ModifierTypeEnum.ATK, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), _unitEntity);
            // One immediate hit that does not set off other friendship skills.
            explosion.NumberOfHits = 1;
            explosion.DelayBetwHits = 0;
            explosion.ActivateOthersFS = false;
            // Half-diagonal of the creep plus HitRadius; e.g. Radius 30 and HalfHeight 40 give 50,
            // plus 50 makes 100.
            float radius = Mathf.Sqrt (creep.Radius * creep.Radius + creep.HalfHeight * creep.HalfHeight) + HitRadius;
            explosion.Init (_unitEntity, radius);
            creep.EnableFloatAnimation = true;
            for (float t = 0; t <= _animationDuration * 0.5f; t += Time.fixedDeltaTime)
            {
                yield return null;
            }
            buf = creep.transform.localPosition;
            buf.z += 20;
            creep.transform.localPosition = buf;
        }
        Destroy (tempColliderGO);
    }

    /// <summary>
    /// Picks the opposing unit with the smallest squared centre distance and skips null entries. It
    /// returns null when no entry is found, and on a tie the earlier entry wins.
    /// </summary>
    UnitEntity FindNearestTarget ()
    {
        int opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
        UnitEntity[] allUnits = CoreGameManager.Instance.GetUnitsFromTeam (opposingTeam);
        UnitEntity nearest = null;
        float nearestSqrDist = float.MaxValue;

        for (int i = 0; i < allUnits.Length; i++)
        {
            if (allUnits[i] == null)
            {
                continue;
            }
            float toThisUnitSqrDist = (allUnits[i].transform.position - _unitEntity.transform.position).sqrMagnitude;
            if (toThisUnitSqrDist < nearestSqrDist)
            {
                nearest = allUnits[i];
                nearestSqrDist = toThisUnitSqrDist;
            }
        }

        return nearest;
    }
}
