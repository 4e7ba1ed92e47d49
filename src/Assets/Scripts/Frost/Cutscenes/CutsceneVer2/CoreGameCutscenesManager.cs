/*
 * Plays three scripted two-part dialogues, one per coroutine. Each coroutine waits for the game
 * field to be set and then opens the cutscenes panel. It plays a run of lines through one reused
 * sprite slot and closes the panel. It then waits for victory and plays a second run. Before each
 * line the coroutine sets the sprite, scale, position, bubble direction and speaker title, then
 * starts the text as a Job. The Job is stored in the shared _textAppearSlowlyJob field and polled
 * each frame until it completes, so lines play strictly one after another. The boss portrait and
 * name come from the stage's BossUnitId through DynamicAssetsManager and UnitDataService, so they
 * follow whichever unit the stage data names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
#region #Cutscenes$V2#
   
    /// <summary>
    /// Runs four opening lines (Scylla, boss, Ross, Scylla) and, after victory, six lines (boss,
    /// Ross, Bob, Scylla, Bob, Scylla). The boss unit data is looked up once in the opening and its
    /// Name is reused in the victory half. The boss portrait is fetched again each time it is
    /// shown.
    /// </summary>
    private IEnumerator Cutscene2_2_6Coroutine()
    {
        // Yielding on StartCoroutine suspends this coroutine until the nested one finishes, so the
        // panel animates in only after the field is set.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        // opening
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // These scripts only ever use slot 0, and only the opening activates it. The victory half
        // does not call SetActive again, so it depends on the slot still being active after
        // AnimateOut.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // Resources.Load returns null when no asset exists at that path, which would leave the
        // slot with no sprite rather than throw.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaHappy");
        // Scale and position are set explicitly for every speaker because they persist on the
        // single reused slot and would otherwise carry over from the previous line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(182, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        // Each line replaces the shared Job. The loop below yields one frame at a time until
        // Completed is true, and only then does the next speaker's setup run. Without the loop,
        // the following assignments would switch sprite and title while this text is still
        // appearing.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Looks like the last of them..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // The portrait is looked up by the stage's boss unit id instead of a fixed resource path,
        // so this line shows whatever unit the stage data sets as boss.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // The boss portrait is drawn at 1.5 times size and lower on screen (y 150, against 440 for
        // the named characters). The next speaker resets the scale to 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f,1.5f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-180f, 150, .5f);
        // A bubble x scale of -1 mirrors the bubble. Speakers on the left pair with -1 and
        // speakers on the right with 1: the boss at x -180 gets -1 here, and Ross at x 240 gets 1
        // two lines later.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // Kept in a local so the victory half can reuse unitData.Name after the battle without a
        // second lookup.
        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You will not cross over this channel! We will not allow it!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/bobRossAngry");
        // The reset to 1 undoes the boss's 1.5 scale. The bubble also returns to 1 because Ross
        // stands on the right at x 240.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("There's so many of them!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaAngry");
        // Scylla stands at x 182 on the right in this opening, so her bubble keeps scale 1. In the
        // victory half she moves to x -182 and the bubble flips.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(182f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        // The line is built at runtime from the player's stored name on PersistentDataController's
        // User. For a user named Hero it reads "Let's go, Hero".
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's go, " + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // The panel is hidden before the victory wait, so the battle plays without it. The
        // coroutine then stays suspended for the whole fight.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
        // Everything below runs only after WaitForVictoryCoroutine completes. If it never
        // completes, the victory dialogue never plays.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        //victory
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // The victory half reopens on the boss with the same layout as its opening line (scale
        // 1.5, position -180, 150, bubble -1). The portrait is fetched again here.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-180f, 150, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // This reuses the name looked up in the opening. The unit data is not refreshed after the
        // battle.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No... you must not pass..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Ross uses the same right-side values as in the opening: x 240, y 440, scale 1, bubble 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wonder why they were trying to stop us from crossing...?"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Bob stands slightly further right than Ross (x 290 against 240) and also keeps the
        // bubble at scale 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Maybe there's something happening on the mainland!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Scylla is now on the left at x -182, so the bubble is mirrored to -1, unlike her opening
        // lines at x 182.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... very perceptive of your little friend..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Bob's layout is set again in full because Scylla's line in between moved the slot to the
        // left and flipped the bubble.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hey, my name is Bob!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // This is the same left-side layout as Scylla's previous victory line. It is repeated
        // because Bob's line changed position and bubble direction.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ok Bob ... let's stop stalling and look for a boat!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // Closes the panel after the final victory line. The coroutine ends here.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }

    /// <summary>
    /// Opens with Bob, Scylla, Ross and then the boss. After victory it plays Scylla, Ross and
    /// Scylla, so the boss appears only in the opening and its unit data is used once.
    /// </summary>
    private IEnumerator Cutscene2_3_1Coroutine()
    {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        // opening
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // This is the only SetActive call in this coroutine. The victory half relies on the slot
        // staying active across AnimateOut.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/bobHappy");
        // Vector3.one equals (1, 1, 1), the scale the other non-boss lines set explicitly.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(290, 440f, .5f);
        // Unlike the first coroutine's opening, this one sets the bubble direction on its first
        // line, to 1 for Bob on the right at x 290.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The forest is burning!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Scylla starts on the left at x -182 here, paired with a mirrored bubble.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No it's not, the leaves are just naturally red..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No look! It's really burning!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // The boss is drawn at twice the size, placed lower and further left at (-260, 170). The
        // other two coroutines use scale 1.5 for their boss.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(2f,2f,1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-260, 170f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // Only this opening line uses the boss name. Nothing in the victory half reads unitData.
        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("BURNINATION!!!!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // Hides the panel before the victory wait, in the same order as the other coroutines, so
        // the fight is played without the dialogue on screen.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();

        //victory
        yield return StartCoroutine(WaitForVictoryCoroutine());
        // The victory half reopens the panel without reactivating slot 0 and sets every transform
        // value again, since the last opening line left the boss's 2x scale on the slot.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaAngry");
        // This resets the scale from the boss's 2x back to 1 for Scylla.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("This is really getting out of hand! We have to stop this before the whole forest is gone!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Ross returns to the right at x 240, so the bubble flips back to 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Right! Aren't you the Goddess of Water? Can't you just put out the fire?"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Scylla's left-side layout is repeated because Ross's line moved the slot and bubble.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... Er... Let's keep moving!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }

    /// <summary>
    /// Opens with Ross, Godfrey, Scylla, the boss and Godfrey again. After victory it alternates
    /// Scylla, Ross, Scylla and Ross, ending on Ross.
    /// </summary>
    private IEnumerator Cutscene2_3_6Coroutine()
    {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());
        // opening
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // This is the only SetActive call in this coroutine, and its victory half depends on the
        // slot remaining active.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We always seem to end up in a garden, don't we?"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/godfreyHappy");
        // Godfrey is the only speaker given a negative x scale, which mirrors the portrait itself
        // horizontally. He stands on the left at x -240, so the bubble is mirrored as well.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-240f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("But this garden is burning up!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaHappy");
        // This restores a positive scale after Godfrey's mirrored portrait. Without it, Scylla
        // would be drawn flipped.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What's causing this fire?!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // The boss is drawn at 1.5 times size at (-220, 200), on the left with a mirrored bubble
        // like the other left-side speakers.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-220f, 200, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        // The boss name lookup runs once, and only this opening line uses it.
        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Taste the flames of Kagan!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/godfreyHappy");
        // Godfrey's mirrored scale and position are set again because the boss line replaced them
        // with 1.5 and (-220, 200).
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-240f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("EEK!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // Closes the panel before the victory wait, so the battle is played with the panel hidden.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();

        //victory
        yield return StartCoroutine(WaitForVictoryCoroutine());
        // The victory half reopens the panel without reactivating slot 0. The next lines reset the
        // scale, since Godfrey's last line left it at -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaAngry");
        // Scale 1 undoes Godfrey's mirrored portrait before Scylla is shown.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Alright! We put the fire out! Let's keep moving!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/rossHappy");
        // Ross on the right at x 240 is paired with bubble scale 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I really don't get why you couldn't just put it out.."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaAngry");
        // Scylla's left-side layout is repeated after Ross's line moved the slot.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182f, 440f, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... Let's go!"));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/rossAngry");
        // The final speaker is set up with the same right-side values as Ross's earlier lines.
        // Only the sprite changes to the angry portrait.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440, .5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... Hmph, you weren't so sulky in your past lives..."));
        while (!_textAppearSlowlyJob.Completed)
            yield return null;

        // Closes the panel after the last line, ending the coroutine.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }
#endregion

}
