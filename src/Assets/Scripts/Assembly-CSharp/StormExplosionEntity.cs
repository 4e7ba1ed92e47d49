/*
 * Runs a storm strike for a friendship skill. Init tints and scales the sprite and particle
 * systems from the originator's element and the explosion radius, keeps the sphere trigger off and
 * queues ActivateCoroutine. For the first second the sprite slides from its offset back to its
 * local origin while StormPS plays. Then the trigger turns on, the burst, wave and sound fire, and
 * NumberOfHits rounds are applied to the overlap list kept by OnTriggerEnter and OnTriggerExit.
 * The object is recycled after a 1.1 s delay, and OnObjPoolRecycle clears the list.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class StormExplosionEntity : FriendshipSkillEntity
{
    [SerializeField]
    SphereCollider _sphereCollider;
    public AudioClip ExplodeSfx;
    public ParticleSystem StormPS;
    [NonSerialized]
    public int Damage;
    [NonSerialized]
    public bool ActivateOthersFS = false;

    [SerializeField]
    protected ParticleSystem _glowPS;
    [SerializeField]
    protected ParticleSystem _wavePS;


    Vector3 _initSpriteScale;
    float _initAlpha;
    [NonSerialized]
    public int NumberOfHits = 1;
    [NonSerialized]
    public float DelayBetwHits = 0.05f;
    List<Collider> _intersectedColliders = new List<Collider>(10);

    public virtual void Init(UnitEntity originator, Vector3 targetPos, int damage, int numberOfHits, float explosionRadius)
    {
        _originator = originator;

        // Restores the sprite's alpha, which the coroutine fades to zero on each activation.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0, 1);

        _sphereCollider.radius = explosionRadius;
        _sphereCollider.enabled = false;
        Damage = damage;
        NumberOfHits = numberOfHits;

        // Offsets the sprite by (500, 1500); the coroutine tweens it back to local zero over 1 s.
        Sprite.transform.position += new Vector3(500, 1500, 0);
        Sprite.color = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];

        // Radii of 281 or below clamp to 1 and give a scale of 2; a radius of 300 gives (300 -
        // 280) * 2 = 40; the cap is 2000.
        float scale = Mathf.Clamp(explosionRadius - 280f, 1f, 1000f) * 2f;
        if (StormPS != null)
        {
            StormPS.transform.localScale = new Vector3(scale, scale, 1f);
            StormPS.startColor =  SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        }

        if (ParticleSys != null)
        {
            ParticleSys.transform.localScale = new Vector3(scale, scale, 1f);
            ParticleSys.startSize = explosionRadius * 3.5f;
            ParticleSys.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        }

        if (_glowPS != null)
        {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _glowPS.startSize = explosionRadius * 2.5f;

            // When no main particle system is assigned, the glow system takes its place, so the
            // coroutine's ParticleSys.Play has a system to play.
            if (ParticleSys == null)
                ParticleSys = _glowPS;
        }

        if (_wavePS != null)
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        }

        _intersectedColliders.Clear();

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    public override void OnObjPoolRecycle()
    {
        _intersectedColliders.Clear();

        base.OnObjPoolRecycle();
    }

    IEnumerator ActivateCoroutine()
    {
        Go.to(Sprite.transform, 1f, new TweenConfig().localPosition(Vector3.zero));
        StormPS.Play();

        float t = 0;
        while (t <= 1f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        StormPS.Stop();
        // The trigger is only enabled once the one-second fall is over, so colliders are gathered
        // from this point on.
        _sphereCollider.enabled = true;
        ParticleSys.Play();
        _wavePS.Emit(1);
        tk2dUIAudioManager.Instance.Play(ExplodeSfx);

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, 0.6f, 0f);


        // Waits one step after enabling the trigger so OnTriggerEnter can fill the list before the
        // first round.
        yield return null;

        for (int j = 0; j < NumberOfHits; j++)
        {
            for (int i = 0; i < _intersectedColliders.Count; i++)
            {
                var other = _intersectedColliders[i];

                UnitEntity unit = CoreGameManager.Instance.GetColliderEntityUnit(other);

                if (unit == null) 
                    continue;

                // Allies only get their friendship skill started when ActivateOthersFS is set;
                // other allies match neither branch.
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
                    DamageObject dmgObj = _originator.CreateDamageObj(unit, boundsPos, Damage, DamageType.FS);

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

        // Recycling is deferred by 1.1 s after the last round, longer than the 0.6 s sprite fade.
        ObjectPoolManager.RecycleToPool(gameObject, 1.1f);
    }

    void OnTriggerEnter(Collider other)
    {
        _intersectedColliders.Add(other);
    }

    void OnTriggerExit(Collider other)
    {
        _intersectedColliders.Remove(other);
    }
}
