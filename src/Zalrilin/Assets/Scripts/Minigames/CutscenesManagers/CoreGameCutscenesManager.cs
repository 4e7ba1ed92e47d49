/*
 * Two scripted cutscenes for this partial singleton, each a coroutine that runs dialogue around
 * one boss battle. Each one waits for the game field, opens the shared CutscenesPanel and plays
 * pre-battle lines; between lines it swaps the speaker portrait in sprite slot 0, the title text
 * and the text bubble's mirroring. For each line it starts TextAppearSlowlyCoroutine as a Job
 * stored in the shared _textAppearSlowlyJob field, then polls that job every frame so lines play
 * strictly in order. The boss enters in slot 1 with a field shake and tweens, and the panel closes
 * for the fight. After WaitForVictoryCoroutine finishes, the panel reopens for post-battle lines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
	/// <summary>
	/// Plays a short pre-battle exchange, then the boss drop-in and its line, then closes the panel
	/// for the fight; after victory it plays the boss's parting line, a fade-out and two more party
	/// lines.
	/// </summary>
	IEnumerator Cutscene2_6_6Coroutine()
	{
		// Nothing on the panel is touched until this nested coroutine finishes, because yielding
		// StartCoroutine suspends this coroutine until the inner one completes.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Slot 0 is switched on only once here; every later speaker in this cutscene reuses the
		// same renderer and changes only its sprite and transform.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// The x of 240 places this portrait on the right, and the later -182 or -240 places
		// speakers on the left; z stays 0.5 for slot 0 and 0.4 for the boss slot.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

		// An x scale of -1 mirrors the bubble horizontally and +1 restores it; the value persists
		// until the next assignment, so a speaker line that skips this setting keeps the previous
		// orientation.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

		// Each line replaces the job reference in the shared field; the loop below yields one
		// frame at a time until this job reports Completed, so the next speaker is not set up
		// before the current text finishes.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Almost out of the woods!"));
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Speaker switch: the sprite is reloaded from Resources by path and the scale is reset
		// explicitly, so a flip left by an earlier speaker cannot carry over.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Good, then we can finally discuss the issue of this... \"Dragonlord\"."));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

        // No sprite, title or bubble change here, so this second line is shown as Scylla again
        // with the same left-side portrait.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ugh what are these rocks doing in the middle of the road? Let's see if we can move them..."));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla, watch out!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Slot 1 holds the boss portrait, looked up by the stage's BossUnitId; it starts at y 1800
        // and double size so it can drop in.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);

        // The shake and both tweens are started without waiting, so the boss line below starts
        // typing while they run. In 0.3 s the boss travels from y 1800 to -1550, which is 3350
        // units, while slot 0 slides to (1000, 0, 0).
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f)));
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000, 0, 0f)));

        // The title uses the unit data for the same BossUnitId as the portrait, so the shown name
        // and picture come from one id.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("YOU shall not pass!"));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The panel closes for the battle; the next statement resumes only after
        // WaitForVictoryCoroutine completes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

		yield return StartCoroutine(WaitForVictoryCoroutine());

		// On reopening, slot 1 still shows the boss, the title still holds the boss name, and slot
		// 0 still sits at the tweened (1000, 0, 0), so this parting line reads as spoken by the
		// boss.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("And noooww I crumbleeee..."));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

        // Slot 1's content is faded, and the callback switches slot 1 off once the tween ends; the
        // 0.7 passed here matches the WaitForSeconds(0.7f) below, so the next speaker appears
        // about when the fade is done.
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject, 0.7f, 1f, 0f, (AbstractTween c) =>
        {
            SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        });

        yield return new WaitForSeconds(0.7f);

        // Setting localPosition directly brings slot 0 back from the tweened off-screen position;
        // Ross now stands on the left at -240 with a mirrored bubble.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That was close..."));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Bob takes the right side again, so both the portrait x and the bubble scale are switched
		// back to positive.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now even the rocks are coming to life! This is scary!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// The panel closes at the end; slot 1 was already switched off by the fade callback, while
		// slot 0 stays active.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
	}

	/// <summary>
	/// Same structure as the cutscene above: lore dialogue, the same boss drop-in, a battle wait,
	/// then post-battle lines; here the boss portrait is hidden directly after victory instead of
	/// fading.
	/// </summary>
	IEnumerator Cutscene2_7_1Coroutine()
	{
		// As above, the panel stays untouched until the game field wait has finished.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		// Ross opens on the left at -240, so the bubble starts mirrored.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("How is it you don't remember the Ancient Beast Wars?"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Scylla is placed at +182 on the right here, with the bubble unmirrored, the opposite
		// side from her lines in the cutscene above.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't have all my memories back! There may be holes in them!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Ross returns to -240 with the mirrored bubble; the next line adds no visual change, so
		// it continues as Ross.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uhh.. ok, millennia ago, a huge battle for Spherea was waged by The Five Beast Lords. The Goddesses had no choice but to intervene."));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Second consecutive Ross line, shown with the same portrait, title and bubble as the
		// previous one.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We banished The Five to The Depths in their weak, corporeal forms, sealing away their power in powerful monuments."));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Bob moves to x 240, but the bubble scale is not set before his line, so it keeps the -1
		// set for Ross's previous lines.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The Dragonlord Xenoros, was the Lord of the Torrents and was a powerful opponent in battle, even for us Guardians..."));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Scylla moves to -182 and the bubble is mirrored again, matching the left-side placement.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("So... He's trying to break the seals on his power?"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Ross switches to the right side at 240 with an unmirrored bubble just before the boss
		// entrance.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Maybe, but the question is..."));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// The boss entrance repeats the drop-in from the cutscene above: a 3350 unit fall over 0.3
		// s, a shake and slot 0 sliding to (1000, 0, 0), none of it awaited.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);

		SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f)));
		Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000, 0, 0f)));

        // The title again takes the boss name from the unit data for the same id as the portrait.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WARRRRRKKKK!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

        // The panel closes for the fight, and the coroutine waits for victory before any more
        // dialogue.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

		yield return StartCoroutine(WaitForVictoryCoroutine());

		// After reopening, slot 1 is switched off directly, since nothing else has hidden the boss
		// portrait in this cutscene.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

		// Slot 0 is reactivated and given an absolute position, which undoes the (1000, 0, 0)
		// tween from the boss entrance.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

		// The dialogue resumes after the battle with the same Ross placement as before it.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The question is! How has he returned?! He must have had outside help!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Bob returns to the right side, and this time the bubble is set to +1 as well.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uh.. Ross... I have a sneaking suspicion that all these creatures under Xenoros' control are spying on us..."));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Godfrey's portrait gets an x scale of -1, flipping it horizontally on the left side; the
		// next speaker's explicit +1 scale removes that flip again.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Maybe the trees are listening!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Scylla is placed at +182 on the right with an unmirrored bubble for the closing line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Don't be ridiculous! C'mon, let's get moving!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// The panel closes at the end; slot 0 stays active here as in the cutscene above.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }
}
