/*
 * Single entry point for the in-game title banners. Each Show method forwards to one serialized
 * title animation, sometimes filling its fields first, and returns the Coroutine so callers can
 * yield until it ends. Callbacks given to the win and game-over banners are passed straight to
 * Activate.
 */
using System;
using UnityEngine;

public class UITurnTitleController : SolvaraMonoSingleton<UITurnTitleController> {

    [SerializeField]
    private BaseTitleAnimation _startGameAnimation;      
    [SerializeField]
    private BaseTitleAnimation _playerTurnAnimation;
    [SerializeField]
    private BaseTitleAnimation _enemyTurnAnimation;
    [SerializeField]
    private UINextWaveTitleAnimation _nextWaveAnimation;
    [SerializeField]
    private BaseTitleAnimation _bossWarningAnimation;
    [SerializeField]
    private BaseTitleAnimation _gameWonAnimation;
    [SerializeField]
    private UIGameOverTitleAnimation _gameOverAnimation;
    [SerializeField]
    private UIActivateSSTitleAnimation _activateSSAnimation;
    [SerializeField]
    private UIPvpStartTitleAnimation _startPvpAnimation;

    public UIActivateSSTitleAnimation ActivateSSAnimation {
        get {
            return _activateSSAnimation;
        }
    }

    public Coroutine ShowStageStart() {
        return _startGameAnimation.Activate(null);
    }

    public Coroutine ShowNextWave() {
        // The total comes from the stage's creep-wave list, and the shown number is the manager's
        // WaveNumber plus one; for example, 0 of 3 appears as wave 1.
        _nextWaveAnimation.TotalWaves = CoreGameManager.Setup.StageData.CreepWaves.Length;
        _nextWaveAnimation.WaveNumber = SolvaraMonoSingleton<CoreGameManager>.Instance.WaveNumber + 1;
        return _nextWaveAnimation.Activate(null);
    }    

    public Coroutine ShowNextTurn() {
        return _playerTurnAnimation.Activate(null);
    }

    public Coroutine ShowEnemyTurn() {
        return _enemyTurnAnimation.Activate(null);
    }

    public Coroutine ShowBossWarning() {
        return _bossWarningAnimation.Activate(null);
    }

    public Coroutine ShowGameWon(Action onComplete = null) {
        return _gameWonAnimation.Activate(onComplete);
    }

    public Coroutine ShowGameOver(Action onComplete = null) {
        return _gameOverAnimation.Activate(onComplete);
    }

    /// <summary>
    /// Revive plays the game-over banner's Deactivate rather than a separate animation.
    /// </summary>
    public Coroutine ShowGameRevive() {
        return _gameOverAnimation.Deactivate();
    }

    public Coroutine ShowPvpStart() {
        return _startPvpAnimation.Activate(null);
    }

    public Coroutine ShowActivateSS(UnitEntity unit) {
        // All three fields are assigned before Activate, so the banner shows this unit's id, skill
        // title and element.
        _activateSSAnimation.UnitId = unit.AssignedUnitData.Id;
        _activateSSAnimation.SkillTitle = unit.AssignedUnitData.SS;
        _activateSSAnimation.Element = unit.AssignedUnitData.Elem;
        return _activateSSAnimation.Activate(null);
    }

    // Update is called once per frame
    void Update () {
        // Pressing H plays the player-turn banner on demand.
        if (Input.GetKeyDown(KeyCode.H)) {
            ShowNextTurn();
        }	
	}   
}
