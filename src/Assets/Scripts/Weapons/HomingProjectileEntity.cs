/*
 * Makes a projectile that steers toward a target unit. Each physics step it turns its heading
 * toward the target by at most the current turn limit. That limit starts at zero and grows by
 * torqueGain per second up to maxTorque, so the projectile leaves straight and curves harder over
 * time. Once the target is null or out of HP, it keeps its last heading. It is cleaned up when
 * outside the field after 1.5 seconds, or after 10 seconds regardless.
 */
using UnityEngine;

[SelectionBase]
public class HomingProjectileEntity : ProjectileEntity
{
    public float VisualSize { get; set; }

    protected float _torqueGain;
    private UnitEntity _target;
    private float _maxTorque;
    private float _curTorque;

    public void Init(UnitEntity originator, UnitEntity target, Vector2 initialDirection, float speed, int damage, float torqueGain, float maxTorque, bool rotateToFacing, float splashRadius = 0f, bool persist = false, DamageType dmgType = DamageType.FS)
    {
        // Homing projectiles always use a radius multiplier of 1 for sprites and collision sphere.
        base.Init(originator, initialDirection, speed, damage, rotateToFacing, splashRadius, persist, 1f, dmgType);
        _target = target;
        _torqueGain = torqueGain;
        _maxTorque = maxTorque;

        // A VisualSize of zero or less leaves the prefab's particle size unchanged.
        if ( VisualSize > 0 )
            ParticleSys.startSize = VisualSize;
        // Colour is set in ProjectileEntity.Init(..)
        _curTorque = 0f;
    }
    
    protected override void FixedUpdate()
    {
        if (!_isActive)
            return;

        if (_initTime + 0.1f < Time.fixedTime && collider && !collider.enabled)
            collider.enabled = true;
        
        if (_target != null && _target.CurHp > 0)
        {
            Vector2 deltaPos = _target.transform.position - transform.position;
        
            if ( Debug.isDebugBuild )
                Debug.DrawLine( (Vector3)_curDirection * 30 + transform.position, transform.position );
        
            // The signed turn angle is wrapped into (-180, 180] so it takes the short way round.
            // For example, a target at 170 degrees with a heading of -170 gives 340, which wraps
            // to -20.
            float angle = (Mathf.Atan2(deltaPos.y, deltaPos.x) - Mathf.Atan2(_curDirection.y, _curDirection.x)) * Mathf.Rad2Deg;
            if (angle > 180)
                angle -= 360;
            else if (angle <= -180)
                angle += 360;
            // The turn limit is in degrees per fixed step. With _curTorque at 5, an angle of -20
            // becomes a 5 degree turn clockwise. On the first step the limit is 0, so the
            // projectile does not turn.
            float finalChange = Mathf.Clamp(angle, -_curTorque, _curTorque );
            _curDirection = Quaternion.Euler(0, 0, finalChange ) * _curDirection;
                
            _curTorque += _torqueGain * Time.fixedDeltaTime;
            _curTorque = Mathf.Clamp(_curTorque, 0f, _maxTorque);
        }
        
        rigidbody.velocity = _curDirection * _speed;
        
        if ( _rotateToFacing )
            rigidbody.rotation = Quaternion.Euler( 0, 0, Mathf.Atan2( _curDirection.y, _curDirection.x ) * Mathf.Rad2Deg - 90 );

        if (transform.position.x < 0 || transform.position.x > 1200f ||
            transform.position.y < 0 || transform.position.y > 2000f)
        {
            // A projectile outside the field in its first 1.5 seconds is kept, so it can start or
            // curve back from outside.
            if ( Time.fixedTime - _initTime > 1.5f ) 
                CleanUp();
        }

        if ( Time.fixedTime - _initTime > 10f )
            CleanUp();
    }
}
