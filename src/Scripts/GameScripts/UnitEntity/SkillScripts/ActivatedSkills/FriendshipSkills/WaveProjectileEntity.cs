/*
 * Pooled wave that grows from zero scale to the given radius while fading out, then recycles
 * itself. Init must run after the object is taken from the pool: it stores the caster, radius,
 * timing and target mode, colours the sprite, and queues the growth coroutine. Units entering the
 * trigger are filtered by team. Enemies take repeated damage when a percent of attack is set;
 * otherwise the WaveHitsUnit callback receives them. On disable, each subscribed callback is
 * invoked once with a null unit.
 */
using System;
using System.Collections;
using UnityEngine;

public class WaveProjectileEntity : FriendshipSkillEntity
{
  public tk2dSprite WaveSprite;

  private float _radius;

  private bool _castOnAllies;

  private float _fadeOutTime;

  private float _percentOfUnitAtk;

  [NonSerialized]
  public int NumOfHits = 1;

  [NonSerialized]
  public float DelayBetwHits = 0.05f;

  public Action<UnitEntity> WaveHitsUnit;

  private void OnDisable()
  {
    if (WaveHitsUnit != null)
      WaveHitsUnit(null);
    // Here the damage callbacks get true with no damage object, while the per-hit calls in
    // DamageCoroutine pass false.
    if (BeforeFSDamageTarget != null)
      BeforeFSDamageTarget(this, null, true);
    if (AfterFSDamageTarget == null)
      return;
    AfterFSDamageTarget(this, null, true);
  }

  public virtual void Init(UnitEntity originator, float radius, float fadeOutTime, bool castOnAllies = false, Color? waveColor = null, float percentOfAtk = 0f, bool invisible = false)
  {
    _originator = originator;
    _radius = radius;
    _fadeOutTime = fadeOutTime;
    _castOnAllies = castOnAllies;
    _percentOfUnitAtk = percentOfAtk;
    if (waveColor.HasValue)
    {
      Color color = waveColor.Value;
      // The invisible flag keeps the hue but sets alpha to 0. The particles always get the colour
      // without that alpha change.
      color.a = invisible ? 0f : 1f;
      WaveSprite.color = color;
      if (ParticleSys != null)
        ParticleSys.startColor = waveColor.Value;
    }
    else
    {
      Color elementColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
      elementColor.a = invisible ? 0f : 1f;
      WaveSprite.color = elementColor;
      if (ParticleSys != null)
        ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
    }
    WaveSprite.transform.localScale = Vector3.zero;
    SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(EmitWaveCoroutine());
  }

  private IEnumerator EmitWaveCoroutine()
  {
    Go.to(WaveSprite.transform, _fadeOutTime, new TweenConfig().scale(new Vector3(_radius, _radius, _radius)).setEaseType(EaseType.QuadOut));
    SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(WaveSprite.gameObject, _fadeOutTime, WaveSprite.color.a, 0f);
    if (ParticleSys != null)
      ParticleSys.Play();
    float t = 0f;
    // Waits fadeOut + 0.1 s of fixed steps before recycling. Example: with fadeOut 0.5 and a 0.02
    // s step, the loop ends after about 31 steps.
    while (t <= _fadeOutTime + 0.1f)
    {
      yield return null;
      t += Time.fixedDeltaTime;
    }
    ObjectPoolManager.RecycleToPool(gameObject);
  }

  private void OnTriggerEnter(Collider other)
  {
    UnitEntity colliderEntityUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);
    if (_castOnAllies)
    {
      if (colliderEntityUnit == null || colliderEntityUnit.TeamIndex != _originator.TeamIndex || WaveHitsUnit == null)
        return;
      WaveHitsUnit(colliderEntityUnit);
    }
    else
    {
      if (colliderEntityUnit == null || colliderEntityUnit.TeamIndex == _originator.TeamIndex)
        return;
      // In enemy mode a positive percent starts a separate damage coroutine for each entering unit
      // and skips the callback. Otherwise the callback handles the hit, if one is set.
      if (_percentOfUnitAtk > 0f)
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(DamageCoroutine(colliderEntityUnit));
      else if (WaveHitsUnit == null)
        return;
      else
        WaveHitsUnit(colliderEntityUnit);
    }
  }

  /// <summary>
  /// Deals NumOfHits hits. Each one builds an FS damage object from the percent of the caster's
  /// attack, wraps it in the before and after callbacks, then waits DelayBetwHits, including after
  /// the last hit. Example: a 0.05 s delay with a 0.02 s step waits 3 steps.
  /// </summary>
  private IEnumerator DamageCoroutine(UnitEntity unit)
  {
    int i = 0;
    while (i < NumOfHits)
    {
      DamageObject dmgObj = _originator.CreateDamageObj(unit, unit.transform.position, _percentOfUnitAtk, DamageType.FS);
      if (BeforeFSDamageTarget != null)
        BeforeFSDamageTarget(this, dmgObj, false);
      _originator.DealDamageToTargetInDmgObj(dmgObj);
      if (AfterFSDamageTarget != null)
        AfterFSDamageTarget(this, dmgObj, false);
      CreateHitEffect(dmgObj);
      float t = 0f;
      while (t <= DelayBetwHits)
      {
        yield return null;
        t += Time.fixedDeltaTime;
      }
      ++i;
    }
  }
}
