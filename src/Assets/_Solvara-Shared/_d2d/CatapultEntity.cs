/*
 * Lobs an element-coloured projectile from its spawn point to a target position. On landing it
 * deals splash damage to enemies inside a trigger sphere and can trigger allied friend skills.
 * Init stores the originator and sizes, resets the collider list and queues ActivateCoroutine on
 * the fixed-update controller. The coroutine tweens the flight, arcs and grows the sprite, then
 * enables the sphere collider so OnTriggerEnter and OnTriggerExit can fill _intersectedColliders.
 * One tick later it runs NumberOfHits rounds over that list, waiting DelayBetwHits between rounds,
 * then fades the sprite and recycles the object to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CatapultEntity : FriendshipSkillEntity
{
    public Transform SpriteParentAnchor;
    [SerializeField]
    private SphereCollider _sphereCollider;
    [System.NonSerialized]
    public bool ActivateOthersFS = false;
    Vector3 _targetPos;
    float _projectileRadius;
    float _splashRadius;
    /// <summary>
    /// Called each time the object is taken from the pool. The sphere collider gets radius
    /// splashRadius but starts disabled, so nothing is collected during the flight; a splashRadius
    /// of 0 gives a zero-radius trigger.
    /// </summary>
    public virtual void Init(UnitEntity originator, Vector3 targetPos, float percentOfUnitAtk, float splashRadius = 0f, float projectileRadius = 1f)
    {
        _originator = originator;
        PercentOfUnitAtk = percentOfUnitAtk;
        Sprite.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        _sphereCollider.radius = splashRadius;
        _sphereCollider.enabled = false;
        _projectileRadius = projectileRadius;
        _splashRadius = splashRadius;
        _targetPos = targetPos;
        // Cleared here as well as on recycle, so colliders left from an earlier use are not hit
        // again.
        _intersectedColliders.Clear();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    [System.NonSerialized]
    public float duration = 0.75f; // time to get the target position

    [System.NonSerialized]
    public float PercentOfUnitAtk = 0.7f;
    [System.NonSerialized]
    public int NumberOfHits = 1;
    [System.NonSerialized]
    public float DelayBetwHits = 0.05f;
    /// <summary>
    /// Colliders overlapping the trigger sphere, added and removed by the trigger callbacks at the
    /// end of the class and read by ActivateCoroutine's hit loop.
    /// </summary>
    List<Collider> _intersectedColliders = new List<Collider>(10);

    public override void OnObjPoolRecycle()
    {
        _intersectedColliders.Clear();
        base.OnObjPoolRecycle();
    }

    IEnumerator ActivateCoroutine()
    {
        Go.to(transform, duration, new TweenConfig().localPosition(_targetPos));
        Sprite.scale = Vector3.one;
        var bounds = Sprite.GetBounds();
        // The sprite is reset to unit scale to measure its natural half-width, then scaled so that
        // half-width equals _projectileRadius; e.g. extents.x of 50 with a radius of 1 gives a
        // scale of 0.02.
        Sprite.scale = new Vector3(_projectileRadius / bounds.extents.x, _projectileRadius / bounds.extents.x, 1f);

        //Scaleup and fade out
        float upHeight = 350f;
        SpriteParentAnchor.localPosition = Vector3.zero;
        // The anchor rises 350 units over the first half of the flight with ease-out and drops
        // back over the second half with ease-in. This adds an arc on top of the straight tween of
        // the root transform.
        Go.to(SpriteParentAnchor, duration * 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, upHeight, 0))).setEaseType(EaseType.QuadOut));
        Go.to(SpriteParentAnchor, duration * 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, -upHeight, 0))).setEaseType(EaseType.QuadIn).setDelay(duration * 0.5f));

        // Over the second half the sprite grows from projectile size to splash size. It uses the
        // same unscaled bounds, so its half-width ends at _splashRadius.
        var scaleTo = new Vector3(_splashRadius / bounds.extents.x, _splashRadius / bounds.extents.x, 1f);
        Go.to(Sprite, duration * 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(scaleTo)).setEaseType(EaseType.CircIn).setDelay(duration * 0.5f));

        // Alpha snaps to 0.7 at once, then eases to fully opaque over the second half of the
        // flight.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0, 0.7f, null, 0, true, EaseType.Linear);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, duration * 0.5f, 1f, null, duration * 0.5f, true, EaseType.CircIn);

        // Adds one fixed step per yielded tick, so the wait lasts until t passes duration, about
        // duration / fixedDeltaTime ticks.
        float t = 0f;
        while (t <= duration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        // The trigger is enabled only on landing, so overlaps are gathered at the target point and
        // not along the path.
        _sphereCollider.enabled = true;

        //wait for 1 frame to register colliders in trigger
        yield return null;
        

        // Each round hits every listed unit again, and the list can change between rounds as units
        // enter or leave. Allies only get their friend skill activated when ActivateOthersFS is
        // set; otherwise they are skipped. Colliders with no mapped unit are ignored.
        for (int i = 0; i < NumberOfHits; i++)
        {
            for (int j = 0; j < _intersectedColliders.Count; j++)
            {
                var other = _intersectedColliders[j];
                var unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);
                if (unit == null)
                {
                    continue;
                }

                if (ActivateOthersFS && unit.TeamIndex == _originator.TeamIndex)
                {
                    var playerUnit = unit as WanJiaQiu;
                    if (playerUnit != null)
                    {
                        playerUnit.ActivateFriendSkill(_originator);

                    }
                }
                else if (unit.TeamIndex != _originator.TeamIndex)
                {
                    // Damage is placed at the point on the target's bounds closest to the
                    // projectile centre, flattened to 2D.
                    var boundsPos = (Vector2)other.ClosestPointOnBounds(transform.position);
                    var dmgObj = _originator.CreateDamageObj(unit, boundsPos, PercentOfUnitAtk, DamageType.FS);
                    // The last argument marks the final round; e.g. with NumberOfHits 3 it is true
                    // only when i is 2.
                    if (BeforeFSDamageTarget != null)
                    {
                        BeforeFSDamageTarget(this, dmgObj, i == NumberOfHits - 1 ? true : false); // LAST
                    }
                    _originator.DealDamageToTargetInDmgObj(dmgObj);
                    if (AfterFSDamageTarget != null)
                    {
                        AfterFSDamageTarget(this, dmgObj, i == NumberOfHits - 1 ? true : false); // LAST
                    }
                    CreateHitEffect(dmgObj);

                }
            }

            t = 0f;
            while (t <= DelayBetwHits)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }

        // After the last round the sprite fades out over 0.6 seconds, and the pool recycle is
        // delayed by the same time.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0.6f, 0, null, 0, true, EaseType.Linear);
        ObjectPoolManager.RecycleToPool(gameObject, 0.6f);
    }


    //Collections
    void OnTriggerEnter(Collider other)
    {
        _intersectedColliders.Add(other);
    }
    void OnTriggerExit(Collider other)
    {
        _intersectedColliders.Remove(other);
    }
}
