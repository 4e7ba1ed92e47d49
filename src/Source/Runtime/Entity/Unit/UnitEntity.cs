/*
 * Abstract base for battle units that turns level-scaled unit data and the StatusController's
 * bonuses into live stats, and runs the damage and healing pipelines through many before/after
 * event hooks. An attacker builds a DamageObject with CreateDamageObj (element, strike or
 * friendship-skill and general multipliers), then DealDamageToTargetInDmgObj may roll a critical
 * and hands it to the target's TakeDamage, which applies reductions and immunity before changing
 * CurHp. Init must run first: it creates the StatusController and the seeded random that the stat
 * getters, damage code and coroutines read. Two coroutines started in Init bob the sprite and
 * rotate a short status label above the unit, and press-and-hold on the unit opens its description
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Unity's SelectionBase makes a click on any child sprite in the Scene view select this root
/// object.
/// </summary>
[SelectionBase]
public abstract class UnitEntity : GameEntity {
  [SerializeField] protected MovementController _mvtControl;
  [SerializeField] protected SpriteRenderer _sprite;
  [SerializeField] protected SpriteRenderer _shadow;
  [SerializeField] protected Transform _spriteParentTransform;
  [SerializeField] protected Transform _floatSpriteTransform;
  [SerializeField] protected GameObject _statusDisplayRootNode;
  [SerializeField] protected TextMeshPro _statusDisplayTextMesh;
  [SerializeField] protected tk2dSprite _statusDisplayArrow;
  [SerializeField] protected PooledAnimationEffect _animateIntoPlayParticlePrefab;
  [SerializeField] protected PooledAnimationEffect _animateDeathParticlePrefab;
  /// <summary>
  /// Pooled prefab spawned once per coin piece by DropCurrencyCoroutine.
  /// </summary>
  [SerializeField] private CurrencyDropEffect _currencyDropEffectPrefab;

  #region Skill

  /// <summary>
  /// Created in Init; stat getters, TakeDamage, RecoverHealth and the status coroutine all
  /// dereference it, so they fail if used before Init.
  /// </summary>
  protected StatusController _statusController;

  #endregion

  #region Events

  /// <summary>
  /// At the start of a turn, after status durations are updated
  /// </summary>
  public Action AfterUpdateNewTurn;

  /// <summary>
  /// <para>When turn ends</para>
  /// <para>Params = (UnitEntity curUnit)</para>
  /// </summary>
  public Action<UnitEntity> AfterTurnEnds;

  /// <summary>
  /// Params = (DamageObject)
  /// </summary>
  public Action<DamageObject> BeforeTakingDamage;

  /// <summary>
  /// Params = (DamageObject)
  /// </summary>
  public Action<DamageObject> AfterTakingDamage;

  /// <summary>
  /// Params = (DamageObject)
  /// </summary>
  public Action<DamageObject> BeforeDamageTarget;

  /// <summary>
  /// Params = (DamageObject)
  /// </summary>
  public Action<DamageObject> AfterDamageTarget;

  /// <summary>
  /// <para>Peforms action BEFORE HP recovery</para>
  /// <para>Params = (SkillBase,int)</para>
  /// </summary>
  public Action<SkillBase, int> BeforeRecoverHp;

  /// <summary>
  /// <para>Peforms action AFTER HP recovery</para>
  /// <para>Params = (SkillBase,int)</para>
  /// </summary>
  public Action<SkillBase, int> AfterRecoverHp;

  /// <summary>
  /// Params = ()
  /// </summary>
  public Action OnCriticalStrike;

  #region Physic event

  public Action<Collider> AfterTriggerEnter;

  /// <summary>
  /// Params = (FriendshipSkillBase skill, UnitEntity target)
  /// </summary>
  public Action<FriendshipSkillBase, UnitEntity> BeforeFSActivate;

  /// <summary>
  /// Params = (UnitEntity source)
  /// </summary>
  public Action<UnitEntity> AfterFSActivate;

  /// <summary>
  /// Params = (SpecialSkillBase source)
  /// </summary>
  public Action<SpecialSkillBase> AfterSSActivate;

  /// <summary>
  /// <para>Params = (UnitEntity collidedEnemy , Vector2 collisionPt)</para>
  /// </summary>
  public Action<UnitEntity, Vector2> CollidedWithEnemyUnit;

  /// <summary>
  /// <para>Params = (UnitEntity unit , Vector2 collisionPt)</para>
  /// </summary>
  public Action<UnitEntity, Vector2> CollidedWithUserUnit;

  public Action<Vector2> CollidedWithWall;


  /// <summary>
  /// Params = (float moveSpeed)
  /// </summary>
  public Action<float> OnUnitAttackMove;

  public Action<DamageObject> BeforeStrikeHit;

  public Action<DamageObject> AfterStrikeHit;

  #endregion

  /// <summary>
  /// When this unit dies
  /// </summary>
  public Action<UnitEntity> OnDeath;

  /// <summary>
  /// After death and unit is removed from game
  /// </summary>
  public Action<UnitEntity> OnRemoveFromGame;

  /// <summary>
  /// Params = (DepositEntity deposit)
  /// </summary>
  public Action<DepositEntity> BeforeActivateDeposit;

  #endregion


  #region Set in Init

  protected int _teamIdx;
  protected int _unitIdx;
  protected UnitData _unitData;
  /// <summary>
  /// Converts implicitly to and from int: Init assigns an int and Level returns it directly.
  /// </summary>
  protected SecuredInt _unitLvl;

  #endregion

  /// <summary>
  /// The current hit shake; TakeDamage completes a running one before starting another so shakes
  /// never overlap.
  /// </summary>
  protected AbstractTween _hitTween;

  /// <summary>
  /// Seeded in Init from UnitIdx and the match seed, and used only for critical rolls, so the same
  /// seed and index give the same sequence of crits.
  /// </summary>
  private UnityRandom _random;

  /// <summary>
  /// FloatSpriteAnimationCoroutine sets this true when it starts, overriding any earlier
  /// EnableFloatAnimation value.
  /// </summary>
  protected bool _tweenfloatSpriteAnimation;

  /// <summary>
  /// TakeDamage and RecoverHealth add and subtract through this without clamping, so any bounds are
  /// up to the subclass.
  /// </summary>
  public abstract int CurHp { get; set; }

  /// <summary>
  /// While false, CycleStatusDisplayCoroutine hides the status label and waits.
  /// </summary>
  protected bool _displayStatuses = true;

  public StatusController StatusControl { get { return _statusController; } }

  public MovementController MovementControl { get { return _mvtControl; } }

  public TextMeshPro StatusDisplayTextMesh { get { return _statusDisplayTextMesh; } }

  public tk2dSprite StatusDisplayArrow { get { return _statusDisplayArrow; } }

  public GameObject StatusDisplayRootNode { get { return _statusDisplayRootNode; } }

  public Transform SpriteParentTransform { get { return _spriteParentTransform; } }

  public Transform ShadowTransform { get { return _shadow.transform; } }

  public SpriteRenderer Sprite { get { return _sprite; } }

  public SpriteRenderer Shadow { get { return _shadow; } }

  public virtual Collider ColliderCast { get { return null; } }

  public virtual int UnitIdx { get { return _unitIdx; } }

  public int TeamIndex { get { return _teamIdx; } }

  public int Level { get { return _unitLvl; } }

  /// <summary>
  /// Level-scaled attack with no status effects; e.g. AtkBase 100, AtkGain 2.5, level 5 gives 100 +
  /// floor(10) = 110.
  /// </summary>
  public virtual int UGongJi { get { return _unitData.AtkBase + Mathf.FloorToInt(_unitData.AtkGain * (_unitLvl - 1)); } }

  public virtual int TotGongJi {
    get {
      int retVal = 0;
      int lvlBasedAtk = _unitData.AtkBase + Mathf.FloorToInt(_unitData.AtkGain * (_unitLvl - 1));
      retVal += lvlBasedAtk;
      retVal += StatusControl.Parameters.AtkBonus;
      // The multiplier scales the flat bonus too: 110 + AtkBonus 20 = 130, AtkMult 1.5 adds
      // round(65), giving 195, and the result is clamped at 0.
      retVal += Mathf.RoundToInt(retVal * (StatusControl.Parameters.AtkMult - 1));
      return Mathf.Max(retVal, 0);
    }
  }

  public virtual int UMing { get { return _unitData.HPBase + Mathf.FloorToInt(_unitData.HPGain * (_unitLvl - 1)); } }

  /// <summary>
  /// Same formula as TotGongJi, using the HP base, gain, bonus and multiplier.
  /// </summary>
  public virtual int TotMing {
    get {
      int retVal = 0;
      int lvlBasedHp = _unitData.HPBase + Mathf.FloorToInt(_unitData.HPGain * (_unitLvl - 1));
      retVal += lvlBasedHp;
      retVal += StatusControl.Parameters.HpBonus;
      retVal += Mathf.RoundToInt(retVal * (StatusControl.Parameters.HpMult - 1));
      return Mathf.Max(retVal, 0);
    }
  }

  public virtual int UHuiFu { get { return _unitData.RecBase + Mathf.FloorToInt(_unitData.RecGain * (_unitLvl - 1)); } }

  /// <summary>
  /// Unlike attack and HP, the sum is multiplied directly and then rounded: base 50 + bonus 5 = 55,
  /// RecMult 1.2 gives 66, clamped at 0.
  /// </summary>
  public virtual int TotHuiFu { get { return Mathf.Max(Mathf.RoundToInt((_unitData.RecBase + Mathf.FloorToInt(_unitData.RecGain * (_unitLvl - 1)) + StatusControl.Parameters.RecBonus) * StatusControl.Parameters.RecMult), 0); } }

  public virtual int USuDu { get { return _unitData.SpdBase + Mathf.FloorToInt(_unitData.SpdGain * (_unitLvl - 1)); } }

  /// <summary>
  /// Same formula as TotHuiFu, using the speed base, gain, bonus and multiplier.
  /// </summary>
  public virtual int TotSuDu { get { return Mathf.Max(Mathf.RoundToInt((_unitData.SpdBase + Mathf.FloorToInt(_unitData.SpdGain * (_unitLvl - 1)) + StatusControl.Parameters.SpdBonus) * StatusControl.Parameters.SpdMult), 0); } }

  public UnitData AssignedUnitData { get { return _unitData; } }

  public virtual float Radius { get { return _unitData.Radius; } }

  /// <summary>
  /// The base class reuses Radius as half height.
  /// </summary>
  public virtual float HalfHeight { get { return _unitData.Radius; } }

  /// <summary>
  /// Returns true only for these pairs: Fire is weak to Water, Water to Nature, Nature to Fire, and
  /// Light and Dark to each other; any other combination, e.g. Fire attacked by Fire, returns
  /// false.
  /// </summary>
  public bool IsWeakToElement(ElementEnum elem) {
    switch (AssignedUnitData.Elem) {
      case ElementEnum.Dark:
        switch (elem) {
          case ElementEnum.Light:
            return true;
        }
        break;
      case ElementEnum.Fire:
        switch (elem) {
          case ElementEnum.Water:
            return true;
        }
        break;
      case ElementEnum.Nature:
        switch (elem) {
          case ElementEnum.Fire:
            return true;
        }
        break;
      case ElementEnum.Light:
        switch (elem) {
          case ElementEnum.Dark:
            return true;
        }
        break;
      case ElementEnum.Water:
        switch (elem) {
          case ElementEnum.Nature:
            return true;
        }
        break;
    }
    return false;
  }

  public virtual bool IsActive { get { return false; } }

  /// <summary>
  /// Automatically bounces/(sway in place)
  /// </summary>
  public bool EnableFloatAnimation { set { _tweenfloatSpriteAnimation = value; } }

  /// <summary>
  /// Each call starts both coroutines again and adds the input handlers again.
  /// </summary>
  public void Init(int teamIdx, int unitIdx, UnitData unitData, int unitLvl) {
    _teamIdx = teamIdx;
    _unitIdx = unitIdx;
    _unitData = unitData;
    _unitLvl = unitLvl;

    // Stays hidden until the status coroutine finds a status with a short form to show.
    _statusDisplayRootNode.SetActive(false);

    // Must come before the coroutines start, because CycleStatusDisplayCoroutine reads
    // StatusControl before its first yield.
    _statusController = new StatusController(this);
    StartCoroutine(FloatSpriteAnimationCoroutine());
    StartCoroutine(CycleStatusDisplayCoroutine());
    _uiItem.OnDown += HandleOnDown;
    _uiItem.OnDownAndHold += HandleOnDownAndHold;

    _random = new UnityRandom(UnitIdx + CoreGameManager.Setup.RandomSeed);
  }

  /// <summary>
  /// Infinity means no hold is active: elapsed time is then negative infinity, so the hold
  /// threshold can never be passed.
  /// </summary>
  private float _startOfHoldTime = float.PositiveInfinity;

  private void HandleOnDown() {
    _startOfHoldTime = Time.realtimeSinceStartup;
    SolvaraMonoSingleton<UIInfoHintTextController>.Instance.ShowHintText();
  }

  /// <summary>
  /// Called on each hold update; RevealPercent is elapsed time over PressAndHoldDuration, e.g. a
  /// hold half as long as the duration gives 0.5.
  /// </summary>
  private void HandleOnDownAndHold() {
    SolvaraMonoSingleton<UIInfoHintTextController>.Instance.RevealPercent = (Time.realtimeSinceStartup - _startOfHoldTime) / GameGlobals.PressAndHoldDuration;
    if (tk2dUIManager.Instance.HitUIItem != _uiItem) {
      // Pointer left this unit, so the hold is reset and needs a new press before it can trigger.
      _startOfHoldTime = float.PositiveInfinity;
    } else if (Time.realtimeSinceStartup - _startOfHoldTime > GameGlobals.PressAndHoldDuration) {
      // Cancels the drag so the long press does not also start a drag, then sets the panel's mode
      // and target before AnimateIn shows it.
      SolvaraMonoSingleton<CoreGameInputController>.Instance.CancelDrag();
      SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = null;
      SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowCoreGameUnit;
      SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UnitEntityToShow = this;
      SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
      _startOfHoldTime = float.PositiveInfinity;
      SolvaraMonoSingleton<UIInfoHintTextController>.Instance.HideHintText();
    }
  }

  /// <summary>
  /// mult01 is not clamped here and affectMoveTime is ignored in the base class.
  /// </summary>
  public virtual void SetVelocityMultBasedOnCur(float mult01, bool affectMoveTime = false) {
    _mvtControl.velocity *= mult01;
  }

  public virtual void UpdateStartTurn() {
    // Durations are updated before the event so AfterUpdateNewTurn handlers see this turn's
    // statuses.
    StatusControl.UpdateDurationsAtStartTurn();

    if (AfterUpdateNewTurn != null) {
      AfterUpdateNewTurn();
    }
  }

  public virtual void UpdateEndTurn() {
    StatusControl.UpdateDurationsAtEndTurn();

    if (AfterTurnEnds != null) {
      AfterTurnEnds(this);
    }
  }

  public virtual void TakeDamage(DamageObject damage) {
    if (BeforeTakingDamage != null) {
      BeforeTakingDamage(damage);
    }

    // dmg reduction
    damage.AdditionalDmg -= Mathf.FloorToInt((damage.OriginalDmg + damage.AdditionalDmg) * StatusControl.Parameters.DmgReductionMult);
    // Flat reduction follows the percentage cut: original 100 plus 20 extra with DmgReductionMult
    // 0.25 loses floor(30), then DmgReduction 15 leaves a total of 75.
    damage.AdditionalDmg -= StatusControl.Parameters.DmgReduction;

    // Any immunity stack zeroes the hit; otherwise the extra part is lowered only as far as needed
    // to keep the total at or above 0.
    if (StatusControl.Parameters.DmgImmuneStack <= 0) {
      // Prevent negative damage
      if (damage.OriginalDmg + damage.AdditionalDmg < 0) {
        damage.AdditionalDmg = -damage.OriginalDmg;
      }
    } else {
      damage.OriginalDmg = 0;
      damage.AdditionalDmg = 0;
    }

    // A unit already at 0 HP takes no damage and shows no toast, but AfterTakingDamage still
    // fires.
    if (CurHp > 0) {
      CurHp -= (damage.OriginalDmg + damage.AdditionalDmg);
      if (damage.OriginalDmg + damage.AdditionalDmg > 0) {
        SolvaraMonoSingleton<UIToastController>.Instance.CreateDamageToast(damage);
      }
      // The shake plays only if the unit survives the hit.
      if (CurHp > 0) {
        if (_hitTween != null && _hitTween.state != TweenState.Complete) {
          _hitTween.complete();
        }
        _hitTween = Go.to(_spriteParentTransform.transform, .3f, new TweenConfig().shake(new Vector3(25, 25, 0), ShakeType.Position));
      }
    }

    if (AfterTakingDamage != null) {
      AfterTakingDamage(damage);
    }
  }

  public virtual void RecoverHealth(UnitEntity originator, SkillBase skill, int healAmt) {
    if (BeforeRecoverHp != null) {
      BeforeRecoverHp(skill, healAmt);
    }

    // Healing is blocked if the healer or this unit has Fester, or if this unit is a Machine and
    // the skill is not RepairSS or MachinePS; BeforeRecoverHp has already seen the requested
    // amount.
    if (originator.StatusControl.Parameters.FesterStack > 0
      || StatusControl.Parameters.FesterStack > 0
      || (StatusControl.Parameters.Machine
      && !(skill is RepairSS)
      && !(skill is MachinePS))
    ) {
      healAmt = 0;
    }

    // Only a negative amount returns early; a blocked heal of 0 still shows a toast and fires
    // AfterRecoverHp.
    if (healAmt < 0) {
      return;
    }

    // Not capped at TotMing here.
    CurHp += healAmt;

    SolvaraMonoSingleton<UIToastController>.Instance.CreateHealTextToast(transform.position, healAmt, TeamIndex);

    if (AfterRecoverHp != null) {
      AfterRecoverHp(skill, healAmt);
    }
  }

  public virtual DamageObject CreateDamageObj(UnitEntity target, Vector2 worldPos, float percentOfUnitAtk, DamageType damageType) {
    // Floors a fraction of total attack: 1.5 times 195 is 292.5, giving 292.
    int originalDmg = Mathf.FloorToInt(percentOfUnitAtk * TotGongJi);

    return CreateDamageObj(target, worldPos, originalDmg, damageType);
  }

  public virtual DamageObject CreateDamageObj(UnitEntity target, Vector2 worldPos, int damage, DamageType damageType) {
    DamageObject dmgObj = new DamageObject();

    dmgObj.WorldPos = worldPos;
    dmgObj.Originator = this;
    dmgObj.Target = target;
    dmgObj.DamageType = damageType;

    dmgObj.Element = _unitData.Elem;

    dmgObj.OriginalDmg = damage;
    // The element adjustment is computed by DamageObject from the attacker's and target's elements
    // and starts the extra damage.
    dmgObj.AdditionalDmg = DamageObject.CalculateAdditionalDamageFromElemToElem(damage, _unitData.Elem, target.AssignedUnitData.Elem);

    if (damageType == DamageType.Strike) {
      // Strike bonus: (original + StrikeDmgBonus) times (multiplier - 1), floored and never
      // negative; e.g. 100 with multiplier 1.2 adds 20.
      dmgObj.AdditionalDmg += Mathf.Max(Mathf.FloorToInt((dmgObj.OriginalDmg + StatusControl.Parameters.StrikeDmgBonus) * (StatusControl.Parameters.StrikeDmgMultiplier - 1)), 0);
    } else {
      // Other damage types sum the parts of FSDmgMultiplier and FSMultiplier above 1; this term is
      // not clamped, so a negative FSDmgBonus can lower it.
      dmgObj.AdditionalDmg += Mathf.FloorToInt((dmgObj.OriginalDmg + StatusControl.Parameters.FSDmgBonus) * (Mathf.Max(StatusControl.Parameters.FSDmgMultiplier - 1, 0) + Mathf.Max(StatusControl.Parameters.FSMultiplier - 1, 0)));
    }

    // General damage multiplier, applied to the original amount plus DmgBonus and never negative.
    dmgObj.AdditionalDmg += Mathf.Max(Mathf.FloorToInt((dmgObj.OriginalDmg + StatusControl.Parameters.DmgBonus) * (StatusControl.Parameters.DmgMultiplier - 1)), 0);

    // Prevent negative damage
    if (dmgObj.OriginalDmg + dmgObj.AdditionalDmg < 0) {
      // Keeps the total at 0 or more by lowering only the extra part.
      dmgObj.AdditionalDmg = -dmgObj.OriginalDmg;
    }

    return dmgObj;
  }

  public virtual void DealDamageToTargetInDmgObj(DamageObject damageObj) {
    // No target means no roll, no events and no damage.
    if (damageObj.Target == null) {
      return;
    }

    // The critical is rolled before BeforeDamageTarget, so handlers see the raised amount; e.g. a
    // total of 200 with CriticalDmgPct 0.5 adds 100.
    if (_random.Range(0f, 1f) < _statusController.Parameters.CriticalPctChance) {
      int curAmt = damageObj.OriginalDmg + damageObj.AdditionalDmg;
      damageObj.AdditionalDmg += Mathf.FloorToInt(_statusController.Parameters.CriticalDmgPct * curAmt);
      SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(damageObj.WorldPos, "CRITICAL", SolvaraColor.Critical1, SolvaraColor.Critical2, .8f);
      if (OnCriticalStrike != null) {
        OnCriticalStrike();
      }
    }

    if (BeforeDamageTarget != null) {
      BeforeDamageTarget(damageObj);
    }
    damageObj.Target.TakeDamage(damageObj);

    if (AfterDamageTarget != null) {
      AfterDamageTarget(damageObj);
    }
  }

  #region Animation

  public void AnimateShake() {
    // This shake is not stored in _hitTween, so TakeDamage does not complete it.
    Go.to(SpriteParentTransform, 0.25f, new TweenConfig().shake(new Vector3(30, 30, 0), ShakeType.Position));
  }

  /// <summary>
  /// Ends once the float transform is destroyed; the random offset keeps units out of phase, and y
  /// = 5 sin(offset + 3t) repeats about every 2.1 seconds.
  /// </summary>
  protected IEnumerator FloatSpriteAnimationCoroutine() {
    _tweenfloatSpriteAnimation = true;
    var timeOffset = UnityEngine.Random.Range(0f, 10f);
    var time = 0.0f;
    var buf = _floatSpriteTransform.localPosition;

    while (_floatSpriteTransform != null) {
      if (_tweenfloatSpriteAnimation) {
        // Time advances only while enabled, so a paused unit resumes from the same phase.
        time += Time.deltaTime;
        buf.y = Mathf.Sin(timeOffset + time * 3) * 5;
        _floatSpriteTransform.localPosition = buf;
      }
      yield return null;
    }
  }

  #endregion

  #region Status

  /// <summary>
  /// Shows one status every 0.7 seconds and stops once this component is destroyed.
  /// </summary>
  private IEnumerator CycleStatusDisplayCoroutine() {
    var t = 0.0f;
    int displayedIdx = 0;
    int iteration = 0;
    while (this) {
      if (StatusControl.Statuses.Count <= 0 || !_displayStatuses) {
        StatusDisplayRootNode.SetActive(false);
        while (StatusControl.Statuses.Count <= 0 || !_displayStatuses) {
          yield return null;
        }
        // Sets the timer to 0.7 so a status appears on the very next pass after waiting.
        t = .7f;
      }

      if (t >= .7f) {
        t = 0f;
        iteration = 0;
        // Steps forward at least once and wraps, stopping after Count steps; the index is advanced
        // before it is read, so with three statuses the first one shown is index 1.
        do {
          displayedIdx++;
          if (displayedIdx >= StatusControl.Statuses.Count) {
            displayedIdx = 0;
          }
          iteration++;
          if (iteration >= StatusControl.Statuses.Count) {
            break;
          }
        } while (StatusControl.Statuses[displayedIdx].ShortForm == null);

        if (StatusControl.Statuses[displayedIdx].ShortForm != null) {

          _statusDisplayRootNode.SetActive(true);
          StatusDisplayTextMesh.text = StatusControl.Statuses[displayedIdx].ShortForm;
          if (StatusControl.Statuses[displayedIdx].BuffType == StatusData.BuffTypeEnum.Positive) {
            _statusDisplayArrow.gameObject.SetActive(true);
            // Puts the arrow left of the centred text, half the text width plus 18 units from the
            // middle.
            _statusDisplayArrow.transform.localPosition = new Vector3(-Utility.CalculateTextWidth(_statusDisplayTextMesh, _statusDisplayTextMesh.text) / 2 - 18, 0, 0);
            _statusDisplayArrow.FlipY = false;
            _statusDisplayArrow.color = SolvaraColor.Green;
            _statusDisplayTextMesh.color = SolvaraColor.Green;
          } else if (StatusControl.Statuses[displayedIdx].BuffType == StatusData.BuffTypeEnum.Negative) {
            _statusDisplayArrow.gameObject.SetActive(true);
            _statusDisplayArrow.transform.localPosition = new Vector3(-Utility.CalculateTextWidth(_statusDisplayTextMesh, _statusDisplayTextMesh.text) / 2 - 18, 0, 0);
            _statusDisplayArrow.FlipY = true;
            _statusDisplayArrow.color = SolvaraColor.Red;
            _statusDisplayTextMesh.color = SolvaraColor.Red;
          } else {
            // Neither positive nor negative status: no arrow, yellow text.
            _statusDisplayArrow.gameObject.SetActive(false);
            _statusDisplayArrow.color = SolvaraColor.Yellow;
            _statusDisplayTextMesh.color = SolvaraColor.Yellow;
          }
        } else {
          // No status has a short form, so the label is hidden and the next frame tries again.
          t += .7f;
          _statusDisplayRootNode.SetActive(false);
        }
      }
      t += Time.deltaTime;
      yield return null;
    }
  }

  #endregion

  public void DropCurrencyEffect(int amt, CurrencyDropEffect.CurrencyType type = CurrencyDropEffect.CurrencyType.GreenCoin) {
    StartCoroutine(DropCurrencyCoroutine(amt, type));
  }

  protected IEnumerator DropCurrencyCoroutine(int amt, CurrencyDropEffect.CurrencyType type) {
    Vector3 pos = transform.position;
    pos.z -= 11;
    // The integer upper bound is exclusive: amt 2500 gives amt/1000 = 2, range 2 to 4, so 2 or 3
    // pieces; the count is then capped at amt.
    int count = UnityEngine.Random.Range(Mathf.Clamp(amt / 1000, 1, 3), Mathf.Clamp(amt / 1000, 4, 6));
    count = Mathf.Clamp(count, 1, amt);
    for (int i = 0; i < count; i++) {
      if (amt <= 0) {
        break;
      }
      // Each piece takes a random 50 to 150 percent of an even share of what remains, with at
      // least 1, and the last piece takes the rest; a remainder of 0 or less is skipped.
      int curAmt = (i == count - 1) ? amt : Mathf.Max(Mathf.FloorToInt((amt / count) * UnityEngine.Random.Range(.5f, 1.5f)), 1);
      amt -= curAmt;
      if (curAmt <= 0) {
        continue;
      }
      GameObject go = ObjectPoolManager.InstantiateGO(_currencyDropEffectPrefab.gameObject, pos, Quaternion.identity);
      CurrencyDropEffect efx = go.GetComponent<CurrencyDropEffect>();
      CreepUnit creep = this as CreepUnit;
      if (creep) {
        // Creeps spawn coins at their data's HalfHeight, or at Radius when that is 0; other units
        // use twice their radius.
        efx.Activate(type, curAmt, creep.AssignedCreepUnitData.HalfHeight == 0 ? creep.AssignedCreepUnitData.Radius : creep.AssignedCreepUnitData.HalfHeight);
      } else {
        efx.Activate(type, curAmt, _unitData.Radius * 2);
      }
      // Staggers the pieces 0.03 to 0.07 seconds apart.
      yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(.03f, .07f));
    }
  }
}
