/*
 * Builds the end-of-match PvP screen: AnimateIn hides every other open panel, does one-time
 * localisation and button wiring, then starts StartAnimationCoroutine. That coroutine fills in the
 * player's name, unit icons, league and rating, then picks the victory or defeat title. After half
 * a second it launches parallel count-up coroutines for rating change and earnings that share one
 * duration, and it reveals the OK button only after they finish. Tapping the background doubles
 * Time.timeScale during the count-up, and OK or the end of the count-up sets it back to 1. OK also
 * stops the victory fireworks loop and may show a review request before leaving the game.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PvpEndPanel : StackablePanel<PvpEndPanel> {

    [SerializeField]
    private ParticleSystem _fireworksParticleSystem;
    [SerializeField]
    private GameObject _victoryTitleGO;
    [SerializeField]
    private Transform _victoryFlareTransform;
    [SerializeField]
    private Transform _victoryFlare2Transform;
    [SerializeField]
    private tk2dSprite _victoryTitleSprite;
    [SerializeField]
    private GameObject _defeatTitleGO;
    [SerializeField]
    private tk2dSprite _defeatTitleSprite;

    [SerializeField]
    private TextMeshPro _player1Name;
    [SerializeField]
    private TeamPanelUnitIcon[] _player1UnitIcons;
    [SerializeField]
    private tk2dSprite _player1LeagueIcon;
    [SerializeField]
    private TextMeshPro _player1LeagueTextmesh;
    [SerializeField]
    private TextMeshPro _player1RatingTextMesh;
    [SerializeField]
    private TextMeshPro _player1RatingChangeTextMesh;
    [SerializeField]
    private SolvaraProgressBar _player1RatingProgressBar;
    [SerializeField]
    private ParticleSystem _leagueUpParticleSystem;
    [SerializeField]
    private ParticleSystem _leagueDownParticleSystem;

    [SerializeField]
    private TextMeshPro _coinsTextmesh;
    [SerializeField]
    private TextMeshPro _gemsTextmesh;
    [SerializeField]
    private TextMeshPro _gloryTextmesh;
    [SerializeField]
    private TextMeshPro _staminaTextmesh;

    [SerializeField]
    private tk2dUIItem _okBtn;
    [SerializeField]
    private tk2dUIItem _bgBtn;
    [SerializeField]
    private AudioClip _expIncreaseSfx;
    [SerializeField]
    private AudioClip[] _fireworkSfxs;

    /// <summary>
    /// Guards the one-time setup in AnimateIn. Without it, a second AnimateIn would subscribe the
    /// button handlers again and append the language suffix to an already suffixed sprite name.
    /// </summary>
    private bool _isInitialised = false;
    /// <summary>
    /// Set by the OK handler and polled by FireworksCoroutine between bursts, which ends that loop.
    /// </summary>
    private bool _stopFireworks = false;


    // Is called when the game is about to end and this screen is about to be shown.
    public override void AnimateIn (float offset = 0) {
        // Animate out the other panels
        for (int i = 0; i < StackablePanelStacks.Stacks.Length; i++) {
            // Stack slots may be null, so each slot is checked before asking whether it is
            // showing.
            if (StackablePanelStacks.Stacks[i] != null && StackablePanelStacks.Stacks[i].IsShowing) {
                StackablePanelStacks.Stacks[i].AnimateOut(true);
            }
        }
        if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null) {
            NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.AnimateOut(true);
        }

        // The other panels are sent out first so this panel animates in over an otherwise empty
        // screen.
        base.AnimateIn(offset);

        if (_isInitialised == false) {
            _isInitialised = true;

            if (PersistentDataController.Instance.User.PreferredLanguage != Language.English) {
                // Switches to a localised sprite by appending "_" plus the language enum name to
                // the current sprite name. The sprite collection must contain a sprite with that
                // suffixed name. English keeps the unsuffixed sprite.
                _victoryTitleSprite.SetSprite(_victoryTitleSprite.CurrentSprite.name + "_" + PersistentDataController.Instance.User.PreferredLanguage);
                _defeatTitleSprite.SetSprite(_defeatTitleSprite.CurrentSprite.name + "_" + PersistentDataController.Instance.User.PreferredLanguage);
            }

            _okBtn.OnClick += HandleOkBtnClicked;
            _bgBtn.OnDown += HandleBgOnDown;
        }

        // Started on every AnimateIn, unlike the one-time setup above.
        StartCoroutine(StartAnimationCoroutine());
    }

    private void HandleOkBtnClicked () {
        // Disabling the button component blocks further clicks, so the leave coroutine is not
        // started twice.
        _okBtn.enabled = false;
        _stopFireworks = true;
        StartCoroutine(WaitForSubmitGameBeforeLeavingGameCoroutine());
        // Restores normal speed in case a background tap had doubled it.
        Time.timeScale = 1;
    }

    private void HandleBgOnDown () {
        // If the player lost, don't allow them to use fast acceleration
        if (CoreGameManager.Instance.Team1CurHP < 0) {
            return;
        }

        // This should prevent the player from using fast acceleration once clicking ok
        if (_okBtn.gameObject.activeSelf == true) {
            return;
        }

        // This should prevent the player from using fast acceleration while scrolling through the leaderboards
        if (_isShowing == false) {
            return;
        }

        // Both WaitForSeconds and Time.deltaTime follow timeScale, so a 1.3 s count-up finishes in
        // about 0.65 s of real time.
        Time.timeScale = 2;
    }

    /// <summary>
    /// Runs after OK is pressed. It shows the review request only on a win above level 8, when the
    /// user has not opted out and the hibernate timestamp is earlier than server time.
    /// </summary>
    private IEnumerator WaitForSubmitGameBeforeLeavingGameCoroutine () {

        // Ask for a review if the player won, is above level 8, has not opted out and the request is not hibernating
        if (CoreGameManager.Instance.Team1CurHP > 0 && PersistentDataController.Instance.User.Progression.CalculateCurLvl() > 8 &&
            PersistentDataController.Instance.User.StopAskForReview == false && 
            PersistentDataController.Instance.UserPref.AskForReviewHibernateTimestamp < GeneralService.Instance.ServerTimestamp) {
            AskForReviewPanel.Instance.AnimateIn();

            // Wait for panel to animate out
            while (AskForReviewPanel.Instance.IsShowing == true) {
                yield return null;
            }
        }

        CoreGameManager.Instance.LeaveGame();
    }

    private IEnumerator StartAnimationCoroutine () {
        // Hides OK until the count-up ends. Because HandleBgOnDown checks this flag, hiding it
        // also enables the background speed-up.
        _okBtn.gameObject.SetActive(false);

        // Player 1
        _player1Name.text = PersistentDataController.Instance.User.Name;
        for (int i = 0; i < _player1UnitIcons.Length; i++) {
            // Slots past the team's length, or empty slots, show the "blank" sprite taken from
            // unit 1's icon collection and get no level text.
            if (i >= CoreGameManager.Setup.Team1StartingUnits.Length || CoreGameManager.Setup.Team1StartingUnits[i] == null) {
                var spriteCol = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(1);
                _player1UnitIcons[i].IconSprite.SetSprite(spriteCol, "blank");
                _player1UnitIcons[i].LevelTextMesh.text = string.Empty;
            } else {
                var iconSpriteCollecton = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(CoreGameManager.Setup.Team1StartingUnits[i].UnitNum);
                _player1UnitIcons[i].IconSprite.SetSprite(iconSpriteCollecton, CoreGameManager.Setup.Team1StartingUnits[i].UnitNum.ToString());

                UnitData unitGameData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.Team1StartingUnits[i].UnitNum);
                // The level is derived from the unit's stored progress using that unit type's exp
                // curve and max level.
                var lvl = CoreGameManager.Setup.Team1StartingUnits[i].CalculateCurLvl(unitGameData.ExpCurve, unitGameData.MaxLvl);
                _player1UnitIcons[i].LevelTextMesh.text = "Lv " + lvl;
            }
        }

        // Find league
        int curLeagueIdx = 0;
        // Scans tiers from the highest index down, and the first tier that qualifies wins. A tier
        // qualifies if its ReqRank is 0 or the rank is within it, and the rating reaches
        // ReqRating. For example, with tiers needing 0, 1000 and 2000 (all ReqRank 0), a rating of
        // 1500 gives index 1. If no tier qualifies, the index stays 0.
        for (int i = ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1; i >= 0; i--) {
            var tier = ArenaService.Instance.ArenaWeeklyRewardsList[i];
            if (ArenaService.Instance.MyRank <= tier.ReqRank || tier.ReqRank == 0) {
                if (ArenaService.Instance.MyRating >= tier.ReqRating) {
                    curLeagueIdx = i;
                    break;
                }
            }
        }
        // The next tier is clamped to the last index, so at the top tier next and current are the
        // same entry.
        var nextLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx + 1, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
        var curLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];

        _player1RatingTextMesh.text = ArenaService.Instance.MyRating + "/" + nextLeague.ReqRating;
        // Shows the fraction of the way from the current tier's threshold to the next. For
        // example, 1500 between 1000 and 2000 gives 0.5.
        _player1RatingProgressBar.Value = (float)(ArenaService.Instance.MyRating - curLeague.ReqRating) / (nextLeague.ReqRating - curLeague.ReqRating);
        if (CoreGameManager.Instance.Team1CurHP > 0) {
            // Starts at "+0" or "-0". The rating coroutine then counts the real change.
            _player1RatingChangeTextMesh.text = "+" + 0;
        } else {
            _player1RatingChangeTextMesh.text = "-" + 0;
        }
        _player1LeagueIcon.SetSprite("iconLeague" + ArenaService.Instance.MyLeague);
        _player1LeagueTextmesh.text = ArenaService.Instance.LeagueToString(ArenaService.Instance.MyLeague);

        // Earnings
        _coinsTextmesh.text = "0";
        _staminaTextmesh.text = "0";
        _gemsTextmesh.text = "0";
        _gloryTextmesh.text = "0";


        int pointsUserGained = 0;

        // Victory or defeat
        if (CoreGameManager.Instance.Team1CurHP > 0) {
            // The rating delta comes from the current arena game's precomputed win or lose values.
            pointsUserGained = ArenaService.Instance.CurArenaGame.RatingIfWin;
            _defeatTitleGO.SetActive(false);
            _victoryTitleGO.SetActive(true);
            // The two flares spin in opposite directions, one full turn every 10 seconds, and
            // iterations of -1 repeat the tween without end.
            Go.to(_victoryFlareTransform, 10, new TweenConfig().localRotation(new Vector3(0, 0, -360), false).setIterations(-1));
            Go.to(_victoryFlare2Transform, 10, new TweenConfig().localRotation(new Vector3(0, 0, 360), false).setIterations(-1));

            // Fireworks coroutine
            StartCoroutine(FireworksCoroutine());
        } else {
            pointsUserGained = ArenaService.Instance.CurArenaGame.RatingIfLose;
            _defeatTitleGO.SetActive(true);
            _victoryTitleGO.SetActive(false);
        }

        // Gives the title and panel a moment before the numbers start counting.
        yield return new WaitForSeconds(0.5f);


        // Need to define here because when we animate add or sub it uses this variable.
        var duration = 1.3f;
        // Animate add/sub values and text to show the user their new stats
        StartCoroutine(AnimatePvpPointsTextmeshToValueCoroutine(ArenaService.Instance.MyRatingAtStartOfMatch, pointsUserGained, duration));
        // Every counter uses the same duration, so they all finish together.
        StartCoroutine(AnimateTextmeshToValueCoroutine(_coinsTextmesh, CoreGameManager.Earnings.CoinsEarned, duration));
        StartCoroutine(AnimateTextmeshToValueCoroutine(_staminaTextmesh, CoreGameManager.Earnings.StaminaEarned, duration));
        StartCoroutine(AnimateTextmeshToValueCoroutine(_gemsTextmesh, CoreGameManager.Earnings.GemsEarned, duration));
        StartCoroutine(AnimateTextmeshToValueCoroutine(_gloryTextmesh, CoreGameManager.Earnings.ValorEarned, duration));

        // Play text increase sound if user won
        if (CoreGameManager.Instance.Team1CurHP > 0) {
            // The count-up sound plays only on a win.
            StartCoroutine(PlayTextIncreaseSfxCoroutine(duration));
        }

        // Wait for the text to finish counting up
        yield return new WaitForSeconds(duration);
        // The wait above runs in scaled time, so a doubled speed shortens it too. Speed is reset
        // before OK appears.
        Time.timeScale = 1;

        // Waits one extra frame past the shared duration before OK is revealed.
        yield return null;

        // Once OK is active, background taps no longer speed things up.
        _okBtn.gameObject.SetActive(true);
    }


    /// <summary>
    /// Loops until OK is pressed, firing groups of 3 to 5 bursts (the integer Range excludes 6).
    /// Each burst lands at a random spot within ±400 x and ±550 y, with bursts 0.5 to 0.7 s apart
    /// and a 1 to 2 s pause between groups.
    /// </summary>
    private IEnumerator FireworksCoroutine () {
        // Copies the starting local position so the z value is kept while x and y are randomised.
        var pos = _fireworksParticleSystem.transform.localPosition;
        int audioClipCurIdx = 0;
        while (_stopFireworks == false) {
            var bursts = UnityEngine.Random.Range(3, 6);
            for (var i = 0; i < bursts && _stopFireworks == false; i++) {
                pos.x = UnityEngine.Random.Range(-400f, 400f);
                pos.y = UnityEngine.Random.Range(-550f, 550f);
                _fireworksParticleSystem.transform.localPosition = pos;
                _fireworksParticleSystem.Play();

                // Cycles through the firework clips in order, wrapping back to the first.
                if (audioClipCurIdx >= _fireworkSfxs.Length) {
                    audioClipCurIdx = 0;
                }
                tk2dUIAudioManager.Instance.Play(_fireworkSfxs[audioClipCurIdx]);
                audioClipCurIdx++;

                yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 0.7f));
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
        }
    }

    /// <summary>
    /// Replays the count-up clip whenever at least its length has passed since the last play, so
    /// the plays don't overlap. Because the last play time starts at 0, the first frame plays as
    /// soon as Time.time exceeds the clip length.
    /// </summary>
    private IEnumerator PlayTextIncreaseSfxCoroutine (float duration) {
        float t = 0;
        float lastTimePlayedExpUpSound = 0;
        while (t < duration) {
            t += Time.deltaTime;
            if (Time.time - lastTimePlayedExpUpSound > _expIncreaseSfx.length) {
                tk2dUIAudioManager.Instance.Play(_expIncreaseSfx);
                lastTimePlayedExpUpSound = Time.time;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Animates the rating change from 0 to delta. It first finds the league for the rating at
    /// match start rather than the current rating. On frames where the rounded value changes, it
    /// checks for league crossings, updates texts and plays the sound. The progress bar is updated
    /// every frame from the unrounded value so it moves smoothly.
    /// </summary>
    private IEnumerator AnimatePvpPointsTextmeshToValueCoroutine (int initialRating, int delta, float duration) {
        float t = 0;
        float val = 0;
        int intBuf = 0;
        // Starts at -1 so the first rounded value, 0, always triggers a text update.
        int displayedValue = -1;
        int curLeagueIdx = 0;

        for (int i = ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1; i >= 0; i--) {
            var tier = ArenaService.Instance.ArenaWeeklyRewardsList[i];
            if (ArenaService.Instance.MyRank <= tier.ReqRank || tier.ReqRank == 0) {
                if (initialRating >= tier.ReqRating) {
                    curLeagueIdx = i;
                    break;
                }
            }
        }
        var nextLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx + 1, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
        var curLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];

        while (t < duration) {
            t += Time.deltaTime;
            // Lerp clamps t / duration to 1, so the final frame lands on delta even if t
            // overshoots. For example, with delta 20 and duration 1.3, t = 0.65 gives 10.
            val = Mathf.Lerp(0, delta, t / duration);
            intBuf = Mathf.RoundToInt(val);
            if (displayedValue != intBuf) {
                displayedValue = intBuf;

                // CHECK FOR LEAGUE UP
                if (delta > 0 && initialRating + intBuf > nextLeague.ReqRating && curLeagueIdx < ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1) {
                    // A next tier with ReqRank of 0 or less has no rank requirement. Otherwise the
                    // rank number must be below it.
                    if (nextLeague.ReqRank <= 0 || ArenaService.Instance.MyRank < nextLeague.ReqRank) {
                        curLeagueIdx++;
                        curLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
                        nextLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx + 1, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
                        _leagueUpParticleSystem.Play();
                        _player1LeagueIcon.SetSprite("iconLeague" + curLeagueIdx);
                        _player1LeagueTextmesh.text = ArenaService.Instance.LeagueToString(curLeagueIdx);
                    }
                }
                // CHECK FOR LEAGUE DOWN
                if (delta < 0 && initialRating + intBuf < curLeague.ReqRating && curLeagueIdx > 0) {
                    Debug.Log(initialRating + " " + intBuf);
                    curLeagueIdx--;
                    curLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
                    nextLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx + 1, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
                    _leagueDownParticleSystem.Play();
                    _player1LeagueIcon.SetSprite("iconLeague" + curLeagueIdx);
                    _player1LeagueTextmesh.text = ArenaService.Instance.LeagueToString(curLeagueIdx);
                }
                
                // Negative values already carry their minus sign, so only non-negative ones get a
                // "+", e.g. "+12" or "-8".
                _player1RatingChangeTextMesh.text = intBuf >= 0 ? "+" + intBuf : intBuf.ToString();
                // The shown rating is clamped at 0 even if the loss would take it lower.
                _player1RatingTextMesh.text = Mathf.Max(initialRating + intBuf, 0) + "/" + nextLeague.ReqRating;
                tk2dUIAudioManager.Instance.Play(_expIncreaseSfx);
            }
            _player1RatingProgressBar.Value = (initialRating + val - curLeague.ReqRating) / (nextLeague.ReqRating - curLeague.ReqRating);
            yield return null;
        }
    }


    /// <summary>
    /// Counts a text from 0 to value over the duration, writing the rounded number every frame. For
    /// example, 37 over 1.3 s shows 14 at t = 0.5 (14.23 rounded).
    /// </summary>
    private IEnumerator AnimateTextmeshToValueCoroutine (TextMeshPro textmesh, int value, float duration) {
        float t = 0;
        float val = 0;
        while (t < duration) {
            t += Time.deltaTime;
            val = Mathf.Lerp(0, value, t / duration);
            textmesh.text = Mathf.RoundToInt(val).ToString();
            yield return null;
        }
    }
}
