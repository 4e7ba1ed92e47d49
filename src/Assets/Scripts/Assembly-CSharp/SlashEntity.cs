/*
 * Plays a sweeping slash for a friendship skill. Init tints the sprite, sizes the box trigger and
 * both sprites from HalfLength and Width, and queues ActivateCoroutine. The coroutine tweens the
 * slash across the box. After 0.2 s it makes a single pass over every collider that has entered
 * the trigger, damaging enemies and, if enabled, starting allies' friendship skills. It then fades
 * the slash, waits 0.7 s and recycles the object.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class SlashEntity : FriendshipSkillEntity
{
    [NonSerialized]
    public float PercentOfUnitAtk;

    [NonSerialized]
    public bool ActivateOthersFS = false;
    public BoxCollider BoxCollider;

    public tk2dSlicedSprite SlashBtmSprite;
    public tk2dSlicedSprite SlashTopSprite;
    public GameObject SlashGO;

    [NonSerialized]
    public float HalfLength = 350f;
    [NonSerialized]
    public float Width = 35f;

    /// <summary>
    /// Entries are never removed on exit, so any collider that touched the trigger before the
    /// damage pass is counted, even if it has since left.
    /// </summary>
    List<Collider> _intersectedColliders = new List<Collider>(10);

    void OnEnable()
    {
        // Hidden and reset to unit scale on each enable, because the previous activation left it
        // stretched by the tween.
        SlashGO.SetActive(false);
        SlashGO.transform.localScale = Vector3.one;

        _intersectedColliders.Clear();
    }

    public void Init(UnitEntity originator)
    {
        _originator = originator;

        SlashBtmSprite.color = UIToastController.Instance.GetElementColor(originator.AssignedUnitData.Elem);

        var colliderSize = BoxCollider.size;
        // With the default HalfLength of 350 and Width of 35, the trigger is 700 by 35.
        colliderSize.x = HalfLength * 2f;
        colliderSize.y = Width;
        BoxCollider.size = colliderSize;
        var spriteDimensions = SlashBtmSprite.dimensions;
        spriteDimensions.y = Width;
        SlashBtmSprite.dimensions = spriteDimensions;
        spriteDimensions = SlashTopSprite.dimensions;
        spriteDimensions.y = Width;
        SlashTopSprite.dimensions = spriteDimensions;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    public override void OnObjPoolRecycle()
    {
        _intersectedColliders.Clear();

        base.OnObjPoolRecycle();
    }

    void OnTriggerEnter(Collider other)
    {
        _intersectedColliders.Add(other);
    }

    IEnumerator ActivateCoroutine()
    {
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SlashGO, 0.2f, 0f, 1f);

        var pos = SlashGO.transform.localPosition;
        // The slash starts at HalfLength - 115 (235 by default) and moves to -HalfLength while its
        // x scale grows to HalfLength / 57.5, about 6.09 for 350.
        pos.x = HalfLength - 115f;
        pos.y = 0;
        SlashGO.transform.localPosition = pos;
        SlashGO.SetActive(true);

        Go.to(SlashGO.transform, 0.2f, new TweenConfig()
                .localPosition(new Vector3(-HalfLength, 0, pos.z), false)
                .scale(new Vector3(HalfLength / 57.5f, 1f, 1f), false)
                .setEaseType(EaseType.QuadIn));


        float t = 0;
        while (t < 0.2f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        for (int i = 0; i < _intersectedColliders.Count; i++)
        {
            // Destroyed colliders compare equal to null in Unity, so such entries are skipped.
            if (_intersectedColliders[i] == null)
                continue;

            var unit = CoreGameManager.Instance.GetColliderEntityUnit(_intersectedColliders[i]);

            if (unit == null)
                continue;

            if (unit.TeamIndex == _originator.TeamIndex)
            {
                if (ActivateOthersFS)
                {
                    var playerUnit = unit as WanJiaQiu;
                    if (playerUnit != null)
                        playerUnit.ActivateFriendSkill(_originator);
                }
            }
            else
            {
                // do damage
                Vector2 boundsPos = unit.transform.position;
                DamageObject dmgObj = _originator.CreateDamageObj(unit, boundsPos, PercentOfUnitAtk, DamageType.FS);

                if (BeforeFSDamageTarget != null)
                    BeforeFSDamageTarget(this, dmgObj, true);

                _originator.DealDamageToTargetInDmgObj(dmgObj);

                if (AfterFSDamageTarget != null)
                    AfterFSDamageTarget(this, dmgObj, true);

                CreateHitEffect(dmgObj);
            }
        }

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SlashGO, 0.3f, 1f, 0f, null, 0.4f, true, EaseType.QuadOut);


        t = 0;
        while (t < 0.7f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        ObjectPoolManager.RecycleToPool(gameObject);

        _intersectedColliders.Clear();
    }
}
