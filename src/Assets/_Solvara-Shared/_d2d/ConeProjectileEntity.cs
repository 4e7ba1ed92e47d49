/*
 * Plays an element-tinted particle cone. While its trigger overlaps units, it deals repeated
 * friend-skill damage to enemies or triggers allied friend skills. Init wakes the rigidbody and
 * queues HandleContinousDamageCoroutine. The trigger callbacks keep _intersectedColliders current,
 * and the coroutine runs NumberOfHits rounds over that list, spaced by DelayBetwHits. Afterwards
 * it clears the list and returns the object to the pool once the particle system stops playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConeProjectileEntity : FriendshipSkillEntity
{
    [SerializeField]
    Rigidbody _rigidbody;
    [System.NonSerialized]
    public float PercentOfUnitAtk;
    [System.NonSerialized]
    public int NumberOfHits;
    [System.NonSerialized]
    public float DelayBetwHits;
    [System.NonSerialized]
    public bool ActivateOthersFS;
    [System.NonSerialized]
    public bool AimAtNearest;

    /// <summary>
    /// Indexed by the originator's element cast to int, so element values must stay within these
    /// five entries.
    /// </summary>
    public static Color[] ElementColor = new Color[]{
            new Color(1.000f, 0.500f, 0.000f, 1.000f),
            new Color(0.000f, 0.400f, 1.000f, 1.000f),
            new Color(0.000f, 0.500f, 0.000f, 1.000f),
            new Color(1.000f, 1.000f, 0.500f, 1.000f),
            new Color(0.500f, 0.000f, 0.500f, 1.000f),
        };

    List<Collider> _intersectedColliders = new List<Collider>(10);

    public virtual void Init(UnitEntity originator)
    {
        _originator = originator;
        // Wakes the rigidbody so trigger contacts are evaluated from the next physics step.
        _rigidbody.WakeUp();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(HandleContinousDamageCoroutine());
    }
    void OnTriggerEnter(Collider other)
    {
        _intersectedColliders.Add(other);
    }
    void OnTriggerExit(Collider other)
    {
        _intersectedColliders.Remove(other);
    }

    public override void OnObjPoolRecycle()
    {
        _intersectedColliders.Clear();
        base.OnObjPoolRecycle();
    }
    IEnumerator HandleContinousDamageCoroutine()
    {
        //wait for 1 frame to register colliders in trigger
        yield return null;

        
        // The colour is scaled to 75% in every channel, and alpha is then set back to 1; e.g. (1,
        // 0.5, 0, 1) becomes (0.75, 0.375, 0, 1).
        var c = ElementColor[(int)_originator.AssignedUnitData.Elem];
        c *= 0.75f;
        c.a = 1f;
        ParticleSys.startColor = c;

        ParticleSys.Play();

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

                // Allies are affected only when ActivateOthersFS is set, and then get
                // ActivateFriendSkill with no originator argument; otherwise allies are skipped.
                if (ActivateOthersFS && unit.TeamIndex == _originator.TeamIndex)
                {
                    var playerUnit = unit as WanJiaQiu;
                    if (playerUnit != null)
                    {
                        playerUnit.ActivateFriendSkill();
                    }
                }
                else if (unit.TeamIndex != _originator.TeamIndex)
                {
                    var boundsPos = (Vector2)other.ClosestPointOnBounds(transform.position);
                    var dmgObj = _originator.CreateDamageObj(unit, boundsPos, PercentOfUnitAtk, DamageType.FS);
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

            float t = 0f;
            while (t <= DelayBetwHits)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }
        // Cleared once all rounds are done; OnObjPoolRecycle clears it again on recycle.
        _intersectedColliders.Clear();

        // Recycling waits for the particles to finish so the cone effect plays out.
        while (ParticleSys.isPlaying)
        {
            yield return null;
        }

        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
