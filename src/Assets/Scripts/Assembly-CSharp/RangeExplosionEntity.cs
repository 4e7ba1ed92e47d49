/*
 * Runs a delayed area blast for a friendship skill. Init stores the originator and tuning values,
 * tints and scales the sprites and particles, keeps the sphere trigger off and queues
 * ActivateCoroutine on the fixed-update controller. The coroutine waits out the travel time and
 * then enables the trigger. OnTriggerEnter and OnTriggerExit keep the list of overlapping
 * colliders current, and NumberOfHits rounds are applied to whatever that list holds. After the
 * particles stop the object returns to the pool, and OnObjPoolRecycle empties the list so a reused
 * instance starts without stale colliders.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class RangeExplosionEntity : FriendshipSkillEntity
{
    [SerializeField]
    protected SphereCollider _sphereCollider;
    [SerializeField]
    protected Rigidbody _rigidbody;
    [SerializeField]
    tk2dSprite SpriteBtm;
    [SerializeField]
    tk2dSprite SpriteTop;

    [NonSerialized]
    public int NumberOfHits = 1;
    [NonSerialized]
    public float DelayBetwHits = 0.05f;
    [NonSerialized]
    public bool ActivateOthersFS = false;

    protected float _speed;
    protected bool _rotateToFacing;
    protected float _radius;
    protected float _percentOfUnitAtk;
    protected float _splashRadius;
    protected Vector2 _curDirection;
    protected float _initTime;
    protected float _travelTime;

    protected Vector3 _initSpriteBtmScale;
    protected Vector3 _initSpriteTopScale;

    /// <summary>
    /// Holds the colliders currently overlapping the sphere trigger; it only fills once the trigger
    /// is enabled after the travel time.
    /// </summary>
    List<Collider> _intersectedColliders = new List<Collider>(10);

    public virtual void Init(UnitEntity originator, Vector2 initialDirection, float speed, float percentOfUnitAtk, bool rotateToFacing = false,
        float splashRadius = 0, float radius = 1, float travelTime = 0)
    {
        _curDirection = initialDirection;
        _speed = speed;
        _originator = originator;
        _percentOfUnitAtk = percentOfUnitAtk;
        _rotateToFacing = rotateToFacing;
        _radius = radius;
        _splashRadius = splashRadius;
        _travelTime = travelTime;

        if (SpriteBtm != null)
        {
            SpriteBtm.color = UIToastController.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
            // The initial scale is captured before multiplying, so a radius of 1 leaves the sprite
            // unchanged and 2 doubles it.
            _initSpriteBtmScale = SpriteBtm.scale;
            SpriteBtm.scale *= _radius;
            SpriteBtm.gameObject.SetActive(true);
        }
        if (SpriteTop != null)
        {
            _initSpriteTopScale = SpriteTop.scale;
            SpriteTop.scale *= _radius;
        }

        if (ParticleSys != null)
        {
            // The lifetime covers every hit round plus a tail: with the defaults of 1 hit and 0.05
            // s, (1 + 1) * 0.05 + 0.7 = 0.8 s.
            ParticleSys.startLifetime = (NumberOfHits + 1) * DelayBetwHits + 0.7f;
            ParticleSys.startSize = _splashRadius;
            ParticleSys.startColor = SolvaraColor.ElementColor1[(int)_originator.AssignedUnitData.Elem];
        }

        _sphereCollider.radius = _splashRadius;
        _sphereCollider.enabled = false;

        _intersectedColliders.Clear();

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    void OnTriggerEnter(Collider other)
    {
        _intersectedColliders.Add(other);
    }

    void OnTriggerExit(Collider other)
    {
        _intersectedColliders.Remove(other);
    }

    protected IEnumerator ActivateCoroutine()
    {
        yield return null;

        ParticleSys.Play();

        float t = 0;
        while (t <= _travelTime)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        _sphereCollider.enabled = true;
        ParticleSys.Play();

        t = 0;
        // Gives the newly enabled trigger about 0.3 s to report overlapping colliders before the
        // first round.
        while (t <= 0.3f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        for (int j = 0; j < NumberOfHits; j++)
        {
            for (int i = 0; i < _intersectedColliders.Count; i++)
            {
                var other = _intersectedColliders[i];

                UnitEntity unit = CoreGameManager.Instance.GetColliderEntityUnit(other);
                if (unit == null)
                    continue;

                if (FindUnitsInFS != null)
                    FindUnitsInFS(this, unit);

                // Allies only get their own friendship skill started when ActivateOthersFS is set;
                // without it they match neither branch and are left alone.
                if (ActivateOthersFS && unit.TeamIndex == _originator.TeamIndex)
                {
                    var playerUnit = unit as WanJiaQiu;
                    if (playerUnit != null)
                        playerUnit.ActivateFriendSkill(_originator);
                    continue;
                }
                else if (unit.TeamIndex != _originator.TeamIndex)
                {
                    // do damage
                    Vector2 boundsPos = other.ClosestPointOnBounds(transform.position);
                    DamageObject dmgObj = _originator.CreateDamageObj(unit, boundsPos, _percentOfUnitAtk, DamageType.FS);

                    if (BeforeFSDamageTarget != null)
                        BeforeFSDamageTarget(this, dmgObj, j == NumberOfHits - 1);

                    _originator.DealDamageToTargetInDmgObj(dmgObj);

                    if (AfterFSDamageTarget != null)
                        AfterFSDamageTarget(this, dmgObj, j == NumberOfHits - 1);

                    CreateHitEffect(dmgObj);
                }
            }

            t = 0;
            while (t <= DelayBetwHits)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }

        // Recycling waits until the particle system has finished playing.
        while (ParticleSys.isPlaying)
            yield return null;

        ObjectPoolManager.RecycleToPool(gameObject);
    }

    public override void OnObjPoolRecycle()
    {
        _intersectedColliders.Clear();

        base.OnObjPoolRecycle();
    }
}
