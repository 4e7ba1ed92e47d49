/*
 * Runs one battle scene from start to finish. It builds the player teams, the creep waves and the
 * field deposits. It then drives play through a single coroutine loop: player turns, a creep turn,
 * and the turn counter, repeated until one side's HP runs out or the last wave is cleared. Team HP
 * lives here, and its setters push values to the bottom panel or the enemy status panel depending
 * on which team this client plays. Saved state can be reloaded into the live scene and checked
 * against it. Results are submitted to the matching service before the scene is left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// A scene singleton. Most other controllers are reached through the SolvaraMonoSingleton Instance
/// accessor, and other code reaches this one the same way.
/// </summary>
public class CoreGameManager : SolvaraMonoSingleton<CoreGameManager>
{
	#region Delegates and Events

	/// <summary>
	/// Raised after the turn counter advances and the next active units are chosen, and again at
	/// the end of LoadSavedGame.
	/// </summary>
	public System.Action OnTurnChanged;
	/// <summary>
	/// Raised once after each player unit's turn has ended and _activeTeamIdx has moved on.
	/// </summary>
	public System.Action OnPlayerTurnEnd;
	/// <summary>
	/// Raised after a new wave has spawned and its opening creep attacks have resolved.
	/// </summary>
	public System.Action OnWaveChanged;
	/// <summary>
	/// Raised after a new wave's creeps are created and the music is switched, before
	/// HoldStageStart or HoldBeforeBossMove are awaited.
	/// </summary>
	public System.Action OnWaveInit;
	/// <summary>
	/// Raised at the start of HandleVictory, before rewards are added or results are submitted.
	/// </summary>
	public System.Action OnStageClear;
	/// <summary>
	/// Raised only through ReportCreepDeath, which callers elsewhere invoke.
	/// </summary>
	public System.Action<CreepUnit> OnCreepKilled;
	/// <summary>
	/// <para>Used only in multiplayer</para>
	/// <para>After a creep yells "cya!" and runs off the field, it is removed from the list. </para>
	/// <para>When a creep yells "hi more friends!", the newly created creeps are added to the creep list</para>
	/// </summary>
	public System.Action<CreepUnit[]> InstantiateCreepWhileGameInProgress;

	#endregion
	#region Serialized Variables

	[SerializeField] private AudioClip _battleBgm;
	[SerializeField] private AudioClip _bossBgm;
	[SerializeField] private AudioClip _initialiseCreepsSfx;
	[SerializeField] private WanJiaQiu _playerUnitTemplatePrefab;
	[SerializeField] private CreepUnit _creepUnitTemplatePrefab;
	[SerializeField] private ShopPanel _shopPanelPrefab;

	#endregion

	#region Non-Serialized Public/Internal Variables

	/// <summary>
	/// Static so it survives the scene load; Start reads it to choose between restoring a save and
	/// building a fresh battle.
	/// </summary>
	public static bool IsLoadingSavedGame = false;
	/// <summary>
	/// Static setup for the battle about to run; LoadSavedGame replaces it wholesale with the saved
	/// copy.
	/// </summary>
	public static CoreGameSetup Setup = new CoreGameSetup();
	/// <summary>
	/// Created fresh in Start, or taken from the save in LoadSavedGame; the Add* methods accumulate
	/// into it.
	/// </summary>
	public static CoreGameEarnings Earnings;
	/// <summary>
	/// Set by LoadSavedGame to the frame after the current fixed-update frame count.
	/// </summary>
	[System.NonSerializedAttribute]
	public int PhysicsIgnoreFrame = -1;

	#endregion

	#region Pseudo-Private Variables

	/// <summary>
	/// -1 until the first wave spawns; the main loop increments before spawning, so the first wave
	/// is index 0.
	/// </summary>
	private int _waveNumber = -1;
	/// <summary>
	/// -1 before play; incremented at the end of each loop cycle, so the first playable turn is 0.
	/// </summary>
	private int _turnNumber = -1;
	/// <summary>
	/// Index into _team1PlayerUnits of the unit that moves for team 1 this turn; it advances once
	/// per turn.
	/// </summary>
	private int _team1ActiveUnitIdx = -1;
	private int _team2ActiveUnitIdx = -1;
	/// <summary>
	/// 0 means creeps act, 1 and 2 mean that team's unit acts; it is incremented after each player
	/// turn inside the main loop.
	/// </summary>
	private int _activeTeamIdx = -1;
	/// <summary>
	/// Team HP is pooled across all units in a team instead of being kept per unit.
	/// </summary>
	private SecuredInt _team1CurHp;
	private SecuredInt _team1MaxHp;
	private SecuredInt _team2CurHp;
	private SecuredInt _team2MaxHp;
	/// <summary>
	/// Slots can be null. Each index matches the same index in Setup.Team1StartingUnits and
	/// Setup.Team1UnitsPlayerIdx, so empty slots are kept, not removed.
	/// </summary>
	private List<WanJiaQiu> _team1PlayerUnits = new List<WanJiaQiu>(5);
	private List<WanJiaQiu> _team2PlayerUnits = new List<WanJiaQiu>(5);
	/// <summary>
	/// Holds null for dead creeps or skipped spawns. The index positions are compared one to one
	/// with save states in LoadCreepUnitsState and CheckIfCreepDataCoherent.
	/// </summary>
	private List<CreepUnit> _creepUnits = new List<CreepUnit>(12);
	private List<DepositEntity> _deposits = new List<DepositEntity>(3);
	private bool _isLeavingGame;
	/// <summary>
	/// Starts true; set false while a result submission is in flight and back to true by its
	/// callback, and LeaveGame waits on it before allowing the scene change.
	/// </summary>
	private bool _submitGameComplete = true;
	private bool _isWaitingForCoOpGameSync;
	private CoreGameSetup _setupForEditorView;
	private CoreGameEarnings _earningsForEditorView;

	/// <summary>
	/// Ownership of the acting unit, cached once per player turn and refreshed each frame in co-op
	/// and duel; PlayerDeathCheck and the end-turn code read the cached value.
	/// </summary>
	private bool _isCurLoopActivePlayerUnitOwner;
	/// <summary>
	/// Reset to 0 at each player turn start and advanced by frame time; drives turn timeouts and
	/// SecsLeftForTurn.
	/// </summary>
	private float _timeSinceTurnStart;
	/// <summary>
	/// Team that acted last, kept so ClearDeposits can hand heal deposits to that team's active
	/// unit.
	/// </summary>
	private int _prevActiveTeamIdx;

	/// <summary>
	/// Makes HandleArenaVictoryRewardsAndAnimation run at most once, because Team2CurHP can be set
	/// to zero more than once.
	/// </summary>
	private bool _handledArenaVictory;


	#endregion

	#region Public Properties

	/// <summary>
	/// <para>Note: Current HP is capped at MaxHP and bottomed off at 0</para> 
	/// <para>Do not set to zero as a means to kill the player as the game still performs some calculations after player HP is 0</para>
	/// <para>Instead use method 'HandleGameOver()'</para>
	/// </summary>
	public int Team1CurHP {
		get { return _team1CurHp; }
		set { 
			// Going from dead to alive plays the revive animation. The _turnNumber check skips
			// this during setup, when _turnNumber is still -1.
			if (_team1CurHp <= 0 && value > 0 && _turnNumber >= 0) {
				for (int i = 0; i < _team1PlayerUnits.Count; i++) {
					if (_team1PlayerUnits[i] != null) {
						_team1PlayerUnits[i].AnimateRevive();
					}
				}
			}
			// Going from alive to dead plays the slow motion and the death animation once, on the
			// transition only.
			if (value <= 0 && _team1CurHp > 0 && _turnNumber >= 0) {
				SolvaraMonoSingleton<UIToastController>.Instance.BossDeathSlowMotion();
				for (int i = 0; i < _team1PlayerUnits.Count; i++) {
					if (_team1PlayerUnits[i] != null) {
						_team1PlayerUnits[i].AnimateDead();
					}
				}
			}
			// Clamped to [0, max]; with max 500, 620 stores 500 and -30 stores 0.
			_team1CurHp = Mathf.Clamp(value, 0, _team1MaxHp);
			// Team 1 is shown in the bottom panel for a team-1 client; in a duel, a team-2 client
			// shows it as the enemy instead.
			if (Setup.TeamIdx == 1) {
				SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CurHp = _team1CurHp;
			}
			else if (Setup.GameMode == GameModeEnum.Duel) {
				SolvaraMonoSingleton<EnemyStatusPanel>.Instance.CurHp = _team1CurHp;
			}
		}
	}

	public int Team1MaxHP {
		get { return _team1MaxHp; }
		set {
			_team1MaxHp = value;
			// Lowering the max also lowers the stored current HP directly, without running the
			// Team1CurHP setter or its animations.
			if(_team1CurHp > _team1MaxHp) {
				_team1CurHp = _team1MaxHp;
			}
			if (Setup.TeamIdx == 1) {
				SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.MaxHp = _team1MaxHp;
			}
			else if (Setup.GameMode == GameModeEnum.Duel) {
				SolvaraMonoSingleton<EnemyStatusPanel>.Instance.MaxHp = _team1MaxHp;
			}
		}
	}

	/// <summary>
	/// <para>Note: Current HP is capped at MaxHP and bottomed off at 0</para> 
	/// <para>Do not set to zero as a means to kill the player as the game still performs some calculations after player HP is 0</para>
	/// <para>Instead use method 'HandleGameOver()'</para>
	/// </summary>
	public int Team2CurHP {
		get { return _team2CurHp; }
		set { 
			// Unlike Team1CurHP, this setter has no revive branch, and the death branch runs on
			// every set to zero, not just on the transition.
			_team2CurHp = Mathf.Clamp(value, 0, _team2MaxHp);
			// Panel routing mirrors Team1CurHP: for a team-1 client, team 2 is the enemy.
			if (Setup.TeamIdx == 1) {
				SolvaraMonoSingleton<EnemyStatusPanel>.Instance.CurHp = _team2CurHp;
			}
			else if (Setup.GameMode == GameModeEnum.Duel) {
				SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CurHp = _team2CurHp;
			}
			if (_team2CurHp <= 0) {
				SolvaraMonoSingleton<UIToastController>.Instance.BossDeathSlowMotion();
				for (int i = 0; i < _team2PlayerUnits.Count; i++) {
					if (_team2PlayerUnits[i] != null) {
						_team2PlayerUnits[i].AnimateDead();
					}
				}
				// Safe to reach repeatedly, because the method checks _handledArenaVictory.
				HandleArenaVictoryRewardsAndAnimation();
			}
		}
	}

	public int Team2MaxHP {
		get { return _team2MaxHp; }
		set {
			_team2MaxHp = value;
			if(_team2CurHp > _team2MaxHp) {
				_team2CurHp = _team2MaxHp;
			}
			if (Setup.TeamIdx == 1) {
				SolvaraMonoSingleton<EnemyStatusPanel>.Instance.MaxHp = _team2MaxHp;
			}
			else if (Setup.GameMode == GameModeEnum.Duel) {
				SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.MaxHp = _team2MaxHp;
			}
		}
	}

	/// <summary>
	/// Picks the index of the acting team, or -1 during the creep phase (team 0) or before play.
	/// </summary>
	public int CurActivePlayerUnitIdx {
		get {
			if (_activeTeamIdx == 1) {
				return _team1ActiveUnitIdx;
			}
			else if (_activeTeamIdx == 2) {
				return _team2ActiveUnitIdx;
			}
			return -1;
		}
	}

	/// <summary>
	/// Maps the acting unit's slot to the player index that owns it, through the setup arrays.
	/// </summary>
	public int CurActivePlayerUnitOwnerIdx {
		get {
			if (_activeTeamIdx == 1 && _team1ActiveUnitIdx >= 0) {
				return Setup.Team1UnitsPlayerIdx[_team1ActiveUnitIdx];
			}
			else if (_activeTeamIdx == 2 && _team2ActiveUnitIdx >= 0) {
				return Setup.Team2UnitsPlayerIdx[_team2ActiveUnitIdx];
			}
			return -1;
		}
	}

	/// <summary>
	/// <para>Compares curActiveUnit with myPlayerIdx</para>
	/// <para>In co-op mode, if not self put, then the master client takes on the job of the other player unit (if other player disconnected)</para>
	/// </summary>
	public bool IsOwnerOfCurActivePlayerUnit {
		// In co-op, the master client also counts as owner when the acting unit's player has
		// disconnected. This only happens while the room has more than one player and it is this
		// client's team's turn.
		get {
			if (Setup.GameMode == GameModeEnum.Coop) {
				// Master client in Coop mode can take over control of the other player
				if (PhotonNetwork.isMasterClient && PhotonNetwork.room != null && 
					PhotonNetwork.room.playerCount > 1 &&
					Setup.TeamIdx == _activeTeamIdx &&
					!SolvaraMonoSingleton<CoreGameNetworkController>.Instance.IsPlayerConnected(CurActivePlayerUnitOwnerIdx)) {
					return true;
				}
				else {
					return (Setup.TeamIdx == _activeTeamIdx) && (Setup.PlayerIdx == CurActivePlayerUnitOwnerIdx);
				}
			}
			else {
				return (Setup.TeamIdx == _activeTeamIdx) && (Setup.PlayerIdx == CurActivePlayerUnitOwnerIdx);
			}
		}
	}

	/// <summary>
	/// 0 : creep, 1 : team1, 2 : team2
	/// </summary>
	public int CurActiveTeamIdx {
		get {
			return _activeTeamIdx;
		}
	}

	public int ActiveTeam1Idx {
		get { return _team1ActiveUnitIdx; }
	}

	public int ActiveTeam2Idx {
		get { return _team2ActiveUnitIdx; }
	}

	/// <summary>
	/// This is array idx based but starts at -1. First creep wave will have a idx of 0 and will display wave 1
	/// </summary>
	public int WaveNumber {
		get { return _waveNumber; }
		set { 
			_waveNumber = value - 1; 
			Debug.LogWarning("Assigning wave number. This should be only done in editor mode!");
		}
	}

	/// <summary>
	/// Note: Starts at zero!
	/// </summary>
	public int TurnNumber {
		get { return _turnNumber; }
	}

	/// <summary>
	/// Anything other than 1, including 0 during the creep phase, returns team 2's list.
	/// </summary>
	public List<WanJiaQiu> ActiveTeamPlayerUnits {
		get {
			return _activeTeamIdx == 1 ? _team1PlayerUnits : _team2PlayerUnits;
		}
	}

	public List<WanJiaQiu> Team1PlayerUnits {
		get { return _team1PlayerUnits; }
	}

	public List<WanJiaQiu> Team2PlayerUnits {
		get { return _team2PlayerUnits; }
	}

	public List<CreepUnit> CreepUnits {
		get { return _creepUnits; }
	}

	public List<DepositEntity> Deposits {
		get {
			return _deposits;
		}
	}

	public bool IsLeavingGame {
		get { return _isLeavingGame; }
	}

	/// <summary>
	/// Counts down from a 15-second turn: 3.4 s elapsed gives 11, and 16 s gives 0.
	/// </summary>
	public int SecsLeftForTurn {
		get { return Mathf.Max(0, Mathf.FloorToInt(15f - _timeSinceTurnStart)); }
	}

	public WanJiaQiu CurActivePlayerUnit {
		get {
			// The index fields are checked directly, then the list is indexed through
			// CurActivePlayerUnitIdx, which resolves to the same field.
			if (_activeTeamIdx == 1 && _team1ActiveUnitIdx >= 0) {
				return _team1PlayerUnits[CurActivePlayerUnitIdx];
			}
			else if (_activeTeamIdx == 2 && _team2ActiveUnitIdx >= 0) {
				return _team2PlayerUnits[CurActivePlayerUnitIdx];
			}
			return null;
		}
		// Moves the turn to the given unit's team and slot; the other team's index is left
		// unchanged.
		set {
			_activeTeamIdx = value.TeamIndex;
			if (value.TeamIndex == 1) {
				_team1ActiveUnitIdx = value.UnitIdx;
			}
			else if (value.TeamIndex == 2) {
				_team2ActiveUnitIdx = value.UnitIdx;
			}
		}
	}

	public bool SubmitGameComplete {
		get {
			return _submitGameComplete;
		}
	}

	public bool IsWaitingForCoOpGameSync {
		get { return _isWaitingForCoOpGameSync; }
	}

	/// <summary>
	/// When true in single-player PvE, each non-stunned player turn is handed to the AI controller.
	/// </summary>
	public bool EnableAutoBattle { get; set; }

	#endregion

	#region Public Methods

	/// <summary>
	/// Returns the opponent's team index (Team 1 == PvE Team, Team 2 == PvP Team 2)
	/// </summary>
	public int GetOpposingTeamIdx(int teamIdx) {
		// Creeps (0) oppose team 1. Team 1 opposes team 2 in arena or duel, and creeps otherwise.
		// Every other value maps to team 1.
		if (teamIdx == 0) {
			return 1;
		}
		else if (teamIdx == 1) {
			return (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) ? 2 : 0;
		}
		else {
			return 1;
		}
	}

	/// <summary>
	/// Returns new arrays copied from the lists, null slots included; any index other than 0 or 1
	/// returns team 2.
	/// </summary>
	public UnitEntity[] GetUnitsFromTeam(int teamIdx) {
		if (teamIdx == 0) {
			return _creepUnits.ToArray();
		}
		else if (teamIdx == 1) {
			return _team1PlayerUnits.ToArray();
		}
		else {
			return _team2PlayerUnits.ToArray();
		}
	}

	/// <summary>
	/// Return the unit entity that has this collider
	/// </summary>
	public UnitEntity GetColliderEntityUnit(Collider other) {
		// Creeps are searched first, then both player teams.
		UnitEntity unit = GetColliderCreepUnit(other);
		if (unit == null) {
			return GetColliderPlayerUnit(other);
		}
		return unit;
	}

	/// <summary>
	/// Return the unit that has this collider
	/// </summary>
	public WanJiaQiu GetColliderPlayerUnit(Collider other) {
		for (int i = 0; i < _team1PlayerUnits.Count; i++) {
			if (_team1PlayerUnits[i] != null) {
				// A player unit matches on its main collider or on its ColliderCast.
				if (other == _team1PlayerUnits[i].collider || other == _team1PlayerUnits[i].ColliderCast) {
					return _team1PlayerUnits[i];
				}
			}
		}
		for (int i = 0; i < _team2PlayerUnits.Count; i++) {
			if (_team2PlayerUnits[i] != null) {
				if (other == _team2PlayerUnits[i].collider || other == _team2PlayerUnits[i].ColliderCast) {
					return _team2PlayerUnits[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Return the unit that has this collider
	/// </summary>
	public CreepUnit GetColliderCreepUnit(Collider other) {
		for (int i = 0; i < _creepUnits.Count; i++) {
			// Only the main collider is compared for creeps; GetColliderCastCreepUnit handles
			// ColliderCast.
			if (_creepUnits[i] != null && other == _creepUnits[i].collider) {
				return _creepUnits[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Return the deposit entity that has this collider
	/// </summary>
	public DepositEntity GetColliderDepositEntity(Collider other) {
		for (int i = 0; i < _deposits.Count; i++) {
			if (_deposits[i] != null) {
				if (other == _deposits[i].collider || other == Deposits[i].ColliderCast) {
					return _deposits[i];
				}
			}
		}
		return null;
	}

	public WallEntity GetColliderWallEntity(Collider other) {
		return SolvaraMonoSingleton<GameField>.Instance.GetColliderWallEntity(other);
	}

	/// <summary>
	/// Returns the unit entity that has this collider cast
	/// </summary>
	public UnitEntity GetColliderCastUnit(Collider other) {
		UnitEntity unit = GetColliderCastCreepUnit(other);
		if (unit == null) {
			return GetColliderCastPlayerUnit(other);
		}
		return unit;
	}

	/// <summary>
	/// Return the unit that has this collider cast
	/// </summary>
	public CreepUnit GetColliderCastCreepUnit(Collider other) {
		for (int i = 0; i < _creepUnits.Count; i++) {
			if (_creepUnits[i] && other == _creepUnits[i].ColliderCast) {
				return _creepUnits[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Return the unit that has this collider cast
	/// </summary>
	public WanJiaQiu GetColliderCastPlayerUnit(Collider other) {
		for (int i = 0; i < _team1PlayerUnits.Count; i++) {
			if (_team1PlayerUnits[i] != null && other == _team1PlayerUnits[i].ColliderCast) {
				return _team1PlayerUnits[i];
			}
		}
		for (int i = 0; i < _team2PlayerUnits.Count; i++) {
			if (_team2PlayerUnits[i] != null && other == _team2PlayerUnits[i].ColliderCast) {
				return _team2PlayerUnits[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Only forwards to OnCreepKilled subscribers; the creep list is not changed here.
	/// </summary>
	public void ReportCreepDeath(CreepUnit creep) {
		if (OnCreepKilled != null) {
			OnCreepKilled(creep);
		}
	}

	/// <summary>
	/// Each Add method updates Earnings first and then shows the running total, not the increment,
	/// on the bottom panel.
	/// </summary>
	public void AddCoins(int coins) {
		Earnings.CoinsEarned += coins;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CoinsGained = Earnings.CoinsEarned;  
	}

	public void AddOrbs(int orbs) {
		Earnings.OrbsEarned += orbs;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.OrbsGained = Earnings.OrbsEarned;
	}

	public void AddGems (int gems) {		
		Earnings.GemsEarned += gems;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.GemsGained = Earnings.GemsEarned;
	}

	/// <summary>
	/// The panel shows the count of captured units held in Earnings after the add.
	/// </summary>
	public void AddCapturedUnit(UserUnitData unit) {
		Earnings.AddUnitCaptured(unit);
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CapturedUnitsCount = Earnings.CapturedUnits.Count;
	}

	/// <summary>
	/// team idx == 0 || team idx == 1 || team idx == 2
	/// </summary>
	/// <param name="teamIdx">Team index.</param>
	public void CalculateTeamIdxMaxHp(int teamIdx) {
		// Sums TotMing over the team's non-null units: 300 + 450 + 250 gives a max HP of 1000. Any
		// value other than 1 or 2, including 0, changes nothing.
		if (teamIdx == 1) {
			int maxhp = 0;
			for (int i = 0; i < _team1PlayerUnits.Count; i++) {
				if (_team1PlayerUnits[i] == null) {
					continue;
				}
				maxhp += _team1PlayerUnits[i].TotMing;
			}
			Team1MaxHP = maxhp;
		}
		else if (teamIdx == 2) {
			int maxhp = 0;
			for (int i = 0; i < _team2PlayerUnits.Count; i++) {
				if (_team2PlayerUnits[i] == null) {
					continue;
				}
				maxhp += _team2PlayerUnits[i].TotMing;
			}
			Team2MaxHP = maxhp;
		}
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// A coroutine Start, so it can wait for persistent data before building anything. It first
	/// waits frame by frame until PersistentDataController reports it is initialised.
	/// </summary>
	private IEnumerator Start() {
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised) {
			yield return null;
		}

		Resources.UnloadUnusedAssets();
		Earnings = new CoreGameEarnings();

		// Subscribed here and removed in OnDestroy, so each scene instance listens only while it
		// lives.
		SolvaraMonoSingleton<UserDataService>.Instance.OnSubmitGameResultComplete += HandleSubmitGameComplete;

		if (IsLoadingSavedGame) {
			// The flag is cleared before LoadSavedGame runs. LoadSavedGame sets it true again
			// while it works and clears it at the end.
			IsLoadingSavedGame = false;
			LoadSavedGame();
		}
		else {
			// A fresh battle resets the stage capture count before the player units are created.
			CreepUnit.TotalCapturesThisStage = 0;
			InitialisePlayerUnits();

			if (Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) {
				SolvaraMonoSingleton<GameField>.Instance.SetBackground(Setup.StageData.InitBgPrefab);
			}
			else {
				string[] arenas = new string[] {
					"beach",
					"crystalCave",
					"darkForest",
					"grass",
					"lavaCave",
					"temple",
					"waterfall"
				};
				// The seed picks the arena theme, and a second random draw adds a suffix from 1 to
				// 3: seed 10 gives index 3, "grass", and a draw of 2 makes "grass2".
				string map = arenas[Setup.RandomSeed % arenas.Length] + UnityEngine.Random.Range(1, 4);
				SolvaraMonoSingleton<GameField>.Instance.SetBackground(map);
			}
		}
		// These initialise calls run on both paths, after units and background exist.
		SolvaraMonoSingleton<GameField>.Instance.Initialise();
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.Initialise();
		SolvaraMonoSingleton<EnemyStatusPanel>.Instance.Initialise();
		SolvaraMonoSingleton<CoreGameInputController>.Instance.Init();
		DepositEntity.OneStageMostBoostsCollected = 0;

		if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
			// PvP modes block here until the start title finishes, before the main loop begins.
			yield return SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowPvpStart();
		}
		if (Setup.WorldType == WorldTypeEnum.BattleTower) {
			// Set one below the start wave, because the main loop increments _waveNumber before
			// spawning a wave.
			_waveNumber = Setup.BTStartWaveIdx - 1;
		}

		// The main loop starts only after all setup above has finished; RestartMainLoop can
		// replace it later.
		StartCoroutine(ManageWaveAndTurnOrderCoroutine());
		_setupForEditorView = Setup;
		_earningsForEditorView = Earnings;

		// The callback sets Setup.Check2 and calls Rainbow(0) if the detector reports injection;
		// OnDestroy stops the detector.
		CodeStage.AntiCheat.Detectors.InjectionDetector.StartDetection(() => {
			Setup.Check2.Value = true;
			SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(0);
		});
	}

	protected override void OnDestroy() {
		// Reference is checked first, so teardown does not reach for a service that is already
		// gone.
		if (SolvaraMonoSingleton<UserDataService>.Reference) {
			SolvaraMonoSingleton<UserDataService>.Instance.OnSubmitGameResultComplete -= HandleSubmitGameComplete;
		}
		if (CodeStage.AntiCheat.Detectors.InjectionDetector.Instance != null) {
			CodeStage.AntiCheat.Detectors.InjectionDetector.StopDetection();
		}

		base.OnDestroy();
	}

	private void InitialisePlayerUnits() {
		// All position draws for both teams come from one generator seeded with Setup.RandomSeed,
		// in a fixed order.
		UnityRandom rng = new UnityRandom(Setup.RandomSeed);
		// Counts the filled slots first, so units can be spread evenly across the 1080-wide field.
		int team1Count = 0;
		for (int i = 0; i < Setup.Team1StartingUnits.Length; i++) {
			if (Setup.Team1StartingUnits[i] != null) {
				team1Count++;
			}
		}
		int j = 0;
		for (int i = 0; i < Setup.Team1StartingUnits.Length; i++) {
			WanJiaQiu player = null;
			if (Setup.Team1StartingUnits[i] != null) {
				player = Instantiate(_playerUnitTemplatePrefab) as WanJiaQiu;
				player.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
				// Filled units sit at evenly spaced x positions: with 3 units the step is 1080 / 4
				// = 270, giving x = 270, 540 and 810. Team 1's y is drawn from 50 to 500.
				player.transform.localPosition = new Vector3((1080f / (team1Count + 1)) * (j + 1), rng.Range(50, 500), LayerGuide.PLAYER_UNITS_Z_POS);
				player.name = "PlayerUnit " + i;
				j++;
			}
			// A null is added for empty slots to keep list indices aligned with the setup arrays.
			_team1PlayerUnits.Add(player);
		}
		// Every unit is Init-ed before any InitSkillAndStatus call, across two separate passes.
		for (int i = 0; i < _team1PlayerUnits.Count; i++) {
			UserUnitData userUnit = Setup.Team1StartingUnits[i];
			if (userUnit != null) {
				UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnit.UnitNum);
				_team1PlayerUnits[i].Init(1, i, unitData, userUnit);
			}
		}
		for (int i = 0; i < _team1PlayerUnits.Count; i++) {
			UserUnitData userUnit = Setup.Team1StartingUnits[i];
			if (userUnit != null) {
				_team1PlayerUnits[i].InitSkillAndStatus();
			}
		}

		// Max HP is the sum of unit TotMing values, and the team starts at full HP.
		CalculateTeamIdxMaxHp(1);
		Team1CurHP = Team1MaxHP;

		if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
			// Instantiating team 2 player units
			team1Count = 0;
			for (int i = 0; i < Setup.Team2StartingUnits.Length; i++) {
				if (Setup.Team2StartingUnits[i] != null) {
					team1Count++;
				}
			}
			j = 0;
			for (int i = 0; i < Setup.Team2StartingUnits.Length; i++) {
				WanJiaQiu player = null;
				if (Setup.Team2StartingUnits[i] != null) {
					player = Instantiate(_playerUnitTemplatePrefab) as WanJiaQiu;
					player.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
					// Team 2 uses the same x spacing but draws y from 600 to 1100, on the opposite
					// half from team 1.
					player.transform.localPosition = new Vector3((1080f / (team1Count + 1)) * (j + 1), rng.Range(600, 1100), LayerGuide.PLAYER_UNITS_Z_POS);
					player.name = "OpponentPlayerUnit " + i;
					j++;
				}
				_team2PlayerUnits.Add(player);
			}
			for (int i = 0; i < _team2PlayerUnits.Count; i++) {
				UserUnitData userUnit = Setup.Team2StartingUnits[i];
				if (userUnit != null) {
					UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnit.UnitNum);
					_team2PlayerUnits[i].Init(2, i, unitData, userUnit);
				}
			}
			for (int i = 0; i < _team2PlayerUnits.Count; i++) {
				UserUnitData userUnit = Setup.Team2StartingUnits[i];
				if (userUnit != null) {
					_team2PlayerUnits[i].InitSkillAndStatus();
				}
			}

			for (int i = 0; i < _team1PlayerUnits.Count; i++) {
				if (_team1PlayerUnits[i] == null) {
					continue;
				}
				_team1PlayerUnits[i].SpecialSkillTurnsBeforeUsable = _team1PlayerUnits[i].SpecialSkillTurnsBeforeUsable;
			}
			for (int i = 0; i < _team2PlayerUnits.Count; i++) {
				if (_team2PlayerUnits[i] == null) {
					continue;
				}
				_team2PlayerUnits[i].SpecialSkillTurnsBeforeUsable = _team2PlayerUnits[i].SpecialSkillTurnsBeforeUsable;
			}

			CalculateTeamIdxMaxHp(2);
			Team2CurHP = Team2MaxHP;
		}
	}

	/// <summary>
	/// Replaces the whole creep list with the given wave. Old creep objects are destroyed and the
	/// list is cleared before bounds are checked, so an out-of-range wave leaves the list empty.
	/// </summary>
	private void InitialiseCreepUnits(int waveNumber, bool animateInCreeps = true) {
		if (Debug.isDebugBuild) {
			Debug.Log("InitialiseCreepUnits Wave " + waveNumber);
		}

		for (int i = 0; i < _creepUnits.Count; i++) {
			if (_creepUnits[i] != null) {
				Destroy(_creepUnits[i].gameObject);
			}
		}
		_creepUnits.Clear();
		if (waveNumber >= Setup.StageData.CreepWaves.Length) {
			if (Debug.isDebugBuild) {
				Debug.LogError("InitialiseCreepUnits array out of bounds");
			}
			return;
		}
		var wave = Setup.StageData.CreepWaves[waveNumber];
		if (wave.Creeps == null) {
			Debug.LogError("InitialiseCreepUnits wave is empty!");
			return;
		}
		// Setup.BTCreepsHpLeft is applied only to the first wave spawned this way, then cleared so
		// later waves start at full HP.
		InstantiateCreepUnits(wave.Creeps, animateInCreeps, false, null, Setup.BTCreepsHpLeft);
		Setup.BTCreepsHpLeft = null;
	}

	/// <summary>
	/// Appends creeps to _creepUnits without clearing it. That lets the same method spawn extra
	/// creeps mid-battle with gameInProgress set. The index passed to Init is the position within
	/// this batch.
	/// </summary>
	public void InstantiateCreepUnits(CreepUnitData[] creepUnitsData, bool animateInCreeps = true, bool gameInProgress = false, string spawnText = null, float[] proportionOfHpLeft = null) {
		CreepUnitData[] creepUnits = creepUnitsData;
		List<CreepUnit> tempUnits = new List<CreepUnit>(creepUnits.Length);
		for (int i = 0; i < creepUnits.Length; i++) {
			// A proportion of zero or less marks a dead creep: a null placeholder is added
			// instead, keeping later indices aligned with the data array.
			if (proportionOfHpLeft != null && i < proportionOfHpLeft.Length && proportionOfHpLeft[i] <= 0) {
				_creepUnits.Add(null);
				tempUnits.Add(null);
				continue;
			}
			CreepUnit c = Instantiate(_creepUnitTemplatePrefab) as CreepUnit;
			if (UnityEngine.Application.isEditor) {
				c.name += _creepUnits.Count;
			}
			_creepUnits.Add(c);
			tempUnits.Add(c);
			c.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
		}
		// Positions come from the creep data, and bosses use their own z layer.
		for (int i = 0; i < tempUnits.Count; i++) {
			// Units can be dead and empty now
			if (tempUnits[i] == null) {
				continue;
			}
			CreepUnitData creepUnit = creepUnits[i];
			UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(creepUnit.UnitNum);
			tempUnits[i].transform.localPosition = new Vector3(creepUnit.X, creepUnit.Y, creepUnit.IsBoss ? LayerGuide.BOSS_UNITS_Z_POS : LayerGuide.CREEP_UNITS_Z_POS);
			tempUnits[i].Init(0, i, unitData, creepUnit);
		}
		// Skills and status are set up only after every creep in the batch has been Init-ed.
		for (int i = 0; i < tempUnits.Count; i++) {
			// Units can be dead and empty now
			if (tempUnits[i] == null) {
				continue;
			}
			CreepUnitData userUnit = creepUnits[i];
			if (userUnit != null) {
				tempUnits[i].InitSkillAndStatus(animateInCreeps);
			}
		}
		if (proportionOfHpLeft != null) {
			for (int i = 0; i < tempUnits.Count; i++) {
				if (tempUnits[i] == null) {
					continue;
				}
				if (i >= proportionOfHpLeft.Length) {
					break;
				}
				// HP is restored as a share of TotMing: 0.4 of 1250 gives 500. Entries past the
				// end of the proportion array keep full HP.
				tempUnits[i].CurHp = Mathf.RoundToInt(proportionOfHpLeft[i] * tempUnits[i].TotMing);
			}
		}
		if (gameInProgress) {
			if (InstantiateCreepWhileGameInProgress != null) {
				// Subscribers get the batch only, null slots included, not the whole creep list.
				InstantiateCreepWhileGameInProgress(tempUnits.ToArray());
			}
			if (spawnText != null) {
				 // One colored text toast per spawned creep, with colors taken from its element.
				 for (int i = 0; i < tempUnits.Count; i++) {
					if (tempUnits[i] == null) {
						continue;
					}
					SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(tempUnits[i].transform.position, spawnText,
						SolvaraColor.ElementColor1[(int)tempUnits[i].AssignedUnitData.Elem], 
						SolvaraColor.ElementColor2[(int)tempUnits[i].AssignedUnitData.Elem],
						0.7f);
				}
			}
		}
		tempUnits.Clear();
	}

	/// <summary>
	/// Restarts the turn timer, which delays the co-op and duel forced turn-over.
	/// </summary>
	public void ResetCoOpTimers() {
		_timeSinceTurnStart = 0f;
	}

	/// <summary>
	/// Stops every coroutine on this object, including a pending PlayBgmAfterDelay, before starting
	/// a fresh main loop.
	/// </summary>
	public void RestartMainLoop() {
		StopAllCoroutines();
		StartCoroutine(ManageWaveAndTurnOrderCoroutine());
	}

	/// <summary>
	/// While either of these is true, the main loop waits after spawning a new wave, before the
	/// opening creep attacks.
	/// </summary>
	public bool HoldStageStart { get; set; }
	public bool HoldBeforeBossMove { get; set; }

	/// <summary>
	/// The battle's main loop. Each pass runs the player turns while there is an acting unit, then
	/// either advances the wave or runs the creep turn in PvE. PvP only checks the music. Finally
	/// it checks for death, advances the turn counter and rotates the acting units. It stops only
	/// through yield break, at game over, victory, or when this object is destroyed.
	/// </summary>
	private IEnumerator ManageWaveAndTurnOrderCoroutine() {
		while (this) {
			
			// Player turns are skipped when no unit is acting yet, as on the first pass where
			// _activeTeamIdx is -1, or when a PvE wave is already cleared.
			if ((((Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) && 
				CurActivePlayerUnit != null && !IsWaveCleared()) ||
				(((Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) && 
				CurActivePlayerUnit != null)))) {
				// PvE runs only team 1 before the creep phase; PvP runs team 1 and then team 2.
				// Each pass ends by incrementing _activeTeamIdx.
				while ((((Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) && _activeTeamIdx <= 1) ||
					((Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) && _activeTeamIdx <= 2))) {
					// Loop for player turn
					if (PlayerDeathCheck()) {
						// In PvP, a defeat ends the loop for good. In PvE, the loop waits until
						// team 1 HP is raised above zero again.
						if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
							yield break;
						}
						else {
							while (_team1CurHp <= 0) {
								yield return null;
							}
						}
					}
					_isCurLoopActivePlayerUnitOwner = IsOwnerOfCurActivePlayerUnit;

					// Only the owner of the acting unit gets input; ownership is recomputed each
					// frame below in co-op and duel.
					SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = _isCurLoopActivePlayerUnitOwner;
					for (int i = 0; i < _team1PlayerUnits.Count; i++) {
						if (_team1PlayerUnits[i] != null) {
							_team1PlayerUnits[i].UpdateStartTurn();
						}
					}
					for (int i = 0; i < _team2PlayerUnits.Count; i++) {
						if (_team2PlayerUnits[i] != null) {
							_team2PlayerUnits[i].UpdateStartTurn();
						}
					}
					SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UpdateForNewTurn();
					if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
						SolvaraMonoSingleton<EnemyStatusPanel>.Instance.UpdateForNewTurn();
					}
					SolvaraMonoSingleton<UIUnitHighlightController>.Instance.HighlightUnit(CurActivePlayerUnit);
					// Single player saves once per turn number, so a resumed turn is not saved
					// again. Demo games are never saved.
					if (Setup.GameMode == GameModeEnum.SinglePlayerPve) {
						OrganiseDeposits();

						if (!CoreGameTutorialManager.RunDemoGame) {
							if (SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame == null || 
								SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame.TurnNum != _turnNumber) {
								SolvaraMonoSingleton<CoreGameStateController>.Instance.SaveGameState();
							}
						}
					}
					else if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel) {		
						// In co-op and duel, the master client places deposits, saves and
						// broadcasts state. Other clients wait until the network controller
						// reports they are synced to this turn.
						if (PhotonNetwork.isMasterClient)  {		
							OrganiseDeposits();
							SolvaraMonoSingleton<CoreGameStateController>.Instance.SaveGameState();
							SolvaraMonoSingleton<CoreGameNetworkController>.Instance.SendGameState();
						}
						else {
							while (!SolvaraMonoSingleton<CoreGameNetworkController>.Instance.IsSyncedToCurrentTurn) {
								_isWaitingForCoOpGameSync = true;
								yield return null;
								// If this client becomes master while waiting, it takes over the
								// master's duties and stops waiting.
								if (PhotonNetwork.isMasterClient) {
									OrganiseDeposits();
									SolvaraMonoSingleton<CoreGameStateController>.Instance.SaveGameState();
									SolvaraMonoSingleton<CoreGameNetworkController>.Instance.SendGameState();
									break;
								}
							}
							_isWaitingForCoOpGameSync = false;
						}
					}
					else if (Setup.GameMode == GameModeEnum.Arena) {
						OrganiseDeposits();
					}
					// The title differs for this client's own team and the other team, and the
					// loop blocks until it finishes.
					if (Setup.TeamIdx == _activeTeamIdx) {
						yield return SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowNextTurn();
					}
					else {
						yield return SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowEnemyTurn();
					}
					if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
						if (_activeTeamIdx != Setup.TeamIdx) {
							if (PlayerDeathCheck()) {
								yield break;
							}
							// In arena, the opposing team is played locally by the AI controller
							// once its turn title has shown.
							if (Setup.GameMode == GameModeEnum.Arena) {
								SolvaraMonoSingleton<CoreGameAIController>.Instance.ProcessCurPlayerTurnPVP();
							}
						}
					}
					// A stunned unit shows a toast and input is blocked for one second, then input
					// is restored for the owner.
					if (CurActivePlayerUnit.StatusControl.Parameters.StunStack > 0) {
						SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
						SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(CurActivePlayerUnit.transform.position,
							"STUNNED",
							SolvaraColor.ElementColor1[(int)CurActivePlayerUnit.AssignedUnitData.Elem],
							SolvaraColor.ElementColor2[(int)CurActivePlayerUnit.AssignedUnitData.Elem],
							0.8f);
						yield return new WaitForSeconds(1f);
						SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = _isCurLoopActivePlayerUnitOwner;
					}
					else if (Setup.GameMode == GameModeEnum.SinglePlayerPve && EnableAutoBattle) {
						SolvaraMonoSingleton<CoreGameAIController>.Instance.ProcessCurPlayerTurnPVE();
						yield return null;
					}
					_timeSinceTurnStart = 0f;
					// The turn lasts while any unit on the board is still marked active.
					while (HaveActiveUnitOnBoard()) {
						_timeSinceTurnStart += Time.deltaTime;
						if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel) {
							_isCurLoopActivePlayerUnitOwner = IsOwnerOfCurActivePlayerUnit;
							if (!_isCurLoopActivePlayerUnitOwner) {
								if (PhotonNetwork.isMasterClient) {
									// The master ends another player's stalled turn after 25
									// seconds, or after 15 if that player has disconnected.
									if ((_timeSinceTurnStart > 25f) ||
										(!SolvaraMonoSingleton<CoreGameNetworkController>.Instance.IsPlayerConnected(CurActivePlayerUnitOwnerIdx) && 
														_timeSinceTurnStart > 15f)) {
										SolvaraMonoSingleton<CoreGameInputController>.Instance.ForceTurnOver();
									}
								}
							}
							else {
								// The owner's own turn is forced over after 15 seconds only if the
								// unit has not moved yet.
								if (_timeSinceTurnStart > 15f) {
									if (!CurActivePlayerUnit.HasMadeMoveYet) {
										SolvaraMonoSingleton<CoreGameInputController>.Instance.ForceTurnOver();
										break;
									}
								}
								CurActivePlayerUnit.UpdateTimeLeftAndPlayerTurnText(false);
							}
						}
						// Before any move, the turn is cut short if team 1 is dead, the PvE wave
						// is already clear, or team 2 is dead in PvP. Input is paused for one
						// second first.
						if ((!CurActivePlayerUnit.HasMadeMoveYet)) {
							if (_team1CurHp <= 0 || 
								((Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) && Team1CurHP > 0 && IsWaveCleared()) ||
								((Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) && Team2CurHP <= 0)) {
								SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
								yield return new WaitForSeconds(1f);
								SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
								break;
							}
						}
						yield return null;
					}

					// End Turn
					for (int i = 0; i < _team1PlayerUnits.Count && _activeTeamIdx == 1; i++) {
						if (_team1PlayerUnits[i] != null) {
							_team1PlayerUnits[i].UpdateEndTurn();
						}
					}
					for (int i = 0; i < _team2PlayerUnits.Count && _activeTeamIdx == 2; i++) {
						if (_team2PlayerUnits[i] != null) {
							_team2PlayerUnits[i].UpdateEndTurn();
						}
					}
					SolvaraMonoSingleton<UIUnitHighlightController>.Instance.OffHighlight();
					SolvaraMonoSingleton<UIToastController>.Instance.ResetForNewTurn();
					SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UpdateEndOfTurn();
					WanJiaQiu prevActiveUnit = CurActivePlayerUnit;
					_prevActiveTeamIdx = _activeTeamIdx;
					// Moves to the next team. In PvE, going from 1 to 2 ends the player loop; in
					// PvP, going from 2 to 3 does.
					_activeTeamIdx++;
					if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel) {
						if (_isCurLoopActivePlayerUnitOwner) {
							prevActiveUnit.UpdateTimeLeftAndPlayerTurnText(false);
						}
					}
					if (OnPlayerTurnEnd != null) {
						OnPlayerTurnEnd();
					}
				}
				// 0 marks the creep phase; the turn text on every player unit is refreshed in
				// networked modes.
				_activeTeamIdx = 0;
				if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel) {
					for (int i = 0; i < _team1PlayerUnits.Count; i++) {
						if (_team1PlayerUnits[i]) {
							_team1PlayerUnits[i].UpdateTimeLeftAndPlayerTurnText(false);
						}
					}
					if (_team2PlayerUnits != null) {
						for (int i = 0; i < _team2PlayerUnits.Count; i++) {
							if (_team2PlayerUnits[i]) {
								_team2PlayerUnits[i].UpdateTimeLeftAndPlayerTurnText(false);
							}
						}
					}
				}
				if (PlayerDeathCheck()) {
					if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
						yield break;
					}
					else {
						while (_team1CurHp <= 0) {
							yield return null;
						}
					}
				}
			}
			// PvE only: either advance to the next wave or run the creep turn.
			if (Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) {
				if (IsWaveCleared()) {
					// Clearing the final wave plays the win title and handles victory; in co-op
					// the owner also broadcasts state.
					if (_waveNumber == Setup.StageData.CreepWaves.Length - 1) {
						tk2dUIAudioManager.Instance.FadeBgm(0.3f);
						// GameWon!
						yield return SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameWon(null);
						HandleVictory();
						if (_isCurLoopActivePlayerUnitOwner) {
							if (Setup.GameMode == GameModeEnum.Coop) {
								SolvaraMonoSingleton<CoreGameNetworkController>.Instance.SendGameState();
							}
						}
						yield break;
					}
					else {
						// Going from -1 to 0 here spawns the first wave, so the stage-start title
						// appears only then.
						_waveNumber++;
						SolvaraMonoSingleton<GameField>.Instance.TweenToNewBackground(Setup.StageData.CreepWaves[_waveNumber].BgPrefab);
						bool isBossWave = false;
						StageCreepWaveData waveData = Setup.StageData.CreepWaves[_waveNumber];
						if (waveData.Creeps != null) {
							CreepUnitData[] creepsData = waveData.Creeps;
							foreach (var unit in creepsData) {
								// A wave counts as a boss wave if any one creep in it has IsBoss
								// set.
								if (unit.IsBoss) {
									isBossWave = true;
								}
							}
						}
						if (isBossWave) {
							SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowBossWarning();
							tk2dUIAudioManager.Instance.FadeBgm(0.3f);
						}
						else if(_waveNumber != 0) {
							SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowNextWave();
						}
						else {
							SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowStageStart();
						}
						// Deposits are cleared before the background tween, and creeps spawn at
						// 70% of the tween's duration.
						ClearDeposits();
						yield return new WaitForSeconds(GameField.BgTweenDuration * 0.7f);
						InitialiseCreepUnits(_waveNumber);
						tk2dUIAudioManager.Instance.Play(_initialiseCreepsSfx);
						yield return new WaitForSeconds(1.5f);
						if (isBossWave) {
							// The music is switched only if the right clip is not already playing,
							// so back-to-back boss waves keep their track going.
							if (tk2dUIAudioManager.Instance.BgmClip != _bossBgm) {
								tk2dUIAudioManager.Instance.PlayBgm(_bossBgm);
							}
						}
						else {
							if (tk2dUIAudioManager.Instance.BgmClip != _battleBgm) {
								tk2dUIAudioManager.Instance.PlayBgm(_battleBgm);
							}
						}
						if (OnWaveInit != null) {
							OnWaveInit();
						}

						while (HoldStageStart || HoldBeforeBossMove) {
							yield return null;
						}

						// After one extra frame, each creep gets a chance to attack on arrival,
						// with about 0.15 s of fixed steps between creeps.
						yield return null;
						bool isAnyCreepAtking = false;
						for (int i = 0; i < _creepUnits.Count; i++) {
							if (!_creepUnits[i]) {
								continue;
							}
							if (_creepUnits[i].ExecuteCreepAtksIfAny(false, 0)) {
								isAnyCreepAtking = true;
							}
							float t = 0;
							while (t <= 0.15f) {
								yield return Utility.WaitForFixedUpdate;
								t = t + Time.fixedDeltaTime;
							}
						}
						// Also wait for creeps who attack after its position turn
						if (isAnyCreepAtking) {
							yield return null;
							while (HaveActiveUnitOnBoard() && Team1CurHP > 0) {
								yield return null;
							
							}
							while (isAnyCreepAtking) {
								isAnyCreepAtking = false;
								for (int i = 0; i < _creepUnits.Count; i++) {
									if (!_creepUnits[i]) {
										continue;
									}
									if (_creepUnits[i].ExecuteCreepAtksIfAny(false, 0)) {
										isAnyCreepAtking = true;
									}
								}
								while (isAnyCreepAtking && HaveActiveUnitOnBoard() && Team1CurHP > 0) {
									yield return null;
								}
							}
							float t = 0;
							while (t <= 0.5f) {
								yield return Utility.WaitForFixedUpdate;
								t = t + Time.fixedDeltaTime;
							}
						}
						if (OnWaveChanged != null) {
							OnWaveChanged();
						}
					}
				}
				else {
					// The enemy-turn title is started but not awaited here, so the creep actions
					// run while it shows.
					UnityEngine.Coroutine enemyTurnTitleCoroutine = SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowEnemyTurn();
					bool isAnyCreepAtking = false;
					for (int i = 0; i < _creepUnits.Count; i++) {
						if (!_creepUnits[i]) {
							continue;
						}
						_creepUnits[i].UpdateStartTurn();
						// Start-of-turn updates and attack cooldown reduction run for every creep
						// before any creep attacks.
						_creepUnits[i].ReduceAtkCdAtStartTurn();
					}
					for (int i = 0; i < _creepUnits.Count; i++) {
						if (!_creepUnits[i]) {
							continue;
						}
						// Creep attacks follow the same pattern as a new wave: staggered first,
						// then repeated until no creep attacks.
						if (_creepUnits[i].ExecuteCreepAtksIfAny(false, 0)) {
							isAnyCreepAtking = true;
						}
						float t = 0;
						while (t <= 0.15f) {
							yield return Utility.WaitForFixedUpdate;
							t = t + Time.fixedDeltaTime;
						}
					}
					// Also wait for creeps who attack after its position turn
					if (isAnyCreepAtking) {
						yield return null;
						while (HaveActiveUnitOnBoard() && Team1CurHP > 0) {
							yield return null;
						}
						while (isAnyCreepAtking) {
							isAnyCreepAtking = false;
							for (int i = 0; i < _creepUnits.Count; i++) {
								if (!_creepUnits[i]) {
									continue;
								}
								if (_creepUnits[i].ExecuteCreepAtksIfAny(false, 0)) {
									isAnyCreepAtking = true;
								}
							}
							while (isAnyCreepAtking && HaveActiveUnitOnBoard() && Team1CurHP > 0) {
								yield return null;
							}
						}
						float t = 0;
						while (t <= 0.5f) {
							yield return Utility.WaitForFixedUpdate;
							t = t + Time.fixedDeltaTime;
						}
					}
					// The turn title is awaited only after all creep actions have finished.
					yield return enemyTurnTitleCoroutine;
					SolvaraMonoSingleton<UIToastController>.Instance.ResetForNewTurn();
					for (int i = 0; i < _creepUnits.Count; i++) {
						if (_creepUnits[i] != null) {
							_creepUnits[i].UpdateEndTurn();
						}
					}
					// 'All in wave attack' cheat check
					bool allNull = true;
					for (int i = 0; i < _creepUnits.Count; i++) {
						if (_creepUnits[i]) {
							allNull = false;
						}
					}
					if (allNull) {
						continue;
					}
				}
			}
			else {
				if (tk2dUIAudioManager.Instance.BgmClip != _battleBgm) {
					tk2dUIAudioManager.Instance.PlayBgm(_battleBgm);
				}
			}
			if (PlayerDeathCheck()) {
				
				if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
					yield break;
				}
				else {
					while (_team1CurHp <= 0) {
						yield return null;
					}
				}
			}
			// Each full cycle increments the turn number and returns the turn to team 1.
			_turnNumber++;
			_activeTeamIdx = 1;
			// Initialise units for player only only
			do {
				// Moves to the next non-null slot, wrapping around: with 5 slots at index 4 and
				// slot 0 empty, it goes 0, then 1. At least one non-null slot is needed for the
				// loop to finish.
				_team1ActiveUnitIdx++;
				if (_team1ActiveUnitIdx >= _team1PlayerUnits.Count) {
					_team1ActiveUnitIdx -= _team1PlayerUnits.Count;
				}
			} while (_team1PlayerUnits[_team1ActiveUnitIdx] == null);
			// Team 2 rotates in the same way, but only when it has slots, as in PvP.
			if (_team2PlayerUnits.Count > 0) {
				do {
					_team2ActiveUnitIdx++;
					if (_team2ActiveUnitIdx >= _team2PlayerUnits.Count) {
						_team2ActiveUnitIdx -= _team2PlayerUnits.Count;
					}
				} while (_team2PlayerUnits[_team2ActiveUnitIdx] == null);
			}
			// The unit stat check runs once per turn, before OnTurnChanged.
			Test();
			if (OnTurnChanged != null) {
				
				OnTurnChanged();
			}
			// The next pass waits until nothing on the board is active.
			while (HaveActiveUnitOnBoard()) {
				yield return null;
			}

			// The per-turn capture count resets only after the board has settled.
			CreepUnit.TotalCapturesThisTurn = 0;
		}
	}

	/// <summary>
	/// Don't use turnorder because this is also checked on Player's local end
	/// </summary>
	private int FindNextActivePlayerIdxCoOp() {
		int nextPlayerUnitIdx = _team1ActiveUnitIdx;
		int nextPlayerIdx2 = Setup.Team1UnitsPlayerIdx[nextPlayerUnitIdx];
		int lastPlayerIdx = nextPlayerIdx2;
		while (nextPlayerIdx2 == lastPlayerIdx) {
			nextPlayerUnitIdx++;
			if (nextPlayerUnitIdx >= _team1PlayerUnits.Count) {
				nextPlayerUnitIdx -= _team1PlayerUnits.Count;
			}
			nextPlayerIdx2 = Setup.Team1UnitsPlayerIdx[nextPlayerUnitIdx];
		}
		return nextPlayerIdx2;
	}

	private void HandleLeaveGameDialogOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleLeaveGameDialogOnClick;
		SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
	}

	// Returns false if team is still alive
	private bool PlayerDeathCheck() {
		if (Team1CurHP <= 0) {
			if (Setup.GameMode == GameModeEnum.Coop) {
				// In co-op, the owner of the acting unit broadcasts the final state before the
				// title shows.
				if (_isCurLoopActivePlayerUnitOwner) {
					SolvaraMonoSingleton<CoreGameNetworkController>.Instance.SendGameState();
				}
			}
			if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
				tk2dUIAudioManager.Instance.FadeBgm(0.3f);
			}
			// The same event is a loss for a team-1 client and a win for a team-2 client.
			if (Setup.TeamIdx == 1) {
				SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameOver(() => {
					HandleGameOver();
				});
			}
			else {
				SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameWon(() => {
					HandleVictory();
				});
			}
			return true;
		}
		if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
			if (Team2CurHP <= 0) {
				tk2dUIAudioManager.Instance.FadeBgm(0.3f);
				if (Setup.TeamIdx == 2) {
					SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameOver(() => {
						HandleGameOver();
					});
				}
				else {
					SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameWon(() => {
						HandleVictory();
					});
				}
				return true;
			}
		}
		return false;
	}

	private IEnumerator StartBGMAfterTitleAnimationCoroutine(Coroutine c, AudioClip audioClip) {
		yield return c;
		tk2dUIAudioManager.Instance.PlayBgm(audioClip);
	}

	private void OrganiseDeposits() {
		// Deposits destroyed elsewhere become null entries; they are removed first so the name
		// checks below see only live deposits.
		_deposits.RemoveAll(obj => obj == null);

		// Checks for arena deposits spawning
		if (Setup.GameMode == GameModeEnum.Arena || Setup.GameMode == GameModeEnum.Duel) {
			// Arena schedule: Heal while the turn is below 4 on team 2's turn, or from turn 1 to 4
			// on team 1's. Speed comes from turn 2 on, and Attack from turn 8. Each type spawns
			// only if none of that name exists.
			if (((_turnNumber < 4 && _activeTeamIdx == 2) || (_turnNumber >= 1 && _turnNumber < 5 && _activeTeamIdx == 1))) {
				SpawnIfNotFoundDeposit("Heal");
			}
			if (_turnNumber >= 2) {
				SpawnIfNotFoundDeposit("Speed");
			}
			if (_turnNumber >= 8) {
				SpawnIfNotFoundDeposit("Attack");
			}
		}
		// Checks for PvE deposit spawning
		else {
			StageCreepWaveData waveData = null;
			// PvE deposits come from the current wave's table; past the last wave no table is
			// used.
			if (_waveNumber < Setup.StageData.CreepWaves.Length) {
				waveData = Setup.StageData.CreepWaves[_waveNumber];
			}

			// If the player did not do any damage last turn, do not spawn deposits
			if (SolvaraMonoSingleton<UIToastController>.Instance.PlayerLastTurnDmg <= 0) {
				return;
			}

			if (waveData != null && waveData.Deposits != null) {
				for (int i = 0; i < waveData.Deposits.Length; i++) {
					bool hasSpawnedBefore = false;
					for (int j = 0; j < _deposits.Count; j++) {
						// Deposit objects are named after their prefab in CreateDeposit, so the
						// name says whether that type is already on the field.
						if (_deposits[j].name.Equals(waveData.Deposits[i].PrefabName)) {
							hasSpawnedBefore = true;
							break;
						}
					}
					if (hasSpawnedBefore) {
						// Don't add to deposit collection if active deposit does not get replenished
						continue;
					}
					// A roll in [0, 100) below PercentChance spawns the deposit: with
					// PercentChance 25, about one roll in four does.
					float rand = UnityEngine.Random.Range(0f, 100f);
					if (rand < waveData.Deposits[i].PercentChance) {
						Vector2 spawnPosition = RandomDepositPosition();
						CreateDeposit(waveData.Deposits[i].PrefabName, spawnPosition);
					}
				}
			}
		}
	}

	private void SpawnIfNotFoundDeposit(string depositPrefabName) {
		bool hasSpawnedBefore = false;
		for (int j = 0; j < _deposits.Count; j++) {
			if (_deposits[j].name.Equals(depositPrefabName)) {
				hasSpawnedBefore = true;
				break;
			}
		}
		if (!hasSpawnedBefore) {
			Vector2 spawnPosition = RandomDepositPosition();
			CreateDeposit(depositPrefabName, spawnPosition);
		}
	}

	private Vector2 RandomDepositPosition() {
		Vector2 spawnPosition;
		// One draw picks the left/right edges or the top/bottom edges, and a second draw picks the
		// side. The integer Range upper bounds are exclusive, so y runs 50 to 1289 on the side
		// edges and x runs 50 to 1029 on the top and bottom edges.
		if (UnityEngine.Random.Range(0, 2) == 0) { // Spawn on left and right
			if (UnityEngine.Random.Range(0, 2) == 0) {
				spawnPosition = new Vector3(50f, UnityEngine.Random.Range(50, 1290));
			}
			else {
				spawnPosition = new Vector3(1030f, UnityEngine.Random.Range(50, 1290));
			}
		}
		else { // Spawn on top and bottom
			if (UnityEngine.Random.Range(0, 2) == 0) {
				spawnPosition = new Vector3(UnityEngine.Random.Range(50, 1030), 50f);
			}
			else {
				spawnPosition = new Vector3(UnityEngine.Random.Range(50, 1030), 1290f);
			}
		}
		return spawnPosition;
	}

	/// <summary>
	/// Loads the prefab from Resources/deposits by name and renames the instance to that name,
	/// which the spawn checks rely on. It is parented to the field and added to _deposits before
	/// Initialise runs.
	/// </summary>
	public void CreateDeposit(string depositName, Vector2 spawnPosition) {
		DepositEntity depositTemp = Resources.Load<DepositEntity>("deposits/" + depositName);
		DepositEntity deposit = Instantiate(depositTemp) as DepositEntity;
		deposit.name = depositName;
		deposit.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
		Vector3 localPosition = new Vector3(spawnPosition.x, spawnPosition.y, LayerGuide.DEPOSITS_Z_POS);
		deposit.transform.localPosition = localPosition;
		_deposits.Add(deposit);
		deposit.Initialise();
	}

	private void ClearDeposits() {
		for (int i = 0; i < _deposits.Count; i++) {
			// Heal deposits are not just removed at a wave change: each one is activated on the
			// active unit of the team that acted last, with its effect unanchored. Other deposits
			// are cleaned up.
			HealDeposit hd = _deposits[i] as HealDeposit;
			if (hd) {
				hd.DoNotAnchorEffect = true;
				if (_prevActiveTeamIdx == 1) {
					hd.Activate(_team1PlayerUnits[_team1ActiveUnitIdx]);
				}
				else {
					hd.Activate(_team2PlayerUnits[_team2ActiveUnitIdx]);
				}
			}
			else {
				_deposits[i].CleanUp();
			}
		}
		// The list is emptied whatever each deposit did, so the new wave starts with none tracked.
		_deposits.Clear();
	}

	/// <summary>
	/// True while any player unit on either team, or any creep, is marked active. The main loop
	/// uses it as its wait for the board to settle.
	/// </summary>
	public bool HaveActiveUnitOnBoard() {
		for (int i = 0; i < _team1PlayerUnits.Count; i++) {
			if (_team1PlayerUnits[i] != null && _team1PlayerUnits[i].IsActive) {
				return true;
			}
		}
		for (int i = 0; i < _team2PlayerUnits.Count; i++) {
			if (_team2PlayerUnits[i] != null && _team2PlayerUnits[i].IsActive) {
				return true;
			}
		}
		for (int i = 0;i < _creepUnits.Count; i++) {
			if (_creepUnits[i] != null && _creepUnits[i].IsActive) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A wave counts as cleared when every creep slot is null or destroyed; Unity's object
	/// truthiness also treats destroyed creeps as gone.
	/// </summary>
	private bool IsWaveCleared() {
		for (int i = 0; i < _creepUnits.Count; i++) {
			if (_creepUnits[i]) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Rebuilds the battle from PersistentDataController.SaveGame. It works both at scene start and
	/// on a live battle, such as a co-op resync. Setup, earnings, turn and team indices are
	/// restored first, then creeps, HP, units and deposits. IsLoadingSavedGame stays true until the
	/// end.
	/// </summary>
	public void LoadSavedGame() {
		IsLoadingSavedGame = true;
		// Marks the next fixed-update frame in PhysicsIgnoreFrame.
		PhysicsIgnoreFrame = SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.FrameCount + 1;
		if (Debug.isDebugBuild) {
			Debug.Log("Loading saved state");
		}
		SaveGameState saveGame = SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame;
		
		Setup = saveGame.Setup;
		Earnings = saveGame.Earnings.Value;

		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CoinsGained = Earnings.CoinsEarned;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.OrbsGained = Earnings.OrbsEarned;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.GemsGained = Earnings.GemsEarned;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CapturedUnitsCount = Earnings.CapturedUnits.Count;

		_turnNumber = saveGame.TurnNum;
		_activeTeamIdx = saveGame.ActiveTeamIdx;

		_team1ActiveUnitIdx = saveGame.Team1ActiveUnitIdx;
		_team2ActiveUnitIdx = saveGame.Team2ActiveUnitIdx;
		if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel) {
			// Networked modes tell the network controller the synced turn has changed because of
			// the load.
			SolvaraMonoSingleton<CoreGameNetworkController>.Instance.UpdateSyncedTurnDueToLoad();
		}

		if (Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) {
			SolvaraMonoSingleton<GameField>.Instance.SetBackground(Setup.StageData.CreepWaves[saveGame.WaveNum].BgPrefab);
		}

		// Creeps are rebuilt from wave data only when the wave or creep count differs from the
		// save. Otherwise the existing creeps are updated in place by LoadCreepUnitsState.
		if (_waveNumber != saveGame.WaveNum || _creepUnits.Count != saveGame.CreepUnitsSaveState.Length) {
			InitialiseCreepUnits(saveGame.WaveNum, false);
		}

		// A negative _waveNumber here means no wave has run in this scene yet, so single-player
		// units are created now. This check uses the old wave, which is why _waveNumber is
		// assigned only afterwards.
		if (Setup.GameMode == GameModeEnum.SinglePlayerPve && _waveNumber < 0) {
			InitialisePlayerUnits();
		}

		// HP goes through the setters so the panels and the death or revive animations update.
		Team1CurHP = saveGame.Team1CurHp;
		Team1MaxHP = saveGame.Team1MaxHp;
		if (Setup.GameMode == GameModeEnum.Duel) {
			Team2CurHP = saveGame.Team2CurHp;
			Team2MaxHP = saveGame.Team2MaxHp;
		}

		_waveNumber = saveGame.WaveNum;

		LoadCreepUnitsState(saveGame.CreepUnitsSaveState);
		LoadUserUnitsState(saveGame.Team1PlayerUnitsState, saveGame.Team2PlayerUnitsState);
		LoadDeposits(saveGame.DepositsSaveState);


		// Play bgm
		bool hasBossWave = false;
		// The music follows the restored creeps: any boss present selects the boss track, started
		// after 0.6 s.
		for (int i = 0; i < _creepUnits.Count; i++) {
			if (_creepUnits[i] && _creepUnits[i].IsBoss) {
				hasBossWave = true;
			}
		}

		SolvaraMonoSingleton<UIUnitHighlightController>.Instance.HighlightUnit(CurActivePlayerUnit);

		if (hasBossWave) {
			if (_bossBgm != null) {
				if (tk2dUIAudioManager.Instance.BgmClip != _bossBgm) {
					StartCoroutine(PlayBgmAfterDelay(0.6f, _bossBgm));
				}
			}
		}
		else {
			if (_battleBgm != null) {
				if (tk2dUIAudioManager.Instance.BgmClip != _battleBgm) {
					StartCoroutine(PlayBgmAfterDelay(0.6f, _battleBgm));
				}
			}
		}

		if (OnTurnChanged != null) {
			OnTurnChanged();
		}

		// Counts resumes on the save object itself.
		saveGame.ResumeCount++;

		IsLoadingSavedGame = false;
	}

	private IEnumerator PlayBgmAfterDelay(float delay, AudioClip clip) {
		yield return new WaitForSeconds(delay);
		tk2dUIAudioManager.Instance.PlayBgm(clip);
	}


	/// <summary>
	/// Applies saved position, statuses, parameters and special skill cooldown to each existing
	/// unit by index. Velocity is zeroed first so the unit does not drift from its restored spot.
	/// Save arrays are indexed in parallel with the unit lists.
	/// </summary>
	private void LoadUserUnitsState(UserUnitSaveState[] team1Units, UserUnitSaveState[] team2Units) {
		for (int i = 0; team1Units != null && i < _team1PlayerUnits.Count; i++) {
			WanJiaQiu playerUnit = _team1PlayerUnits[i];
			if (playerUnit == null) {
				continue;
			}
			UserUnitSaveState p = team1Units[i];
			playerUnit.MovementControl.velocity = Vector3.zero;
			playerUnit.transform.localPosition = p.Position;
			playerUnit.StatusControl.Statuses = p.StatusControl.Statuses;
			playerUnit.StatusControl.Parameters = p.StatusControl.Parameters;
			playerUnit.SpecialSkillTurnsBeforeUsable = p.SSCd;
			playerUnit.RefreshFromLoadState();
		}

		for (int i = 0; team2Units != null && i < _team2PlayerUnits.Count; i++) {
			WanJiaQiu playerUnit = _team2PlayerUnits[i];
			if (playerUnit == null) {
				continue;
			}
			UserUnitSaveState p = team2Units[i];
			playerUnit.MovementControl.velocity = Vector3.zero;
			playerUnit.transform.localPosition = p.Position;
			playerUnit.StatusControl.Statuses = p.StatusControl.Statuses;
			playerUnit.StatusControl.Parameters = p.StatusControl.Parameters;
			playerUnit.SpecialSkillTurnsBeforeUsable = p.SSCd;
			playerUnit.RefreshFromLoadState();
		}
	}

	/// <summary>
	/// Reconciles creeps slot by slot against the save: a slot that is null in the save destroys
	/// the live creep, a saved creep with no live one is created, and a pair present in both is
	/// updated. The list is padded with nulls until it is as long as the save.
	/// </summary>
	private void LoadCreepUnitsState(CreepUnitSaveState[] savedCreepUnits) {
		for (int i = 0; savedCreepUnits != null && i < savedCreepUnits.Length; i++) {
			while (i >= _creepUnits.Count) {
				_creepUnits.Add(null);
			}
			if (savedCreepUnits[i] == null && _creepUnits[i] != null) {
				Destroy(_creepUnits[i].gameObject);
				_creepUnits[i] = null;
			}
			else if (savedCreepUnits[i] != null && _creepUnits[i] == null) {
				CreepUnit creep = Instantiate(_creepUnitTemplatePrefab) as CreepUnit;
				creep.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
				_creepUnits[i] = creep;

				// A newly created creep takes its definition from the save's CreepData when
				// present, otherwise from the current wave's data at the same index.
				CreepUnitData creepData = null;
				if (savedCreepUnits[i].CreepData != null) {
					creepData = savedCreepUnits[i].CreepData;
				}
				else if (i >= Setup.StageData.CreepWaves[_waveNumber].Creeps.Length) {
					// Creeps Added in battle from spawn/context menu/death rattle.
					continue;
				}
				else {
					StageCreepWaveData wave = Setup.StageData.CreepWaves[_waveNumber];
					CreepUnitData[] creepUnits = wave.Creeps;
					creepData = creepUnits[i];
				}
				UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(creepData.UnitNum);
				_creepUnits[i].transform.localPosition = new Vector3(creepData.X, creepData.Y, creepData.IsBoss ? LayerGuide.BOSS_UNITS_Z_POS : LayerGuide.CREEP_UNITS_Z_POS);
				_creepUnits[i].Init(0, i, unitData, creepData);
				_creepUnits[i].InitSkillAndStatus(false);
				CreepUnit c = _creepUnits[i];
				CreepUnitSaveState state = savedCreepUnits[i];
				c.AttackSkillsCooldown = state.AttackCds;
				Vector3 position = new Vector3(state.PosX, state.PosY, c.transform.localPosition.z);
				c.transform.localPosition = position;
				c.StatusControl.Statuses = state.StatusControl.Statuses;
				c.StatusControl.Parameters = state.StatusControl.Parameters;
				// Statuses are re-initialised after being replaced, then HP and the cooldown
				// display are restored.
				c.StatusControl.ReInitialiseStatuses();
				c.CurHp = state.CurHp;
				c.UpdateAtkCdDisplay();
			}
			else if (savedCreepUnits[i] != null && _creepUnits[i] != null) {
				CreepUnit c = _creepUnits[i];
				CreepUnitSaveState state = savedCreepUnits[i];
				c.AttackSkillsCooldown = state.AttackCds;
				Vector3 position = new Vector3(state.PosX, state.PosY, c.transform.localPosition.z);
				c.transform.localPosition = position;
				c.StatusControl.Statuses = state.StatusControl.Statuses;
				c.StatusControl.Parameters = state.StatusControl.Parameters;
				c.StatusControl.ReInitialiseStatuses();
				c.CurHp = state.CurHp;
				c.UpdateAtkCdDisplay();
			}
		}
	}

	/// <summary>
	/// Matches deposits to the save by index. A live deposit with a different name is destroyed and
	/// re-created, and a matching one is only moved. Missing slots are created with the saved
	/// remaining duration, and any deposits beyond the saved count are destroyed.
	/// </summary>
	public void LoadDeposits(DepositsSaveState[] savedDeposits) {
		_deposits.RemoveAll(obj => obj == null);

		for (int i = 0; savedDeposits != null && i < savedDeposits.Length; i++) {
			bool hasToInstantiate = false;
			if (i >= _deposits.Count) {
				_deposits.Add(null);
				hasToInstantiate = true;
			}
			else {
				// If another deposit is found, destroy it and reinstantiate
				if (_deposits[i] != null && !_deposits[i].name.Equals(savedDeposits[i].DepositName)) {
					Destroy(_deposits[i].gameObject);
					hasToInstantiate = true;
				}
				else {
					_deposits[i].transform.localPosition = savedDeposits[i].Position;
				}
			}
			if (hasToInstantiate) {
				DepositEntity depositTemp = Resources.Load<DepositEntity>("deposits/" + savedDeposits[i].DepositName);
				DepositEntity deposit = Instantiate(depositTemp) as DepositEntity;
				deposit.name = savedDeposits[i].DepositName;
				deposit.transform.parent = SolvaraMonoSingleton<GameField>.Instance.transform;
				deposit.transform.localPosition = savedDeposits[i].Position;
				_deposits[i] = deposit;
				_deposits[i].Initialise();
				_deposits[i].Remaining = savedDeposits[i].RemainingDuration;
			}
		}
		// Final extra deposits
		for (int i = savedDeposits != null ? savedDeposits.Length : 0; i < _deposits.Count; ) {
			if (_deposits[i] != null) {
				Destroy(_deposits[i].gameObject);
			}
			_deposits.RemoveAt(i);
		}
	}

	/// <returns>
	/// True if data is coherent with save state. 
	/// </returns>
	public bool CheckDataIntegrityWithSaveGame(SaveGameState saveGameState) {
		if (Team1CurHP != saveGameState.Team1CurHp) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning("Team1 Cur HP State Error: "+Team1CurHP+" vs "+saveGameState.Team1CurHp);
			}
			return false;
		}

		if (Team1MaxHP != saveGameState.Team1MaxHp) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning("Team1 Max HP State Error: "+Team1MaxHP+" vs "+saveGameState.Team1MaxHp);
			}
			return false;
		}
		if (Setup.GameMode == GameModeEnum.Duel) {
			if (Team2CurHP != saveGameState.Team2CurHp) {
				if (Debug.isDebugBuild) {
					Debug.LogWarning("Team2 Cur HP State Error: "+Team2CurHP+" vs "+saveGameState.Team2CurHp);
				}
				return false;
			}

			if (Team2MaxHP != saveGameState.Team2MaxHp) {
				if (Debug.isDebugBuild) {
					Debug.LogWarning("Team2 Max HP State Error: "+Team2MaxHP+" vs "+saveGameState.Team2MaxHp);
				}
				return false;
			}
		}
		if (WaveNumber != saveGameState.WaveNum) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning("WaveNumber Number State Error");
			}
			return false;
		}
		if (_turnNumber != saveGameState.TurnNum) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning("TurnNumber Number State Error");
			}
			return false;
		}
		if (!CheckIfCreepDataCoherent(saveGameState.CreepUnitsSaveState)) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning("Creep Data State Error");
			}
			return false;
		}
		if (!CheckIfUserUnitsCoherent(saveGameState.Team1PlayerUnitsState, saveGameState.Team2PlayerUnitsState)) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning("User Unit Data State Error");
			}
			return false;
		}
		return true;
	}

	private bool CheckIfCreepDataCoherent(CreepUnitSaveState[] savedCreepUnits) {
		// Creep lists must be the same length, with nulls in the same slots, equal HP, and equal
		// attack cooldowns skill by skill.
		if (savedCreepUnits.Length != _creepUnits.Count) {
			return false;
		}
		for (int i = 0; i < savedCreepUnits.Length; i++) {
			if (savedCreepUnits[i] == null && _creepUnits[i] == null) {
				continue;
			}
			if ((savedCreepUnits[i] == null && _creepUnits[i] != null) ||
				 (savedCreepUnits[i] != null && _creepUnits[i] == null)) {
				Debug.LogWarning("Creep Data Null State Error");
				return false;
			}
			if (_creepUnits[i].CurHp != savedCreepUnits[i].CurHp) {
				Debug.LogWarning("Creep Data HP Error {"+_creepUnits[i].name+"}: "+_creepUnits[i].CurHp + " vs " +savedCreepUnits[i].CurHp);
				return false;
			}

			// Check cds
			if (savedCreepUnits[i].AttackCds.Length != _creepUnits[i].NumOfAttackSkills) {
				Debug.LogWarning("Creep Data Attack CD Error");
				return false;
			}
			for (int j = 0; j < _creepUnits[i].NumOfAttackSkills; j++) {
				if (_creepUnits[i].AttackSkillsCooldown[j] != savedCreepUnits[i].AttackCds[j]) {
					return false;
				}
			}
		}
		return true;
	}

	private bool CheckIfUserUnitsCoherent(UserUnitSaveState[] team1State, UserUnitSaveState[] team2State) {
		if (team1State != null) {
			// Team 1's slot count must match. Nulls must line up, special skill cooldowns must be
			// equal, and each position must be within 2 units (squared distance 4).
			if (team1State.Length != _team1PlayerUnits.Count) {
				return false;
			}

			for (int i = 0; i < team1State.Length; i++) {
				if (team1State[i] == null && _team1PlayerUnits[i] == null) {
					continue;
				}
				if ((team1State[i] == null && _team1PlayerUnits[i] != null) ||
					 (team1State[i] != null && _team1PlayerUnits[i] == null)) {
					if (Debug.isDebugBuild) {
						Debug.LogWarning("Unit Data Null State Error");
					}
					return false;
				}
				if (team1State[i].SSCd != _team1PlayerUnits[i].SpecialSkillTurnsBeforeUsable) {
					if (Debug.isDebugBuild) {
						Debug.LogWarning("Unit Data CD Error");
					}
					return false;
				}
				if ((team1State[i].Position - _team1PlayerUnits[i].transform.localPosition).sqrMagnitude > 4f) {
					if (Debug.isDebugBuild) {
						Debug.LogWarning("Unit Data "+i+" Pos Error: "+team1State[i].Position+" vs "+_team1PlayerUnits[i].transform.localPosition);
					}
					return false;
				}
				// A unit within tolerance is moved through its rigidbody to the exact saved
				// position.
				_team1PlayerUnits[i].rigidbody.MovePosition(team1State[i].Position);
			}
		}
		if (team2State != null)  {
			for (int i = 0; i < team2State.Length; i++) {
				if (team2State[i] == null && _team2PlayerUnits[i] == null) {
					continue;
				}
				if ((team2State[i] == null && _team2PlayerUnits[i] != null) ||
					 (team2State[i] != null && _team2PlayerUnits[i] == null)) {
					if (Debug.isDebugBuild) {
						Debug.LogWarning("Team 2 Unit Data Null State Error");
					}
					return false;
				}
				if (team2State[i].SSCd != _team2PlayerUnits[i].SpecialSkillTurnsBeforeUsable) {
					if (Debug.isDebugBuild) {
						Debug.LogWarning("Team 2 Unit Data CD Error");
					}
					return false;
				}
				if ((team2State[i].Position - _team2PlayerUnits[i].transform.localPosition).sqrMagnitude > 4f) {
					if (Debug.isDebugBuild) {
						Debug.LogWarning("Team 2 Unit Data "+i+" Pos Error: "+team2State[i].Position+" vs "+_team2PlayerUnits[i].transform.localPosition);
					}
					return false;
				}
				_team2PlayerUnits[i].rigidbody.MovePosition(team2State[i].Position);
			}
		}
		return true;
	}

	/// <summary>
	/// Handles a loss for this client. PvE and co-op delete the local save and show the stage end
	/// panel, with Battle Tower submitting creep HP shares. Arena submits and shows the PvP panel.
	/// Duel reports the result and leaves after 1.5 s.
	/// </summary>
	private void HandleGameOver() {
		if (Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) {
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
			SolvaraMonoSingletonPanel<StageEndPanel>.Instance.AnimateIn(0f);
			if (Setup.WorldType == WorldTypeEnum.MainCampaign || Setup.WorldType == WorldTypeEnum.Event) {
			}
			else if (Setup.WorldType == WorldTypeEnum.BattleTower) {
				_submitGameComplete = false;
				float[] creepsLeftHpProportion = new float[_creepUnits.Count];
				for (int i = 0; i < creepsLeftHpProportion.Length; i++) {
					if (_creepUnits[i] == null) {
						continue;
					}
					// Each live creep reports its remaining HP share: 300 of 1200 gives 0.25. Null
					// slots stay 0.
					creepsLeftHpProportion[i] = (float)_creepUnits[i].CurHp / (float)_creepUnits[i].TotMing;
				}
				_submitGameComplete = false;
				SolvaraMonoSingleton<BattleTowerService>.Instance.SubmitGameResult(Setup, false, Earnings, _waveNumber, _turnNumber + 1, creepsLeftHpProportion, (success) => {
					_submitGameComplete = true;
				});
			}

			// Analytics events differ only in name between single player and co-op.
			if (GameGlobals.ActivateAnalytics) {
				if (Setup.GameMode == GameModeEnum.SinglePlayerPve) {
					GA.API.Design.NewEvent("Game Over SP:" + Setup.StageId);
					Mixpanel.SendEvent("Game Over SP", new string[] { "StageId" }, new object[] { Setup.StageId });
				}
				else {
					GA.API.Design.NewEvent("Game Over Coop:" + Setup.StageId);
					Mixpanel.SendEvent("Game Over Coop", new string[] { "StageId" }, new object[] { Setup.StageId });
				}
			}
		}
		else if (Setup.GameMode == GameModeEnum.Arena) {
			_submitGameComplete = false;
			// The win flag is whether team 1 still has HP.
			SolvaraMonoSingleton<ArenaService>.Instance.SubmitGameResult(Setup, Earnings, Team1CurHP > 0, (success) => {
				_submitGameComplete = true;
			});

			GA.API.Design.NewEvent("Game Over Arena");
			SolvaraMonoSingletonPanel<PvpEndPanel>.Instance.AnimateIn(0f);
		}
		else if (Setup.GameMode == GameModeEnum.Duel) {
			SolvaraMonoSingleton<UserDataService>.Instance.CompleteDuel(Setup, false, false);
			ContinuationManager.Add(1.5f, () => {
				LeaveGame();
			});
		}
	}

	public bool HoldStageEndPanel { get; set; }

	/// <summary>
	/// Handles a win for this client. It locks input, raises OnStageClear, may add the stage gem
	/// reward, and starts the result submission for the mode unless this is a demo game. It then
	/// shows the end screen once HoldStageEndPanel is false.
	/// </summary>
	private void HandleVictory() {
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		if (OnStageClear != null) {
			OnStageClear();
		}
		
		if (Setup.StageData != null && Setup.StageData.GemReward > 0) {
			int stageClearTimestamp = -1;
			// TryGetValue writes 0 when the stage id is absent. The gem reward is added when the
			// stored clear time is before Setup.ChapterCreationTimestamp, and only if the stage
			// has its normal-difficulty prerequisite.
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.TryGetValue(Setup.StageData.Id, out stageClearTimestamp);
			bool hasPrereq = Setup.StageData.HasPreReqForStage((int)StageDifficulty.Normal);
			if (hasPrereq) {
				if (stageClearTimestamp < 0 || stageClearTimestamp < Setup.ChapterCreationTimestamp) {
					AddGems(Setup.StageData.GemReward);
				}
			}
		}
		
		// Start background submition process
		if(!CoreGameTutorialManager.RunDemoGame) {
			if (Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) {
				// Campaign and event wins set _submitGameComplete to false before calling
				// CompleteGame; HandleSubmitGameComplete sets it back when the service reports
				// completion.
				_submitGameComplete = false;
				if (Setup.WorldType == WorldTypeEnum.MainCampaign || Setup.WorldType == WorldTypeEnum.Event) {
					SolvaraMonoSingleton<UserDataService>.Instance.CompleteGame(Setup, Earnings);
				}
				else if (Setup.WorldType == WorldTypeEnum.BattleTower) {
					SolvaraMonoSingleton<BattleTowerService>.Instance.SubmitGameResult(
						Setup, true, Earnings, _waveNumber, _turnNumber+1, null, (success) => {
						_submitGameComplete = true;
					});
				}
			}
			else if (Setup.GameMode == GameModeEnum.Arena) {
				_submitGameComplete = false;
				SolvaraMonoSingleton<ArenaService>.Instance.SubmitGameResult(Setup, Earnings, Team1CurHP > 0, (success) => {
					_submitGameComplete = true;
				});
			}
			else if (Setup.GameMode == GameModeEnum.Duel) {
				SolvaraMonoSingleton<UserDataService>.Instance.CompleteDuel(Setup, true, false);
			}
		}
		int playerExpBuffer = 0;
		// While the end panel is held, the player's exp at this moment is kept. When the hold
		// ends, that value is restored while PostVictorySequence runs, then the newer value is put
		// back.
		if (HoldStageEndPanel) {
			playerExpBuffer = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp;
		}

		ContinuationManager.Add(() => {
			return !HoldStageEndPanel;
		}, () => {
			if (playerExpBuffer > 0) {
				int playerExpFinal = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp = playerExpBuffer;
				PostVictorySequence();
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp = playerExpFinal;
			}
			else {
				PostVictorySequence();
			}
		});
	}

	/// <summary>
	/// Arena win rewards run once, only while team 1 is alive and team 2 is at zero. The arena
	/// game's coins and gems are added, along with its valor, stamina and event tokens. Each reward
	/// shows a drop effect from one surviving team 2 unit.
	/// </summary>
	private void HandleArenaVictoryRewardsAndAnimation() {
		if (_handledArenaVictory) {
			return;
		}
		_handledArenaVictory = true;
		if (Setup.GameMode == GameModeEnum.Arena && Team1CurHP > 0 && Team2CurHP <= 0) {
			int coins = 0;
			int gems = 0;
			int eventTokens = 0;
			if (SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame != null ) {
				coins = SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.CoinsIfWin;
				AddCoins(coins);
				gems = SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.GemsIfWin;
				AddGems(gems);
				eventTokens = SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.EventTokensIfWin;
				// Should also add results screen values becuase earnings is reported to the server not only through AddCoins but for stamina and valor too
				Earnings.ValorEarned += SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.ValorIfWin;
				Earnings.StaminaEarned += SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.StamIfWin;
				Earnings.EventTokensEarned += SolvaraMonoSingleton<ArenaService>.Instance.CurArenaGame.EventTokensIfWin;
			}

			// Searching from a random start wraps around the list: with 5 slots and a start of 3,
			// the slots are checked as 3, 4, 0, 1, 2. The first non-null one drops the effect.
			int rand = UnityEngine.Random.Range(0, _team2PlayerUnits.Count);
			for (int i = 0; i < _team2PlayerUnits.Count; i++) {
				int idx = (i + rand) % _team2PlayerUnits.Count;
				if (_team2PlayerUnits[idx] != null) {
					_team2PlayerUnits[idx].DropCurrencyEffect(coins, CurrencyDropEffect.CurrencyType.Coin);
					break;
				}
			}
			if (gems > 0) {
				rand = UnityEngine.Random.Range(0, _team2PlayerUnits.Count);
				for (int i = 0; i < _team2PlayerUnits.Count; i++) {
					int idx = (i + rand) % _team2PlayerUnits.Count;
					if (_team2PlayerUnits[idx] != null) {
						_team2PlayerUnits[idx].DropCurrencyEffect(gems, CurrencyDropEffect.CurrencyType.Gem);
						break;
					}
				}
			}
			if (eventTokens > 0) {
				rand = UnityEngine.Random.Range(0, _team2PlayerUnits.Count);
				for (int i = 0; i < _team2PlayerUnits.Count; i++) {
					int idx = (i + rand) % _team2PlayerUnits.Count;
					if (_team2PlayerUnits[idx] != null) {
						_team2PlayerUnits[idx].DropCurrencyEffect(eventTokens, CurrencyDropEffect.CurrencyType.EventToken);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the end panel that fits the mode; duels leave the game after 1.5 s instead.
	/// </summary>
	private void PostVictorySequence() {
		if (Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) {
			SolvaraMonoSingletonPanel<StageEndPanel>.Instance.AnimateIn(0f);
		}
		else if (Setup.GameMode == GameModeEnum.Arena) {
			SolvaraMonoSingletonPanel<PvpEndPanel>.Instance.AnimateIn(0f);
		}
		else if (Setup.GameMode == GameModeEnum.Duel) {
			ContinuationManager.Add(1.5f, () => {
				LeaveGame();
			});
		}
	}

	private void HandleSubmitGameComplete() {
		_submitGameComplete = true;
	}

	/// <summary>
	/// Deletes the local save and disconnects from the network in networked modes, then loads the
	/// next scene. A demo game fades into the preload scene. Otherwise the tips overlay loads the
	/// main menu, and the scene change is held until any pending result submission finishes.
	/// </summary>
	public void LeaveGame() {
		_isLeavingGame = true;
		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
		if (Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Duel) {
			PhotonNetwork.SendOutgoingCommands();
			PhotonNetwork.Disconnect();
		}

		Resources.UnloadUnusedAssets();
		if (CoreGameTutorialManager.RunDemoGame) {
			AsyncOperation loadSceneOpseration = Application.LoadLevelAsync("PreLoadScene");
			loadSceneOpseration.allowSceneActivation = false;
			FadeCamera.FadeOut(0.75f, () => {
				loadSceneOpseration.allowSceneActivation = true;
			});
		}
		else {
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = false;
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "MainMenuScene";
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn(0f);
			// Leaving an arena game before its end panel shows submits it as a loss.
			if (Setup.GameMode == GameModeEnum.Arena && !SolvaraMonoSingletonPanel<PvpEndPanel>.Instance.IsShowing) {
				_submitGameComplete = false;
				SolvaraMonoSingleton<ArenaService>.Instance.SubmitGameResult(Setup, Earnings, false, (success) => {
					_submitGameComplete = true;
				});
			}
			else if (Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop) {
				// Leaving PvE or co-op before the stage end panel shows reports an incomplete
				// game, or for Battle Tower submits a loss with creep HP shares.
				if (!SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing) {
					if (Setup.WorldType == WorldTypeEnum.MainCampaign || Setup.WorldType == WorldTypeEnum.Event) {
						SolvaraMonoSingleton<UserDataService>.Instance.IncompleteGame(Setup, Earnings);
					}
					else if (Setup.WorldType == WorldTypeEnum.BattleTower) {
						float[] creepsLeftHpProportion = new float[_creepUnits.Count];
						for (int i = 0; i < creepsLeftHpProportion.Length; i++) {
							if (_creepUnits[i] == null) {
								continue;
							}
							creepsLeftHpProportion[i] = (float)_creepUnits[i].CurHp / (float)_creepUnits[i].TotMing;
						}
						_submitGameComplete = false;
						SolvaraMonoSingleton<BattleTowerService>.Instance.SubmitGameResult(Setup, false, Earnings, _waveNumber, _turnNumber + 1, creepsLeftHpProportion, (success) => {
							_submitGameComplete = true;
						});
					}
				}
			}
			else if (Setup.GameMode == GameModeEnum.Duel) {
				SolvaraMonoSingleton<UserDataService>.Instance.CompleteDuel(Setup, false, false);
			}
			// The overlay is allowed to change scene only once _submitGameComplete is true.
			ContinuationManager.Add(() => {
				return _submitGameComplete;
			}, () => {
				SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
			});
		}
	}

	private void OnApplicationPause(bool pause) {
		if (GameGlobals.ActivateAnalytics) {
			if (!pause) {
				// On resume with analytics enabled, the analytics session id is reset.
				GA.API.GenericInfo.SetSessionUUID(null);
			}
		}
	}

	/// <summary>
	/// Once per turn, checks this client's own team's unit stats against fixed limits. Attack,
	/// speed and recovery are checked both base and total against 1000, and UMing against 10000.
	/// The first unit over any limit sets Setup.Check, calls Rainbow(1) and stops the check.
	/// </summary>
	private void Test() {
		if (Setup.GameMode == GameModeEnum.SinglePlayerPve || Setup.GameMode == GameModeEnum.Coop || Setup.GameMode == GameModeEnum.Arena ||
		    (Setup.GameMode == GameModeEnum.Duel && Setup.TeamIdx == 1)) {
			if (_team1PlayerUnits != null) {
				for (int i = 0; i < _team1PlayerUnits.Count; i++) {
					if (_team1PlayerUnits[i] == null) {
						continue;
					}
					if (_team1PlayerUnits[i].UGongJi > 1000 || _team1PlayerUnits[i].TotGongJi > 1000) {
						Setup.Check.Value = true;
						SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(1);
						return;
					}
					if (_team1PlayerUnits[i].UMing > 10000) {
						Setup.Check.Value = true;
						SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(1);
						return;
					}
					if (_team1PlayerUnits[i].USuDu > 1000 || _team1PlayerUnits[i].TotSuDu > 1000) {
						Setup.Check.Value = true;
						SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(1);
						return;
					}
					if (_team1PlayerUnits[i].UHuiFu > 1000 || _team1PlayerUnits[i].TotHuiFu > 1000) {
						Setup.Check.Value = true;
						SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(1);
						return;
					}
				}
			}
		}
		else if (Setup.GameMode == GameModeEnum.Duel && Setup.TeamIdx == 2) {
			if (_team2PlayerUnits != null) {
				for (int i = 0; i < _team2PlayerUnits.Count; i++) {
					if (_team2PlayerUnits[i] == null) {
						continue;
					}
					if (_team2PlayerUnits[i].UGongJi > 1000 || _team2PlayerUnits[i].TotGongJi > 1000) {
						Setup.Check.Value = true;
						SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(1);
						return;
					}
					if (_team2PlayerUnits[i].UMing > 10000) {
						Setup.Check.Value = true;
						SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(1);
						return;
					}
					if (_team2PlayerUnits[i].USuDu > 1000 || _team2PlayerUnits[i].TotSuDu > 1000) {
						Setup.Check.Value = true;
						SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(1);
						return;
					}
					if (_team2PlayerUnits[i].UHuiFu > 1000 || _team2PlayerUnits[i].TotHuiFu > 1000) {
						Setup.Check.Value = true;
						SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(1);
						return;
					}
				}
			}
		}
	}

	private void CheckArenaResult() {
		if (Team1CurHP <= 0) {
			return;
		}
		int attackMainScore = 0;
		for (int i = 0; i < _team1PlayerUnits.Count; i++) {
			if (_team1PlayerUnits[i] == null) {
				continue;
			}
			int at = _team1PlayerUnits[i].AssignedUserUnitData.CalculateCurLvl(
				_team1PlayerUnits[i].AssignedUnitData.ExpCurve, _team1PlayerUnits[i].AssignedUnitData.MaxLvl);
			attackMainScore += 
				Mathf.RoundToInt(at * _team1PlayerUnits[i].AssignedUnitData.Rarity / 2f) + 
					(_team1PlayerUnits[i].AssignedUnitData.Rarity * 10);
		}

		int team2Score = 0;
		for (int i = 0; i < _team2PlayerUnits.Count; i++) {
			if (_team2PlayerUnits[i] == null) {
				continue;
			}
			int at = _team2PlayerUnits[i].AssignedUserUnitData.CalculateCurLvl(
				_team2PlayerUnits[i].AssignedUnitData.ExpCurve, _team2PlayerUnits[i].AssignedUnitData.MaxLvl);
			team2Score += 
				Mathf.RoundToInt(at * _team2PlayerUnits[i].AssignedUnitData.Rarity / 2f) + 
					(_team2PlayerUnits[i].AssignedUnitData.Rarity * 10);
		}

		if ((float)attackMainScore / (float)team2Score < 0.75) {
			Hashtable logParams = new Hashtable();
			logParams["Type"] = "Arena Meta Diff";
			logParams["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			logParams["Name"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
			logParams["GameId"] = Setup.GameInstanceId;
			logParams["Turns"] = _turnNumber;
			for (int i = 0; i < _team1PlayerUnits.Count; i++) {
				if (_team1PlayerUnits[i] == null) {
					continue;
				}
				string idx = "Unit" + i;
				logParams.Add(idx+"Atk", _team1PlayerUnits[i].UGongJi);
				logParams.Add(idx+"TAtk", _team1PlayerUnits[i].TotGongJi);
				logParams.Add(idx+"Spd", _team1PlayerUnits[i].USuDu);
				logParams.Add(idx+"TSpd", _team1PlayerUnits[i].TotSuDu);
				logParams.Add(idx+"Rec", _team1PlayerUnits[i].UHuiFu);
				logParams.Add(idx+"TRec", _team1PlayerUnits[i].TotHuiFu);
				logParams["Team1Hp"] = _team1PlayerUnits[i].UMing;
				logParams["Team1THp"] = _team1PlayerUnits[i].TotMing;
			}
			SolvaraMonoSingleton<GeneralService>.Instance.SendLogMisc(logParams);
		}
	}
	#endregion
}
