/*
 * Provides the straight-flying base projectile for friendship skills. Init stores the flight and
 * damage settings, tints the sprites, scales the sprites and collision sphere by a radius
 * multiplier, and disables the collider. FixedUpdate enables the collider after 0.1 seconds,
 * drives the velocity along the current heading, and cleans up once off the field or older than 5
 * seconds. OnTriggerEnter skips allies, damages enemies between the before and after hooks, and
 * cleans up unless the projectile persists. _isActive gates every path, so CleanUp's restore and
 * recycle run only once per launch.
 */
using System;
using UnityEngine;

[SelectionBase]
public class ProjectileEntity : FriendshipSkillEntity
{
    public tk2dSprite SpriteBtm;
    public tk2dSprite SpriteTop;
    public SphereCollider SphereCol;
    public Action<UnitEntity, ProjectileEntity> OnCollideWithUnit;
	protected float _speed;
    protected bool _rotateToFacing;
    protected float _radius;
    protected float _splashRadius;
	protected bool _persistThroughCollision;
    protected int _damage;
	protected DamageType _dmgType;
    /// <summary>
    /// The element is captured at Init so a damage object can still be built after the originator
    /// becomes null.
    /// </summary>
    private ElementEnum _elemIfOriginatorKilled;
    [NonSerialized]
    public bool ActivateOthersFS;
    [NonSerialized]
    public int DirectDamageIncrease;
	
    protected Vector2 _curDirection;
    protected float _initTime;
    protected float _initSphereColRadius;
    protected Vector3 _initSpriteBtmScale;
    protected Vector3 _initSpriteTopScale;

    protected bool _isActive = true;

    private Rigidbody _cachedRigidbody;
    /// <summary>
    /// Hides the inherited property. The component is fetched on first use and reused afterwards.
    /// </summary>
    public new Rigidbody rigidbody
    {
        get
        {
            if (_cachedRigidbody == null)
            {
                _cachedRigidbody = base.rigidbody; // Fetching the Rigidbody has a performance cost.
            }

            return _cachedRigidbody;
        }
    }
    
    public virtual void Init(UnitEntity originator, Vector2 initialDirection, float speed, int damage, bool rotateToFacing = false, float splashRadius = 0f, bool persist = false, float radius = 1f, DamageType dmgType = DamageType.FS)
    {
   	    _curDirection = initialDirection;
        _speed = speed;
        _originator = originator;
        _damage = damage;
        _dmgType = dmgType;
        _elemIfOriginatorKilled = originator.AssignedUnitData.Elem;
        _rotateToFacing = rotateToFacing;
        _splashRadius = splashRadius;
        _radius = radius;
        _persistThroughCollision = persist;
        // Init zeroes this field, so any bonus must be assigned after Init.
        DirectDamageIncrease = 0;
        
        if (rotateToFacing)
            rigidbody.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(_curDirection.y, _curDirection.x) * Mathf.Rad2Deg - 90f);

        if (ParticleSys != null)
        {
            ParticleSys.startColor = UIToastController.Instance.GetElementColor(originator.AssignedUnitData.Elem);
            ParticleSys.Play();
        }

        _isActive = true;

        if (SpriteBtm != null)
        {
            SpriteBtm.color = UIToastController.Instance.GetElementColor( _originator.AssignedUnitData.Elem );
            // The unscaled sizes saved here are what SetRadius and CleanUp scale from and restore.
            _initSpriteBtmScale = SpriteBtm.scale;
            SpriteBtm.scale *= _radius;
            SpriteBtm.gameObject.SetActive(true);
        }

        if (SpriteTop != null)
        {
            _initSpriteTopScale = SpriteTop.scale;
            SpriteTop.scale *= _radius;
        }

        if (SphereCol != null)
        {
            _initSphereColRadius = SphereCol.radius;
            SphereCol.radius *= _radius;
        }
        
        // The collider starts off, so no trigger fires until FixedUpdate enables it 0.1 s after
        // Init.
        if ( collider )
            collider.enabled = false;

