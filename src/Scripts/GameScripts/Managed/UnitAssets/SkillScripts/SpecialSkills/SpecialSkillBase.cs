/// <summary>
/// Special-skill base that tracks an active flag. Activate sets the flag only once, and Deactivate
/// clears it, stops and forgets any aura effect, and resets the co-op timers in Coop or Duel mode.
/// ActivateAura takes an aura from the object pool, binds it to the unit stored by Init and starts
/// it, so Init must run first. Without a prefab, ActivateAura does nothing.
/// </summary>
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
      return _isActive;
    }
  }

  public void ActivateAura()
  {
    if (AuraEffectPrefab == null)
      return;
    UnityEngine.GameObject go = ObjectPoolManager.InstantiateGO(AuraEffectPrefab.gameObject);
    _auraEffect = go.GetComponent<UnitEntitySSAuraAnimationEffect>();
    _auraEffect.CasterUnit = _unitEntity;
    _auraEffect.Activate();
  }

  public override void Activate()
  {
    if (_isActive)
      return;
    _isActive = true;
  }

  public virtual void Deactivate()
  {
    _isActive = false;
    if (_auraEffect != null)
    {
      _auraEffect.Deactivate();
      _auraEffect = null;
    }
    if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
      SolvaraMonoSingleton<CoreGameManager>.Instance.ResetCoOpTimers();
  }
}
