/*
 * Plays two scripted dialogue sequences, each split around a battle. Each coroutine waits for the
 * game field, shows the cutscene panel and runs a chain of lines. It then hides the panel, waits
 * for victory, and shows the panel again for closing lines. Every line follows the same steps: set
 * a portrait sprite with its scale and position, sometimes mirror the text bubble, set the speaker
 * title, then start TextAppearSlowlyCoroutine as a Job and poll it each frame until Completed. The
 * shared _textAppearSlowlyJob field holds only the current line's job and is overwritten line by
 * line, and portrait slot 0 is reused by most speakers, so its scale and position are reset when
 * the speaker changes.
 */
using UnityEngine;
using System.Collections;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    /// <summary>
    /// Runs a pre-battle exchange among the party and the stage boss, then a post-battle exchange;
    /// the boss's portrait and name come from stage data rather than string literals.
    /// </summary>
    IEnumerator Cutscene2_1_6Coroutine()
    {
		// Yielding the started coroutine suspends this one until WaitForGameFieldSetCoroutine
		// finishes, so the panel is not shown before that coroutine ends.
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Slot 0 is activated here; later lines in this coroutine only swap its sprite and
		// transform, leaving it active.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		// Resources.Load looks the path up under a Resources folder and returns null if no sprite
		// is found there, which would leave the image without a sprite.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		// Positive x places the speaker on the right; z stays 0.5 in every placement in this file.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		// Each line starts a new Job and keeps a reference to it in the shared field so the loop
		// below can poll it.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine( "Where are we! It looks like a sort of garden!", true ));
		// Yielding null waits one frame per check, so the next speaker's setup does not run until
		// the text job reports Completed.
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		// A -1 x scale mirrors the bubble horizontally; it is set this way alongside portraits at
		// negative x, such as -182 here.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yes.. there doesn't seem to be anything here though... maybe it's an..", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

        // Bob's line reuses slot 0, and the bubble keeps the mirrored scale from Scylla's line
        // because it is not reset here.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440f, 0.5f);

		// Slot 1 holds a second portrait, shown only for this joint line so both characters appear
		// at once: slot 0 at x 290 and slot 1 at x -290.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
		// The negative x scale mirrors the second portrait so it faces the opposite way from slot
		// 0.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(-1f, 1f, 1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(-290f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob and Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ambush!", true));
        while( !_textAppearSlowlyJob.Completed)
            yield return null;

        // The boss portrait is looked up by BossUnitId from the current stage setup, so this
        // exchange follows whichever boss the stage data names.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // A 1.5 scale and a y of 150 make the boss larger and lower than the party portraits,
        // which sit at y 440.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f,1.5f,1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-180f, 150f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
		// Slot 1 is hidden again so only the boss remains on screen for the following line.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

		// The title uses the Name from unit data for the same BossUnitId, keeping the portrait and
		// the label in step.
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Welcome to my garden! It'll be your doom!", true));
        while( !_textAppearSlowlyJob.Completed)
            yield return null;

		// Hides the panel so the battle can be played; the coroutine then yields on
		// WaitForVictoryCoroutine and resumes only when that ends.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut( true );

		yield return StartCoroutine( WaitForVictoryCoroutine() );
		// The panel returns after the battle with the same AnimateIn(0f) call used at the start.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// No sprite or title is set before this line, and nothing in this coroutine changes them
		// during the battle, so it shows with the boss's portrait and name set before the panel
		// was hidden.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine( "You... defilers...", true ));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		// From here each speaker change swaps slot 0 and sets the bubble: -1 for speakers on the
		// left at x -240, 1 for Scylla on the right at x 182.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The corrupt energy... It seemed to be emanating from that Fleur... Now it's gone!", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Then let's get out of here and try to find its roots!", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Where should we go next?", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's check out the beach and the channel. Maybe we can find a boat there to get to the mainland.", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		// Godfrey's setup changes only sprite, position and scale; the bubble scale of 1 from
		// Scylla's preceding line carries over.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Good Idea! I love the sea!", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ugh... I hate boat rides...", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;
		
		// Final hide of the panel; nothing more runs in this coroutine after it.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut( true );
	}

	/// <summary>
	/// Follows the same structure as the first coroutine: a party exchange ending on a line about
	/// slimes, the battle, then two closing lines. Unlike the first, it uses only slot 0 and reads
	/// no boss data.
	/// </summary>
	IEnumerator Cutscene2_2_1Coroutine()
	{
		yield return StartCoroutine(WaitForGameFieldSetCoroutine());
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Activating slot 0 here means the coroutine does not depend on the slot's state when it
		// starts.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wow, look at this beach Bob! The sands are so white!", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This is no time to play! I did not bring you along for fun! Let's check out that ...", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        // This sets the same scale as Vector3.one, written out component by component.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f,1f,1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440f, 0.5f);
		// The bubble goes back to 1 because Bob stands on the right at x 290, after Scylla's
		// mirrored bubble.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Woohoo! Chubby G, let's swim!", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        // Godfrey is placed at x -240 with a mirrored portrait here, whereas the first coroutine
        // shows him unmirrored on the right.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f,1f,1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeaaah!", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		// Godfrey speaks twice in a row, so no sprite or title change is made between the two
		// jobs; the second job starts only after the first completes.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wait ... who are you calling fat! We're exactly the same size, you and I!", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... Chubby G? We're on a first initial basis now are we??", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		// Godfrey's setup is repeated in full because Scylla's line has just replaced slot 0's
		// sprite and transform.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f,1f,1f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AhhhH!", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		// Ross returns at x 240 with no bubble change, so the mirrored bubble from Godfrey's line
		// stays in place.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Slimes!?", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;
		
		// The panel hides, the coroutine waits for victory, and only then does the panel come back
		// for the aftermath.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut( true );
		yield return StartCoroutine( WaitForVictoryCoroutine() );
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

		// Slot 0 is still active after the battle and gets a fresh sprite and transform here, so
		// its pre-battle setup does not carry into these lines.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Looks like the creatures here are also affected by the corrupt energy...", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmmm... Okay... Lead the way!", true));
		while( !_textAppearSlowlyJob.Completed)
			yield return null;

		// Ends the second cutscene by hiding the panel.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut( true );
	}
}
