/*
 * Plays a charge-up beam and then a bomb burst sized by a radius. On the burst it applies one
 * pre-built damage object, spawns a wave projectile at the originator and a hit effect at the
 * bomb. Init stores the originator, damage object and radius and queues ActivateCoroutine on the
 * fixed-update controller. The coroutine steps through these phases, timed by the particle
 * systems' durations, before recycling the object.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class ElementalBombEntity : SolvaraMonoBehaviour
{
    public AbilityHitEffect HitEffectPrefab;
    public ParticleSystem[] BeamParticleSys;
    public ParticleSystem BombParticleSys;

    public WaveProjectileEntity WaveProjectilePrefab;
    protected UnitEntity _originator;
    protected DamageObject _dmgObj;

    /// <summary>
    /// Radius in world units; Init overwrites this default of 125.
    /// </summary>
    float _radius = 125f;

    public void Init(UnitEntity originator, float radius, DamageObject dmgObj)
    {
        _originator = originator;        
        _dmgObj = dmgObj;
        _radius = radius;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    IEnumerator ActivateCoroutine()
    {
        //wait for 1 frame for all the units alive and setup in _allUnits
        yield return null;

        // In debug builds, draws for one second a square whose corners lie on the circle of
        // _radius.
        if (Debug.isDebugBuild)
        {
            var boxRadius = _radius * 0.707f; // this is to get 90deg angle of a box diagonal
            Debug.DrawLine(transform.position + new Vector3(-boxRadius, boxRadius, 0), transform.position + new Vector3(boxRadius, boxRadius, 0), Color.white, 1f);
            Debug.DrawLine(transform.position + new Vector3(boxRadius, boxRadius, 0), transform.position + new Vector3(boxRadius, -boxRadius, 0), Color.white, 1f);
            Debug.DrawLine(transform.position + new Vector3(boxRadius, -boxRadius, 0), transform.position + new Vector3(-boxRadius, -boxRadius, 0), Color.white, 1f);
            Debug.DrawLine(transform.position + new Vector3(-boxRadius, -boxRadius, 0), transform.position + new Vector3(-boxRadius, boxRadius, 0), Color.white, 1f);
        }

        //Launch Beam Particle Animation
        for (int i = 0; i < BeamParticleSys.Length; i++)
        {
            BeamParticleSys[i].startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
            BeamParticleSys[i].Play();
        }

        // Wait for introduction, there is a bomb and a shield, the bomb emits a beam which touches the shield at the end of duration
        var t = 0f;
        // BeamParticleSys needs at least one entry, because its first system's duration sets the
        // wait before the burst.
        while (t <= BeamParticleSys[0].duration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        // The burst is scaled by the inscribed-square half-side and starts at twice the radius;
        // e.g. radius 125 gives a scale of about 88.4 and a start size of 250.
        BombParticleSys.transform.localScale = new Vector3(_radius * 0.707f, _radius * 0.707f, 1f);
        BombParticleSys.startSize = _radius * 2f;
        BombParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);


        BombParticleSys.Play(true);
        //activate wave
        var waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject, _originator.transform.position, Quaternion.identity);
        var waveSprite = waveGO.GetComponent<WaveProjectileEntity>();
        // The wave starts at the originator rather than the bomb, and its second argument is
        // radius / 40, e.g. 3.125 for radius 125.
        waveSprite.Init(_originator, _radius / 40, 0.3f);



        var go = ObjectPoolManager.InstantiateGO(HitEffectPrefab.gameObject);
        var hitEffect = go.GetComponent<AbilityHitEffect>();
        // The hit effect appears at the bomb and is sized to half the radius.
        hitEffect.Activate(transform.position, _originator.AssignedUnitData.Elem, _radius / 2f);

        // The damage object is dealt once, as passed to Init; the caller fixes its target and
        // amount.
        _originator.DealDamageToTargetInDmgObj(_dmgObj);

        t = 0f;
        // Recycling waits for the burst's duration so the effect plays out.
        while (t <= BombParticleSys.duration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
