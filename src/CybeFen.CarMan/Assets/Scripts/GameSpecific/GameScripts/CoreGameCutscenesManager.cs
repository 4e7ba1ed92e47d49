/*
 * Plays two scripted dialogue scenes for a stage. Each one is a coroutine on this singleton that
 * first waits for the game field, opens the cutscenes panel, and then runs one line of dialogue
 * after another. For each line it swaps the portrait in sprite slot 0, places it, mirrors the text
 * bubble toward the speaker, sets the speaker title, and starts a typewriter job. It polls the
 * shared _textAppearSlowlyJob field each frame until the job completes. Slot 1 holds the stage
 * boss's portrait, which drops in with a tween and a field shake. Partway through, each scene
 * closes the panel, waits for victory, and reopens it for the closing lines.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {
	/// <summary>
	/// Runs the pre-fight exchange, the boss's entrance, and Scylla's reaction. After the victory
	/// wait it runs three closing lines. Every line uses slot 0 except the boss's roar, which uses
	/// slot 1.
	/// </summary>
	private IEnumerator Cutscene2_7_6Coroutine() {
		// Nesting through StartCoroutine means this coroutine resumes only after the field-ready
		// wait has fully finished, so the panel is never shown over a field that is not set.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		// Opens the panel. The matching AnimateOut calls come before the victory wait and at the
		// very end, so the panel stays hidden during play.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// Slot 0 is activated once and reused for every speaker by swapping its sprite. Nothing in
		// this coroutine deactivates it.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		// Scale, position, bubble and title are all set again on every line, so each line looks
		// the same no matter what the previous line left behind.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		// Speakers with a negative x sit on the left. Throughout this file, the sign of the
		// portrait's x matches the sign of the bubble's x scale: -240 pairs with -1 here, and 240
		// pairs with 1 on Bob's line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(-240.0f, 440.0f, 0.5f);
		// A negative x scale mirrors the bubble horizontally, which puts its tail on the same side
		// as the portrait.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// Starts the typewriter job and keeps it in the shared field. Without the wait loop below,
		// the next line would overwrite the sprite, title and text while this one was still being
		// written.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Watch out! The ice is slippery!"));
		// yield return null checks Completed once per frame. The cutscene advances only when the
		// current line's job reports it is done.
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(240.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Don't worry, I can fly."));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(-182.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		// This is the only call in the file that passes a second argument (true). Every other line
		// calls TextAppearSlowlyCoroutine with the text alone.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Well I can't! You smug little.....",true));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(240.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("When you get your powers back, I'm sure this ice won't be an issue!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		//Boss Crashes in:
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		// The boss portrait comes from DynamicAssetsManager, keyed by the stage's BossUnitId,
		// rather than from a fixed Resources path. This means it follows whatever boss the stage
		// data names.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		// The boss starts at y 1800, far above the dialogue portraits at y 440. Its z of 0.4
		// differs from slot 0's 0.5, so the two sprites sit at different depths.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition =new Vector3(0.0f, 1800.0f, 0.4f);
		// The boss is shown at twice the size of the dialogue portraits.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale =new Vector3(2.0f, 2.0f, 1.0f);
		// The shake starts in the same frame as the two tweens below, so the impact and the drop
		// happen together.
		SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
		// The true flag makes the move relative, so the boss slides from y 1800 to 1800 - 1600 =
		// 200 over 0.3 seconds. Go.to is not awaited, so the roar text begins while the drop is
		// still running.
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0.0f, -1600.0f, 0.0f), true));
		// Slot 0 is pushed 1000 units to the right, relative to where it is. Ross, at x 240, ends
		// near x 1240 and clears the stage for the boss.
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000.0f, 0.0f, 0.0f), true));
		// The title shows the boss's name as read from UnitDataService for the same BossUnitId,
		// rather than a fixed string.
		UnitData unitData=SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text=unitData.Name;
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("RAWWWWRRRRR!!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Hides the boss again. Slot 0's absolute position is set on the line below, which undoes
		// the relative 1000-unit slide and brings Scylla back to x -182.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(-182.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARGH! As if things couldn't get any worse!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		// Closes the panel for gameplay. WaitForVictoryCoroutine then holds this coroutine until
		// the stage is won.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		yield return StartCoroutine(WaitForVictoryCoroutine());
		// Reopens the panel for the post-victory lines. Slot 0 is still active from the start, so
		// only its sprite and placement need resetting.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

		//VICTORY SPEACH
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		// Scylla appears here on the right (x 182), unlike her usual left-side placement at -182.
		// The bubble is therefore unmirrored.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(182.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I hope we're not biting off more than we can chew.."));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		// Ross moves to the left (x -240) with a mirrored bubble, alternating sides with Scylla.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(-240.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We're Goddesses Scylla! What's the worst that can happen?"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		// Bob's line is the last one before the panel closes.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(240.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Famous last words..."));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		// Closes the panel one last time. The coroutine ends here, leaving slot 0 active with
		// Bob's sprite.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
	}

	/// <summary>
	/// Follows the same open, wait-for-victory, close pattern as the scene above. It differs in
	/// three ways: the boss drop ends at a different height, Godfrey's portrait is horizontally
	/// mirrored, and the post-victory speaker is shown as a black-tinted figure.
	/// </summary>
	private IEnumerator Cutscene2_8_1Coroutine() {
		// This scene also blocks on the field being set before anything is shown.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// Ross opens on the right (x 240) with an unmirrored bubble, the reverse of the scene
		// above.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(240.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WHOA! What are these bones!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(-182.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		// Lines of any length go through the same typewriter job. The loop simply waits longer for
		// longer text.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("These are the remains of Xenoasia, the Great Dragon. Legend has it, she was blasted out of the sky by a great force of Nature, crashing into the land and tearing it asunder..."));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(240.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wait.. Xenoasia? She was the consort to Xenoros, the dragon lord!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(-182.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Argh, I really want my memory back!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(240.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Perhaps, he's trying to ..."));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		// The boss portrait is again looked up by the stage's BossUnitId, so this scene shows
		// whatever boss the stage defines.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition =new Vector3(0.0f, 1800.0f, 0.4f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale =new Vector3(2.0f, 2.0f, 1.0f);
		SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
		// This is a relative move of -1550 from y 1800, so the boss settles at y 250, 50 units
		// higher than the 200 in the scene above.
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0.0f, -1550.0f, 0.0f), true));
		// Ross, at x 240, is pushed off to about x 1240 while the boss drops.
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000.0f, 0.0f, 0.0f), true));
		UnitData unitData=SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text=unitData.Name;
		// The title was just set to the boss's data name, so this line is credited to the boss.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Perhaps you're too late tiny goddesses! The master should not have to deal with rabble like you!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		// Only slot 1 is switched off. Slot 0 stays active and is reassigned on the next lines.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
		// An x scale of -1 mirrors Godfrey's portrait itself, not just the bubble. This is the
		// only portrait in the file drawn flipped.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(-1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(-240.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Another talking flower?!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		// Closes the panel during the fight. The wait below holds the rest of the scene until
		// victory.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		
		yield return StartCoroutine(WaitForVictoryCoroutine());
		// Slot 0 was never deactivated in this coroutine, so after reopening, setting its sprite
		// is enough to show it.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// This is the only line in the file that uses an angry portrait. Everything else uses a
		// happy one.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(-182.0f, 440.0f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("UGH I am sick of these tests! XENOROS, WHERE ARE YOU?! SHOW YOURSELF ALREADY!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/xenorosHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =new Vector3(1.0f, 1.0f, 1.0f);
		// Xenoros is placed at (65, 500), off the usual ±182 and ±240 columns and higher than the
		// usual y of 440.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =new Vector3(65.0f, 500.0f, 0.5f);
		// A black color tint renders the portrait as a dark silhouette. Nothing in this file sets
		// slot 0's color back afterward, so the tint stays on the shared sprite when this scene
		// ends.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color=Color.black;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale =new Vector3(1, 1, 1);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Soon little goddess... SOON...!"));
		while (!_textAppearSlowlyJob.Completed) {
			yield return null;
		}
		// Final close. Slot 0 is left active, showing the black-tinted Xenoros sprite.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
	}
}
