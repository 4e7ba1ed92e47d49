/*
 * Area explosion that applies NumberOfHits rounds of friend-skill hits to every unit overlapping
 * its trigger sphere, after an optional first delay. Enemies take the flat Damage value, and
 * allied friend skills can optionally be triggered. Either Init overload stores the originator and
 * queues ActivateCoroutine on the fixed-update controller; the radius overload also sizes the
 * collider and tints and scales the particle systems. OnTriggerEnter and OnTriggerExit keep
 * _intersectedColliders current between rounds, and the object is recycled once ParticleSys stops
 * playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ExplosionEntity : FriendshipSkillEntity
{

    [SerializeField]
    protected SphereCollider _sphereCollider;
    [SerializeField]
    protected Rigidbody _rigidbody;
    [SerializeField]
    protected ParticleSystem _glowPS;
    [SerializeField]
    protected ParticleSystem _wavePS;

    [System.NonSerialized]
    public int Damage;
    [System.NonSerialized]
    public float FirstHitDelay;
    [System.NonSerialized]
    public bool ActivateOthersFS;
    [System.NonSerialized]
    public int NumberOfHits = 1;
    [System.NonSerialized]
    public float DelayBetwHits = 0.05f;
    [System.NonSerialized]
    public int VisualIntensity = 1;

    List<Collider> _intersectedColliders = new List<Collider>(10);

    /// <summary>
    /// Leaves the collider radius and particle settings as they are on the prefab.
    /// </summary>
    public virtual void Init(UnitEntity originator)
    {
        _originator = originator;
        _intersectedColliders.Clear();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }
    void OnTriggerEnter(Collider other)
    {
        _intersectedColliders.Add(other);
    }
    void OnTriggerExit(Collider other)
    {
        _intersectedColliders.Remove(other);
    }

    public virtual void Init(UnitEntity originator, float radius)
    {
        _originator = originator;
        _sphereCollider.radius = radius;

        // Particle spread scale is radius minus 280, clamped to 1..1000 and then doubled; e.g.
        // radius 300 gives 40, and any radius up to 281 gives 2.
        float scale = Mathf.Clamp(radius - 280, 1, 1000) * 2f;
        if (ParticleSys != null)
        {
            ParticleSys.transform.localScale = new Vector3(scale, scale, 1f);
            ParticleSys.startSize = radius * 3.5f;
            ParticleSys.startColor = SolvaraColor.ElementColor1[(int)_originator.AssignedUnitData.Elem];
        }

        if (_glowPS != null)
        {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _glowPS.startSize = radius * 2f;
            // With no main particle system, the glow system takes its place, because
            // ActivateCoroutine plays ParticleSys and waits on it.
            if (ParticleSys == null)
            {
                ParticleSys = _glowPS;
            }
        }

        if (_wavePS != null)
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            // Emits VisualIntensity particles at once from the wave system.
            _wavePS.Emit(VisualIntensity);
        }

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    protected IEnumerator ActivateCoroutine()
    {
        // Waits one tick so the trigger callbacks can fill the list before the first round.
        yield return null;

        ParticleSys.Play();
        float t = 0f;

        for (int i = 0; i < NumberOfHits; i++)
        {

            // FirstHitDelay is waited only before the first round; later rounds are spaced by
            // DelayBetwHits.
            if (i == 0)
            {
                t = 0;
                while (t <= FirstHitDelay)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            for (int j = 0; j < _intersectedColliders.Count; j++)
            {
                var other = _intersectedColliders[j];
                var unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);
                if (unit == null)
                {
                    continue;
                }

                // FindUnitsInFS is raised for every mapped unit, ally or enemy, before the team
                // checks.
                if (FindUnitsInFS != null)
                    FindUnitsInFS(this, unit);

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
                    var boundsPos = (Vector2)other.ClosestPointOnBounds(transform.position);
                    // Passes the flat Damage value where the other entities pass a percent of
                    // attack.
                    var dmgObj = _originator.CreateDamageObj(unit, boundsPos, Damage, DamageType.FS);
                    if (BeforeFSDamageTarget != null)
                    {
                        // The last argument is true only in the final round.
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

        // Recycling waits until ParticleSys stops playing, so ParticleSys must be set on the
        // prefab or by the radius Init.
        while (ParticleSys.isPlaying)
        {
            yield return null;
        }
        ObjectPoolManager.RecycleToPool(gameObject);
    }

    public override void OnObjPoolRecycle()
    {
        _intersectedColliders.Clear();
        base.OnObjPoolRecycle();
    }
}
