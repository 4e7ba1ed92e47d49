/*
 * Plays a melee strike visual and applies a damage object that was built elsewhere. Init tints the
 * strike sprites with the originator's element colour and queues a coroutine on the shared
 * fixed-update controller. The coroutine reads TweenAmount when it starts, tweens the strike
 * sideways while fading it in, and applies the damage partway through. It then fades the strike
 * out over 0.35 seconds and returns the object to the pool.
 */
using UnityEngine;
using System.Collections;

[SelectionBase]
public class JabEntity : FriendshipSkillEntity
{
    public tk2dSprite[] StrikeBtmSprite;
    public GameObject StrikeGO;
    [System.NonSerialized]
    public float TweenAmount;
    protected DamageObject _dmgObj;
    
    /// <summary>
    /// Slide speed in units per second. A TweenAmount of 225 gives a 0.5 s slide and a 0.05 s
    /// fade-in, with damage landing after 0.45 s.
    /// </summary>
    private static readonly float _tweenSpd = 450f;

    /// <summary>
    /// Resets the strike to hidden and unscaled whenever a pooled instance is re-enabled, before
    /// Init runs again.
    /// </summary>
    private void OnEnable()
    {
        StrikeGO.SetActive( false );
        StrikeGO.transform.localScale = Vector3.one;
    }
    
	public void Init(UnitEntity originator, DamageObject dmgObj )
    {
        _originator = originator;
        _dmgObj = dmgObj;
        
        for ( int i = 0; i < StrikeBtmSprite.Length; ++i )
            StrikeBtmSprite[i].color = UIToastController.Instance.GetElementColor( originator.AssignedUnitData.Elem );
        
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator( ActivateCoroutine() );
    }

    private IEnumerator ActivateCoroutine()
    {
        StrikeGO.transform.localPosition = new Vector3(TweenAmount, 0f, StrikeGO.transform.localPosition.z);

        StrikeGO.SetActive(true);

        Go.to(StrikeGO.transform, TweenAmount / _tweenSpd,
            new TweenConfig().localPosition(new Vector3(-TweenAmount, 0f, 0f), true).setEaseType(EaseType.QuadOut));

        SolvaraGoKit.TweenTk2dInstancesAlphaRecursively(
            StrikeGO, TweenAmount / _tweenSpd * 0.1f, 0f, 1f );

        float t = 0f;
        // The wait advances by fixed steps, because the enumerator runs on the fixed-update
        // controller.
        while (t < TweenAmount / _tweenSpd * 0.9f )
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        // With no damage object, the strike only animates and recycles.
        if (_dmgObj != null)
        {
            UIToastController.Instance.CreateHitEffect(_dmgObj, 50f);
            _originator.DealDamageToTargetInDmgObj(_dmgObj);
        }

        SolvaraGoKit.TweenTk2dInstancesAlphaRecursively(StrikeGO, 0.35f, 0f);

        t = 0f;
        while (t <= 0.35f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        
        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
