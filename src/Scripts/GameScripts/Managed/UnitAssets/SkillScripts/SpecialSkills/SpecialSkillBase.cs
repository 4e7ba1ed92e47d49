public abstract class SpecialSkillBase : ActivatedSkillBase
{
  [BitMask(typeof (SSSkillType))]
  public SSSkillType SkillTypes;
  public UnitEntitySSAuraAnimationEffect AuraEffectPrefab;
  public int Cooldown = 1;
  protected bool _isActive;
  protected UnitEntitySSAuraAnimationEffect _auraEffect;

  public override bool IsActive
  {
    get
    {
      return this._isActive;
    }
  }

  public void ActivateAura()
  {
    if ((UnityEngine.Object) this.AuraEffectPrefab == (UnityEngine.Object) null)
      return;
    UnityEngine.GameObject go = ObjectPoolManager.InstantiateGO(this.AuraEffectPrefab.gameObject);
    this._auraEffect = go.GetComponent<UnitEntitySSAuraAnimationEffect>();
    this._auraEffect.CasterUnit = this._unitEntity;
    this._auraEffect.Activate();
  }

  public override void Activate()
  {
    if (this._isActive)
      return;
    this._isActive = true;
  }

  public virtual void Deactivate()
  {
    this._isActive = false;
    if ((UnityEngine.Object) this._auraEffect != (UnityEngine.Object) null)
    {
      this._auraEffect.Deactivate();
      this._auraEffect = (UnitEntitySSAuraAnimationEffect) null;
    }
    if (CoreGameManager.Setup.GameMode != GameModeEnum.Coop && CoreGameManager.Setup.GameMode != GameModeEnum.Duel)
      return;
    SolvaraMonoSingleton<CoreGameManager>.Instance.ResetCoOpTimers();
  }
}
