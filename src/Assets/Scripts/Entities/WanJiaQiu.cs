using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class representing a Player Unit
/// </summary>
[SelectionBase]
public class WanJiaQiu : UnitEntity
{
	/// <summary> Drag when unit is actively moving</summary>
	public static readonly float DRAG_MOVING = 0.5f;

	/// <summary> Drag for quick one-frame ease out when stopping</summary>
	private static readonly float DRAG_BRAKING = 5f;

	/// <summary> Drag when unit is stationary</summary>
	private static readonly float DRAG_STATIONARY = 3f;

	/// <summary> The base SPD to velocity.</summary>
	public static readonly int BASE_SPD_TO_VEL = 100;

	public static readonly float ATTACK_MOVE_SPD_TO_VEL_MULTIPLER = 11.5f;

	/// <summary> The sqr magnitude at which braking starts</summary>
	private static readonly float BRAKING_SQR_MAGNITUDE = 490000f;

	/// <summary> The maximum sqr magnitude for stopping</summary>
	private static readonly float STOP_SQR_MAGNITUDE = 15f * 15f;

	/// <summary> We need to separate it from the rest of the elements to prevent apparent color overlap </summary>
	public static readonly float HIT_EFFECT_Z_LAYER = -5f;

	/// <summary> The spd to move time sec</summary>
	private static readonly float SPD_TO_MOVE_TIME_SEC = 275f;

	/// <summary> The base move time</summary>
	private static readonly float BASE_MOVE_TIME = -0.75f;

	/// <summary> The min spd. Prevent extreme gimped from SPD debuff</summary>
	public static readonly int MIN_SPD = 200;

	public static readonly int MAX_SPD = 550;

	/// <summary> The drag reduction applied for each SPD above <see cref="WanJiaQiu.MAX_SPD"/> </summary>
	private static readonly float DRAG_REDUCTION_OVER_MAX_SPD = 0.00025f;

	/// <summary>
	/// A reference to this unit's <see cref="Collider"/>, specfically for casting. Usually set to always-enabled tigger colliders, to
	/// activate <see cref="OnTriggerEnter(Collider)"/> and similar methods.
	/// </summary>
	[SerializeField]
	protected Collider _colliderCast;

	[SerializeField]
	private tk2dSprite _glowSprite;

	[SerializeField]
	private TMPro.TextMeshPro _playerIdxTextMesh;

	/// <summary> The rarity5 particle system</summary>
	[SerializeField]
	private ParticleSystem _rarity5ParticleSys;

	/// <summary> The prefabs for the sprite trail</summary>
	[SerializeField]
	private TrailRenderer[] _trailPrefabs;

	/// <summary> Audio clip to play when hit wall</summary>
	[SerializeField]
	protected AudioClip _wallBounceSfx;

	/// <summary> Sound to play when a Strike is finished and being sent off </summary>
	[SerializeField]
	protected AudioClip _strikeInitSfx;

	/// <summary> Sound to play when a Strike hits a target </summary>
	[SerializeField]
	protected AudioClip _strikeHitSfx;

	/// <summary>
	/// The User Unit Data that defines this ingame unit
	/// </summary>
	private UserUnitData _userUnitData;

	/// <summary>
	/// The Friendship Skill of this ingame unit
	/// </summary>
	private FriendshipSkillBase _friendshipSkill;

	/// <summary>
	/// The Special Skill of this ingame unit
	/// </summary>
	private SpecialSkillBase _specialSkill;

	/// <summary>
	/// The Passive Skills of this ingame unit
	/// </summary>
	private PassiveSkillBase[] _passiveSkills = new PassiveSkillBase[0];

	/// <summary>
	/// Flag for whether this unit has activated its FS this turn
	/// </summary>
	private bool _isFriendshipSkillActivated;

	/// <summary>
	/// The estimated amount of time moving for this turn
	/// </summary>
	private float _moveTime;

	/// <summary>
	/// The accumulated amount of time moving for this turn
	/// </summary>
	private float _moveTimeElapsed;

	/// <summary> The sphere collider required for damage calculations </summary>
	private SphereCollider _sphereCollider;

	/// <summary> The hit prefab</summary>
	private GameObject _hitPrefab;

	/// <summary> The sprite trail</summary>
	private TrailRenderer _trailRender;

	/// <summary> Keeps track of how many times this unit riccochets this turn</summary>
	private int _oneTurnRiccochetCount;

	/// <summary>
	/// The turns left before the Special Skill can be used
	/// </summary>
	private SecuredInt _ssCooldown = 0;

	/// <summary> The most amount of unique unit-unit (excluding self) impacts carried in a single stage by the player </summary>
	private static int _oneStageMostFriendsActivated = 0;

	/// <summary> Cached rigidbody </summary>
	private Rigidbody _cachedRigidbody;

	// for auto-checking loops
	/// <summary>
	/// The last turn that this unit was pushed
	/// Used to prevent the unit from being stuck in a loop
	/// between two units
	/// </summary>
	private int _lastPushedTurn = -1;

	/// <summary>
	/// Used in move forcing check, to prevent checking for the same object in every fixedUpdate when needed
	/// </summary>
	private int _lastOverlapCheckFrame = -1;

	// Textmesh Management
	/// <summary> True if textmesh is displaying initials or player number </summary>
	private bool _isTextmeshDisplayingPlayerIdx;

	/// <summary> The number of seconds left displayed on textmesh</summary>
	private int _secsLeftDisplay;

	/// <summary> Flag for whether this unit has activated at least one move this turn </summary>
	private bool _attackMoveYetOnCurTurn = true;

	/// <summary>
	/// The fixed update enumerator to be inserted in order to deccelerate this unit
	/// </summary>
	private IEnumerator _fixedUpdateEnumerator;

	/// <summary>
	/// Gets the <see cref="HitPrefab"/>
	/// </summary>
	public GameObject HitPrefab
	{
		get { return _hitPrefab; }
	}

	/// <summary>
	/// Gets the sound to play when a Strike hits a target
	/// </summary>
	public AudioClip StrikeHitSfx
	{
		get { return _strikeHitSfx; }
	}

	/// <summary>
	/// Gets the time elapsed in this unit's current turn
	/// </summary>
	public float TimeElapsed
	{
		get
		{
			return _moveTimeElapsed;
		}
	}
	/// <summary>
	/// Whether or not this unit has activated its FSSkill this turn
	/// </summary>
	public bool IsFriendshipSkillActivated
	{
		get { return _isFriendshipSkillActivated; }
		set { _isFriendshipSkillActivated = value; }
	}

