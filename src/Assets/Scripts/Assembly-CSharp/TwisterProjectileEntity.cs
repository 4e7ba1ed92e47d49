/*
 * Emits a spinning twister. Init sizes the sphere trigger, tints the sprite and particles, shows
 * or hides the particle sprites, marks the twister active and queues EmitTwisterCoroutine. With a
 * positive fade-out time, the coroutine sets no velocity and cleans up once the fade ends.
 * Otherwise it launches the twister, optionally zigzagging, until it leaves the 1200 by 2000 area
 * or 10 s pass. Each enemy entering while the twister is active starts its own DamageCoroutine,
 * and CleanUp ends activity once and returns the object to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class TwisterProjectileEntity : FriendshipSkillEntity
{
    [SerializeField]
    protected SphereCollider _sphereCollider;

    public tk2dSprite[] TwisterParticleSprites;

    [NonSerialized]
    public int NumOfHits = 1;
    [NonSerialized]
    public float DelayBetwHits = 0.05f;

    float _speed;
    Vector2 _curDirection;
    bool _perturb;
    float _radius;
    float _fadeOutTime;
    float _percentOfUnitAtk;
    DamageType _damageType;
    /// <summary>
    /// Kept so OnDisable can stop the endless spin.
    /// </summary>
    Tween _rotationTween;
    /// <summary>
    /// Gates OnTriggerEnter, the movement loop and CleanUp; it is true from Init until the first
    /// CleanUp.
    /// </summary>
    bool _isActive;

    public virtual void Init(UnitEntity originator, float speed, Vector2 initDir, float radius, float fadeOutTime,
        DamageType damageType, float percentOfAtk = 0f, string particleSpriteName = null, bool perturb = false)
    {
        _originator = originator;
        // The trigger radius is radius * 108, so a radius of 2 gives 216, while the sprite is
        // scaled to radius itself.
        _sphereCollider.radius = radius * 108f;
        _damageType = damageType;
        _radius = radius;
        _fadeOutTime = fadeOutTime;
        _percentOfUnitAtk = percentOfAtk;

        _speed = speed;
        _curDirection = initDir;
        _perturb = perturb;
        Sprite.color = UIToastController.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

        if (ParticleSys != null)
            ParticleSys.startColor = UIToastController.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

        Sprite.transform.localScale = Vector3.zero;
        // With no sprite name the particle sprites are hidden; with one they are shown using that
        // sprite and reset to white.
        if (particleSpriteName == null)
        {
            for (int i = 0; i < TwisterParticleSprites.Length; i++)
            {
                TwisterParticleSprites[i].gameObject.SetActive(false);
            }
        }

        else
        {
            for (int i = 0; i < TwisterParticleSprites.Length; i++)
            {
                TwisterParticleSprites[i].gameObject.SetActive(true);
                TwisterParticleSprites[i].SetSprite(particleSpriteName);
                TwisterParticleSprites[i].color = Color.white;
            }
        }

        _isActive = true;
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(EmitTwisterCoroutine());
    }

    IEnumerator EmitTwisterCoroutine()
    {
        Sprite.transform.localRotation = Quaternion.identity;
        Go.to(Sprite.transform, 0.3f, new TweenConfig().scale(new Vector3(_radius, _radius, 1f)).setEaseType(EaseType.QuadOut));

        _rotationTween = Go.to(Sprite.transform, 0.4f, new TweenConfig().localRotation(new Vector3(0, 0, 360f)).setIterations(-1));

        // Particles are only played for damage types other than FS.
        if (ParticleSys != null && _damageType != DamageType.FS)
            ParticleSys.Play();

        if (_fadeOutTime > 0)
        {
            // The two times passed, fadeOutTime * 0.33 and fadeOutTime * 0.67, sum to fadeOutTime;
            // for 3 s the wait below ends after 3.1 s, past the fade.
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Sprite.gameObject, _fadeOutTime * 0.33f, Sprite.color.a, 0f,
                null, _fadeOutTime * 0.67f, true);

            float t = 0f;
            while (t <= _fadeOutTime + 0.1f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }

            CleanUp();
        }
        else
        {
            float initTime = Time.fixedTime;
            float perturbTime = 0.25f;
            // The launch direction is turned 30° from initDir.
            rigidbody.velocity = Quaternion.Euler(0, 0, 30f) * _curDirection * _speed;
            bool positive = false;
            while (_isActive)
            {
                // Both checks may call CleanUp in one step; the _isActive guard makes the second
                // call return at once, and the loop exits on its next check.
                if (transform.position.x < 0f || transform.position.x > 1200f ||
                    transform.position.y < 0f || transform.position.y > 2000f)
                {
                    CleanUp();
                }

                if (Time.fixedTime - initTime > 10f)
                {
                    CleanUp();
                }

                perturbTime = perturbTime - Time.deltaTime;
                // The first switch comes after 0.25 s and later ones every 0.5 s, alternating -30°
                // and +30° so the path zigzags around initDir.
                if (_perturb && perturbTime < 0)
                {
                    perturbTime = 0.5f;
                    rigidbody.velocity = Quaternion.Euler(0, 0, (positive ? 30f : -30f)) * _curDirection * _speed;
                    positive = !positive;
                }
                

                yield return Utility.WaitForFixedUpdate;
            }
        }
    }

    void OnDisable()
    {
        // Stops the spin tween and zeroes velocity so a pooled instance does not carry them into
        // its next use.
        if (_rotationTween != null)
            _rotationTween.destroy();
        rigidbody.velocity = Vector3.zero;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!_isActive)
            return;

        var unit = CoreGameManager.Instance.GetColliderEntityUnit(other);
        if (unit != null && unit.TeamIndex != _originator.TeamIndex)
        {
            if (_percentOfUnitAtk > 0)
            {
                // Each entering enemy gets its own coroutine, so separate enemies, or one that
                // re-enters, take separate hit series; with zero percent no damage is dealt.
                CoreGameFixedUpdateController.Instance.AddFixedEnumerator(DamageCoroutine(unit));
            }
        }
    }

    IEnumerator DamageCoroutine(UnitEntity unit)
    {
        for (int i = 0; i < NumOfHits; i++)
        {
            DamageObject dmgObj = _originator.CreateDamageObj(unit, unit.transform.position, _percentOfUnitAtk, _damageType);

            if (BeforeFSDamageTarget != null)
                BeforeFSDamageTarget(this, dmgObj, false);

            _originator.DealDamageToTargetInDmgObj(dmgObj);

            if (AfterFSDamageTarget != null)
                AfterFSDamageTarget(this, dmgObj, false);

            CreateHitEffect(dmgObj);

            float delay = 0f;
            while (delay <= DelayBetwHits)
            {
                yield return null;
                delay += Time.fixedDeltaTime;
            }
        }
    }

    protected virtual void CleanUp()
    {
        if (!_isActive)
            return;

        _isActive = false;
        if (ParticleSys != null)
        {
            ParticleSys.Stop();
            // Stopping lets live particles finish, and recycling is delayed by their lifetime.
            ObjectPoolManager.RecycleToPool(gameObject, ParticleSys.startLifetime);
        }
        else
        {
            ObjectPoolManager.RecycleToPool(gameObject);
        }
    }
}
