/*
 * Plays scripted dialogue cutscenes for specific stages by driving the shared CutscenesPanel
 * singleton and pausing on game events in between. Each coroutine first lays out its portraits
 * while the panel is still hidden, then waits for WaitForGameFieldSetCoroutine before animating
 * the panel in. Each spoken line follows one pattern: set portrait colours, bubble icons and
 * title, start TextAppearSlowlyCoroutine as a Job in the shared _textAppearSlowlyJob field, and
 * poll it every frame until Completed. Longer cutscenes close the panel, wait for
 * WaitForBossAppearCoroutine or WaitForVictoryCoroutine, then reopen it for the next exchange.
 * Lines must run one after another, because each one overwrites the job field and the panel text.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	/// <summary>
	/// Runs three dialogue phases: an opening exchange once the field is set, a boss taunt after
	/// the boss appears, and a closing exchange after victory, with the panel animated out between
	/// phases.
	/// </summary>
	private IEnumerator Cutscene1_3_5Coroutine()
	{
		// Slot 0 holds the duo portrait and slot 1 the boss portrait. Slot 1 starts inactive until
		// the boss's first line activates it, and slot 2 is not used here.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		// The boss portrait comes from the stage setup's BossUnitId, so whichever boss the stage
		// lists is the one shown.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325f, 135f, 0.5f);
		// The portrait sits at x=325, opposite the duo at x=-240, and is drawn at double size in x
		// and y.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
		// Speaker changes are done by colour: alpha 1 shows a portrait and alpha 0 hides it. Here
		// fullBlackAlpha is (1, 0.3, 0.3, 1), which draws the boss fully opaque with green and
		// blue scaled to 0.3. darkInvisible hides it again.
		Color fullAlpha = new Color(1f, 1f, 1f, 1f);
		Color invisible = new Color(1f, 1f, 1f, 0f);
		Color fullBlackAlpha = new Color(1f, 0.3f, 0.3f, 1f);
		Color darkInvisible = new Color(0.05f, 0.05f, 0.05f, 0f);
		// All of the layout above is applied before this wait, so the panel already has its
		// content when AnimateIn runs.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// Job.Make wraps the typing coroutine, and the loop below polls Completed once per frame.
		// Starting the next line before it finishes would replace the field and the text while
		// this line is still running.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ack! My dress is Soaked!\n\nWell at least we're almost across... I hope there's nothing else in the way...", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Boss turn: the duo is hidden, and the slot that was inactive until now is activated and
		// made opaque.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		// The bubble and its icon share x=324, y=653 and differ only in z (0.5 against -1), so the
		// icon is layered with the bubble.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(1.2f, 1.2f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(324f, 653f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleAngryFace");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(324f, 653f, -1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		// The text bubble's x scale follows the speaker: +1 when the boss on the right speaks and
		// -1 when the duo on the left speaks, which flips the bubble horizontally.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Tiwulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Grrr... How dare you trespass! This river belongs to my master, <#ffff44>Kagan</color>!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Back to the duo. The bubble and icon are turned off, and the duo portrait switches to
		// its angry sprite while the boss goes to alpha 0.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wolves!! In the water?!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The panel closes before the boss wait. The argument -1 is passed unchanged to
		// WaitForBossAppearCoroutine.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
		yield return StartCoroutine(WaitForBossAppearCoroutine(-1));
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		// Only the icon sprite is swapped. The bubble keeps the sprite, scale and position it was
		// given in the first phase.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleSkull");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Tiwulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Haha! <#ffff44>Kagan</color> would have you suffer!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
		// This phase ends with AnimateOut only, so the bubble and icon objects stay active through
		// the victory wait.
		yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		// The bubble objects are not reactivated here; they are still active from the taunt phase,
		// so only the icon needs changing.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleIconExclaimation");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Tiwulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Kagan</color>... will finish my hunt...", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Final exchange on the duo's side. The boss is hidden, the bubbles are turned off, and
		// the text bubble is flipped to -1.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This is really weird... Why would the <#ffff44>Wolves of Kagan</color> venture this close to <#ffff44>Collie Town</color>? I thought the <#ffff44>Council</color> had dealt with them!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Only the title changes; the portrait and bubble setup from the previous line carry over.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We better get out of here!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// This is the last step; nothing after AnimateOut resets the portraits or bubbles.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}

	/// <summary>
	/// A single-phase conversation between the duo, with no boss portrait and no waits on boss
	/// appearance or victory.
	/// </summary>
	private IEnumerator Cutscene1_4_1Coroutine()
	{
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		// Only slot 0 is used; slots 1 and 2 are deactivated so nothing from an earlier cutscene
		// shows.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		// Nothing is displayed until the game field is set.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		// Across all four lines only the title alternates between the two speakers.
		// TextBubble.scale and the portrait colour are not set in this method.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ross? Are you sure we have to be here? It's SOOOO HOT!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ugh! I know... but that's what it says here on the Game Guide! LOOK!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What rubbish... I don't like this one bit!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// The player's name from PersistentDataController is concatenated inside a rich-text
		// colour tag. A name containing tag markup would be inserted as is.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh hey, <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>! Remember, <#ffff44>Water aligned Spheres</color> are strong against <#ffff44>Fire</color> creatures... use them well!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The panel closes after the fourth line completes.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}

	/// <summary>
	/// Follows the same three phases as Cutscene1_3_5, but the victory phase shows only the duo and
	/// the method ends by clearing CoreGameManager.HoldStageEndPanel.
	/// </summary>
	private IEnumerator Cutscene1_4_6Coroutine()
	{
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		// Unlike Cutscene1_3_5, the boss slot is active from the start. It stays unseen only
		// because darkInvisible gives it alpha 0 once the panel animates in.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		// The icon object is turned off up front; the bubble object in slot 0 is not touched until
		// the boss speaks.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325f, 135f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
		Color fullAlpha = new Color(1f, 1f, 1f, 1f);
		Color invisible = new Color(1f, 1f, 1f, 0f);
		// In this cutscene fullBlackAlpha is (0.6, 0.6, 0.6, 1), an even grey at full opacity, and
		// darkInvisible is all zeros.
		Color fullBlackAlpha = new Color(0.6f, 0.6f, 0.6f, 1f);
		Color darkInvisible = new Color(0f, 0f, 0f, 0f);
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		// The colours are applied after AnimateIn, so the first visible frame shows only the duo.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I see some low ground without any lava...\n\nLet's head there!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(1.2f, 1.2f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(324f, 653f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleAngryFace");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(324f, 653f, -1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Fewulf";
		// Boss turn, using the same bubble and icon layout as Cutscene1_3_5.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARH-WOOOOOOOOOOOOOOoooo!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("More wolves!!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
		yield return StartCoroutine(WaitForBossAppearCoroutine(-1));
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		// The boss's second-phase line uses the exclamation icon; its next line switches to the
		// skull icon.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleIconExclaimation");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Fewulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You...\n\nSo you are the ones who ended my brother's hunt! You will pay!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Each change of speaker repeats the full swap: both colours, both bubble objects, the
		// bubble flip and the title.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We're participants of the <#ffff44>Council's 496th Games</color>! You're not supposed to attack us!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleSkull");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Fewulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Defilers!!\n\nI will bring you to my master...", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Here the bubbles are turned off after AnimateOut, so they stay hidden through the
		// victory wait and the closing lines show only the duo.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Quick! Run for the low lands!\n\nThat was a little too close... We should really have a word with <#ffff44>the Council</color> about this, huh Bob?", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The duo's sprite changes from angry to happy between the two closing lines, with no
		// colour change.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Phew! Yeah and we should warn the other participants not to venture so far out...", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
		// The flag is written only after the panel's final AnimateOut call, so it stays unchanged
		// until the last line has completed.
		SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;
	}

	/// <summary>
	/// A single-phase conversation between the duo. It pauses once for an extra mouse click after
	/// its first line.
	/// </summary>
	private IEnumerator Cutscene1_5_1Coroutine()
	{
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		// The angry duo sprite is shown first and swapped to the happy one after the first line
		// finishes.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// This is the only line here started with false as the second argument. The coroutine
		// itself then waits for a left-button press before the next line.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What have we gotten ourselves into now, Bob...? This place gives me the creeps!\n\n<#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>?? What are you doing here!?", false));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		// Input.GetMouseButtonDown(0) is true only on the frame the left button goes down, so this
		// loop, checked once per frame, moves on at the first such frame.
		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		// The player's name is inserted the same way in this line and the next one.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Err... maybe... we could get <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color> to help us clear out this <#ffff44>Dark</color> swamp?\n*nervous laugh*", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Great idea Bob!\nWould you? Please <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>?\n... ...\n\nOh, Okay? Great! Thank youuuu!", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The title is not changed, so this line is still shown under Ross's name.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Be careful! <#ffff44>Light aligned Spheres</color>, like Bob here, are strong against <#ffff44>Dark</color> creatures, but also weak to <#ffff44>Dark</color> attacks!\nYou lead the way... Bob and I will follow...\n*nervous laugh*", true));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The panel closes once the last line has completed.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}
}
