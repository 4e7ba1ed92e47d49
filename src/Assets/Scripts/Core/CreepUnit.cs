/*
 * Runs one enemy creep on the board. Init sizes its colliders, sprite, shadow, speech bubble and
 * HP bar from its CreepUnitData. InitSkillAndStatus then loads its FS and passive skills, sets a
 * cooldown for each skill and starts the fall-in animation. Each turn, ReduceAtkCdAtStartTurn
 * lowers the cooldowns and ExecuteCreepAtksIfAny fires the ready skills, queuing later ones on the
 * fixed-update controller with growing delays. Damage goes through TakeDamage, which adds a
 * weak-point bonus for bosses; on the first drop to zero HP, ProcessCreepDeath grants rewards and
 * captures, and the death animation job then destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// SelectionBase makes a click on any child sprite in the Scene view select this root object
/// instead.
/// </summary>
[SelectionBase]
public class CreepUnit : UnitEntity
{
  /// <summary>
  /// Unit-length directions for the cooldown labels of the first, second and third FS skill.
  /// InitSkillAndStatus scales each one by the creep's larger half-extent and the matching distance
  /// factor, so the layout has one entry per label for up to three skills.
  /// </summary>
  private static readonly Vector3[] AtkCdTextMeshPosNormalised = new Vector3[] { new Vector3(0.819232f, -0.573462f, 0f), new Vector3(0.6f, 0.8f, 0f), new Vector3(-0.980581f, -0.196116f, 0f) };
  /// <summary>
  /// Per-label multiplier on that radius; every entry is 0.8, so label i sits at 80% of the radius
  /// along direction i.
  /// </summary>
  public static readonly float[] AtkCdTextMeshDistFromCenter = new float[] { 0.8f, 0.8f, 0.8f };

  /// <summary>
  /// Static counters shared by every creep. ProcessCreepDeath raises both on each capture and
  /// copies them into the user's best-per-turn and best-per-stage records; Init resets the stage
  /// count when the wave number is 0.
  /// </summary>
  public static int TotalCapturesThisTurn = 0;
  public static int TotalCapturesThisStage = 0;

  /// <summary>
  /// Cached sprite ids for the speech bubble icons, shared by all creeps. A value of -1 means not
  /// looked up yet, and the first bubble shown fills in all four.
  /// </summary>
  private static int _atk1SpeechBubbleSpriteId = -1;
  private static int _atk2SpeechBubbleSpriteId = -1;
  private static int _atk3SpeechBubbleSpriteId = -1;
  private static int _angrySpeechBubbleSpriteId = -1;

  /// <summary>
  /// Update eases _hpBar toward current HP at once, but eases _hpDamageBar only after a one-second
  /// pause, so a recent hit shows as a gap between the two bars.
  /// </summary>
  [SerializeField] protected SolvaraProgressBar _hpBar;
  [SerializeField] protected SolvaraProgressBar _hpDamageBar;
  /// <summary>
  /// Init adds a second, non-trigger collider to this object. It is exposed as ColliderCast and is
  /// used to place the boss weak-point marker.
  /// </summary>
  [SerializeField] private GameObject _colliderCastGO;
  [SerializeField] private TMPro.TextMeshPro _atkCdTextMeshTemplate;
  [SerializeField] private CaptureUnitEffect _captureUnitEffectPrefab;

  [SerializeField] private Transform _speechBubbleTransform;
  [SerializeField] private GameObject _speechBubbleGO;
  [SerializeField] private tk2dSprite _speechBubbleContentSprite;

  [SerializeField] private GameObject _weakPointRootGO;
  [SerializeField] private Transform _weakPointRootTransform;
  [SerializeField] private Transform _weakPointArrowRotationTransform;

  [SerializeField] protected AudioClip _deathSfx;
  [SerializeField] protected AudioClip _bossDeathSfx;
  [SerializeField] protected AudioClip _itemDropSfx;

  // var
  private SecuredInt _curHp;
  /// <summary>
  /// Current and total HP are kept as SecuredInt and cast to int on every read.
  /// _lastHpValueChangeTime records when CurHp was last set, so Update knows when to start moving
  /// the damage bar.
  /// </summary>
  private SecuredInt _curTotalHp;
  private float _lastHpValueChangeTime;

  /// <summary>
  /// Fractions of HP that Update eases toward _curHp. They start at zero, so both bars grow into
  /// place after the first HP set.
  /// </summary>
  private float _hpRolledToValue;
  private float _hpDamageRollToValue;

  /// <summary>
  /// Both arrays start empty, so IsActive and NumOfAttackSkills can run safely before
  /// InitSkillAndStatus replaces them.
  /// </summary>
  private PassiveSkillBase[] _passiveSkills = new PassiveSkillBase[0];
  private FriendshipSkillBase[] _friendshipSkills = new FriendshipSkillBase[0];

  private Collider _colliderCast;

  /// <summary>
  /// _atkCdTextMeshes[i] shows _FSAtkCd[i]. Index 0 is the template from the scene itself; the
  /// other entries are clones of it.
  /// </summary>
  private TMPro.TextMeshPro[] _atkCdTextMeshes;

  private CreepUnitData _creepUnitData;
  /// <summary>
  /// Turns left before each FS skill can fire, in the same order as _friendshipSkills. A value of 0
  /// or less means the skill is ready.
  /// </summary>
  private int[] _FSAtkCd;

  /// <summary>
  /// Jobs for the fall-in and death animations. IsActive reports the creep as busy while either job
  /// is unfinished.
  /// </summary>
  private Job _animateInJob;
  private Job _animateDeathJob;

  /// <summary>
  /// Boss weak-point direction in degrees, where 0 points right and 90 points up.
  /// RotateWeaknessAngleCoroutine wraps it into (-180, 180]. The seeded random picks it in Init and
  /// picks it again after each boss turn in which an attack fired at once.
  /// </summary>
  private float _weaknessAngle;
  private UnityRandom _weaknessAngleRandom;

  /// <summary>
  /// TurnNumber of the last speech bubble shown, so ExecuteCreepAtksIfAny plays at most one bubble
  /// per turn.
  /// </summary>
  private int _lastDisplaySpeechBubbleTurn = -1;

  /// <summary>
  /// Set by the first hit that takes HP to zero, so two hits in the same frame cannot run the
  /// rewards twice. ProcessCreepDeath also reads it to skip creeps that are already dying.
  /// </summary>
  bool _processedDeath;
  public tk2dSprite SpeechBubbleContent { get { return _speechBubbleContentSprite; } }
  public Transform SpeechBubbleTransform { get { return _speechBubbleTransform; } }
  public GameObject WeaknessAngle { get { return _weakPointRootGO; } }
  public override Collider ColliderCast { get { return _colliderCast; } }
  /// <summary>
  /// Counts only the FS skills that loaded; null entries and skills that failed to load are not
  /// included.
  /// </summary>
  public int NumOfAttackSkills { get { return _friendshipSkills.Length; } }
  public int[] AttackSkillsCooldown
  {
    get { return _FSAtkCd; }
    // A new array is ignored if its length differs from NumOfAttackSkills; null is accepted and
    // stored.
    set
    {
      if (value != null && value.Length != NumOfAttackSkills) return;
      _FSAtkCd = value;
    }
  }
  public CreepUnitData AssignedCreepUnitData { get { return _creepUnitData; } }
  /// <summary>
  /// Each stat adds the creep data's base value to what the base class returns for the same stat.
  /// </summary>
  public override int UGongJi { get { return _creepUnitData.Atk + base.UGongJi; } }
  public override int TotGongJi { get { return _creepUnitData.Atk + base.TotGongJi; } }
  public override int UMing { get { return _creepUnitData.HP + base.UMing; } }
  public override int TotMing { get { return _creepUnitData.HP + base.TotMing; } }
  public override int UHuiFu { get { return _creepUnitData.Rec + base.UHuiFu; } }
  public override int TotHuiFu { get { return _creepUnitData.Rec + base.TotHuiFu; } }
  public override float Radius { get { return _creepUnitData.Radius; } }
  /// <summary>
  /// Box creeps use HalfHeight, but fall back to Radius when HalfHeight is 0; for example, Radius
  /// 40 with HalfHeight 0 gives 40.
  /// </summary>
  public override float HalfHeight { get { return _creepUnitData.HalfHeight != 0 ? _creepUnitData.HalfHeight : Radius; } }

  public override bool IsActive
  {
    // A stun stack makes the creep inactive outright, before any other check. Otherwise a running
    // skill, an unfinished animation job or an active status controller keeps it active, and if
    // none apply the base class decides.
    get
    {
      if (StatusControl.Parameters.StunStack > 0) return false;

      for (int i = 0; i < _friendshipSkills.Length; ++i)
        if (_friendshipSkills[i].IsActive) return true;

      for (int i = 0; i < _passiveSkills.Length; ++i)
        if (_passiveSkills[i].IsActive) return true;

      if (_animateInJob != null && !_animateInJob.Completed) return true;
      if (_animateDeathJob != null && !_animateDeathJob.Completed) return true;
      if (_statusController.IsActive) return true;

      return base.IsActive;
    }
  }
  public override int CurHp
  {
    get { return (int)_curHp; }
    set
    {
      // While any fester stack is present, HP may not rise: a higher value is dropped entirely,
      // while equal or lower values still go through.
      if (value > (int)_curHp && StatusControl.Parameters.FesterStack > 0) return;

      _curHp = (SecuredInt)value;
      // Total HP is read again from TotMing on every set, and the new value is capped at it. For
      // example, with TotMing 500 a value of 620 is stored as 500. Values below zero are not
      // clamped.
      _curTotalHp = (SecuredInt)TotMing;
      if ((int)_curHp > (int)_curTotalHp)
        _curHp = _curTotalHp;

      // Update reads this timestamp to hold the damage bar still for one second after each change.
      _lastHpValueChangeTime = Time.time;
    }
  }
  public bool IsBoss { get { return _creepUnitData.IsBoss; } }

  public FriendshipSkillBase[] FSSkills
  {
    get { return _friendshipSkills; }
  }

  public void Init(int teamIdx, int unitIdx, UnitData unitData, CreepUnitData creepUnitData)
  {
    // Must be called before InitSkillAndStatus. The data is stored before the base Init call, so
    // the overridden stat properties that read it work from then on.
    _creepUnitData = creepUnitData;

    Init(teamIdx, unitIdx, unitData, creepUnitData.Lvl);

    // add collider as it is base n
    if (_creepUnitData.ColliderType == ColliderTypeEnum.Radius)
    {
      // A radius creep gets a trigger sphere on itself and a solid sphere on the cast object. The
      // status display goes 15 units above the top of the circle, and the sprite parent moves down
      // by the radius.
      SphereCollider col = gameObject.AddComponent<SphereCollider>();
      col.radius = creepUnitData.Radius;
      col.isTrigger = true;

      col = _colliderCastGO.AddComponent<SphereCollider>();
      col.radius = creepUnitData.Radius;
      _colliderCast = col;

      Vector3 pos = _statusDisplayRootNode.transform.localPosition;
      pos.y = creepUnitData.Radius + 15;
      _statusDisplayRootNode.transform.localPosition = pos;

      pos.x = 0;
      pos.y = -creepUnitData.Radius;
      pos.z = 0;
      _spriteParentTransform.localPosition = pos;
    }
    else
    {
      // A box creep's colliders are 2×Radius wide, 2×HalfHeight tall and 100 deep; for example,
      // Radius 60 and HalfHeight 40 give 120×80×100. The display offsets use HalfHeight instead of
      // the radius.
      BoxCollider col = gameObject.AddComponent<BoxCollider>();
      col.size = new Vector3(creepUnitData.Radius * 2.0f, creepUnitData.HalfHeight * 2.0f, 100f);
      col.isTrigger = true;

      col = _colliderCastGO.AddComponent<BoxCollider>();
      col.size = new Vector3(creepUnitData.Radius * 2.0f, creepUnitData.HalfHeight * 2.0f, 100f);
      _colliderCast = col;

      Vector3 pos = _statusDisplayRootNode.transform.localPosition;
      pos.y = creepUnitData.HalfHeight + 15;
      _statusDisplayRootNode.transform.localPosition = pos;

      pos.x = 0;
      pos.y = -creepUnitData.HalfHeight;
      pos.z = 0;
      _spriteParentTransform.localPosition = pos;
    }

    _statusDisplayRootNode.SetActive(false);

    _sprite.sprite = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(creepUnitData.UnitNum);
    // If no portrait is found, the sprite and shadow keep their existing scale and position.
    if (_sprite.sprite)
    {
      // Scales the portrait so half its pixel width equals SpriteRadius; for example, a sprite 256
      // pixels wide with SpriteRadius 64 gets scale 0.5. The shadow reuses the same image,
      // squashed to 1.2× width and 0.35× height, and sits just below HalfHeight.
      float spriteScale = creepUnitData.SpriteRadius / (_sprite.sprite.rect.width / 2);
      _sprite.transform.localScale = new Vector3(spriteScale, spriteScale, 1);

      _shadow.sprite = _sprite.sprite;
      _shadow.transform.localScale = new Vector3(spriteScale * 1.2f, spriteScale * 0.35f, 1);
      _shadow.transform.localPosition = new Vector3(0, -creepUnitData.HalfHeight * 1.07f, _shadow.transform.localPosition.z);
    }

    _speechBubbleGO.SetActive(false);
    if (_creepUnitData.ColliderType == ColliderTypeEnum.Radius)
    {
      // Places the bubble at half the radius to the right and half the radius, or half the
      // HalfHeight for boxes, upward.
      _speechBubbleTransform.localPosition = new Vector3(_creepUnitData.Radius / 2, _creepUnitData.Radius / 2, _speechBubbleTransform.localPosition.z);
    }
    else
    {
      _speechBubbleTransform.localPosition = new Vector3(_creepUnitData.Radius / 2, _creepUnitData.HalfHeight / 2, _speechBubbleTransform.localPosition.z);
    }

    // Mirrors the sprite and shadow by negating their x scale; this runs after the scaling above
    // so the flip is kept.
    if (_creepUnitData.HFlip)
    {
      Vector3 spriteScale = _sprite.transform.localScale;
      spriteScale.x *= -1;
      _sprite.transform.localScale = spriteScale;

      Vector3 shadowScale = _shadow.transform.localScale;
      shadowScale.x *= -1;
      _shadow.transform.localScale = shadowScale;
    }

    if (_creepUnitData.IsBoss)
    {
      // The seed combines the game's random seed with the unit number and the whole part of the
      // radius, so a given boss in a given seeded game draws the same sequence of weak-point
      // angles.
      _weaknessAngleRandom = new UnityRandom(CoreGameManager.Setup.RandomSeed + _creepUnitData.UnitNum + (int)(_creepUnitData.Radius));
      _weaknessAngle = _weaknessAngleRandom.Range(0f, 360f);
      StartCoroutine(RotateWeaknessAngleCoroutine());
    }
    else
    {
      _weakPointRootGO.SetActive(false);
    }

    // hpbar
    float barWidth = (_creepUnitData.Radius * 2) + 30f;
    // The bar is 30 units wider than the creep's diameter. It is shifted left by half its width to
    // centre it and placed 15 units below the bottom; for example, Radius 50 gives width 130 at x
    // = -65. The damage bar copies the bar's filled width and starts empty.
    _hpBar.SetWidth(barWidth);
    _hpDamageBar.SetWidthFill(_hpBar.slicedSpriteBar.dimensions.x);
    _hpDamageBar.Value = 0.0f;

    Vector3 hpBarPos = _hpBar.transform.localPosition;
    hpBarPos.x = -barWidth / 2.0f;
    hpBarPos.y = -HalfHeight - 15;
    _hpBar.transform.localPosition = hpBarPos;

    // Wave 0 starts a stage, so the shared stage capture count restarts here.
    if (CoreGameManager.Instance.WaveNumber == 0)
      TotalCapturesThisStage = 0;
  }

  public void InitSkillAndStatus(bool animateIn = true)
  {
    // Call this after Init. It builds the skill arrays, sets starting cooldowns, lays out the
    // labels, fills HP to TotMing (at least 1) and, unless animateIn is false, starts the fall-in
    // job.
    int numOfFriendships = _creepUnitData.FS == null ? 0 : _creepUnitData.FS.Length;

    var fss = new List<FriendshipSkillBase>(numOfFriendships);
    var fss_cd = new List<int>(numOfFriendships);

    for (int i = 0; i < numOfFriendships; ++i)
    {
      CreepUnitFSData fsData = null;

      fsData = _creepUnitData.FS[i];

      // Null entries and skills that fail to load are left out of both lists together, so the
      // skill list and the cooldown list always have the same length.
      if (fsData == null) continue;

      UnityEngine.Object fsGO = DynamicAssetsManager.Instance.LoadSkill(SkillType.fs, fsData.Name);

      if (fsGO != null)
      {
        FriendshipSkillBase fs = Instantiate(fsGO) as FriendshipSkillBase;
        fs.name = fsGO.name;
        fs.Init(this, fsData.Lvl);
        fss.Add(fs);
        // The starting cooldown adds InitialAddCd to the skill's Cd; for example, Cd 3 with
        // InitialAddCd 1 starts at 4.
        fss_cd.Add(fsData.Cd + _creepUnitData.InitialAddCd);
      }
      else
      {
        Debug.LogError("fs/" + fsData.Name + " not found!");
      }
    }

    _friendshipSkills = fss.ToArray();
    _FSAtkCd = fss_cd.ToArray();

    _atkCdTextMeshes = new TMPro.TextMeshPro[_friendshipSkills.Length];
    // With no FS skills the template label is hidden; otherwise the template becomes the first
    // label.
    if (_friendshipSkills.Length == 0)
    {
      _atkCdTextMeshTemplate.gameObject.SetActive(false);
    }
    else
    {
      _atkCdTextMeshes[0] = _atkCdTextMeshTemplate;
    }

    for (int i = 1; i < _friendshipSkills.Length; ++i)
    {
      // Each extra label is cloned from the template, parented to the creep, and given a larger
      // font: 75 for the second label and 90 for the third.
      _atkCdTextMeshes[i] = Instantiate(_atkCdTextMeshTemplate) as TMPro.TextMeshPro;
      _atkCdTextMeshes[i].transform.parent = transform;
      _atkCdTextMeshes[i].fontSize = 60 + 15 * i;
    }

    // The layout radius is the larger half-extent, truncated to an int. For example, radius 50
    // puts label 0 at about (32.8, -22.9) with z -11.
    int radius = (int)Mathf.Max(_creepUnitData.Radius, _creepUnitData.HalfHeight);
    for (int i = 0; i < _friendshipSkills.Length; ++i)
    {
      _atkCdTextMeshes[i].transform.localPosition =
          AtkCdTextMeshPosNormalised[i] * radius * AtkCdTextMeshDistFromCenter[i] + new Vector3(0, 0, -11);
    }
    UpdateAtkCdDisplay();

    int numOfPassives = _creepUnitData.Passives == null ? 0 : _creepUnitData.Passives.Length;
    var pss = new List<PassiveSkillBase>(numOfPassives);
    for (int i = 0; i < numOfPassives; ++i)
    {
      CreepUnitPassiveData psData = _creepUnitData.Passives[i];
      if (psData == null) continue;

      UnityEngine.Object psGO = DynamicAssetsManager.Instance.LoadSkill(SkillType.ps, psData.Name);

      // A passive that fails to load is skipped without a log, unlike FS skills.
      if (psGO)
      {
        PassiveSkillBase ps = Instantiate(psGO) as PassiveSkillBase;
        ps.name = psGO.name;
        ps.Init(this, psData.Lvl);
        pss.Add(ps);
      }
    }

    // Passives are only assigned while the array is still empty, so calling this again keeps the
    // passives already loaded. FS skills, by contrast, are rebuilt on every call.
    if (_passiveSkills == null || _passiveSkills.Length <= 0)
      _passiveSkills = pss.ToArray();

    // The minimum of 1 keeps a creep whose TotMing is zero alive at the start.
    CurHp = Mathf.Max(TotMing, 1);

    if (animateIn)
      _animateInJob = AnimateIntoPlay();
  }

  public bool ReduceAtkCdAtStartTurn()
  {
    // A stunned creep shows a toast in its element colours and keeps all cooldowns unchanged.
    // Otherwise every cooldown drops by one, floored at 0, and the result tells whether any skill
    // is now ready; for example, {1, 3} becomes {0, 2} and returns true.
    if (_statusController.Parameters.StunStack > 0)
    {
      SolvaraMonoSingleton<UIToastController>.Instance.
        CreateTextToast(transform.position, "STUNNED",
        SolvaraColor.ElementColor1[(int)AssignedUnitData.Elem],
        SolvaraColor.ElementColor2[(int)AssignedUnitData.Elem],
        0.8f);
      return false;
    }
    bool hasAtk = false;
    for (int i = NumOfAttackSkills - 1; i >= 0; --i)
    {
      _FSAtkCd[i] = Mathf.Max(_FSAtkCd[i] -= 1, 0);
      if (_FSAtkCd[i] <= 0)
        hasAtk = true;
    }
    UpdateAtkCdDisplay();
    return hasAtk;
  }

  public bool HasAtkRdy()
  {
    // Runs the same readiness test without changing any cooldown; a stun always makes it false.
    if (_statusController.Parameters.StunStack > 0)
      return false;

    for (int i = NumOfAttackSkills - 1; i >= 0; --i)
      if (_FSAtkCd[i] <= 0) return true;
    return false;
  }

  public void IncreaseAtkCd(int numOfTurns, int skillNum)
  {
    // numOfTurns may be negative. If the result is 0 or below while another team is active, the
    // cooldown is set to 1 instead, and the first other cooldown above 1 is lowered by one. For
    // example, off-turn {2, 4} with -3 becomes {1, 3}.
    _FSAtkCd[skillNum] += numOfTurns;

    // set to 1 if it is after this creep's turn ends and the creep's atkcd <= 0
    if (_FSAtkCd[skillNum] <= 0 && CoreGameManager.Instance.CurActiveTeamIdx != _teamIdx)
    {
      _FSAtkCd[skillNum] = 1;
      for (int i = 0; i < _FSAtkCd.Length; i++)
      {
        if (_FSAtkCd[i] > 1)
        {
          _FSAtkCd[i]--;
          break;
        }
      }
    }

    UpdateAtkCdDisplay();
  }

  public bool ExecuteCreepAtksIfAny(bool bruteforce = false, int num = 0)
  {
    // A stunned creep or one with zero HP does nothing and returns false. With bruteforce, skill
    // num fires at once regardless of its cooldown, and its cooldown is set to the data Cd before
    // the normal pass.
    if (_statusController.Parameters.StunStack > 0) return false;
    if ((int)_curHp <= 0) return false;

    if (bruteforce)
    {
      _FSAtkCd[num] = _creepUnitData.FS[num].Cd;
      if (BeforeFSActivate != null) BeforeFSActivate(_friendshipSkills[num], null);
      _friendshipSkills[num].Activate();
      UpdateAtkCdDisplay();
    }

    bool result = false;
    int lastSkillPlayed = 0;
    float delay = 0;
    // The first ready skill fires now, and its CreepNextAttackInSameTurnTimeDelay starts a running
    // delay. Each later ready skill is queued at the delay so far, which then grows by that
    // skill's own delay. If a fired skill's delay is 0, the next ready skill also fires at once.
    // For example, with skills 0 and 2 ready and skill 0's delay at 1.2, skill 2 fires 1.2 s
    // later.
    for (int i = 0; i < NumOfAttackSkills; ++i)
    {
      if (_FSAtkCd[i] <= 0)
      {
        if (delay <= 0)
        {
          // The cooldown is raised by Cd rather than set to it, so any amount below zero carries
          // over; for example, -1 with Cd 3 gives 2.
          _FSAtkCd[i] += _creepUnitData.FS[i].Cd;
          if (BeforeFSActivate != null) BeforeFSActivate(_friendshipSkills[i], null);
          _friendshipSkills[i].Activate();
          // result only reflects skills that fired at once, not the queued ones.
          result = true;
          lastSkillPlayed = i;
          delay += _friendshipSkills[i].CreepNextAttackInSameTurnTimeDelay;
        }
        else
        {
          lastSkillPlayed = i;
          CoreGameFixedUpdateController.Instance.AddFixedEnumerator(DelayedAttackCoroutine(i, delay));
          delay += _friendshipSkills[i].CreepNextAttackInSameTurnTimeDelay;
        }
      }
    }

    // A boss that attacked picks a new weak-point angle, and the marker eases toward it.
    if (_creepUnitData.IsBoss && result == true)
      _weaknessAngle = _weaknessAngleRandom.Range(0f, 360f);

    if (result)
      UpdateAtkCdDisplay();

    // Shows one bubble per turn number. The icon is chosen from the index of the last ready skill,
    // or the angry icon when nothing fired at once.
    if (_lastDisplaySpeechBubbleTurn != CoreGameManager.Instance.TurnNumber)
    {
      _lastDisplaySpeechBubbleTurn = CoreGameManager.Instance.TurnNumber;
      StartCoroutine(AnimateSpeechBubbleCoroutine(result, lastSkillPlayed));
    }

    return result;
  }

  IEnumerator DelayedAttackCoroutine(int skillIdx, float delay)
  {
    // Adds Time.fixedDeltaTime on each step until the delay is reached. The skill then fires only
    // if its cooldown is still 0 or less, so raising it in the meantime cancels the queued attack.
    float t = 0;
    while (t < delay)
    {
      t += Time.fixedDeltaTime;
      yield return null;
    }

    if (_FSAtkCd[skillIdx] > 0) yield break;

    _FSAtkCd[skillIdx] += _creepUnitData.FS[skillIdx].Cd;
    if (BeforeFSActivate != null) BeforeFSActivate(_friendshipSkills[skillIdx], null);
    _friendshipSkills[skillIdx].Activate();
    UpdateAtkCdDisplay();
  }

  public void UpdateAtkCdDisplay()
  {
    for (int i = 0; i < NumOfAttackSkills; ++i)
    {
      // Negative cooldowns are shown as 0.
      _atkCdTextMeshes[i].text = Mathf.Max(_FSAtkCd[i], 0).ToString();
    }
  }

  /// <summary>
  /// A one-time sprite name that replaces the chosen icon on the next bubble and is then cleared.
  /// </summary>
  public string OverrideSpeechBubbleSpriteName { get; set; }

  IEnumerator AnimateSpeechBubbleCoroutine(bool hasAtk, int atkLvl)
  {
    // get initail ids
    const string spriteNameAtk1 = "speechBubbleIconExclaimation",
        spriteNameAtk2 = "speechBubbleAngryFace",
        spriteNameAtk3 = "speechBubbleSkull",
        spriteNameAngry = "speechBubbleIconAngry";
    // The ids are looked up through the first creep's bubble sprite and then reused by every
    // creep.
    if (_atk1SpeechBubbleSpriteId < 0)
    {
      _atk1SpeechBubbleSpriteId = _speechBubbleContentSprite.GetSpriteIdByName(spriteNameAtk1);
      _atk2SpeechBubbleSpriteId = _speechBubbleContentSprite.GetSpriteIdByName(spriteNameAtk2);
      _atk3SpeechBubbleSpriteId = _speechBubbleContentSprite.GetSpriteIdByName(spriteNameAtk3);
      _angrySpeechBubbleSpriteId = _speechBubbleContentSprite.GetSpriteIdByName(spriteNameAngry);
    }

    // Skill index 0 shows the exclamation icon, 1 the angry face and 2 or higher the skull; the
    // angry icon is used when no attack fired at once.
    if (hasAtk)
    {
      if (atkLvl == 0)
      {
        _speechBubbleContentSprite.SetSprite(_atk1SpeechBubbleSpriteId);
      }
      else if (atkLvl == 1)
      {
        _speechBubbleContentSprite.SetSprite(_atk2SpeechBubbleSpriteId);
      }
      else
      {
        _speechBubbleContentSprite.SetSprite(_atk3SpeechBubbleSpriteId);
      }
    }
    else
    {
      _speechBubbleContentSprite.SetSprite(_angrySpeechBubbleSpriteId);
    }

    if (!string.IsNullOrEmpty(OverrideSpeechBubbleSpriteName))
    {
      _speechBubbleContentSprite.SetSprite(OverrideSpeechBubbleSpriteName);
      OverrideSpeechBubbleSpriteName = null;
    }

    // The bubble pops in from zero scale over 0.7 s while a 2 s punch rotation plays, then fades
    // over the next second. After that it is hidden and the rotation tween is completed, so the
    // next bubble starts upright.
    _speechBubbleGO.SetActive(true);

    _speechBubbleTransform.localScale = Vector3.zero;
    _speechBubbleTransform.localRotation = Quaternion.identity;
    _speechBubbleGO.TweenTk2dTextMeshProInstancesAlphaRecursively(0.0f, 1.0f, delay: 0f, loop: true);
    Go.to(_speechBubbleTransform, 0.7f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.ElasticOut));

    Tween t = Go.to(_speechBubbleTransform, 2f, new TweenConfig().localRotation(new Vector3(0, 0, 40)).setEaseType(EaseType.Punch));
    yield return new WaitForSeconds(0.7f);
    _speechBubbleGO.TweenTk2dTextMeshProInstancesAlphaRecursively(1.0f, 0.0f, delay: 0f, loop: true);
    yield return new WaitForSeconds(1f);
    _speechBubbleGO.SetActive(false);
    t.complete();
  }

  public Vector2 GetClosestPointOnBounds(Vector3 position)
  {
    // For a radius creep, the position is projected onto the circle of Radius around the centre in
    // the XY plane; for a box creep, the collider is asked instead. A position exactly at the
    // centre has no direction, so the centre itself is returned.
    if (_creepUnitData.ColliderType == ColliderTypeEnum.Radius)
      return ((Vector2)(position - transform.position)).normalized * _creepUnitData.Radius + (Vector2)transform.position;
    else
      return collider.ClosestPointOnBounds(position);
  }

  public override void TakeDamage(DamageObject damage)
  {
    if (_creepUnitData.IsBoss)
    {
      // Takes the angle in degrees from the boss centre to the hit point. DeltaAngle handles the
      // wrap-around, so a weakness at 170 still matches a hit at -178 (12° apart). Hits within 15°
      // add half of OriginalDmg, rounded; for example, 120 adds 60.
      Vector2 hitDir = damage.WorldPos;
      hitDir.x -= transform.position.x;
      hitDir.y -= transform.position.y;
      float hitAngle = Mathf.Atan2(hitDir.y, hitDir.x) * Mathf.Rad2Deg;
      if (Mathf.Abs(Mathf.DeltaAngle(_weaknessAngle, hitAngle)) < 15f)
      {
        damage.AdditionalDmg += Mathf.RoundToInt(damage.OriginalDmg * 0.5f);
        if (CurHp > 0)
        {
          SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(damage.WorldPos, "WEAKNESS", SolvaraColor.Weakness1, SolvaraColor.Weakness2, 0.55f);
        }
      }
    }

    base.TakeDamage(damage);

    // Only the first hit to reach zero HP runs the rewards. The object is destroyed once the death
    // job completes.
    if (CurHp <= 0 && !_processedDeath)
    {
      _processedDeath = true; // 2 hits might come in same frame
      ProcessCreepDeath(damage);

      _animateDeathJob = AnimateDeath();
      _animateDeathJob.jobComplete += (bool obj) =>
      {
        Destroy(gameObject);
      };
    }
  }

  // no reward when kill
  public void KillWithoutReward()
  {
    // Plays the death animation without its sound, raises OnDeath and OnRemoveFromGame and reports
    // the death, but grants no exp, currency or capture.
    _animateDeathJob = AnimateDeath(false);
    _animateDeathJob.jobComplete += (bool obj) =>
    {
      Destroy(gameObject);
    };

    if (OnDeath != null)
      OnDeath(this);

    if (OnRemoveFromGame != null)
      OnRemoveFromGame(this);

    CoreGameManager.Instance.ReportCreepDeath(this);
  }

  public void Escape()
  {
    // reset in atk cd
    for (int i = 0; i < _FSAtkCd.Length; ++i)
    {
      // Raises each cooldown by one as the creep leaves.
      ++_FSAtkCd[i];
    }

    // base.Die, start sequence
    if (_hitTween != null && _hitTween.state == TweenState.Running)
    {
      // Finishes any running hit tween before the retreat starts.
      _hitTween.complete();
    }

    // clear all status
    for (int i = 0; i < _atkCdTextMeshes.Length; ++i)
    {
      _atkCdTextMeshes[i].gameObject.SetActive(false);
    }
    // Turns the collider off so the creep takes no more hits. The creep then rises 1200 units over
    // 1 s while fading, and the retreat job destroys it after about a second of fixed steps.
    // Unlike a kill, OnDeath is not raised.
    collider.enabled = false;
    _hpBar.gameObject.SetActive(false);
    for (int i = 0; i < _atkCdTextMeshes.Length; ++i)
    {
      _atkCdTextMeshes[i].gameObject.SetActive(false);
    }
    Go.to(transform, 1f, new TweenConfig().localPosition(new Vector3(0, 1200, 0), true).setEaseType(EaseType.QuadIn));
    gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(1.0f, 0.0f, delay: 0f, loop: true, ease: EaseType.QuadIn);
    _animateDeathJob = Job.Make(AnimateRetreatCoroutine());

    if (OnRemoveFromGame != null)
      OnRemoveFromGame(this);

    CoreGameManager.Instance.ReportCreepDeath(this);
  }

  IEnumerator AnimateRetreatCoroutine()
  {
    float t = 0;
    while (t <= 1f)
    {
      yield return Utility.WaitForFixedUpdate;
      t += Time.fixedDeltaTime;
    }
    Destroy(gameObject);
  }

  protected Job AnimateIntoPlay()
  {
    // Wraps the fall-in coroutine in a Job so IsActive can check when it has completed.
    return Job.Make(AnimateIntoPlayCoroutine());
  }

  IEnumerator AnimateIntoPlayCoroutine()
  {
    // The collider and status display stay off while the sprite falls from 1600 units above over 1
    // s. The sprite parent is pulled 20 units forward in z during the fall and moved back 0.05 s
    // after landing. The HP bar, shadow, labels and any boss marker fade in from 0.5 s, and the
    // shadow grows from zero scale.
    collider.enabled = false;
    _displayStatuses = false;

    Vector3 bufPos = _spriteParentTransform.transform.localPosition;
    bufPos.z -= 20f;
    _spriteParentTransform.transform.localPosition = bufPos;

    Go.from(_spriteParentTransform, 1f, new TweenConfig().localPosition(new Vector3(0, 1600, 0), true).setEaseType(EaseType.QuadIn));
    _hpBar.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(1.0f, 0.0f, start: 1.0f, delay: 0.5f, loop: true);
    _shadow.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(1.0f, 0.0f, start: _shadow.color.a, delay: 0.5f, loop: true);
    Go.from(_shadow.transform, 1f, new TweenConfig().scale(Vector3.zero).setEaseType(EaseType.QuadIn));
    for (int i = 0; i < _atkCdTextMeshes.Length; ++i)
    {
      _atkCdTextMeshes[i].gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(1.0f, 0.0f, start: 1.0f, delay: 0.5f, loop: true);
    }

    if (_creepUnitData.IsBoss)
    {
      _weakPointRootGO.TweenTk2dTextMeshProInstancesAlphaRecursively(1.0f, 0.0f, start: 0.9f, delay: 0.5f, loop: true);
    }

    yield return new WaitForSeconds(0.95f);

    if (transform == null)
      yield break;

    // On landing, the sprite squashes to 125% width and 75% height over 0.15 s, then springs back
    // over the next 0.15 s.
    Vector3 spriteScale = _sprite.transform.localScale;
    Vector3 bounceScale = spriteScale;
    bounceScale.x *= 1.25f;
    bounceScale.y *= 0.75f;
    Go.to(_sprite.transform, 0.15f, new TweenConfig().scale(bounceScale).setEaseType(EaseType.CubicIn));
    Go.to(_sprite.transform, 0.15f, new TweenConfig().scale(spriteScale).setEaseType(EaseType.CubicOut).setDelay(0.15f));

    if (_animateIntoPlayParticlePrefab != null)
    {
      GameObject go = ObjectPoolManager.InstantiateGO(_animateIntoPlayParticlePrefab.gameObject, transform.position + Vector3.forward, Quaternion.identity);
      PooledAnimationEffect efx = go.GetComponent<PooledAnimationEffect>();
      efx.Activate();
    }

    // The statuses and collider come back on, and the rigidbody, if there is one, is woken up.
    _displayStatuses = true;
    collider.enabled = true;
    if (rigidbody)
      rigidbody.WakeUp();

    yield return new WaitForSeconds(0.05f);

    bufPos.z += 20f;
    _spriteParentTransform.transform.localPosition = bufPos;
  }

  protected Job AnimateDeath(bool playSfx = true)
  {
    if (_hitTween != null && _hitTween.state == TweenState.Running)
    {
      _hitTween.complete();
    }

    Job result;
    // Bosses get the longer shake-and-fade death; other creeps get the stretch-and-squash death.
    if (!_creepUnitData.IsBoss)
      result = Job.Make(AnimateDeathCoroutine(playSfx));
    else
      result = Job.Make(AnimateBossDeathCoroutine(playSfx));
    return result;
  }

  IEnumerator AnimateDeathCoroutine(bool playSfx)
  {
    // Hides the HP bar and labels and spawns the pooled death particle. The sprite is stretched
    // tall and thin for 0.25 s of fixed steps, then the collider is disabled and the sprite
    // squashes flat and wide while fading over 0.35 s.
    if (playSfx)
      tk2dUIAudioManager.Instance.Play(_deathSfx);

    _hpBar.gameObject.SetActive(false);
    for (int i = 0; i < _atkCdTextMeshes.Length; ++i)
    {
      _atkCdTextMeshes[i].gameObject.SetActive(false);
    }

    if (_animateDeathParticlePrefab != null)
    {
      GameObject go = ObjectPoolManager.InstantiateGO(_animateDeathParticlePrefab.gameObject, transform.position + Vector3.forward, Quaternion.identity);
      PooledAnimationEffect efx = go.GetComponent<PooledAnimationEffect>();
      efx.Activate();
    }

    Go.to(_spriteParentTransform, 0.25f, new TweenConfig().scale(new Vector3(0.1f, 2.0f, 1.0f)).setEaseType(EaseType.QuadIn));
    float t = 0;
    while (t <= 0.25f)
    {
      yield return Utility.WaitForFixedUpdate;
      t += Time.fixedDeltaTime;
    }

    // Unity's destroyed-object check skips the collider if the creep was destroyed during the
    // wait.
    if (this)
      collider.enabled = false;
    Go.to(_spriteParentTransform, 0.35f, new TweenConfig().scale(new Vector3(1.5f, 0.1f, 1.0f)).setEaseType(EaseType.QuadOut));

    if (_sprite != null)
      _sprite.gameObject.TweenTextMeshProInstancesRecursively(0.35f,
          fromColor: SolvaraColor.Transparent);
    yield return new WaitForSeconds(0.35f);
  }

  IEnumerator AnimateBossDeathCoroutine(bool playSfx)
  {
    if (playSfx)
      tk2dUIAudioManager.Instance.Play(_bossDeathSfx);

    // Starts boss slow motion through the toast controller, then shakes the sprite parent by up to
    // 20 units for 2.5 s while the sprite and shadow fade.
    SolvaraMonoSingleton<UIToastController>.Instance.BossDeathSlowMotion();
    _hpBar.gameObject.SetActive(false);
    for (int i = 0; i < _atkCdTextMeshes.Length; ++i)
    {
      _atkCdTextMeshes[i].gameObject.SetActive(false);
    }
    if (_creepUnitData.IsBoss)
      _weakPointRootGO.SetActive(false);

    Go.to(_spriteParentTransform, 2.5f, new TweenConfig().shake(new Vector3(20, 20, 0), ShakeType.Position));
    _sprite.gameObject.TweenTextMeshProInstancesRecursively(2.5f,
        fromColor: SolvaraColor.Transparent);
    _shadow.gameObject.TweenTextMeshProInstancesRecursively(2.5f,
        fromColor: new Color(0f, 0f, 0f, 0f));
    yield return new WaitForSeconds(2.5f);
  }

  IEnumerator RotateWeaknessAngleCoroutine()
  {
    // Runs for as long as the creep exists.
    float curAngle = _weaknessAngle;
    Vector3 buf = Vector3.zero;
    Vector3 targetIndicatorPos = _colliderCast.ClosestPointOnBounds(transform.position + new Vector3(Mathf.Cos(curAngle), Mathf.Sin(curAngle), 0.0f) * Mathf.Max(_creepUnitData.Radius, _creepUnitData.HalfHeight));
    float floatingOffset = 0;
    while (this)
    {
      // Keeps the target angle in (-180, 180] so the eased angle does not drift past a full turn.
      if (_weaknessAngle > 180)
      {
        _weaknessAngle -= 360;
      }
      else if (_weaknessAngle <= -180)
      {
        _weaknessAngle += 360;
      }

      // Each frame the shown angle moves a fraction of 3×deltaTime toward the target. The marker
      // is placed at the cast collider's closest point along that direction, at the larger
      // half-extent, then pushed 50 units further out plus a bob of up to ±5 units. The arrow is
      // turned to the angle minus 180.
      curAngle = Mathf.Lerp(curAngle, _weaknessAngle, Time.deltaTime * 3);
      buf.x = Mathf.Cos(curAngle * Mathf.Deg2Rad);
      buf.y = Mathf.Sin(curAngle * Mathf.Deg2Rad);
      buf.z = 0;

      //0f is to the right of unit, 90 to top

      floatingOffset = Mathf.Sin(Time.timeSinceLevelLoad * 6f) * 5f;
      targetIndicatorPos = _colliderCast.ClosestPointOnBounds(transform.position + buf * Mathf.Max(_creepUnitData.Radius, _creepUnitData.HalfHeight));
      targetIndicatorPos.x += buf.x * (50f + floatingOffset);
      targetIndicatorPos.y += buf.y * (50f + floatingOffset);
      targetIndicatorPos.z = _weakPointRootTransform.position.z;

      _weakPointRootTransform.position = targetIndicatorPos;
      _weakPointArrowRotationTransform.localRotation = Quaternion.Euler(0, 0, curAngle - 180f);
      yield return null;
    }
  }

  void ProcessCreepDeath(DamageObject killHit)
  {
    // If no other boss is still alive and not dying, every other creep that is not yet dying is
    // removed through KillWithoutReward. This creep is excluded because TakeDamage set
    // _processedDeath before calling here.
    if (IsBoss)
    {
      // if this is the last boss, kill all other units without reward
      // first test other bosses
      bool otherBossRemains = false;
      List<CreepUnit> creeps = CoreGameManager.Instance.CreepUnits;
      for (int i = 0; i < creeps.Count; ++i)
      {
        if (!creeps[i])
          continue;

        if (creeps[i].IsBoss && creeps[i] != this && !creeps[i]._processedDeath)
        {
          otherBossRemains = true;
        }
      }

      //and then kill other units (not this one nor those already dying);
      if (!otherBossRemains)
      {
        for (int i = 0; i < creeps.Count; ++i)
        {
          if (creeps[i] && !creeps[i]._processedDeath)
            creeps[i].KillWithoutReward();
        }
      }
    }

    // proc rewards and its drop
    float killExpMul = 1;
    // In coop, players other than index 0 get 67% exp. Exp is KillExp times a random factor from
    // 0.8 to 1.2, floored; for example, KillExp 100, a roll of 1.1 and a coop guest give
    // floor(73.7) = 73.
    if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop && CoreGameManager.Setup.PlayerIdx > 0)
      killExpMul = 0.67f;
    CoreGameManager.Earnings.PlayerExpEarned += Mathf.FloorToInt(AssignedCreepUnitData.KillExp * Random.Range(0.8f, 1.2f) * killExpMul);

    if (_creepUnitData.KillGem > 0)
    {
      float chance = Random.Range(0.0f, 1.0f);
      if (chance < _creepUnitData.GemChance)
      {
        // The gem count is a random value from 1 to KillGem, then capped at 3 minus GemsEarned;
        // for example, KillGem 2 with 2 gems already earned allows at most 1.
        int numGemEarned = Random.Range(0, _creepUnitData.KillGem) + 1;
        numGemEarned = Mathf.Min(numGemEarned, 3 - CoreGameManager.Earnings.GemsEarned);
        if (numGemEarned > 0)
        {
          SolvaraMonoSingleton<CoreGameManager>.Instance.AddGems(numGemEarned);
          StartCoroutine(DropCurrencyCoroutine(numGemEarned, CurrencyDropEffect.CurrencyType.Gem));
          if (_creepUnitData.GemChance > 0.016f)
            CoreGameManager.Setup.Check.Value = true;
        }
      }
    }

    if (_creepUnitData.KillBonusCoin > 0)
    {
      float chance = Random.Range(0.0f, 1.0f);
      if (chance < _creepUnitData.BonusCoinChance)
      {
        SolvaraMonoSingleton<CoreGameManager>.Instance.AddCoins(_creepUnitData.KillBonusCoin);
        StartCoroutine(DropCurrencyCoroutine(_creepUnitData.KillBonusCoin, CurrencyDropEffect.CurrencyType.Coin));
        if (_creepUnitData.KillBonusCoin > 5000)
          CoreGameManager.Setup.Check.Value = true;
      }
    }

    // Event tokens drop only when the user has an event token sprite set.
    if (_creepUnitData.EventTokenChance > 0.0f &&
        !string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventTokenSprite))
    {
      float chance = Random.Range(0.0f, 1.0f);
      if (chance < _creepUnitData.EventTokenChance)
      {
        CoreGameManager.Earnings.EventTokensEarned++;
        StartCoroutine(DropCurrencyCoroutine(1, CurrencyDropEffect.CurrencyType.EventToken));
      }
    }

    // capture
    int capturedUnitNum = 0;
    if (AssignedCreepUnitData.CaptureData != null)
    {
      // Capture uses a weighted roll. The roll is uniform over [0, max(1, total)), and each
      // entry's Chance is subtracted in turn until the roll falls under one. If the chances sum to
      // less than 1, the rest means no capture. For example, chances 0.1 and 0.2 with a roll of
      // 0.25 skip the first (0.15 left) and capture the second.
      float totalChanceEnsured = 0;
      for (int i = 0; i < AssignedCreepUnitData.CaptureData.Length; i++)
        totalChanceEnsured += AssignedCreepUnitData.CaptureData[i].Chance;

      float chance = Random.Range(0f, Mathf.Max(1f, totalChanceEnsured));
      // In coop, for non-bosses, a roll above the total is divided by 1.5, which can bring it back
      // into range; for example, a total of 0.3 and a roll of 0.42 become 0.28.
      if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop && !IsBoss)
      {
        if (chance > totalChanceEnsured)
          chance /= 1.5f;
      }
      for (int i = 0; i < AssignedCreepUnitData.CaptureData.Length; i++)
      {
        if (chance < AssignedCreepUnitData.CaptureData[i].Chance)
        {
          capturedUnitNum = AssignedCreepUnitData.CaptureData[i].UnitNum;
          break;
        }
        else chance -= AssignedCreepUnitData.CaptureData[i].Chance;
      }

      if (capturedUnitNum > 0)
      {
        UnitData capturedUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(capturedUnitNum);
        UserUnitData capturedUserUnit = new UserUnitData();
        capturedUserUnit.UnitNum = capturedUnitNum;
        // The level is random from 1 up to the smallest of the creep level, 10 and MaxLvl - 1,
        // because Random.Range with ints excludes its upper bound; for example, creep Lvl 5 gives
        // 1 to 5. The attribute is picked uniformly from 0 to 4.
        capturedUserUnit.SetExpToLvl(Random.Range(1, Mathf.Min(AssignedCreepUnitData.Lvl + 1, 11, capturedUnitData.MaxLvl)),
          capturedUnitData.ExpCurve, capturedUnitData.MaxLvl);
        capturedUserUnit.AttrType = (AttributeTypeEnum)Random.Range(0, 5);

        SolvaraMonoSingleton<CoreGameManager>.Instance.AddCapturedUnit(capturedUserUnit);

        // The capture effect is placed at z -10 and sized by the radius, or by HalfHeight for box
        // creeps.
        Vector3 capturedUnitEffectPos = transform.position;
        capturedUnitEffectPos.z = -10;

        var capturedUnitEffect = ObjectPoolManager.InstantiateGO(_captureUnitEffectPrefab.gameObject,
            capturedUnitEffectPos, Quaternion.identity).GetComponent<CaptureUnitEffect>();

        capturedUnitEffect.Activate(capturedUnitData.Rarity,
            _creepUnitData.ColliderType == ColliderTypeEnum.Radius ? _creepUnitData.Radius : _creepUnitData.HalfHeight);

        // Increases the shared per-turn and per-stage counts and stores them whenever they beat
        // the user's records.
        TotalCapturesThisTurn++;
        if (TotalCapturesThisTurn > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneTurnMostUnitsCaptured)
          SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneTurnMostUnitsCaptured = TotalCapturesThisTurn;

        TotalCapturesThisStage++;
        if (TotalCapturesThisStage > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostUnitsCaptured)
          SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostUnitsCaptured = TotalCapturesThisStage;
        CoreGameMissionsController.Instance.ReportUnitCapture(this);
        if (capturedUnitData.IsToastWhenCapture > 0)
          SolvaraMonoSingleton<ChatService>.Instance.UnitBroadcast(capturedUserUnit, UserUnitChatBroadcastType.Capture);
        if (capturedUnitData.Rarity >= 3 && totalChanceEnsured >= 0.5f)
          CoreGameManager.Setup.Check.Value = true;

      }
    }

    // The drop sound plays whenever a capture happened, or when the data defines any gem or coin
    // reward, even if those rolls gave nothing.
    if (capturedUnitNum > 0 || _creepUnitData.KillGem > 0 || _creepUnitData.KillBonusCoin > 0)
      tk2dUIAudioManager.Instance.Play(_itemDropSfx);


    // The events and the death report come after all rewards have been granted.
    if (OnDeath != null)
      OnDeath(this);

    if (OnRemoveFromGame != null)
      OnRemoveFromGame(this);

    CoreGameManager.Instance.ReportCreepDeath(this);
    CoreGameMissionsController.Instance.ReportUnitDeath(this);
    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.TotalUnitsDefeated++;
    // Counts the defeat per element; Nature creeps count toward GrassUnitsDefeated.
    if (_unitData.Elem == ElementEnum.Dark)
      SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.DarkUnitsDefeated++;
    else if (_unitData.Elem == ElementEnum.Light)
      SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.LightUnitsDefeated++;
    else if (_unitData.Elem == ElementEnum.Fire)
      SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.FireUnitsDefeated++;
    else if (_unitData.Elem == ElementEnum.Water)
      SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.WaterUnitsDefeated++;
    else if (_unitData.Elem == ElementEnum.Nature)
      SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.GrassUnitsDefeated++;
  }

  void Update()
  {
    // Both bars ease a fraction of 3×deltaTime toward _curHp each frame, and both are shown as a
    // fraction of total HP.
    _hpRolledToValue = Mathf.Lerp(_hpRolledToValue, (int)_curHp, Time.deltaTime * 3);
    _hpBar.Value = _hpRolledToValue / (int)_curTotalHp;

    // The damage bar waits until one second after the last HP change, so a hit shows as a gap that
    // closes later.
    if (Time.time - _lastHpValueChangeTime > 1)
    {
      _hpDamageRollToValue = Mathf.Lerp(_hpDamageRollToValue, (int)_curHp, Time.deltaTime * 3);
      _hpDamageBar.Value = _hpDamageRollToValue / (int)_curTotalHp;
    }

    for (int i = 0; i < _FSAtkCd.Length; ++i)
    {
      // Labels that are mid-fade (alpha below 1) are left alone. Above 2 turns a label is white.
      // At 2 turns it pulses between orange and white, and at 1 or less it pulses faster between
      // red and white. _unitIdx offsets the pulse phase for each creep.
      if (_atkCdTextMeshes[i].color.a < 1.0f) continue;

      if (_FSAtkCd[i] > 2)
      {
        if (_atkCdTextMeshes[i].color != Color.white)
          _atkCdTextMeshes[i].color = Color.white;
      }
      else if (_FSAtkCd[i] > 1)
      {
        float val = (Mathf.Sin(Time.realtimeSinceStartup * 6 + _unitIdx) + 1) / 2;
        _atkCdTextMeshes[i].color = new Color(1, val / 2 + 0.5f, val, 1);
      }
      else
      {
        float val = (Mathf.Sin(Time.realtimeSinceStartup * 8 + _unitIdx) + 1) / 2;
        _atkCdTextMeshes[i].color = new Color(1, val, val, 1);
      }
    }
  }
}
