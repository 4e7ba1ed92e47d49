/*
 * Scripts two story cutscenes as coroutines on the shared CutscenesPanel, each split into a scene
 * before a battle and one after WaitForVictoryCoroutine returns. Every line of dialogue follows
 * one pattern: set a portrait sprite with its mirror scale and position, flip the text bubble to
 * the speaker's side, set the title, then start TextAppearSlowlyCoroutine as a Job stored in
 * _textAppearSlowlyJob and poll it each frame until Completed. The boss portrait and name come
 * from the stage's BossUnitId, while every other portrait is loaded by a fixed Resources path.
 * Panel state carries over between lines, so a line that sets nothing reuses the previous
 * speaker's setup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region cutscene2-10-1

    /// <summary>
    /// Runs the pre-battle dialogue, closes the panel for the fight, then reopens it for the
    /// post-battle dialogue once the victory wait returns.
    /// </summary>
    private IEnumerator Cutscene2_10_1Coroutine()
    {
        // Yielding the Coroutine from StartCoroutine suspends this method until
        // WaitForGameFieldSetCoroutine has finished, so no dialogue shows before that wait ends.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        CutscenesPanel.Instance.AnimateIn(0);

        // Slot 0 holds whoever is speaking; x -240 places the portrait left of the panel origin
        // and x 240 right of it, and a negative x scale mirrors it.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // Resources.Load returns null when no sprite exists at this path under a Resources folder,
        // which would leave the slot without a sprite.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        // The bubble's x scale sign follows the speaker's side: -1 for portraits at negative x, 1
        // for positive x.
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        // Each line replaces _textAppearSlowlyJob with a new Job; the loop below polls Completed
        // once per frame, so the next speaker is only set up after this text job completes.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh, finally! Flat ground! Thank the Gods!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Slot 0 is reused for every speaker, so each line rewrites sprite, scale and position
        // together; a leftover such as a -1 scale from an earlier line would otherwise stay.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("For a Goddess, you really do have irrational fears.", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        // A -1 x scale mirrors the Ross portrait this time while keeping it at x -240.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Shush!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // No SetActive call is needed here because slot 0 was already activated for the previous
        // line.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmmmm... If I were Xenoros, what would I be doing? Where would I go?", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Well.. it is pretty obvious that he plans to break the seals on his full power...", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Slot 1 holds a second portrait, here the boss, drawn at double scale and started at y
        // 1800.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // Unlike the fixed Resources paths, the boss portrait comes from DynamicAssetsManager for
        // the stage's BossUnitId, so it follows the stage data.
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
        // Go.to starts its tweens without waiting, so the boss line's text begins while the
        // portraits are still moving.
        GameField.Instance.ShakeField(25);

        // The true flag makes each target an offset: the boss drops from y 1800 to 1800 - 1600 =
        // 200, and Godfrey slides from x -240 to -1240, both over 0.3 seconds.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1600f, 0), true));
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0), true));

        // The title uses the boss name from UnitDataService for the same BossUnitId, so that call
        // must return unit data for the stage's boss.
        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("HA! Hahahahaha! HAHAHA, hahaha!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Hiding slot 1 and rewriting slot 0's position undoes the boss entrance, bringing Godfrey
        // back from x -1240 to -240.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What's so funny! Why you little...", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // AnimateOut closes the panel for the battle; WaitForVictoryCoroutine then holds this
        // coroutine until it returns, and AnimateIn(0) reopens the panel for the post-battle
        // scene.
        CutscenesPanel.Instance.AnimateOut(true);

        yield return StartCoroutine(WaitForVictoryCoroutine());

        CutscenesPanel.Instance.AnimateIn(0);

        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now that THAT'S settled...", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Scylla sits at x ±182 rather than ±240; at -182 here the bubble is set to -1 to match
        // the left side.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What about Xenoasia, could it be that he's trying to resurrect her?", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Haha... that's just ridiculous.. right? I mean her bones are all over the place...?", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Well Bob... Scylla may have a point...", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The closing line shows two portraits at once: Bob moves out to x 290 in slot 0 and
        // Godfrey is placed in slot 1 at x -290, mirrored, spreading them wider than the usual
        // ±240.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = Vector3.one;
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290f, 440f, 0.5f);

        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(-290f, 440f, 0.5f);

        // No TextBubble scale is set for this shared line, so the bubble keeps the -1 from Ross's
        // previous line.
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob and Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*gulp*", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Closing the panel is this coroutine's last step, so the panel is shut when the sequence
        // finishes.
        CutscenesPanel.Instance.AnimateOut(true);
    }

    #endregion

    #region Cutscene 2-10-3

    /// <summary>
    /// Same structure as Cutscene2_10_1Coroutine: dialogue, a boss entrance, a battle, then
    /// post-battle dialogue that opens with the boss portrait removed.
    /// </summary>
    private IEnumerator Cutscene2_10_7Coroutine()
    {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        CutscenesPanel.Instance.AnimateIn(0);

        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmmm.. what did Xenoros mean when he said he'd have enough power to deal with us BOTH?", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Ross keeps speaking, so the portrait, bubble and title from the previous line are reused
        // and only new text is started.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Surely ONE Beast Lord is not match for TWO Goddesses and their Guardians.. even with his mate..?", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Scylla's pre-battle position is x -182, the value the later entrance tween offsets.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ahh.... I think I've got it!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800, 0.4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);
        GameField.Instance.ShakeField(25);

        // The boss drops by 1550 this time, ending at y 250, while Scylla slides from x -182 to
        // -1182.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0), true));
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0), true));

        // As in the first cutscene, the title reads Name from GetLocalGameUnitData for BossUnitId,
        // so that call must return unit data for the stage's boss.
        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("YOU HAVE NOTHING! Tiny Goddess.. ME SMASH YOU!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.AnimateOut(true);

        yield return StartCoroutine(WaitForVictoryCoroutine());

        CutscenesPanel.Instance.AnimateIn(0);

        // Nothing is set before this line, so it relies on whatever portrait, title and bubble the
        // panel still holds from the boss line before the battle.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARGHhhhHhhHhhhhh *crumbles*", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The field shakes again as the boss line finishes, just before slot 1 is removed.
        GameField.Instance.ShakeField(25);

        // The callback passed last deactivates slot 1, last given the boss portrait before the
        // battle, once the tween calls it.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.7f, 1, 0, (c) =>
        {
            CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        });

        // Waiting 0.7 seconds, the same value passed first to the tween above, holds the next line
        // until that time has passed.
        yield return new WaitForSeconds(0.7f);

        // Rewriting slot 0's position returns Scylla from the -1182 left by the boss entrance
        // tween to -182.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("If he and Xenoasia are no match for two Goddesses.. Xenoros must be betting that I won't get my powers back before he does!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // From here the scene alternates Bob at x 240 and Scylla at x -182, resetting sprite,
        // scale, position, bubble and title on every switch.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wasn't someone mentioning some \"Crystal of Power\" in some hard to get to cave somewhere..?", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... I know where that is... that could just be the key! For once, something good out of that big mouth of yours Bob!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... HEY! That's not a nice thing to...", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);

        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("XENOROS!! THE RACE IS ON! DO YOU HEAR ME, WE WILL TAKE YOU DOWN!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // As in the first cutscene, closing the panel is the final step.
        CutscenesPanel.Instance.AnimateOut(true);
    }

    #endregion
}
