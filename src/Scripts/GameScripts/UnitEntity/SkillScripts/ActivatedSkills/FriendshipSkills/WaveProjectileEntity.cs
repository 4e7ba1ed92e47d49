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
    if (this.WaveHitsUnit != null)
      this.WaveHitsUnit(null);
    if (this.BeforeFSDamageTarget != null)
      this.BeforeFSDamageTarget(this, (DamageObject) null, true);
    if (this.AfterFSDamageTarget == null)
      return;
    this.AfterFSDamageTarget(this, (DamageObject) null, true);
  }

  public virtual void Init(UnitEntity originator, float radius, float fadeOutTime, bool castOnAllies = false, Color? waveColor = null, float percentOfAtk = 0.0f, bool invisible = false)
  {
    this._originator = originator;
    this._radius = radius;
    this._fadeOutTime = fadeOutTime;
    this._castOnAllies = castOnAllies;
    this._percentOfUnitAtk = percentOfAtk;
    if (waveColor.HasValue)
    {
      Color color = waveColor.Value;
      color.a = invisible ? 0.0f : 1f;
      this.WaveSprite.color = color;
      if ((UnityEngine.Object) this.ParticleSys != (UnityEngine.Object) null)
        this.ParticleSys.startColor = waveColor.Value;
    }
    else
    {
      Color elementColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(this._originator.AssignedUnitData.Elem);
      elementColor.a = invisible ? 0.0f : 1f;
      this.WaveSprite.color = elementColor;
      if ((UnityEngine.Object) this.ParticleSys != (UnityEngine.Object) null)
        this.ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(this._originator.AssignedUnitData.Elem);
    }
    this.WaveSprite.transform.localScale = Vector3.zero;
    SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(this.EmitWaveCoroutine());
  }

  private IEnumerator EmitWaveCoroutine()
  {
    WaveProjectileEntity waveProjectileEntity = this;
    Go.to(waveProjectileEntity.WaveSprite.transform, waveProjectileEntity._fadeOutTime, new TweenConfig().scale(new Vector3(waveProjectileEntity._radius, waveProjectileEntity._radius, waveProjectileEntity._radius)).setEaseType(EaseType.QuadOut));
    SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(waveProjectileEntity.WaveSprite.gameObject, waveProjectileEntity._fadeOutTime, waveProjectileEntity.WaveSprite.color.a, 0.0f);
    if ((UnityEngine.Object) waveProjectileEntity.ParticleSys != (UnityEngine.Object) null)
      waveProjectileEntity.ParticleSys.Play();
    float t = 0.0f;
    while ((double) t <= (double) waveProjectileEntity._fadeOutTime + 0.10000000149011612)
    {
      yield return (object) null;
      t += Time.fixedDeltaTime;
    }
    ObjectPoolManager.RecycleToPool(waveProjectileEntity.gameObject);
  }

  private void OnTriggerEnter(Collider other)
  {
    UnitEntity colliderEntityUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);
    if (this._castOnAllies)
    {
      if ((UnityEngine.Object) colliderEntityUnit == (UnityEngine.Object) null || colliderEntityUnit.TeamIndex != this._originator.TeamIndex || this.WaveHitsUnit == null)
        return;
      this.WaveHitsUnit(colliderEntityUnit);
    }
    else
    {
      if ((UnityEngine.Object) colliderEntityUnit == (UnityEngine.Object) null || colliderEntityUnit.TeamIndex == this._originator.TeamIndex)
        return;
      if ((double) this._percentOfUnitAtk > 0.0)
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(this.DamageCoroutine(colliderEntityUnit));
      else if (this.WaveHitsUnit == null)
        return;
      else
        this.WaveHitsUnit(colliderEntityUnit);
    }
  }

  private IEnumerator DamageCoroutine(UnitEntity unit)
  {
    WaveProjectileEntity waveProjectileEntity = this;
    int i = 0;
    while (i < waveProjectileEntity.NumOfHits)
    {
      DamageObject dmgObj = waveProjectileEntity._originator.CreateDamageObj(unit, (Vector2) unit.transform.position, waveProjectileEntity._percentOfUnitAtk, DamageType.FS);
      if (waveProjectileEntity.BeforeFSDamageTarget != null)
        waveProjectileEntity.BeforeFSDamageTarget((FriendshipSkillEntity) waveProjectileEntity, dmgObj, false);
      waveProjectileEntity._originator.DealDamageToTargetInDmgObj(dmgObj);
      if (waveProjectileEntity.AfterFSDamageTarget != null)
        waveProjectileEntity.AfterFSDamageTarget((FriendshipSkillEntity) waveProjectileEntity, dmgObj, false);
      waveProjectileEntity.CreateHitEffect(dmgObj);
      float t = 0.0f;
      while ((double) t <= (double) waveProjectileEntity.DelayBetwHits)
      {
        yield return (object) null;
        t += Time.fixedDeltaTime;
      }
      ++i;
    }
  }
}
