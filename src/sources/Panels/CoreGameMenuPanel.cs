/*
 * Drives the in-game pause menu, which shows chapter, stage and wave labels or a
 * player-versus-opponent heading, and handles the music and sound toggles, quitting through a
 * confirmation dialog, and turning on auto battle. AnimateIn subscribes the button handlers once,
 * then refreshes the labels and toggle states each time the panel opens. Quit confirmation
 * subscribes to the shared DialogPanel's Ok and Cancel buttons and removes both handlers whichever
 * is pressed. Auto battle sets a flag on CoreGameManager, starts the AI turn and runs a coroutine
 * that clears the flag on the next mouse press.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class CoreGameMenuPanel : StackablePanel<CoreGameMenuPanel>
{
    #region Serialized Properties (private)
    [SerializeField]
    private TextMeshPro _chapterTextMesh;

    [SerializeField]
    private TextMeshPro _stageTextMesh;

    [SerializeField]
    private TextMeshPro _waveTextMesh;

    [SerializeField]
    private tk2dUIToggleButton _bgmToggleBtn;

    [SerializeField]
    private tk2dUIToggleButton _soundToggleBtn;

    [SerializeField]
    private tk2dUIItem _quitBtn;

    [SerializeField]
    private tk2dUIItem _autoBattleBtn;
    #endregion

    #region Private Variables
    /// <summary>
    /// Guards the one-time setup in AnimateIn so that reopening the panel does not add the click
    /// and toggle handlers again.
    /// </summary>
    private bool _isInitialised;
    #endregion

    public override void AnimateIn(float offset = 0f)
    {
        base.AnimateIn(offset);

        if (!_isInitialised)
        {
            _isInitialised = true;
            _backBtn.OnClick += () => { AnimateOut(true); };
            _quitBtn.OnClick += HandleQuitOnClick;
            _bgmToggleBtn.OnToggle += HandleBGMOnToggle;
            _soundToggleBtn.OnToggle += HandleSoundOnToggle;
            _autoBattleBtn.OnClick += HandleAutoBattleOnClick;

            // Auto battle is offered only in single-player PvE outside the tutorial demo game and
            // outside the BattleTower world; the button is hidden once and stays hidden for this
            // panel.
            if (CoreGameManager.Setup.GameMode != GameModeEnum.SinglePlayerPve || CoreGameTutorialManager.RunDemoGame || CoreGameManager.Setup.WorldType == WorldTypeEnum.BattleTower)
            {
                _autoBattleBtn.gameObject.SetActive(false);
            }

            // For Arabic, both toggle groups' parents move to x = -180 while keeping their own y
            // and z.
            if (PersistentDataController.Instance.User.PreferredLanguage == Language.Arabic)
            {
                _soundToggleBtn.transform.parent.localPosition = new Vector3(-180.0f, _soundToggleBtn.transform.parent.localPosition.y,
                    _soundToggleBtn.transform.parent.localPosition.z);

                _bgmToggleBtn.transform.parent.localPosition = new Vector3(-180.0f, _bgmToggleBtn.transform.parent.localPosition.y,
                    _bgmToggleBtn.transform.parent.localPosition.z);
            }
        }

        // Modes other than these four leave the labels as they were.
        if (CoreGameManager.Setup.GameMode == GameModeEnum.SinglePlayerPve || CoreGameManager.Setup.GameMode == GameModeEnum.Coop)
        {
            _chapterTextMesh.text = CoreGameManager.Setup.ChapterName.Replace("\\n", " ");
            _stageTextMesh.text = CoreGameManager.Setup.StageData.Name;
            // WaveNumber is shown one-based, so WaveNumber 2 in a stage with 5 creep waves reads
            // "Wave 3/5".
            _waveTextMesh.text = "Wave " + (CoreGameManager.Instance.WaveNumber + 1) + "/" + CoreGameManager.Setup.StageData.CreepWaves.Length;
        }
        else if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena)
        {
            _chapterTextMesh.text = "Arena";
            // Player names are shown without translation and in the PassionOne font.
            _stageTextMesh.doNotTranslate = true;
            _stageTextMesh.font = DynamicAssetsManager.Instance.PassionOneFontData;
            _stageTextMesh.text = PersistentDataController.Instance.User.Name + " VS " + CoreGameManager.Setup.OpponentName;
            _waveTextMesh.text = string.Empty;
        }
        else if (CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
        {
            _chapterTextMesh.text = "Live Duel";
            _stageTextMesh.doNotTranslate = true;
            _stageTextMesh.font = DynamicAssetsManager.Instance.PassionOneFontData;
            _stageTextMesh.text = PersistentDataController.Instance.User.Name + " VS " + CoreGameManager.Setup.OpponentName;
            _waveTextMesh.text = string.Empty;
        }

        // Toggle states are reloaded from the saved preferences on every open.
        _bgmToggleBtn.IsOn = PersistentDataController.Instance.UserPref.BGMOn;
        _soundToggleBtn.IsOn = PersistentDataController.Instance.UserPref.SoundOn;
    }

    private void HandleAutoBattleOnClick()
    {
        // Auto battle needs an entry for this stage id in the cleared-stages map; otherwise a
        // dialog explains this and nothing else changes.
        if (!PersistentDataController.Instance.User.Progression.StagesCleared.ContainsKey(CoreGameManager.Setup.StageId))
        {
            DialogPanel.Instance.AnimateIn(0f);
            DialogPanel.Instance.UpdatePanel("AUTO BATTLE", "You have to clear this stage once before Auto Battle is allowed.", "Ok", null, true, false);
            return;
        }

        AnimateOut(true);
        CoreGameManager.Instance.EnableAutoBattle = true;
        CoreGameAIController.Instance.ProcessCurPlayerTurnPVE();
        // The watcher coroutine runs on CoreGameManager rather than on this panel, so it does not
        // depend on this panel's GameObject staying active after AnimateOut.
        CoreGameManager.Instance.StartCoroutine(DisableAutoBattleCheck());
    }

    /// <summary>
    /// Loops while auto battle is on and stops either when another part of the game clears the flag
    /// or when a left mouse press cancels the AI's aiming and clears it.
    /// </summary>
    private IEnumerator DisableAutoBattleCheck()
    {
        while (CoreGameManager.Instance.EnableAutoBattle)
        {
            // Waiting before the first check means the frame in which the coroutine starts is
            // never tested for a press.
            yield return null;

            if (Input.GetMouseButtonDown(0))
            {
                CoreGameAIController.Instance.CancelPVEAiming();
                CoreGameManager.Instance.EnableAutoBattle = false;
            }
        }
    }

    private void HandleQuitOnClick()
    {
        DialogPanel.Instance.AnimateIn(0f);

        if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
        {
            DialogPanel.Instance.UpdatePanel("Quit?", "You will lose the match if you quit. Are you sure?", "Ok", "Cancel", true, false);
        }
        else
        {
            DialogPanel.Instance.UpdatePanel("Quit?", "You will lose all of the coins and units captured. Are you sure?", "Ok", "Cancel", true, false);
        }

        // These handlers are added each time the dialog opens and removed by both the Ok and
        // Cancel handlers, so only one pair is attached per dialog.
        DialogPanel.Instance.OkBtn.OnClick += HandleQuitOkOnClick;
        DialogPanel.Instance.CancelBtn.OnClick += HandleQuitCancelOnClick;
    }

    private void HandleQuitOkOnClick()
    {
        DialogPanel.Instance.OkBtn.OnClick -= HandleQuitOkOnClick;
        DialogPanel.Instance.CancelBtn.OnClick -= HandleQuitCancelOnClick;
        // Music fades with an argument of 1 before the game is left.
        tk2dUIAudioManager.Instance.FadeBgm(1f);
        CoreGameManager.Instance.LeaveGame();
    }

    private void HandleQuitCancelOnClick()
    {
        DialogPanel.Instance.OkBtn.OnClick -= HandleQuitOkOnClick;
        DialogPanel.Instance.CancelBtn.OnClick -= HandleQuitCancelOnClick;
    }

    private void HandleBGMOnToggle(tk2dUIToggleButton obj)
    {
        PersistentDataController.Instance.UserPref.BGMOn = obj.IsOn;
        // Besides storing the preference, the music setting goes straight to the audio manager;
        // the sound toggle below only stores and saves its preference.
        tk2dUIAudioManager.Instance.BgmOn = PersistentDataController.Instance.UserPref.BGMOn;

        PersistentDataController.Instance.SaveLocalData();
    }

    private void HandleSoundOnToggle(tk2dUIToggleButton obj)
    {
        PersistentDataController.Instance.UserPref.SoundOn = obj.IsOn;
        PersistentDataController.Instance.SaveLocalData();
    }
}
