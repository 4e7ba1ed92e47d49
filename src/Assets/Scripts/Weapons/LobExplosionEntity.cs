/*
 * Makes an arcing area attack. Init sizes the collider, sprite and particles from the explosion
 * radius and colours them by the originator's element, then queues a coroutine. The coroutine
 * moves the object to the target over LobDuration while a child anchor rises and falls to draw the
 * arc. It then enables the trigger sphere and plays the blast. For NumberOfHits rounds it damages
 * each enemy collider inside, waiting DelayBetwHits after each round. The trigger callbacks
 * maintain the list of colliders inside, and recycling restores the sprite scale and clears that
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class LobExplosionEntity : FriendshipSkillEntity
{
    public AudioClip ExplodeSfx;
    public Transform SpriteParentAnchor;
    [SerializeField]
    private SphereCollider _sphereCollider;
    [NonSerialized]
    public int NumberOfHits = 1;
    [NonSerialized]
    public float DelayBetwHits = 0.05f;
    [NonSerialized]
    public float LobUpheight = 350f;
    [NonSerialized]
    public float LobDuration = 0.75f;
    [NonSerialized]
    public int ExplosionVisualIntensity = 1;
    [NonSerialized]
    public int Damage;
    [NonSerialized]
    public bool ActivateOthersFS;
    
    [SerializeField]
    protected ParticleSystem _glowPS;
    [SerializeField]
    protected ParticleSystem _wavePS;
    
    private Vector3 _targetPos;
    private Vector3 _initSpriteScale;

    /// <summary>
    /// Colliders currently inside the sphere. It fills only after the collider is enabled at
    /// landing, and it is cleared on Init and on recycle.
    /// </summary>
    private List<Collider> _intersectedColliders = new List<Collider>( 10 );
    
	public virtual void Init(UnitEntity originator, Vector3 targetPos, int damage, int numberOfHits, float explosionRadius, float bulletScaleFactor = 1f)
    {
        _originator = originator;

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0f, 1f);

        Sprite.color = UIToastController.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

        _sphereCollider.radius = explosionRadius;
        // The sphere stays off during flight so that only units at the landing spot get collected.
        _sphereCollider.enabled = false;

        _targetPos = targetPos;
        Damage = damage;
        NumberOfHits = numberOfHits;
        
        // The unscaled size is saved before scaling so OnObjPoolRecycle can restore it for the
        // next use.
        _initSpriteScale = Sprite.scale;
        Sprite.scale *= (bulletScaleFactor);
        
        // the particle systems do not scale by themselves, so we must do this manually

        float t = Mathf.Clamp(explosionRadius - 280, 1f, 1000f) * 2;
        
        if ( ParticleSys != null )
        {
            // Particle scale from the radius: a radius of 300 gives (300 - 280) * 2 = 40. Any
            // radius up to 281 gives 2, and any radius from 1280 up gives 2000.
            ParticleSys.transform.localScale = new Vector3( t, t, 1 );
            ParticleSys.startSize = explosionRadius * 3.5f;
            ParticleSys.startColor = SolvaraColor.ElementColor1[(int)_originator.AssignedUnitData.Elem];
        }
        
        if ( _glowPS != null )
        {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _glowPS.startSize = explosionRadius * 2.5f;
            
            // The glow system stands in as ParticleSys when there is none, so the blast can still
            // play it.
            if (ParticleSys == null)
                ParticleSys = _glowPS;
        }
        
        if ( _wavePS != null )
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];    
        }
        _intersectedColliders.Clear();
        
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator( ActivateCoroutine() );
    }

    public override void OnObjPoolRecycle()
    {
        if (Sprite != null)
            Sprite.scale = _initSpriteScale;
        _intersectedColliders.Clear();
        
        base.OnObjPoolRecycle();
    }

    private IEnumerator ActivateCoroutine()
    {
        // Lob the projectile
        Go.to( transform, LobDuration, new TweenConfig().localPosition( _targetPos ) );

        // The two anchor tweens rise by LobUpheight with ease-out over the first half, then drop
        // by the same amount with ease-in, delayed by that half. The sprite therefore ends back on
        // the anchor's origin as the main move reaches the target. With 0.75 s and 350 units, it
        // peaks at 0.375 s.
        float upHeight = LobUpheight;

        SpriteParentAnchor.localPosition = Vector3.zero;

        Go.to(SpriteParentAnchor, LobDuration * 0.5f,
            new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, upHeight, 0f)))
                .setEaseType(EaseType.QuadOut));

        Go.to(SpriteParentAnchor, LobDuration * 0.5f,
            new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, -upHeight, 0f)))
                .setEaseType(EaseType.QuadIn).setDelay(LobDuration * 0.5f));

        // Wait for the projectile to hit the ground
        float t = 0;
        while ( t <= LobDuration )
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        
        // Enabling the trigger here lets OnTriggerEnter collect the units at the landing spot. The
        // single yield below gives one fixed step for those events before the first round.
        _sphereCollider.enabled = true;
        
        // Particle blast
        ParticleSys.Play();
        _wavePS.Emit( ExplosionVisualIntensity );

        tk2dUIAudioManager.Instance.Play( ExplodeSfx );
        
        // Hide the sprite
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0.6f, 0f);
        
        yield return null;
        
        for ( int i = 0; i < NumberOfHits; ++i )
        {
            for ( int j = 0; j < _intersectedColliders.Count; ++j )
            {
                Collider other = _intersectedColliders[j];
                
                var unit = CoreGameManager.Instance.GetColliderEntityUnit(other);
                if ( unit == null )
                    continue;
                
                // Allied player units get their friend skill activated once per round, so
                // NumberOfHits times in total.
                if ( ActivateOthersFS && unit.TeamIndex == _originator.TeamIndex )
                {
                    var playerUnit = unit as WanJiaQiu;
                    if ( playerUnit != null )
                        playerUnit.ActivateFriendSkill(_originator);
                    continue;
                }
                
                if ( unit.TeamIndex == _originator.TeamIndex )
                    continue;

                var boundsPos = (Vector2)other.ClosestPointOnBounds(transform.position);
                
                DamageObject dmgObj = _originator.CreateDamageObj(unit, boundsPos, Damage, DamageType.FS);

                // The flag is true only for the final round. With NumberOfHits 3, the hooks see
                // false, false, true.
                if ( BeforeFSDamageTarget != null )
                    BeforeFSDamageTarget( this, dmgObj, i == NumberOfHits - 1 );

                _originator.DealDamageToTargetInDmgObj(dmgObj);

                if ( AfterFSDamageTarget != null )
                    AfterFSDamageTarget( this, dmgObj, i == NumberOfHits - 1 );

                CreateHitEffect(dmgObj);
            }
            // The delay also runs after the last round, before recycling.
            t = 0f;
            while ( t <= DelayBetwHits )
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }

        // Recycling is delayed 1.1 seconds after the last round.
        ObjectPoolManager.RecycleToPool(gameObject, 1.1f);
    }

    private void OnTriggerEnter( Collider other )
    {
        _intersectedColliders.Add( other );
    }

    private void OnTriggerExit( Collider other )
    {
        // List.Remove drops only the first matching entry.
        _intersectedColliders.Remove( other );
    }
}
