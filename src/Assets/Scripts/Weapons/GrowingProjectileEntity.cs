/*
 * Makes a projectile that grows as it travels. Each physics step it computes a factor from 1 at
 * its spawn point up to MaxRadius at MaxRadiusDist units away, and resizes its collision sphere
 * and both sprites by it. A hit scales the damage by the same factor. Init records the spawn point
 * after the base setup. Movement, the delayed collider enabling and the off-field cleanup follow
 * the base projectile, but this override has no time limit.
 */
using UnityEngine;

[SelectionBase]
public class GrowingProjectileEntity : ProjectileEntity
{
    [System.NonSerialized]
    public float MaxRadius = 3;
    [System.NonSerialized]
    public float MaxRadiusDist = 400;
    private Vector3 _initPos;

    public override void Init(UnitEntity originator, Vector2 initialDirection, float speed, int damage, bool rotateToFacing, float splashRadius, bool persist, float radius, DamageType dmgType = DamageType.FS)
    {
        base.Init(originator, initialDirection, speed, damage, rotateToFacing, splashRadius, persist, radius, dmgType);
        // Captured after base Init, so growth distance is measured from wherever the projectile
        // sits once setup is done.
        _initPos = transform.position;
    }

    protected override void FixedUpdate()
    {
        if (!_isActive)
            return;
            
        // Mathf.Lerp clamps its third argument to 0..1, so the factor stops at MaxRadius. After
        // 200 units, 200/400 = 0.5 gives 2. Past 400 units it stays 3.
        if (_initTime + 0.1f < Time.fixedTime && collider && !collider.enabled)
            collider.enabled = true;
        
        rigidbody.velocity = _curDirection * _speed;
        
        if (SphereCol != null)
        {
            float t = Mathf.Lerp(1, MaxRadius, (transform.position - _initPos).magnitude / MaxRadiusDist);
            // Sizes are set from the unscaled values that base Init saved, so each step replaces
            // the previous size instead of compounding on it.
            SphereCol.radius = t * _initSphereColRadius;
            SpriteBtm.scale = t * _initSpriteBtmScale;
            SpriteTop.scale = t * _initSpriteTopScale;
        }

        // The playfield spans 0..1200 in x and 0..2000 in y. Leaving it is the only way this
        // override ends the flight.
        if (transform.position.x < 0 || transform.position.x > 1200f ||
            transform.position.y < 0 || transform.position.y > 2000f)
        {
            CleanUp();
        }
    }
    
    protected override void OnTriggerEnter(Collider other)
    {
        // Unlike the base handler, an inactive projectile just ignores the trigger here.
        if ( !_isActive )
            return;
        
        var unit = CoreGameManager.Instance.GetColliderEntityUnit(other);
        if ( unit == null )
            return;
        
        // Allies take no damage and do not end the projectile; they may only get their friend
        // skill activated.
        if ( unit.TeamIndex == _originator.TeamIndex )
        {
            if ( ActivateOthersFS )
            {
                var pEnt = unit as WanJiaQiu;
                if ( pEnt != null )
                    pEnt.ActivateFriendSkill(_originator);
            }
            return;
        }
        
        var closestPointOnBounds = other.ClosestPointOnBounds(transform.position);
        
        // Same growth factor as in FixedUpdate, recomputed at impact. A base damage of 10 hit
        // after 200 units gives 10 * 2 = 20.
        var t = Mathf.Lerp(1, MaxRadius, (transform.position - _initPos).magnitude / MaxRadiusDist);
        
        var dmgObj = _originator.CreateDamageObj(unit, closestPointOnBounds, _damage * t, DamageType.FS);
        dmgObj.AdditionalDmg += DirectDamageIncrease;
        
        if ( BeforeFSDamageTarget != null )
            BeforeFSDamageTarget( this, dmgObj, true );
        
        _originator.DealDamageToTargetInDmgObj( dmgObj );
        
        if ( AfterFSDamageTarget != null )
            AfterFSDamageTarget( this, dmgObj, true );
        
        CreateHitEffect( dmgObj );
        
        if ( !_persistThroughCollision )
            CleanUp();
    }
}
