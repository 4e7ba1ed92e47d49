/*
 * Plays scripted dialogue cutscenes for single-player stages in the core game scene. Start waits
 * for persistent user data, then matches the static StageId to one cutscene coroutine and runs it
 * as a Job held in _cutsceneJob, which Skip and OnDestroy can kill. Each cutscene sets up portrait
 * sprites on the CutscenesPanel and waits on helpers that hold parts of the core game: field
 * ready, boss arrival or stage clear. Each dialogue line goes through TextAppearSlowlyCoroutine as
 * _textAppearSlowlyJob, and the cutscene polls it until Completed before starting the next line.
 * Shake, fade and sprite-swap helpers change the camera and panel visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Text;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {
	/// <summary>
	/// Static, so a value set before the scene loads is still there when Start reads it; Start
	/// reads it once and sets it back to null after the stage has been matched.
	/// </summary>
	public static string StageId;
	public bool RunCutsceneInEditor;
	/// <summary>
	/// The running cutscene. Skip and OnDestroy kill it, which ends the rest of its lines and
	/// waits.
	/// </summary>
	private Job _cutsceneJob;
	/// <summary>
	/// The line currently being typed. Cutscenes poll its Completed flag before going on, and Skip
	/// kills it.
	/// </summary>
	private Job _textAppearSlowlyJob;
	/// <summary>
	/// The last camera shake started by ShakeScene. It is completed before a new shake starts and
	/// by CancelShake.
	/// </summary>
	private Tween _shakeTween;
	/// <summary>
	/// Typing speed in characters per second of unscaled time. At 60 fps one frame is about 0.0167
	/// s, and 0.0167 * 40 = 0.67 rounds to 1 character per frame.
	/// </summary>
	private float _charPerSec = 40f;
	/// <summary>
	/// Camera local position saved on the first shake; Vector3.zero here means nothing has been
	/// saved yet.
	/// </summary>
	private Vector3 _initCam = Vector3.zero;

	// Start is called just before any of the Update methods is called the first time
	private IEnumerator Start() {
		// Wait for PersistentDataController initialised so we have access to the user info
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised) {
			// Checked once per frame, because TextAppearSlowlyCoroutine later reads the user's
			// language and name from this controller.
			yield return null;
		}

		// No stage to play a cutscene for
		if (string.IsNullOrEmpty(StageId)) {
			// With no stage set, the coroutine ends here and StageId is not cleared.
			yield break;
		}

		// No cutscenes in the main menu
		if (Application.loadedLevelName.Equals("MainMenuScene")) {
		}

		// Only play cutscenes in the core game scene
		else if (Application.loadedLevelName.Equals("CoreGameScene")) {
			// Do not play cutscenes in coop mode
			if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop) {
				// Coop games end here before any cutscene is chosen.
				yield break;
			}

			// Run cutscene for specified stage
			if (StageId.Equals("1-2-1")) {
				// Each branch compares the whole id exactly and starts at most one cutscene. For
				// example, "1-2-1" runs Cutscene1_2_1Coroutine, while an id not listed, such as
				// "1-2-2", starts nothing and only clears StageId.
				_cutsceneJob = Job.Make(Cutscene1_2_1Coroutine());
			}
			else if (StageId.Equals("1-2-4")) {
				_cutsceneJob = Job.Make(Cutscene1_2_4Coroutine());
			}
			else if (StageId.Equals("1-3-1")) {
				_cutsceneJob = Job.Make(Cutscene1_3_1Coroutine());
			}
			else if (StageId.Equals("1-3-5")) {
				_cutsceneJob = Job.Make(Cutscene1_3_5Coroutine());
			}
			else if (StageId.Equals("1-4-1")) {
				_cutsceneJob = Job.Make(Cutscene1_4_1Coroutine());
			}
			else if (StageId.Equals("1-4-6")) {
				_cutsceneJob = Job.Make(Cutscene1_4_6Coroutine());
			}
			else if (StageId.Equals("1-5-1")) {
				_cutsceneJob = Job.Make(Cutscene1_5_1Coroutine());
			}
			else if (StageId.Equals("1-5-6")) {
				_cutsceneJob = Job.Make(Cutscene1_5_6Coroutine());
			}
			else if (StageId.Equals("1-6-1")) {
				_cutsceneJob = Job.Make(Cutscene1_6_1Coroutine());
			}
			else if (StageId.Equals("1-6-4")) {
				_cutsceneJob = Job.Make(Cutscene1_6_4Coroutine());
			}
			else if (StageId.Equals("1-6-6")) {
				_cutsceneJob = Job.Make(Cutscene1_6_6Coroutine());
			}
			else if (StageId.Equals("1-7-1")) {
				_cutsceneJob = Job.Make(Cutscene1_7_1Coroutine());
			}
			else if (StageId.Equals("1-8-6")) {
				_cutsceneJob = Job.Make(Cutscene1_8_6Coroutine());
			}
			else if (StageId.Equals("1-11-6")) {
				_cutsceneJob = Job.Make(Cutscene1_11_6Coroutine());
			}
			else if (StageId.Equals("1-12-1")) {
				_cutsceneJob = Job.Make(Cutscene1_12_1Coroutine());
			}
			else if (StageId.Equals("1-12-6")) {
				_cutsceneJob = Job.Make(Cutscene1_12_6Coroutine());
			}
			else if (StageId.Equals("1-13-1")) {
				_cutsceneJob = Job.Make(Cutscene1_13_1Coroutine());
			}
			else if (StageId.Equals("1-13-6")) {
				_cutsceneJob = Job.Make(Cutscene1_13_6Coroutine());
			}
			else if (StageId.Equals("1-14-1")) {
				_cutsceneJob = Job.Make(Cutscene1_14_1Coroutine());
			}
			else if (StageId.Equals("1-14-6")) {
				_cutsceneJob = Job.Make(Cutscene1_14_6Coroutine());
			}
			else if (StageId.Equals("1-15-1")) {
				_cutsceneJob = Job.Make(Cutscene1_15_1Coroutine());
			}
			else if (StageId.Equals("1-15-6")) {
				_cutsceneJob = Job.Make(Cutscene1_15_6Coroutine());
			}
			else if (StageId.Equals("1-16-1")) {
				_cutsceneJob = Job.Make(Cutscene1_16_1Coroutine());
			}
			else if (StageId.Equals("1-16-6")) {
				_cutsceneJob = Job.Make(Cutscene1_16_6Coroutine());
			}
			else if (StageId.Equals("2-1-1")) {
				_cutsceneJob = Job.Make(Cutscene2_1_1Coroutine());
			}
			else if (StageId.Equals("2-1-2")) {
				_cutsceneJob = Job.Make(Cutscene2_1_2Coroutine());
			}
			else if (StageId.Equals("2-1-6")) {
				_cutsceneJob = Job.Make(Cutscene2_1_6Coroutine());
			}
			else if (StageId.Equals("2-2-1")) {
				_cutsceneJob = Job.Make(Cutscene2_2_1Coroutine());
			}
			else if (StageId.Equals("2-2-6")) {
				_cutsceneJob = Job.Make(Cutscene2_2_6Coroutine());
			}
			else if (StageId.Equals("2-3-1")) {
				_cutsceneJob = Job.Make(Cutscene2_3_1Coroutine());
			}
			else if (StageId.Equals("2-3-6")) {
				_cutsceneJob = Job.Make(Cutscene2_3_6Coroutine());
			}
			else if (StageId.Equals("2-4-1")) {
				_cutsceneJob = Job.Make(Cutscene2_4_1Coroutine());
			}
			else if (StageId.Equals("2-4-6")) {
				_cutsceneJob = Job.Make(Cutscene2_4_6Coroutine());
			}
			else if (StageId.Equals("2-5-1")) {
				_cutsceneJob = Job.Make(Cutscene2_5_1Coroutine());
			}
			else if (StageId.Equals("2-5-6")) {
				_cutsceneJob = Job.Make(Cutscene2_5_6Coroutine());
			}
			else if (StageId.Equals("2-6-1")) {
				_cutsceneJob = Job.Make(Cutscene2_6_1Coroutine());
			}
			else if (StageId.Equals("2-6-6")) {
				_cutsceneJob = Job.Make(Cutscene2_6_6Coroutine());
			}
			else if (StageId.Equals("2-7-1")) {
				_cutsceneJob = Job.Make(Cutscene2_7_1Coroutine());
			}
			else if (StageId.Equals("2-7-6")) {
				_cutsceneJob = Job.Make(Cutscene2_7_6Coroutine());
			}
			else if (StageId.Equals("2-8-1")) {
				_cutsceneJob = Job.Make(Cutscene2_8_1Coroutine());
			}
			else if (StageId.Equals("2-8-7")) {
				_cutsceneJob = Job.Make(Cutscene2_8_7Coroutine());
			}
			else if (StageId.Equals("2-9-1")) {
				_cutsceneJob = Job.Make(Cutscene2_9_1Coroutine());
			}
			else if (StageId.Equals("2-9-7")) {
				_cutsceneJob = Job.Make(Cutscene2_9_7Coroutine());
			}
			else if (StageId.Equals("2-10-1")) {
				_cutsceneJob = Job.Make(Cutscene2_10_1Coroutine());
			}
			else if (StageId.Equals("2-10-7")) {
				_cutsceneJob = Job.Make(Cutscene2_10_7Coroutine());
			}
		}

		// Reached for any scene name that got past the checks above, so a later scene load without
		// a newly set StageId does not replay this stage's cutscene.
		StageId = null;
	}

	protected override void OnDestroy() {
		// Cancel cutscene job if user quit stage
		if (_cutsceneJob != null) {
			// Stops the cutscene coroutine when the manager is destroyed, for example when the
			// player leaves the stage partway through.
			_cutsceneJob.Kill();
		}

		base.OnDestroy();
	}

	// Skips the currently playing cutscene
	public void Skip() {
		// Killing the cutscene first means no further lines or waits run once the current line is
		// stopped below.
		if (_cutsceneJob != null && _cutsceneJob.Running) {
			_cutsceneJob.Kill();
		}

		if (_textAppearSlowlyJob != null && _textAppearSlowlyJob.Running) {
			_textAppearSlowlyJob.Kill();
		}
	}

	/// <summary>
	/// Types contentText into the panel a few characters per frame, counting unscaled time. A press
	/// of mouse button 0 reveals the rest at once. When allowCloseA is true it then waits for a
	/// fresh press. When it is false it ends as soon as typing ends, so the caller decides what
	/// happens next while the text stays on screen.
	/// </summary>
	private IEnumerator TextAppearSlowlyCoroutine(string contentText, bool allowCloseA = true) {
		// Clears the previous line before the 0.3 s delay, so old text is not shown during it.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.text = string.Empty;
		// Holds only the part printed so far. The full contentText is assigned directly only when
		// finishing early or at the end.
		StringBuilder sb = new StringBuilder();

		yield return new WaitForSeconds(0.3f);

		// Get translation
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English) {
			bool fullyTranslated = true;
			string translatedContentText = string.Empty;
			if (string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name)) {
				translatedContentText = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, ref fullyTranslated);
			}
			else if (GameGlobals.Region == ReleaseRegion.China) {
				translatedContentText = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, ref fullyTranslated).ReplaceInsensitive("playername", "格斗者");
			}
			else {
				translatedContentText = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, ref fullyTranslated).ReplaceInsensitive("playername", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name);
			}
			// Only a full translation replaces the English text. A partial one is dropped with a
			// warning, and the English text is typed with the panel settings left as they were.
			if (fullyTranslated) {
				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic) {
					// For Arabic the string is reversed and the mesh is set to right-to-left and
					// top-right alignment. The mesh keeps these changes, so each Arabic line
					// raises the spacing again until the caps hold. Character spacing rises by 5
					// up to 0 (for example -8, then -3, then 0). Line spacing rises by 10 up to
					// -10 (for example -30, then -20, then -10).
					contentText = translatedContentText.Reverse();
					SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.isRightToLeft = true;
					SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.alignment = TMPro.TextAlignmentOptions.TopRight;
					SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.color = SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.colorGradient.bottomLeft;
					SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.characterSpacing = Mathf.Min(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.characterSpacing + 5f, 0f);
					SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.lineSpacing = Mathf.Min(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.lineSpacing + 10f, -10f);
				}
				else {
					contentText = translatedContentText;
				}
				// The panel font is swapped for the one DynamicAssetsManager returns for the
				// current font, but only on the translated path.
				SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetFontData(false, SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.font);
			}
			else {
				Debug.LogWarning("Missing translation: " + contentText);
			}
		}

		int charsPrinted = 0;
		float printTimePassed = 0f;
		int charsToPrint = 0;
		while (charsPrinted < contentText.Length) {
			// Force finish current and wait mouse button up
			if (Input.GetMouseButton(0)) {
				SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.text = contentText;
				yield return new WaitForSeconds(0.3f);
				break;
			}

			// Work out how many chars should be finished based on time passed
			printTimePassed = 0;
			charsToPrint = 0;
			while (charsToPrint < 1) {
				yield return null;
				printTimePassed += Time.unscaledDeltaTime;
				charsToPrint = Mathf.RoundToInt(printTimePassed * _charPerSec);
			}

			// Print chars (account for rich text in the custom text)
			int charsPrintTarget = Mathf.Clamp(charsPrinted + charsToPrint, 0, contentText.Length);
			while (charsPrinted < charsPrintTarget) {
				// If a tag opening character is hit then wait until rich text is finished
				if (contentText[charsPrinted] == '<') {
					// Potential colour command
					if (contentText[charsPrinted+1] == '#') {
						charsPrintTarget += 8;
					}
					// Potential reset command
					else if (contentText[charsPrinted+2] == 'c') {
						charsPrintTarget += 7;
					}
				}

				// Clamped again because a tag near the end can push the target past the text
				// length.
				charsPrintTarget = Mathf.Clamp(charsPrintTarget, 0, contentText.Length);
				sb.Append(contentText[charsPrinted]);
				++charsPrinted;
			}

			// The visible text is updated once per pass, after all characters due in that pass
			// have been appended.
			SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.text = sb.ToString();
		}

		// Wait mouse button down
		if (allowCloseA) {
			// Print text if not printed already
			SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.text = contentText;

			// This needs a new press (button down) rather than a held button, so the same click
			// that finished the typing does not also close the line.
			while (!Input.GetMouseButtonDown(0)) {
				yield return null;
			}
		}
	}

	/// <summary>
	/// Holds the stage start so the cutscene can play over a still field. It waits until at least
	/// one creep exists, then one more second. Nothing here releases HoldStageStart.
	/// </summary>
	private IEnumerator WaitForGameFieldSetCoroutine() {
		SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageStart = true;
		// Wait for creeps to spawn in, incase they're a part of the cutscene
		while (SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits.Count <= 0) {
			yield return null;
		}
		// Wait for a little before moving in to the cutscene
		yield return new WaitForSeconds(1f);
	}

	/// <summary>
	/// The handler runs on OnStageClear, sets the captured local flag, and holds the end panel so
	/// the victory dialogue can play before that panel appears.
	/// </summary>
	private IEnumerator WaitForVictoryCoroutine() {
		bool _stageClear = false;
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnStageClear += delegate {
			_stageClear = true;
			SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = true;
		};

		// Wait for victory
		while (!_stageClear) {
			yield return null;
		}
	}

	/// <summary>
	/// A bossNum above 0 waits for a boss creep whose unit Id equals it, for example 7. The default
	/// -1 waits for the stage's BossUnitId. Creeps are only checked inside OnWaveInit, and a match
	/// sets HoldBeforeBossMove so the boss waits in place.
	/// </summary>
	private IEnumerator WaitForBossAppearCoroutine(int bossNum = -1) {
		bool _bossAppear = false;

		SolvaraMonoSingleton<CoreGameManager>.Instance.OnWaveInit += delegate {
			for (int i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits.Count; i++) {
				// If they specified a specific boss ID then wait for that boss, otherwise wait for the default
				if ((bossNum > 0 && SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i].IsBoss && SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i].AssignedUnitData.Id == bossNum)
					|| bossNum < 0 && SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i].IsBoss && SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i].AssignedUnitData.Id == CoreGameManager.Setup.StageData.BossUnitId) {
					SolvaraMonoSingleton<CoreGameManager>.Instance.HoldBeforeBossMove = true;
					_bossAppear = true;
				}
			}
		};

		// Wait for boss then hold game
		while (!_bossAppear) {
			yield return null;
		}
	}

	// Shake the scene
	private void ShakeScene(float seconds) {
		// Saves the camera position only before the first shake, so a shake started while another
		// is running does not record a shifted position.
		if (_initCam == Vector3.zero) {
			_initCam = tk2dCamera.Instance.transform.localPosition;
		}
		TweenConfig cfg = new TweenConfig().shake(new Vector3(25f, 25f, 0f), ShakeType.Position);
		if (_shakeTween != null && _shakeTween.state == TweenState.Running) {
			// The running shake is completed before the new one starts, so two tweens never drive
			// the camera transform at once.
			_shakeTween.complete();
		}
		// Shakes the camera position by up to 25 units on x and y for the given number of seconds.
		_shakeTween = Go.to(tk2dCamera.Instance.transform, seconds, cfg);
	}

	// Cancel shake the scene
	private void CancelShake() {
		if (_shakeTween != null) {
			// Completing the tween ends the shake at once rather than letting it run for its full
			// time.
			_shakeTween.complete();
		}
	}

	// Screen fade to colour
	private IEnumerator ScreenFadeToColour(Color colour, float secondsToFade) {
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ScreenFader.gameObject.SetActive(true);
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ScreenFader, secondsToFade, new TweenConfig()
				.addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(colour))
				.setEaseType(EaseType.QuadIn));

		yield return new WaitForSeconds(secondsToFade);
		if (colour.a == 0f) {
			SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ScreenFader.gameObject.SetActive(false);
		}
	}

	// Switch the priorities of the sprites - this allows us to
	// put creep sprites in foreground
	private void SwitchPriority(tk2dSprite sprite1, tk2dSprite sprite2) {
		Color tempCol1 = sprite1.color;
		Vector3 tempPos1 = sprite1.transform.position;

		Color tempCol2 = sprite2.color;
		Vector3 tempPos2 = sprite2.transform.position;


		sprite1.color = tempCol2;
		sprite2.color = tempCol1;

		// Both z values come from positions read before any assignment, so the swap does not use a
		// value that has already been overwritten.
		tempPos1.z = sprite2.transform.position.z;
		tempPos2.z = sprite1.transform.position.z;

		sprite1.transform.position = tempPos1;
		sprite2.transform.position = tempPos2;
	}

	// Switch the priorities of the sprites - this allows us to
	// put creep sprites in foreground
	private void SwitchPriority(SpriteRenderer sprite1, SpriteRenderer sprite2) {
		Color tempCol1 = sprite1.color;
		Vector3 tempPos1 = sprite1.transform.position;

		Color tempCol2 = sprite2.color;
		Vector3 tempPos2 = sprite2.transform.position;


		sprite1.color = tempCol2;
		sprite2.color = tempCol1;

		tempPos1.z = sprite2.transform.position.z;
		tempPos2.z = sprite1.transform.position.z;

		sprite1.transform.position = tempPos1;
		sprite2.transform.position = tempPos2;
	}

	//////////////////////////////////////////////////////////////////
	/// ///////////// CUTSCENES
	//////////////////////////////////////////////////////////////////

	// Load your assets, update UI (CutsceneText and nobody else), set everything up
	private IEnumerator Cutscene1_2_1Coroutine() {
		// Only portrait slot 0 is used here; slots 1 and 2 are hidden so portraits left from
		// elsewhere do not show.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		// The portrait is set up first, but the panel appears only once the field has creeps and
		// the one-second pause has passed.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hey! What are you doing here?\n\nAnyway, this is the Veldt Prairie it's home to creatures aligned with <#ffff44>Nature</color>!"));
		// The next line starts only after this one is typed and clicked away. Skip ends this loop
		// by killing the whole cutscene job.
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Watch your step! Opponents aligned with <#ffff44>Nature</color> have control over powers of the earth, the best way to beat them is to use your <#ffff44>Fire Spheres</color>!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// AnimateOut runs only after the last line is closed.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}

	/// <summary>
	/// Has two parts: one line when the stage starts, then the panel is hidden while the stage is
	/// played, then three more lines after the stage is cleared.
	/// </summary>
	private IEnumerator Cutscene1_2_4Coroutine() {
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 450f, 0.5f);

		yield return StartCoroutine(WaitForGameFieldSetCoroutine());

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Whew! You've finally reached the edge of <#ffff44>The Prairie</color>!\nThat wasn't too hard, was it?\nAlthough, the creatures do seem a little restless..."));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
		// Play resumes behind the hidden panel; the cutscene continues only once the stage-clear
		// handler has fired and held the end panel.
		yield return StartCoroutine(WaitForVictoryCoroutine());

		// Reuses slot 0 with a different portrait and a y of 440 instead of 450.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Whoa! That was one fierce <#ffff44>Wisp</color>! But not a problem for you I see..."));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Great job!\n\nLooks like you're definitely going to be a strong contender for the <#ffff44>496th Games</color>!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeaaah!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}

	/// <summary>
	/// Uses two portraits. Slot 0 is shown or hidden by alpha only and stays active. Slot 1 starts
	/// inactive and transparent and is turned on before its first line.
	/// </summary>
	private IEnumerator Cutscene1_3_1Coroutine() {
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(310f, 350f, 0.5f);

		Color fullAlpha = new Color(1, 1, 1, 1);
		Color invisible = new Color(1, 1, 1, 0);

		yield return StartCoroutine(WaitForGameFieldSetCoroutine());

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Colours are set after AnimateIn so they apply to the panel now on screen.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ahh! The majestic <#ffff44>River Mistonia</color>!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Remember, the <#ffff44>water creatures</color> here will be weak to your <#ffff44>Nature aligned Spheres</color>!\nYou'll move a lot faster with a few of those on your team!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's take a dip!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob & Ross";
		// Passing false ends the typing without waiting for a click. That lets the code below hide
		// slot 1 and change slot 0's portrait while the full line is still shown, and then wait
		// for the click itself.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No Bob! There isn't any time for fooling around! We have to...\n\n*Woohoo! Splash!*", false));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
		// Waits for a new press before the final line.
		while (!Input.GetMouseButtonDown(0)) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sigh..."));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Hides the panel after the closing line; the panel's own AnimateOut handles what the true
		// argument controls.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}

}
