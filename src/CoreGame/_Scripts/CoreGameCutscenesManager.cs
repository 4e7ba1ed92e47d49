/*
 * Holds three stage cutscene coroutines for the cutscene manager, each playing a scripted dialogue
 * over the cutscenes panel. Each one waits for the game field to be set, animates the panel in and
 * plays intro lines. It then animates the panel out, waits for a victory, animates back in for
 * outro lines and animates out again. Every line reuses the same portrait slot,
 * CutsceneSprites[0]: it swaps the sprite, mirrors and places it, mirrors the text bubble, sets
 * the speaker title, and polls the shared _textAppearSlowlyJob field until the typed text
 * completes. Two of the coroutines read the boss unit id from CoreGameManager.Setup.StageData to
 * fetch a portrait and a display name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	/// <summary>
	/// Plays four intro lines before the fight and five outro lines after the victory. Steps are
	/// strictly sequential: each line's poll loop must finish before the next line changes the
	/// portrait, so dropping a loop would let the next line overwrite the panel while text is still
	/// appearing.
	/// </summary>
	IEnumerator Cutscene2_4_1Coroutine ()
	{
		// yield return on StartCoroutine suspends this coroutine until the field-wait coroutine
		// finishes, so the panel is not touched before then.
		yield return StartCoroutine (WaitForGameFieldSetCoroutine ());
		// No yield separates this call from the setup below, so the portrait and title are
		// configured in the same frame the panel is asked to animate in.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0f);

		// Only the intro activates this portrait object; later lines, including the outro after
		// the victory, only change its sprite and transform and do not call SetActive again.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
		// Portraits sit at y 440 with z +0.5 in every line here; only the x position and the x
		// scale sign change to move the speaker from one side to the other.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(+1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+240f,440f,+0.5f);
		// In most lines the bubble's x scale is +1 when the portrait is on the right (positive x)
		// and -1 when it is on the left, mirroring the bubble toward the speaker.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// Job.Make starts the typing coroutine and the handle is stored in the shared field,
		// replacing the previous line's job. The loop then yields null, waiting one frame at a
		// time, until Completed turns true. Every line passes allowCloseA: true.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't like this mountain...", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Same slot, new speaker: the sprite is swapped and the portrait moved to x -240 with x
		// scale -1, rather than using a second sprite object.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("It's dark!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// This portrait sits at x -182, nearer the centre than the ±240 positions used by the
		// other speakers.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-182f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop complaining! What was that?! There's something in that cavern! Let's go!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Reuses the exact setup of the first line, so the same speaker reappears on the right.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(+1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Urgh, I'll never get used to this whole Darkness thing!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Hides the panel before the wait below; the victory wait only starts after this call
		// returns.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

		//wait for a victory, then show outro
		yield return StartCoroutine (WaitForVictoryCoroutine ());

		// The outro reopens the panel on the same sprite object left active by the intro, so only
		// the sprite, transform and title need resetting.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(+1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I told you this was a bad idea!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-182f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		// Escaped quotes place quotation marks inside the displayed line.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We already have one foot in the door! Aren't we getting to the bottom of this? Scared now? Roslinda, \"Goddess\" of light?", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		// x +290 puts this portrait further right than the usual +240.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+290f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sigh chunky G.. Why do they keep fighting?", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// The title set here stays for the next two lines, since nothing changes the panel between
		// them.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("It's quite funny sometimes, but I'm getting tired of it...", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;
		// Second line by the same speaker: the portrait, bubble and title stay as they are and
		// only a new typing job is started and awaited.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("And last warning on the chubby jokes, jelly-belly!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Last step of the coroutine; after the outro the panel is animated out and the coroutine
		// ends.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}

	/// <summary>
	/// Plays an intro with the stage boss shown first as a dark silhouette, then named, followed by
	/// a two-portrait line. After the victory a short outro runs, with the second portrait switched
	/// back off.
	/// </summary>
	IEnumerator Cutscene2_4_6Coroutine() {
		yield return StartCoroutine (WaitForGameFieldSetCoroutine ());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(+1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// A short line; the loop still waits for the typing job to complete before the boss
		// portrait replaces the speaker.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Do you hear that?!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// The boss portrait comes from DynamicAssetsManager by the stage's BossUnitId instead of a
		// fixed Resources path, so the same script shows whichever boss the stage data names.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		// A colour of 0.05 on each channel tints the portrait almost black; paired with the "???"
		// title, the boss is shown as an unnamed silhouette.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].color = new Color (0.05f, 0.05f, 0.05f, 1f);
		// A scale magnitude of 1.5 and y 120 make the boss larger and lower than the 1.0 scale and
		// y 440 used for the speaker portraits; the negative x scale mirrors it.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(-1.5f, 1.5f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-200f,120f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "???";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Rwaaaaaarrr...", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		// The colour set for the silhouette persists on the shared sprite object, so it is reset
		// to white here; without this Scylla would also appear near-black.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].color = Color.white;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+182f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That's probably just the wind! Hold it together!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Colour is not changed again here, so after the reset to white the boss now appears in
		// full colour instead of as a silhouette.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(-1.5f, 1.5f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-200f,120f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		// The boss's display name is looked up by the same BossUnitId and used as the title,
		// replacing the "???" shown earlier. bossUnit is local to this coroutine; the other
		// coroutine declares its own.
		var bossUnit = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData (CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = bossUnit.Name;
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ROAAAAAR!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Moved to x +325 so that it and the second portrait, placed at -325, sit symmetrically at
		// the edges for the shared line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+325f,440f,+0.5f);
		// This is the only place a second portrait object is activated; its x scale stays +1, so
		// it is not mirrored.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].transform.localPosition = new Vector3 (-325f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		// One title covers both speakers because a single text bubble is shared by the line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla and Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AHHHHHH!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// The second portrait is still active at this point; it is only switched off again in the
		// outro.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

		// The outro waits on the same victory coroutine used by the other cutscenes.
		yield return StartCoroutine (WaitForVictoryCoroutine ());

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(+1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+240f,440f,+0.5f);
		// Deactivating the second portrait leaves only CutsceneSprites[0] visible for the outro.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That was close!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Both outro lines reuse the same single portrait slot with the usual ±240 and -182
		// positions.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-182f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Too close!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Final step: the panel is animated out and the coroutine ends.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}

	/// <summary>
	/// Plays an intro that closes on the boss portrait and name, waits for the victory, then plays
	/// a five-line outro. This coroutine never sets the portrait colour, so the portrait keeps
	/// whatever tint the sprite object already has.
	/// </summary>
	IEnumerator Cutscene2_5_1Coroutine() {
		yield return StartCoroutine (WaitForGameFieldSetCoroutine ());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(+1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// From here every line follows the same swap, place, title, type and wait pattern as the
		// other coroutines.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wow! What is this place!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-182f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		// Long lines are passed whole; how they are typed or wrapped is up to
		// TextAppearSlowlyCoroutine.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("These are the Ivory Shores of the Lake Selene, one of the most magical places in all of Xenoasia's Rest!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh look! Sheep!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// The boss portrait is fetched by BossUnitId, as in the previous coroutine, but without
		// the near-black silhouette tint.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(-1.5f, 1.5f, 1f);
		// y 80 places the boss lower than the y 120 used in the previous coroutine, with the same
		// 1.5 scale and mirrored x.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-200f,80f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		// The title is taken from the boss unit data straight away, so the boss is named on its
		// first appearance.
		var bossUnit = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData (CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = bossUnit.Name;
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("BAAAAAHHHH!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Placed at +182, the mirror of the -182 position used for this speaker in other lines.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+182f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stay back! They're not the friendly kind...", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Hides the panel before the fight; gameplay continues until the victory wait below
		// finishes.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

		//wait for a victory, then show outro
		yield return StartCoroutine (WaitForVictoryCoroutine ());

		// Reopens the panel on CutsceneSprites[0], which stays active from the intro; no second
		// portrait is used in this coroutine.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0.0f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+182f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Even here! Why are they still affected even here?!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(+1f, 1f, 1f);
		// x scale stays +1 here while the portrait moves to the left side, so only the bubble is
		// mirrored for this line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla...", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+182f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This was Xenoasia's most sacred place! Somebody owes me an explanation!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Godfrey appears on the right here (x +240, scale +1), unlike the left-side placement
		// used for him in the first coroutine.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (+240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That's the spirit!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Mirrored with x scale -1 at x -240, with the bubble mirrored to match the left side.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localScale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-240f,440f,+0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("At least she's angry with someone else this time!", allowCloseA: true));
		while (!_textAppearSlowlyJob.Completed)
			yield return null;

		// Final step: the panel is animated out and the coroutine ends, leaving CutsceneSprites[0]
		// active.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}
}
