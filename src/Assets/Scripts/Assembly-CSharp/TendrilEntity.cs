/*
 * Grows a trigger out from the entity's origin along a facing direction and damages each enemy at
 * the moment it enters. Init rotates the rigidbody toward the facing and matches the particle
 * speed and colour to the length and element. It starts the box at zero length and queues
 * ActivateCoroutine. The coroutine lengthens the box over the particle lifetime, then waits 0.7 s
 * and recycles the object.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class TendrilEntity : FriendshipSkillEntity
{
    [NonSerialized]
    public int Damage;

    [NonSerialized]
    public bool ActivateOthersFS = false;

    public BoxCollider BoxCollider;

    float _length;

    public void Init(UnitEntity originator, Vector2 facing, float length)
    {
        _originator = originator;
        _length = length;

        // Subtracting 90° aligns local +y with facing: (1, 0) gives -90° and (0, 1) gives 0°.
        rigidbody.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(facing.y, facing.x) * Mathf.Rad2Deg - 90);
        ParticleSys.startSpeed = length;
        ParticleSys.startColor = SolvaraColor.GetElementColor1(_originator.AssignedUnitData.Elem);

        // The box starts with zero length on y; the coroutine grows it there.
        BoxCollider.size = new Vector3(85, 0, 1f);
        BoxCollider.center = new Vector3(0, 0, 1f);

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    void OnTriggerEnter(Collider other)
    {
        // Damage happens per entry, so a unit is hit once each time it enters the growing box.
        var unit = CoreGameManager.Instance.GetColliderEntityUnit(other);

        if (unit == null)
            return;

        if (unit.TeamIndex != _originator.TeamIndex)
        {
            Vector2 boundsPos = (Vector2)other.ClosestPointOnBounds(transform.position);
            DamageObject dmgObj = _originator.CreateDamageObj(unit, boundsPos, Damage, DamageType.FS);

            if (BeforeFSDamageTarget != null)
                BeforeFSDamageTarget(this, dmgObj, true);

            _originator.DealDamageToTargetInDmgObj(dmgObj);

            if (AfterFSDamageTarget != null)
                AfterFSDamageTarget(this, dmgObj, true);

            CreateHitEffect(dmgObj);
        }
        else
        {
            if (ActivateOthersFS)
            {
                var playerUnit = unit as WanJiaQiu;
                if (playerUnit != null)
                    playerUnit.ActivateFriendSkill(_originator);
            }
        }
    }

    IEnumerator ActivateCoroutine()
    {
        Vector3 size = BoxCollider.size;
        Vector3 center = BoxCollider.center;
        float t = 0;
        float maxLength = _length;

        float curLength = 1;

        while (t < ParticleSys.startLifetime)
        {
            yield return null;

            // Eases toward length + 40: for a length of 500 and a 0.02 s step, the first update
            // gives 1 + 0.05 * 539 ≈ 28. Keeping center at half the length makes the box grow out
            // from the origin in one direction only.
            curLength = Mathf.Lerp(curLength, maxLength + 40f, 2.5f * Time.deltaTime);
            size.y = curLength;
            center.y = curLength / 2;

            BoxCollider.size = size;
            BoxCollider.center = center;

            t += Time.fixedDeltaTime;
        }

        t = 0;
        while (t < 0.7f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
