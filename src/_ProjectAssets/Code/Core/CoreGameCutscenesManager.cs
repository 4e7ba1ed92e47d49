/*
 * Plays scripted dialogue cutscenes for several stages. Each one is a coroutine that drives the
 * shared CutscenesPanel singleton. Each cutscene first sets up its portraits, then waits for the
 * game field, then alternates speakers by changing portrait tint or alpha, speech-bubble icons,
 * the bubble's mirroring and the title text. Every line of dialogue runs as its own
 * TextAppearSlowlyCoroutine job, and the shared _textAppearSlowlyJob field is polled each frame
 * until that job completes. Between dialogue blocks the panel is animated out while nested
 * coroutines wait for game events. Three of the four cutscenes end by clearing HoldStageEndPanel
 * on CoreGameManager.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	/// <summary>
	/// Runs Ross and the boss's exchange before the fight, waits for victory, then runs Ross's
	/// post-fight lines and releases the stage end panel. It yields nested StartCoroutine calls, so
	/// it has to run as a coroutine on this MonoBehaviour.
	/// </summary>
	private IEnumerator Cutscene1_5_6Coroutine()
	{
		// Slot 0 is the left-side portrait of Bob and Ross together, and slot 1 is the boss. Slot
		// 2 is not used here, so it is switched off to keep anything an earlier cutscene left in
		// it from showing.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325f, 135f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
		// fullAlpha is opaque untinted white and invisible is the same colour with alpha 0.
		// fullBlackAlpha is an opaque 60% grey tint, and darkInvisible is transparent black. Each
		// speaker change makes one portrait opaque and the other transparent, so only the current
		// speaker is visible.
		Color fullAlpha = new Color(1f, 1f, 1f, 1f);
		Color invisible = new Color(1f, 1f, 1f, 0f);
		Color fullBlackAlpha = new Color(0.6f, 0.6f, 0.6f, 1f);
		Color darkInvisible = new Color(0f, 0f, 0f, 0f);
		// The portraits are configured before this wait, so they are already set when AnimateIn
		// runs. Yielding StartCoroutine suspends this cutscene until WaitForGameFieldSetCoroutine
		// has finished.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// This pattern repeats for every line: start a new text job in the shared field, then
		// check Completed once per frame, since yield return null resumes on the next frame. The
		// next speaker change can only happen after the text job has finished, and that is how the
		// lines are sequenced.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ugh... I feel so weak... It's like the marsh is just draining my energy..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Switches the speaker to the boss: the left portrait goes transparent and the boss shows
		// with the grey tint.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
		// The negative x scale mirrors the bubble graphic. The exclamation icon sits at the same x
		// and y with a z one lower than the bubble.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(-1.2f, 1.2f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(27f, 677f, -1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleIconExclaimation");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(27f, 677f, -2f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		// The sign of TextBubble's x scale flips the text bubble. Here +1 is used when the speaker
		// is the right-hand portrait and -1 when the speaker is the left-hand portrait.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Qaelion";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("RAAWRRR!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Returns the dialogue to the left portrait and hides both bubble GUI sprites so the
		// boss's icon does not stay on screen.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AHHHHHHH!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The panel animates out during the fight, but the sprites keep their state. The colours
		// are applied again after the panel returns.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		// Only the left portrait is needed after the fight, so the boss slot is deactivated
		// instead of being made transparent.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ugh... finally near the edge of the Selvim Marsh...\n\nI can feel my strength returning!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The same speaker continues, so the title, portraits and bubble are left alone and only a
		// new text job starts.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmm... Why are all these creatures so riled up though??"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		// Clears HoldStageEndPanel as the last step, after the final AnimateOut. The flag
		// therefore changes only once the post-victory dialogue has finished.
		SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;
	}

	/// <summary>
	/// A single dialogue block with no game-event waits between lines. It begins with one combined
	/// portrait and then splits it into two separate figures. It does not change HoldStageEndPanel.
	/// </summary>
	private IEnumerator Cutscene1_6_1Coroutine()
	{
		// Only slot 0 is active at first; slot 1 stays off until the portraits split.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Whoa! Look at these ancient ruins... beautiful!\n\nI like this place..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		// Highlighted names use the <#ffff44>…</color> markup inside the string, as the other
		// lines in this file do.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("These must be the ruins of the legendary <#ffff44>Rygal Monastery</color>!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(290f, 440f, 0f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh look! A cave! Time to go relic hunting!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The bubble sign now alternates: -1 when Ross speaks on the left, +1 when Bob speaks on
		// the right.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hey, I am sure you already know, but <#ffff44>Light</color> is the opposite of <#ffff44>Dark</color>. Your <#ffff44>Darkness aligned Spheres</color> would do well here, but are also vulnerable to <#ffff44>Light</color> attacks!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Be ready! There's no telling what we'll find in there!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
	}

	/// <summary>
	/// A pre-fight exchange between Lowulf and Ross, then a wait for victory, then a post-fight
	/// exchange between Bob, a creature and Ross. It ends by releasing the stage end panel.
	/// </summary>
	private IEnumerator Cutscene1_6_4Coroutine()
	{
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325f, 135f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
		Color fullAlpha = new Color(1f, 1f, 1f, 1f);
		Color invisible = new Color(1f, 1f, 1f, 0f);
		Color fullBlackAlpha = new Color(0.6f, 0.6f, 0.6f, 1f);
		Color darkInvisible = new Color(0f, 0f, 0f, 0f);
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		// The boss speaks first here, so the left portrait starts transparent, unlike cutscene
		// 1_5_6, which opens on the left speaker.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
		// The bubble is unmirrored (+1.2 x) and sits over the right-hand boss at (324, 653). The
		// icon at z -1 sits in front of the bubble's z 0.5 at the same x and y.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(1.2f, 1.2f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(324f, 653f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleAngryFace");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(324f, 653f, -1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lowulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("So... you've made it this far, defilers!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Whoa! Wait till the <#ffff44>Council</color> hears about this!"));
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
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lowulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No matter... We will silence you!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		// The bubble GUI sprites are switched off after AnimateOut, so they are inactive when the
		// panel returns after victory.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uhh... I think maybe we should head back... I don't think I am so keen on that souvenir hunt after all..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(103);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		// The bubble moves to (-33, 715) and is mirrored again with -1.2 x, and the exclamation
		// icon follows it one z step nearer.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(-33f, 715f, -1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleIconExclaimation");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(-33f, 715f, -2f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(-1.2f, 1.2f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Unknown Creature";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARH-WOOOOOOooooOOOOoo... Growl!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		// Slot 0 switches back to the combined angry portrait of Bob and Ross for Ross's closing
		// line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("EEK! Too late..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;
	}

	/// <summary>
	/// Waits three times: for the game field, for the boss to appear, and for victory. Dialogue
	/// plays after each of the first two waits and again after victory, and the panel animates out
	/// at each wait.
	/// </summary>
	private IEnumerator Cutscene1_6_6Coroutine()
	{
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325f, 135f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
		Color fullAlpha = new Color(1f, 1f, 1f, 1f);
		Color invisible = new Color(1f, 1f, 1f, 0f);
		Color fullBlackAlpha = new Color(0.6f, 0.6f, 0.6f, 1f);
		Color darkInvisible = new Color(0f, 0f, 0f, 0f);
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Can we just get out of here?\n\nPlease?"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// Switches to Lowulf in the right-hand slot. The bubble below uses the mirrored placement
		// at (-33, 715) seen in 1_6_4's creature line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].SetSprite("speechBubble");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].transform.localPosition = new Vector3(-33f, 715f, -1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleAngryFace");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].transform.localPosition = new Vector3(-33f, 715f, -2f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].scale = new Vector3(-1.2f, 1.2f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lowulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Did you think <#ffff44>Kagan</color> would let you get away so easily after what you have seen...?"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = darkInvisible;
		// Slot 0 changes from Bob alone to the combined angry portrait, while it is already
		// opaque, for Ross's reaction.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uh oh..."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		// WaitForBossAppearCoroutine pauses the cutscene partway through the stage, between the
		// opening dialogue and the boss's taunt.
		yield return StartCoroutine(WaitForBossAppearCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = invisible;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].SetSprite("speechBubbleSkull");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lowulf";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Haven't you heard? Curiosity killed the cat... Or in our case, the nosey little adventurers!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[0].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.GUISprites[1].gameObject.SetActive(false);
		// The bubble GUI is switched off before AnimateOut here, whereas 1_6_4 does it after.
		// Either way, both sprites are inactive when the panel comes back after victory.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		yield return StartCoroutine(WaitForVictoryCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
		// Ross speaks alone after victory, so the boss slot is deactivated and the left portrait
		// returns to opaque.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This is getting really worrying... and still no word from the <#ffff44>Council</color>! Bob and I are going to take this up directly with <#ffff44>Lady Svara</color>."));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		// The player's name is read from PersistentDataController's User.NameForTranslation when
		// this line runs, not when the cutscene starts, and is wrapped in the same highlight tag
		// as the other names.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We'll catch up with you soon <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>!\n\nPlease don't get yourself hurt! I can tell Bob really likes you!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		// Releases the stage end panel only after the last post-victory line and the final
		// AnimateOut.
		SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;
	}
}