        _initTime = Time.fixedTime;
    }

    /// <summary>
    /// Sets the size absolutely from the saved unscaled values, so repeated calls do not compound.
    /// </summary>
    public void SetRadius(float radius)
    {
        _radius = radius;

        if (SpriteBtm != null)
            SpriteBtm.scale = _initSpriteBtmScale * _radius;
        if (SpriteTop != null)
            SpriteTop.scale = _initSpriteTopScale * _radius;
        if (SphereCol != null)
            SphereCol.radius = _initSphereColRadius * _radius;
    }

    public void Destroy()
    {
        CleanUp();
    }

    protected virtual void FixedUpdate()
    {
        if (!_isActive)
            return;

        if (_initTime + 0.1f < Time.fixedTime && collider && !collider.enabled)
            collider.enabled = true;
        
        rigidbody.velocity = _curDirection * _speed;

        // The playfield spans 0..1200 in x and 0..2000 in y.
        if (transform.position.x < 0 || transform.position.x > 1200f ||
            transform.position.y < 0 || transform.position.y > 2000f)
        {
            CleanUp();
        }

        if ( Time.fixedTime - _initTime > 5f )
            CleanUp();
    }
    
    protected virtual void OnTriggerEnter(Collider other)
    {
        if ( !_isActive )
        {
            CleanUp();
            return;
        }
        
        var unit = CoreGameManager.Instance.GetColliderEntityUnit(other);
        if ( unit == null )
            return;
        
        // Allies are never damaged and never end the projectile, but they still raise
        // OnCollideWithUnit.
        if ( unit.TeamIndex == _originator.TeamIndex )
        {
            if ( ActivateOthersFS )
            {
                var pEnt = unit as WanJiaQiu;
                if ( pEnt != null )
                    pEnt.ActivateFriendSkill(_originator);
            }
            
            if ( OnCollideWithUnit != null )
                OnCollideWithUnit( unit, this );
            
            return;
        }

        // With zero or negative damage, no damage is dealt, but the callback and cleanup below
        // still run.
        if (_damage > 0)
        {
            if (_originator != null)
            {
                var closestPointOnBounds = other.ClosestPointOnBounds(transform.position);
                DamageObject dmgObj = _originator.CreateDamageObj(unit, closestPointOnBounds, _damage, _dmgType);
                dmgObj.AdditionalDmg += DirectDamageIncrease;
                
                if ( BeforeFSDamageTarget != null )
                    BeforeFSDamageTarget( this, dmgObj, true );

                _originator.DealDamageToTargetInDmgObj(dmgObj);

                if ( AfterFSDamageTarget != null )
                    AfterFSDamageTarget( this, dmgObj, true );
                
                CreateHitEffect(dmgObj);
            }
            else
            {
                // With no originator, the damage object is built by hand. The target acts as its
                // own originator, the stored element is used, and the elemental bonus is computed
                // from that element against the target's. Damage is then applied through the
                // target's TakeDamage.
                DamageObject dmgObj = new DamageObject();
                dmgObj.WorldPos = other.ClosestPointOnBounds(transform.position);
                dmgObj.Originator = unit;
                dmgObj.Target = unit;
                dmgObj.DamageType = _dmgType;
                dmgObj.Element = _elemIfOriginatorKilled;
                dmgObj.OriginalDmg = _damage;
                dmgObj.AdditionalDmg = DamageObject.CalculateAdditionalDamageFromElemToElem(_damage, _elemIfOriginatorKilled, unit.AssignedUnitData.Elem);
                dmgObj.AdditionalDmg += DirectDamageIncrease;
                
                if ( BeforeFSDamageTarget != null )
                    BeforeFSDamageTarget( this, dmgObj, true );

                dmgObj.Target.TakeDamage( dmgObj );
                
                if ( AfterFSDamageTarget != null )
                    AfterFSDamageTarget( this, dmgObj, true );
                
                CreateHitEffect(dmgObj);
            }
        }
        
        // Fires for every enemy hit, whether or not damage was dealt.
        if ( OnCollideWithUnit != null )
            OnCollideWithUnit( unit, this );
        
        if (!_persistThroughCollision)
            CleanUp();
    }

    public virtual void CleanUp()
    {
        // Any call after the first returns here until Init marks the projectile active again.
        if ( !_isActive )
            return;

        if (SpriteBtm != null)
            SpriteBtm.scale = _initSpriteBtmScale;
        if (SpriteTop != null)
            SpriteTop.scale = _initSpriteTopScale;
        if (SphereCol != null)
            SphereCol.radius = _initSphereColRadius;

        _isActive = false;

        // Stop particles BEFORE recycle to pool.
        if ( ParticleSys != null )
        {
            // The bottom sprite is hidden at once, and recycling is delayed by the particle
            // lifetime so the already-emitted particles can fade.
            ParticleSys.Stop();
            if ( SpriteBtm != null )
                SpriteBtm.gameObject.SetActive( false );
            ObjectPoolManager.RecycleToPool(gameObject, ParticleSys.startLifetime);
        }
        else
            ObjectPoolManager.RecycleToPool(gameObject);
    }
}
