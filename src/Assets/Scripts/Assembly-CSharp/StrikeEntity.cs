/*
 * Plays a strike animation and applies a damage object that the caller has already built. Init
 * stores both, tints the sprite and queues ActivateCoroutine. That coroutine stretches StrikeGO
 * from x = -225 to four times its width over 0.25 s. At 0.2 s it shows the hit effect and deals
 * the damage, and about 0.7 s later it recycles the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class StrikeEntity : SolvaraMonoBehaviour
{
    public tk2dSlicedSprite StrikeBtmSprite;
    public GameObject StrikeGO;

    protected UnitEntity _originator;
    protected DamageObject _dmgObj;

    void OnEnable()
    {
        // Reset on each enable so a pooled instance starts hidden and unscaled after the last
        // tween.
        StrikeGO.SetActive(false);
        StrikeGO.transform.localScale = Vector3.one;
    }

    public void Init(UnitEntity originator, DamageObject dmgObj)
    {
        _originator = originator;
        _dmgObj = dmgObj;
        StrikeBtmSprite.color = UIToastController.Instance.GetElementColor(originator.AssignedUnitData.Elem);

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    IEnumerator ActivateCoroutine()
    {
        StrikeGO.transform.localPosition = new Vector3(-225f, 0f, 0f);
        StrikeGO.SetActive(true);

        Go.to(StrikeGO.transform, 0.25f, new TweenConfig().scale(new Vector3(4f, 1f, 1f)));

        float t = 0;
        while (t < 0.2f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        // The hit effect is created before the damage is dealt.
        UIToastController.Instance.CreateHitEffect(_dmgObj, 125f);
        _originator.DealDamageToTargetInDmgObj(_dmgObj);

        t = 0;
        while (t <= 0.7f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