	/// <summary>
	/// When overridden in a derived class, returns the <see cref="Collider"/> associated with this class's ability to cast skills.
	/// </summary>
	/// <value>The collider cast.</value>
	public override Collider ColliderCast
	{
		get { return _colliderCast; }
	}

	/// <summary>
	/// The <see cref="TrailRenderer"/> associated with this class.
	/// </summary>
	/// <value>The trail renderer.</value>
	public TrailRenderer Trail
	{
		get { return _trailRender; }
	}

	/// <summary>
	/// Cached <see cref="Rigidbody"/> associated with this class.
	/// </summary>
	/// <value>The cached <see cref="Rigidbody"/>.</value>
	public new Rigidbody rigidbody
	{
		get
		{
			if (_cachedRigidbody == null)
			{
				_cachedRigidbody = base.rigidbody;
			}
			return _cachedRigidbody;
		}
	}

	/// <summary>
	/// Gets the unit's max hitpoints as defined by the user's data.
	/// </summary>
	/// <value>The unit's max hitpoints.</value>
	public override int UMing
	{
		get
		{
			int hpBaseToSend =
				Mathf.FloorToInt((base.UMing + _userUnitData.HpBless*AssignedUnitData.HPBlessMult) *
					UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, _userUnitData.AttrType));
			if (hpBaseToSend > 100000)
			{
				Application.Quit();
			}
			return hpBaseToSend;
		}
	}

	/// <summary>
	/// Gets the unit's max hitpoints as defined by the user's data, status, skills and fusion bonuses
	/// </summary>
	/// <value>The unit's max hitpoints.</value>
	public override int TotMing
	{
		get
		{
			int totalMing = 0;

			int unitOriginalHp = _unitData.HPBase + Mathf.FloorToInt(_unitData.HPGain*((int) _unitLvl - 1));
			totalMing += unitOriginalHp;

			// bless
			totalMing += Mathf.FloorToInt(_userUnitData.HpBless*AssignedUnitData.HPBlessMult);

			totalMing = Mathf.FloorToInt(totalMing*UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, _userUnitData.AttrType));

			// status modifiers
			totalMing += StatusControl.Parameters.HpBonus;
			totalMing += Mathf.RoundToInt(totalMing*(StatusControl.Parameters.HpMult - 1f));

			// fusion bonus
			if (CoreGameManager.Setup.TeamIdx == _teamIdx)
			{
				totalMing += Mathf.RoundToInt(unitOriginalHp*CoreGameManager.Setup.HpBonusMultiplier);
			}

			// arena-duel bonus
			if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
			{
				if (CoreGameManager.Setup.TeamIdx == _teamIdx)
				{
					totalMing +=
						Mathf.RoundToInt(unitOriginalHp*
							SolvaraMonoSingleton<ArenaService>.Instance.CalBonusHpMultiplier(
								SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl()));
				}
				else
				{
					totalMing +=
						Mathf.RoundToInt(unitOriginalHp*SolvaraMonoSingleton<ArenaService>.Instance.CalBonusHpMultiplier(CoreGameManager.Setup.OpponentLevel));
				}
			}

			return totalMing;
		}
	}

	/// <summary>
	/// Gets the unit's curhp as defined by the user's data.
	/// </summary>
	/// <value>The unit's current hitpoints.</value>
	public override int CurHp
	{
		get
		{
			if (TeamIndex == 1)
			{
				return SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP;
			}
			else
			{
				return SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP;
			}
		}
		set
		{
			// festering should not be able to heal the unit
			if (StatusControl.Parameters.FesterStack > 0)
			{
				if (TeamIndex == 1 && value > SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP
					|| TeamIndex == 2 && value > SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP)
				{
					return;
				}
			}

			if (TeamIndex == 1)
			{
				SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP = value;
			}
			else
			{
				SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP = value;
			}
		}
	}

	/// <summary>
	/// Gets the unit's max team health as defined by the user's data.
	/// </summary>
	/// <value>The unit's max team health.</value>
	public int TotalTeamHp
	{
		get
		{
			if (TeamIndex == 1)
			{
				return SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP;
			}
			else
			{
				return SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP;
			}
		}
	}

	/// <summary>
	/// Gets the unit's attack as defined by the user's data.
	/// </summary>
	/// <value>The unit's attack.</value>
	public override int UGongJi
	{
		get
		{
			int atkBaseToSend =
				Mathf.FloorToInt((base.UGongJi + _userUnitData.AtkBless*AssignedUnitData.AtkBlessMult) *
					UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, _userUnitData.AttrType));
			if (atkBaseToSend > 10000)
			{
				Application.Quit();
			}
			return atkBaseToSend;
		}
	}

	/// <summary>
	/// Gets the unit's attack as defined by the user's data, status and fusion bonuses
	/// </summary>
	/// <value>The unit's attack.</value>
	public override int TotGongJi
	{
		get
		{
			int totalGongJi = 0;

			int unitOriginalGongJi = _unitData.AtkBase + Mathf.FloorToInt(_unitData.AtkGain*((int) _unitLvl - 1));
			totalGongJi += unitOriginalGongJi;

			// bless
			totalGongJi += Mathf.FloorToInt(_userUnitData.AtkBless*AssignedUnitData.AtkBlessMult);

			totalGongJi = Mathf.FloorToInt(totalGongJi*UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, _userUnitData.AttrType));

			// status modifiers
			totalGongJi += StatusControl.Parameters.AtkBonus;
			totalGongJi += Mathf.RoundToInt(totalGongJi*(StatusControl.Parameters.AtkMult - 1f));

			// fusion bonus
			if (CoreGameManager.Setup.TeamIdx == _teamIdx)
			{
				totalGongJi += Mathf.FloorToInt(unitOriginalGongJi*CoreGameManager.Setup.AtkBonusMultiplier);
			}

			// No negative attk
			totalGongJi = Mathf.Max(totalGongJi, 0);

			return totalGongJi;
		}
	}

	/// <summary>
	/// Gets the unit's speed as defined by the user's data.
	/// </summary>
	/// <value>The unit's speed.</value>
	public override int USuDu
	{
		get
		{
			int spdBaseToSend =
				Mathf.RoundToInt((base.USuDu + _userUnitData.SpdBless*AssignedUnitData.SpdBlessMult) *
					UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, _userUnitData.AttrType));
			if (spdBaseToSend > 10000)
			{
				Application.Quit();
			}
			return spdBaseToSend;
		}
	}

	/// <summary>
	/// Gets the unit's speed as defined by the user's data and status.
	/// </summary>
	/// <value>The unit's speed.</value>
	public override int TotSuDu
	{
		get
		{
			int totalSuDu =
				Mathf.RoundToInt(
					(_unitData.SpdBase + Mathf.FloorToInt(_unitData.SpdGain*((int) _unitLvl - 1)) + StatusControl.Parameters.SpdBonus +
						_userUnitData.SpdBless*AssignedUnitData.SpdBlessMult)*
						UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, _userUnitData.AttrType)*StatusControl.Parameters.SpdMult);
			totalSuDu = Mathf.Max(totalSuDu, 0);
			if (totalSuDu > 10000)
			{
				Application.Quit();
			}
			return totalSuDu;
		}
	}

	/// <summary>
	/// Gets the unit's recovery as defined by the user's data.
	/// </summary>
	/// <value>The unit's recovery.</value>
	public override int UHuiFu
	{
		get
		{
			int recBaseToSend =
				Mathf.RoundToInt((base.UHuiFu + _userUnitData.RecBless*AssignedUnitData.RecBlessMult) *
					UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, _userUnitData.AttrType));
			if (recBaseToSend > 10000)
			{
				Application.Quit();
			}
			return recBaseToSend;
		}
	}

	/// <summary>
	/// Gets the unit's recovery as defined by the user's data and status.
	/// </summary>
	/// <value>The unit's recovery.</value>
	public override int TotHuiFu
	{
		get
		{
			int totalHuiFu =
				Mathf.RoundToInt(
					(_unitData.RecBase + Mathf.FloorToInt(_unitData.RecGain*((int) _unitLvl - 1)) + StatusControl.Parameters.RecBonus +
						_userUnitData.RecBless*AssignedUnitData.RecBlessMult)*
						UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, _userUnitData.AttrType)*StatusControl.Parameters.RecMult);
			totalHuiFu = Mathf.Max(totalHuiFu, 0);
			if (totalHuiFu > 10000)
			{
				Application.Quit();
			}
			return totalHuiFu;
		}
	}

	/// <summary>
	/// Gets the user unit data. This is where it is initialised and only here.
	/// </summary>
	/// <value>The assigned user unit data.</value>
	public UserUnitData AssignedUserUnitData
	{
		get { return _userUnitData; }
	}

	/// <summary>
	/// Gets or sets the turns left before you can activate the SSSkill
	/// </summary>
	/// <value>The ss cooldown.</value>
	public int SpecialSkillTurnsBeforeUsable
	{
		get { return _ssCooldown; }
		set
		{
			if (_specialSkill == null)
			{
				return;
			}
			_ssCooldown = Mathf.Min(_specialSkill.Cooldown, value);
		}
	}

	/// <summary>
	/// Flag for whether this unit has made a move this turn
	/// Sets the flag for whether this unit has made a move this turn
	/// </summary>
	public bool HasMadeMoveYet
	{
		get
		{
			return _attackMoveYetOnCurTurn;
		}
		set
		{
			_attackMoveYetOnCurTurn = value;
		}
	}

	/// <summary>
	/// The <see cref="UnityEngine.SphereCollider"/> associated with this unit
	/// </summary>
	/// <value>The sphere collider.</value>
	public SphereCollider ColliderSphere
	{
		get
		{
			if (_sphereCollider == null)
			{
				_sphereCollider = collider as SphereCollider;
			}
			return _sphereCollider;
		}
	}

	/// <summary>
	/// <c>true</c> if this object is active; otherwise, <c>false</c>.
	/// </summary>
	/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
	public override bool IsActive
	{
		get
		{
			float sqrMag = _mvtControl.velocity.sqrMagnitude;
			if (sqrMag >= STOP_SQR_MAGNITUDE)
			{
				return true;
			}
			if (StatusControl.Parameters.StunStack > 0 && sqrMag <= 1f)
			{
				return false;
			}
			if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this && !_attackMoveYetOnCurTurn)
			{
				return true;
			}
			if (_isFriendshipSkillActivated && _friendshipSkill != null && _friendshipSkill.IsActive)
			{
				return true;
			}
			if (_friendshipSkill != null && _friendshipSkill.IsActive)
			{
				return true;
			}
			if (_passiveSkills != null)
			{
				for (int i = 0; i < _passiveSkills.Length; i++)
				{
					if (_passiveSkills[i].IsActive)
					{
						return true;
					}
				}
			}
			if (_statusController.IsActive)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Gets the SS skill base.
	/// </summary>
	/// <value>The SS skill base.</value>
	public SpecialSkillBase SSSkillBase
	{
		get { return _specialSkill; }
	}

	/// <summary>
	/// Gets the FS skill.
	/// </summary>
	/// <value>The FS skill.</value>
	public FriendshipSkillBase FSSkill
	{
		get { return _friendshipSkill; }
	}

	public void Init(int teamIdx, int unitIdx, UnitData unitData, UserUnitData playerUnitData)
	{
		_userUnitData = playerUnitData;

		// Needed to show overlaps
		Vector3 pos = _sprite.transform.localPosition;
		pos.z = (4 - unitIdx)*-0.1f;
		_sprite.transform.localPosition = pos;

		pos = _glowSprite.transform.localPosition;
		pos.z = (4 - unitIdx)*0.1f + 0.01f;
		_glowSprite.transform.localPosition = pos;

		if (unitData.Rarity >= 5)
		{
			_rarity5ParticleSys.Play();
		}

		// Init parameters
		Init(teamIdx, unitIdx, unitData, _userUnitData.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl));

		if (_sphereCollider == null)
		{
			_sphereCollider = collider as SphereCollider;
		}

		var discSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit(playerUnitData.UnitNum);
		_sprite.sprite = discSprite;
		_shadow.sprite = discSprite;

		Vector2 spriteHalf = _sprite.sprite.bounds.size;
		float uScale = unitData.Radius/((spriteHalf.x + spriteHalf.y)*0.25f);
		_sprite.transform.localScale = new Vector3(uScale, uScale, 1f);
		_shadow.transform.localScale = new Vector3(uScale, uScale*0.35f, 1);
		_shadow.transform.localPosition = new Vector3(0f, -unitData.Radius*0.85f, _shadow.transform.localPosition.z);

		if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
		{
			if (teamIdx != CoreGameManager.Setup.TeamIdx)
			{
				_glowSprite.SetSprite("unitHighlightRemote");
				Color tintTo = SolvaraColor.Red;
				tintTo.a = _glowSprite.color.a;
				_glowSprite.color = tintTo;

				Vector2 spriteSizeDefault = _glowSprite.CurrentSprite.boundsData[1];
				uScale = unitData.Radius/spriteSizeDefault.x*3f;
				_glowSprite.scale = (Vector3) new Vector2(uScale, uScale);

				Go.to(_glowSprite.transform, 10f, new TweenConfig().localRotation(new Vector3(0, 0, -360), false).setIterations(-1));
			}
			else
			{
				Vector2 spriteSizeDefault = _glowSprite.CurrentSprite.boundsData[1];
				uScale = unitData.Radius/spriteSizeDefault.x*2.75f;
				_glowSprite.scale = (Vector3) new Vector2(uScale, uScale);
			}
		}
		else
		{
			Vector2 spriteSizeDefault = _glowSprite.CurrentSprite.boundsData[1];
			uScale = unitData.Radius/spriteSizeDefault.x*2.75f;
			_glowSprite.scale = (Vector3) new Vector2(uScale, uScale);
		}

		Vector3 newPos = _statusDisplayRootNode.transform.localPosition;
		newPos.y = unitData.Radius;
		_statusDisplayRootNode.transform.localPosition = newPos;

		_statusDisplayRootNode.SetActive(false);

		newPos = _playerIdxTextMesh.transform.localPosition;
		newPos.y = -unitData.Radius;
		_playerIdxTextMesh.transform.localPosition = newPos;

		_sphereCollider.radius = unitData.Radius*0.9f;
		SphereCollider sphereColliderCast = _colliderCast as SphereCollider;
		sphereColliderCast.radius = unitData.Radius*0.9f;

		_mvtControl.drag = DRAG_STATIONARY;

		_hitPrefab = Resources.Load("hitFx/" + _unitData.HitEffect) as GameObject;

		if (_hitPrefab != null)
		{
			ObjectPoolManager.CreatePool(_hitPrefab, poolCapacity: 5, allowOverflow: false);
		}


		UpdateTimeLeftAndPlayerTurnText(false);

		// resets per stage
		_oneStageMostFriendsActivated = 0;

		// Init trail
		_trailRender =
			Instantiate(_trailPrefabs[(int) unitData.Elem], transform.position + new Vector3(0, 0, 0.01f), Quaternion.identity) as
				TrailRenderer;
		_trailRender.transform.parent = transform;
	}

	public void InitSkillAndStatus()
	{
		// Load and initialise Friendship Skill
		if (_unitData.FS.Length > 0)
		{
			UnityEngine.Object loadedFsSkill = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, _unitData.FS);
			if (loadedFsSkill != null)
			{
				_friendshipSkill = Instantiate(loadedFsSkill) as FriendshipSkillBase;
				// Instantiate appends "(Clone)" to the name; keep the original name.
				_friendshipSkill.name = loadedFsSkill.name;
				_friendshipSkill.Init(this, _userUnitData.FSLvl);
			}
		}
		// Load and initialise Special Skill
		if (_unitData.SS.Length > 0)
		{
			UnityEngine.Object loadedSsSkill = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ss, _unitData.SS);
			if (loadedSsSkill != null)
			{
				_specialSkill = Instantiate(loadedSsSkill) as SpecialSkillBase;
				_specialSkill.Init(this, _userUnitData.SSLvl);

				// Instantiate appends "(Clone)" to the name; keep the original name.
				_specialSkill.name = loadedSsSkill.name;
				if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
				{
					SpecialSkillTurnsBeforeUsable = (_specialSkill.Cooldown + 1)/2;
				}
				else
				{
					SpecialSkillTurnsBeforeUsable = _specialSkill.Cooldown;
				}
			}
		}
		// Load and initialise Passive Skill
		if (_unitData.Passives != null)
		{
			List<PassiveSkillBase> inPassives = new List<PassiveSkillBase>(_unitData.Passives.Length);
			for (int i = 0; i < _unitData.Passives.Length; i++)
			{
				UnityEngine.Object loadedPsSkill = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ps, _unitData.Passives[i]);
				if (loadedPsSkill != null)
				{
					PassiveSkillBase skillToAdd = Instantiate(loadedPsSkill) as PassiveSkillBase;
					// Instantiate appends "(Clone)" to the name; keep the original name.
					skillToAdd.name = loadedPsSkill.name;
					inPassives.Add(skillToAdd);

					int pSLvl = _userUnitData.GetPSLvl(i);
					skillToAdd.Init(this, pSLvl);
				}
			}
			_passiveSkills = inPassives.ToArray();
		}
	}

	public override void UpdateStartTurn()
	{
		base.UpdateStartTurn();

		_isFriendshipSkillActivated = false;
		_moveTime = 0f;

		// notify changes only on self turn start
		if (_ssCooldown > 0)
		{
			if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx == _teamIdx)
			{
				if (_teamIdx == 1 && SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber > 0 ||
					_teamIdx == 2 && SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber >= 0)
				{
					// for PvE, Special Skill TTL only reduces when player has done damage from the prior turn
					if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel
						|| SolvaraMonoSingleton<UIToastController>.Instance.PlayerLastTurnDmg > 0)
					{
						_ssCooldown = _ssCooldown - 1;
					}
				}
			}
		}

		_oneTurnRiccochetCount = 0;

		// Set velocity to 0 just in case.
		_mvtControl.velocity = Vector3.zero;

		if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this)
		{
			_attackMoveYetOnCurTurn = false;
			_mvtControl.drag = DRAG_MOVING;
		}
		else
		{
			// To prevent these items from being checked
			_attackMoveYetOnCurTurn = true;
			_mvtControl.drag = DRAG_STATIONARY;
		}
	}

	public override void UpdateEndTurn()
	{
		base.UpdateEndTurn();

		_mvtControl.velocity = Vector3.zero;

		// Deactivate SSSkill
		if (_specialSkill != null && _specialSkill.IsActive)
		{
			_specialSkill.Deactivate();
		}
	}

	/// <summary>
	/// Activates the friend skill.
	/// </summary>
	/// <returns><c>true</c>, if friend skill was activated, <c>false</c> otherwise.</returns>
	public bool ActivateFriendSkill(UnitEntity originator = null)
	{
		// Don't activate control flip, only activate once per turn
		// Also don't activate when stunned
		if (_statusController.Parameters.StunStack > 0)
		{
			return false;
		}
		if (_isFriendshipSkillActivated)
		{
			return false;
		}

		_isFriendshipSkillActivated = true;
		if (_friendshipSkill != null)
		{
			if (BeforeFSActivate != null)
			{
				BeforeFSActivate(_friendshipSkill, originator);
			}
			_friendshipSkill.Activate();

			// update value for friends activated
			++_oneStageMostFriendsActivated;
			if (_oneStageMostFriendsActivated > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostFriendsActivated)
			{
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostFriendsActivated =
					_oneStageMostFriendsActivated;
			}
		}

		if (AfterFSActivate != null)
		{
			AfterFSActivate(this);
		}
		return true;
	}

	/// <summary>
	/// Activates the special skill.
	/// </summary>
	public void ActivateSpecialSkill()
	{
		if (SpecialSkillTurnsBeforeUsable > 0)
		{
			return;
		}

		if (_specialSkill == null)
		{
			return;
		}

		Coroutine timeSizeInAnimationInSecs = SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowActivateSS(this);

		if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
		{
			// in PVP, reduce cd by 1 at the user's turn start. To not penalise odd numbers, give PVP users a head start.
			SpecialSkillTurnsBeforeUsable = (_specialSkill.Cooldown + 1)/2;
		}
		else
		{
			SpecialSkillTurnsBeforeUsable = _specialSkill.Cooldown;
		}
		StartCoroutine(WaitForActivateSSAnimationCoroutine(timeSizeInAnimationInSecs));

		SolvaraMonoSingleton<CoreGameMissionsController>.Instance.ReportActivateSS(this);

		if (_teamIdx == CoreGameManager.Setup.TeamIdx)
		{
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.ActiveSkillActivations++;
		}
	}

	private IEnumerator WaitForActivateSSAnimationCoroutine(Coroutine activateSSCoroutine)
	{
		_specialSkill.ActivateAura();
		yield return activateSSCoroutine;
		_specialSkill.Activate();
		if (AfterSSActivate != null)
		{
			AfterSSActivate(_specialSkill);
		}
	}

	/// <summary>
	/// Whether or not this unit can be pushed (for pushing(X) only)
	/// </summary>
	/// <value><c>true</c> if pushable; otherwise, <c>false</c>.</value>
	public bool Pushable
	{
		get { return _lastPushedTurn != SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber; }
	}

	/// <summary>
	/// Push the unit using the specified incoming velocity and affect flag.
	/// </summary>
	/// <param name="incomingVelocity">Incoming velocity.</param>
	/// <param name="mainUnitPush">If set to <c>true</c> main unit push.</param>
	public void Push(Vector2 incomingVelocity, bool mainUnitPush = false)
	{
		// Prevent loops from being formed with two units continuously pushing one another back and forth
		if (_lastPushedTurn == SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
		{
			return;
		}
		_lastPushedTurn = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;

		_mvtControl.velocity = incomingVelocity
			*StatusControl.Parameters.FriendPushStrength
			*Mathf.Clamp01((float) Mathf.Max(TotSuDu, MIN_SPD)/USuDu);
	}

	/// <summary>
	/// Sets the velocity multiplier based on the current velocity
	/// </summary>
	/// <param name="mult">The multiplier.</param>
	public override void SetVelocityMultBasedOnCur(float mult01, bool affectMoveTime = false)
	{
		_mvtControl.velocity *= mult01;
		if (affectMoveTime)
		{
			_moveTime *= mult01;
		}
	}

	/// <summary>
	/// Sets the velocity multiplier based on Max SPD
	/// </summary>
	/// <param name="mult01">The mult01.</param>
	public void SetVelocityMultBasedOnMax(float mult01)
	{
		int spdBaseToUse = Mathf.Max(0, TotSuDu + BASE_SPD_TO_VEL);
		int vel = Mathf.Clamp(Mathf.FloorToInt(spdBaseToUse*mult01), MIN_SPD, MAX_SPD);

		_mvtControl.velocity = _mvtControl.velocity.normalized*vel*ATTACK_MOVE_SPD_TO_VEL_MULTIPLER;
		_moveTime = (TotSuDu/SPD_TO_MOVE_TIME_SEC + BASE_MOVE_TIME)*mult01;
		_moveTimeElapsed = 0f;
	}

	/// <summary>
	/// Adds a velocity multiplier based on Max SPD
	/// </summary>
	/// <param name="mult">The multiplier.</param>
	public void AddVelocityMultBasedOnMax(float mult01)
	{
		int spdBaseToUse = Mathf.Max(0, TotSuDu + BASE_SPD_TO_VEL);
		int clampedVel = Mathf.Clamp(spdBaseToUse, MIN_SPD, MAX_SPD);
		float velToAdd = clampedVel*mult01*ATTACK_MOVE_SPD_TO_VEL_MULTIPLER;
		float curMag = _mvtControl.velocity.magnitude;
		if (curMag + velToAdd < 0)
		{
			_mvtControl.velocity = Vector3.zero;
			_moveTime = 0;
		}
		else
		{
			_mvtControl.velocity = (_mvtControl.velocity/curMag)*Mathf.Min(curMag + velToAdd, MAX_SPD*ATTACK_MOVE_SPD_TO_VEL_MULTIPLER);

			float moveTimeToSet;
			moveTimeToSet = (TotSuDu/SPD_TO_MOVE_TIME_SEC + BASE_MOVE_TIME)*mult01;
			if (mult01 > 0)
			{
				_moveTime += Mathf.Max(moveTimeToSet, 0);
			}
			else
			{
				_moveTime += Mathf.Min(moveTimeToSet, 0);
			}
			_moveTimeElapsed = Mathf.Max(_moveTimeElapsed - moveTimeToSet, 0);
		}
	}

	/// <summary>
	/// Move the unit by force by adding velocity to the unit's current state.
	/// </summary>
	/// <param name="directionNormalised">Direction normalised.</param>
	/// <param name="power01">Power01. Ranges from 0 to 1</param>
	public void AttackMove(Vector2 directionNormalised, float power01, bool ignoreCheck = false)
	{
		// check if this unit has already moved 
		if (!ignoreCheck)
		{
			if (_attackMoveYetOnCurTurn)
			{
				return;
			}

			_attackMoveYetOnCurTurn = true;
		}

		if (power01 <= 0)
		{
			return;
		}

		if (OnUnitAttackMove != null)
		{
			OnUnitAttackMove(power01);
		}
		tk2dUIAudioManager.Instance.Play(_strikeInitSfx);

		// Check for excess SPD over the maximum, to apply drag reduction effect
		int spdBaseToUse = Mathf.Max(0, USuDu + BASE_SPD_TO_VEL);
		int vel = Mathf.Clamp(spdBaseToUse, MIN_SPD, MAX_SPD);
		int excessSpd = spdBaseToUse - vel;
		float movingDrag = Math.Max(DRAG_MOVING - DRAG_REDUCTION_OVER_MAX_SPD*excessSpd, 0.1f);

		_mvtControl.velocity = directionNormalised*vel*power01*ATTACK_MOVE_SPD_TO_VEL_MULTIPLER;
		_moveTime = (TotSuDu/SPD_TO_MOVE_TIME_SEC + BASE_MOVE_TIME)*power01;

		if (_fixedUpdateEnumerator != null)
		{
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.RemoveFixedEnumerator(_fixedUpdateEnumerator);
		}

		_fixedUpdateEnumerator = AttackMoveDragCoroutine(movingDrag);
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(_fixedUpdateEnumerator);
	}

	private IEnumerator AttackMoveDragCoroutine(float movingDrag)
	{
		_moveTimeElapsed = 0f;
		float sqrMagnitude = 0f;
		while ((sqrMagnitude = _mvtControl.velocity.sqrMagnitude) >= STOP_SQR_MAGNITUDE)
		{
			if (_moveTimeElapsed > _moveTime || sqrMagnitude < BRAKING_SQR_MAGNITUDE)
			{
				_mvtControl.drag = DRAG_BRAKING;
			}
			else
			{
				_mvtControl.drag = movingDrag;
			}

			yield return null;
			_moveTimeElapsed += Time.fixedDeltaTime;
		}

		_mvtControl.drag = DRAG_STATIONARY;
		_mvtControl.velocity = Vector3.zero;
	}

	/// <summary>
	/// Adds a riccochet count and updates the persistent data's records
	/// </summary>
	private void UpdateRiccochetCount()
	{
		if (!SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit)
		{
			return;
		}
		++_oneTurnRiccochetCount;

		// Update persistent data #526
		if (_oneTurnRiccochetCount > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneTurnMostRicochets)
		{
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneTurnMostRicochets = _oneTurnRiccochetCount;
		}
	}

	/// <summary>
	/// Updates the textmesh gameobject's number and player idx
	/// </summary>
	/// <param name="forceRefresh"></param>
	public void UpdateTimeLeftAndPlayerTurnText(bool forceRefresh = false)
	{
		if (CoreGameManager.Setup.GameMode == GameModeEnum.SinglePlayerPve || CoreGameManager.Setup.GameMode == GameModeEnum.Arena)
		{
			if (_playerIdxTextMesh.gameObject.activeSelf)
			{
				_playerIdxTextMesh.gameObject.SetActive(false);
			}
		}
		else if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
		{
			if (_teamIdx == 1)
			{
				_playerIdxTextMesh.color = SolvaraColor.PlayersColor[CoreGameManager.Setup.Team1UnitsPlayerIdx[_unitIdx]];
			}
			else
			{
				_playerIdxTextMesh.color = SolvaraColor.PlayersColor[CoreGameManager.Setup.Team2UnitsPlayerIdx[_unitIdx]];
			}

			if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this
				&& SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit && !HasMadeMoveYet)
			{
				int secsLeft = SolvaraMonoSingleton<CoreGameManager>.Instance.SecsLeftForTurn;
				if (_secsLeftDisplay != secsLeft)
				{
					// ASSUMPTION: Only changes once per second
					_playerIdxTextMesh.text = secsLeft.ToString();

					_secsLeftDisplay = secsLeft;
				}

				_isTextmeshDisplayingPlayerIdx = false;
				return;
			}

			if (!_isTextmeshDisplayingPlayerIdx || forceRefresh)
			{
				if (_teamIdx == 1)
				{
					_playerIdxTextMesh.text = "P" + (CoreGameManager.Setup.Team1UnitsPlayerIdx[_unitIdx] + 1);
				}
				else
				{
					_playerIdxTextMesh.text = "P" + (CoreGameManager.Setup.Team2UnitsPlayerIdx[_unitIdx] + 1);
				}

				_isTextmeshDisplayingPlayerIdx = true;
			}
		}
	}

	/// <summary>
	/// Takes the specified damage.
	/// </summary>
	public override void TakeDamage(DamageObject damage)
	{
		base.TakeDamage(damage);
	}

	/// <summary>
	/// Refreshes the unit's setup from the references imported after load
	/// </summary>
	public void RefreshFromLoadState()
	{
		StatusControl.ReInitialiseStatuses();
		if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this)
		{
			_attackMoveYetOnCurTurn = false;
			_mvtControl.drag = DRAG_MOVING;
		}
		else
		{
			// To prevent these items from being checked
			_attackMoveYetOnCurTurn = true;
			_mvtControl.drag = DRAG_STATIONARY;
		}
	}

	/// <summary>
	/// Plays the dead animation
	/// </summary>
	public void AnimateDead()
	{
		_tweenfloatSpriteAnimation = false;
		_mvtControl.velocity = Vector3.zero;
		Go.to(_spriteParentTransform, 0.2f, new TweenConfig().localPosition(new Vector3(0f, 100f, 0f), false).setEaseType(EaseType.CubicOut));
		Go.to(_spriteParentTransform, 0.2f,
			new TweenConfig().localPosition(Vector3.zero, false).setEaseType(EaseType.CubicIn).setDelay(0.2f));
		Go.to(_spriteParentTransform, 0.4f, new TweenConfig().localRotation(new Vector3(0f, 0f, -90f), false).setEaseType(EaseType.QuadIn));
		Go.to(_sprite, 0.4f, new TweenConfig().addTweenProperty(new SolvaraGoKitUnitySpriteColorTweenProperty(Color.grey)));
	}

	/// <summary>
	/// Plays the revive animation.
	/// </summary>
	public void AnimateRevive()
	{
		Go.to(_spriteParentTransform, 0.25f, new TweenConfig().localPosition(new Vector3(0f, 150f, 0f), false).setEaseType(EaseType.CubicOut));
		Go.to(_spriteParentTransform, 0.25f, new TweenConfig().localPosition(Vector3.zero, false).setEaseType(EaseType.CubicIn).setDelay(0.25f));
		Go.to(_sprite, 0.25f, new TweenConfig().addTweenProperty(new SolvaraGoKitUnitySpriteColorTweenProperty(Color.white)));

		Tween tween = Go.to(_spriteParentTransform, 0.50f, new TweenConfig().localRotation(Vector3.zero, false).setEaseType(EaseType.CubicIn));
		tween.setOnCompleteHandler((obj) => { StartCoroutine(FloatSpriteAnimationCoroutine()); });
	}

	/// <summary>
	/// Fixed update for physics
	/// </summary>
	private void FixedUpdate()
	{
		_mvtControl.MyFixedUpdate();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (SolvaraMonoSingleton<CoreGameManager>.Instance.PhysicsIgnoreFrame >= SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.FrameCount)
		{
			return;
		}

		WanJiaQiu playerUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderPlayerUnit(other);
		if (playerUnit != null && playerUnit.TeamIndex == _teamIdx && playerUnit != SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
		{
			if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx == playerUnit.TeamIndex)
			{
				playerUnit.ActivateFriendSkill(this);
			}

			if (playerUnit.Pushable)
			{
				Vector3 incomingVelocity = transform.position - _mvtControl.velocity*Time.fixedDeltaTime;
				Vector2 vectorToPush = playerUnit.transform.position - incomingVelocity;
				playerUnit.Push(vectorToPush*_mvtControl.velocity.magnitude/vectorToPush.magnitude,
					SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this);

				if (CollidedWithUserUnit != null)
				{
					Vector2 closestPoint = other.ClosestPointOnBounds(incomingVelocity);
					CollidedWithUserUnit(playerUnit, closestPoint);
				}
			}
			else
			{
				if (CollidedWithUserUnit != null)
				{
					Vector2 closestPoint = other.ClosestPointOnBounds(playerUnit.transform.position);
					CollidedWithUserUnit(playerUnit, closestPoint);
				}
			}
			return;
		}

		CreepUnit creepUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCreepUnit(other);
		UnitEntity unit = null;
		if (creepUnit != null)
		{
			unit = creepUnit;
		}
		else if (playerUnit != null && playerUnit.TeamIndex != _teamIdx)
		{
			unit = playerUnit;
		}

		if (unit != null)
		{
			Vector3 persistedVelocity = _mvtControl.velocity;
			Vector3 originalPos = transform.position - _mvtControl.velocity*Time.fixedDeltaTime;
			Vector2 halfDimension = unit.collider.bounds.extents;
			Vector3 difference = originalPos - unit.transform.position;
			if (Debug.isDebugBuild)
			{
				Debug.DrawLine(transform.position, unit.transform.position, Color.white, 1);
			}
			// Lock axis
			if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this && StatusControl.Parameters.FlyingStack <= 0
			    || SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit != this)
			{
				if (Mathf.Abs(difference.x) - halfDimension.x > Math.Abs(difference.y) - halfDimension.y)
				{
					if (difference.x > 0 && persistedVelocity.x < 0 || difference.x < 0 && persistedVelocity.x > 0)
					{
						persistedVelocity.x *= -1;
					}
				}
				else if (difference.y > 0 && persistedVelocity.y < 0 || difference.y < 0 && persistedVelocity.y > 0)
				{
					persistedVelocity.y *= -1;
				}
			}

			_mvtControl.velocity = persistedVelocity;
			if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this)
			{
				SetVelocityMultBasedOnCur(StatusControl.Parameters.SpeedMultPerEnemyHit);

				Vector2 closestPoint = other.ClosestPointOnBounds(originalPos);

				tk2dUIAudioManager.Instance.Play(_strikeHitSfx);
				DamageObject damageToDeal = CreateDamageObj(unit, closestPoint, 1f, DamageType.Strike);
				if (BeforeStrikeHit != null)
				{
					BeforeStrikeHit(damageToDeal);
				}
				DealDamageToTargetInDmgObj(damageToDeal);
				if (AfterStrikeHit != null)
				{
					AfterStrikeHit(damageToDeal);
				}

				if (persistedVelocity.sqrMagnitude > 2000*1000)
				{
					SolvaraMonoSingleton<UIToastController>.Instance.StrikeSlowMotion();
					SolvaraMonoSingleton<GameField>.Instance.ShakeField(15f);
				}

				if (_hitPrefab != null)
				{
					GameObject hitFx = ObjectPoolManager.InstantiateGO(_hitPrefab, new Vector3(closestPoint.x, closestPoint.y, HIT_EFFECT_Z_LAYER), Quaternion.identity);

					PooledAnimationEffect pae = hitFx.GetComponent<PooledAnimationEffect>();
					pae.transform.position = new Vector3(closestPoint.x, closestPoint.y, HIT_EFFECT_Z_LAYER);
					pae.Activate();
				}

				UpdateRiccochetCount();
			}

			// recalculate x-y so that it doesn't overlap witht the creep unit
			// only for other units, not our strike on enemy
			if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit != this && creepUnit != null)
			{
				// only do once each physics frame (if either one has been moved, skip)
				if (Time.frameCount - _lastOverlapCheckFrame > 5)
				{
					difference.z = 0f;
					float totalRadius = creepUnit.AssignedCreepUnitData.Radius + _unitData.Radius;
					Vector3 newPosition = creepUnit.transform.localPosition + difference.normalized*totalRadius;
					newPosition.z = transform.localPosition.z;
					transform.localPosition = newPosition;
				}
				_lastOverlapCheckFrame = Time.frameCount;
			}
			if (CollidedWithEnemyUnit != null)
			{
				Vector2 closestPoint = other.ClosestPointOnBounds(originalPos);
				CollidedWithEnemyUnit(unit, closestPoint);
			}

			return;
		}

		WallEntity wall = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderWallEntity(other);
		if (wall != null)
		{
			tk2dUIAudioManager.Instance.Play(_wallBounceSfx);
			Vector3 persistedVelocity = _mvtControl.velocity;
			if (wall.PushAxis.x != 0f && Mathf.Sign(persistedVelocity.x) != Mathf.Sign(wall.PushAxis.x))
			{
				persistedVelocity.x *= -1f;
			}
			if (wall.PushAxis.y != 0f && Math.Sign(persistedVelocity.y) != Mathf.Sign(wall.PushAxis.y))
			{
				persistedVelocity.y *= -1f;
			}

			_mvtControl.velocity = persistedVelocity;
			SetVelocityMultBasedOnCur(StatusControl.Parameters.SpeedLossPerWallHit);

			if (CollidedWithWall != null && SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this)
			{
				CollidedWithWall(transform.position);
			}

			UpdateRiccochetCount();
		}

		// Activate deposit
		if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this)
		{
			if (_mvtControl.velocity.sqrMagnitude > 25f)
			{
				DepositEntity depositEntity = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderDepositEntity(other);
				if (depositEntity != null)
				{
					if (BeforeActivateDeposit != null)
					{
						BeforeActivateDeposit(depositEntity);
					}
					depositEntity.Activate(this);
				}
			}
		}

		if (AfterTriggerEnter != null)
		{
			AfterTriggerEnter(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (SolvaraMonoSingleton<CoreGameManager>.Instance.PhysicsIgnoreFrame == Time.frameCount)
		{
			return;
		}

		// Activate deposit
		if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this)
		{
			if (_mvtControl.velocity.sqrMagnitude > 25f)
			{
				DepositEntity depositEntity = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderDepositEntity(other);
				if (depositEntity != null)
				{
					if (BeforeActivateDeposit != null)
					{
						BeforeActivateDeposit(depositEntity);
					}
					depositEntity.Activate(this);
				}
			}
		}

		if (AfterTriggerEnter != null)
		{
			AfterTriggerEnter(other);
		}
	}

	private void OnTriggerStay(Collider other)
	{
		// Sometimes the ball will get stuck in the wall when it's triggered and activated from the side.
		// not just when the main unit is passive. Also applies to creep units.
		// Prevent that from happening
		WallEntity wall = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderWallEntity(other);
		if (wall != null && other.isTrigger)
		{
			Vector3 persistedVelocity = _mvtControl.velocity;
			if (wall.PushAxis.x != 0f && Mathf.Sign(persistedVelocity.x) != Mathf.Sign(wall.PushAxis.x))
			{
				persistedVelocity.x *= -1f;
			}
			if (wall.PushAxis.y != 0f && Math.Sign(persistedVelocity.y) != Mathf.Sign(wall.PushAxis.y))
			{
				persistedVelocity.y *= -1f;
			}

			_mvtControl.velocity = persistedVelocity;
			return;
		}

		WanJiaQiu playerUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderPlayerUnit(other);
		if (playerUnit != null && playerUnit.TeamIndex == _teamIdx && playerUnit != SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit
			&& playerUnit.Pushable)
		{
			if (_mvtControl.velocity.sqrMagnitude > 25f)
			{
				if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx == playerUnit.TeamIndex)
				{
					playerUnit.ActivateFriendSkill(this);
				}
				Vector3 incomingVelocity = transform.position - _mvtControl.velocity*Time.fixedDeltaTime;
				Vector2 vectorToPush = playerUnit.transform.position - incomingVelocity;
				playerUnit.Push(vectorToPush*_mvtControl.velocity.magnitude/vectorToPush.magnitude,
					SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this);
				return;
			}
		}

		CreepUnit creepUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCreepUnit(other);
		UnitEntity unit = null;
		if (creepUnit != null)
		{
			unit = creepUnit;
		}
		else if (playerUnit != null && playerUnit.TeamIndex != _teamIdx)
		{
			unit = playerUnit;
		}

		if (unit != null)
		{
			Vector3 persistedVelocity = _mvtControl.velocity;
			float curMag = persistedVelocity.sqrMagnitude;
			// make sure there is indeed a real collision (just activated the collider)
			if (_moveTimeElapsed == 0f && curMag > 1)
			{
				Vector3 originalPos = transform.position - _mvtControl.velocity*Time.fixedDeltaTime;
				// There are moments when the unit gets trapped.
				// >The unit should have passed this if-check during the corresponding frame
				// >When can start from FixedUpdate and end in the same frame, so it is indeed possible that
				// >intersection points are never calculated in the subsequent update.
				// >Thus it can be trapped inside the creep unit, and it won't be deflected at all
				if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this)
				{
					Vector2 closestPoint = other.ClosestPointOnBounds(originalPos);
					tk2dUIAudioManager.Instance.Play(_strikeHitSfx);
					DamageObject damageToDeal = CreateDamageObj(unit, closestPoint, 1f, DamageType.Strike);
					DealDamageToTargetInDmgObj(damageToDeal);
					if (AfterStrikeHit != null)
					{
						AfterStrikeHit(damageToDeal);
					}

					if (persistedVelocity.sqrMagnitude > 2000*1000)
					{
						SolvaraMonoSingleton<UIToastController>.Instance.StrikeSlowMotion();
						SolvaraMonoSingleton<GameField>.Instance.ShakeField(15f);
					}

					if (_hitPrefab != null)
					{
						GameObject hitFx = ObjectPoolManager.InstantiateGO(_hitPrefab, new Vector3(closestPoint.x, closestPoint.y, HIT_EFFECT_Z_LAYER), Quaternion.identity);

						PooledAnimationEffect pae = hitFx.GetComponent<PooledAnimationEffect>();
						pae.transform.position = new Vector3(closestPoint.x, closestPoint.y, HIT_EFFECT_Z_LAYER);
						pae.Activate();
					}

					UpdateRiccochetCount();
				}

				Vector2 halfDimension = unit.collider.bounds.extents;
				Vector3 difference = originalPos - unit.transform.position;

				// Lock axis
				if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == this && StatusControl.Parameters.FlyingStack <= 0
				    || SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit != this)
				{
					// this will allow reverse movement for first rebound only
					if (Mathf.Abs(difference.x) - halfDimension.x > Math.Abs(difference.y) - halfDimension.y)
					{
						if (difference.x > 0 && persistedVelocity.x < 0 || difference.x < 0 && persistedVelocity.x > 0)
						{
							persistedVelocity.x *= -1;
						}
					}
					else if (difference.y > 0 && persistedVelocity.y < 0 || difference.y < 0 && persistedVelocity.y > 0)
					{
						persistedVelocity.y *= -1;
					}

					_mvtControl.velocity = persistedVelocity;
				}
			}
			return;
		}
	}
}
