/*
 * Plays the scripted dialogue for cutscene 2.9.7 as a coroutine that runs in two halves around a
 * battle. It waits for the game field, shows a sequence of portrait-and-text steps on the
 * cutscenes panel, and hides the panel. It then waits for victory, reopens the panel for a second
 * dialogue, and hides it again. Every step writes sprite, scale, position, bubble facing and title
 * onto the shared panel singleton. It then types a line through the shared _textAppearSlowlyJob
 * and polls that job once per frame until it reports Completed.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region Cutscene 2.9.7

    /// <summary>
    /// Steps run strictly in order because each text wait blocks the next panel change. Any state a
    /// step does not overwrite (sprite slot activity, scale, position, color) carries over from
    /// earlier steps. That includes state left by the previous half, since the panel is a
    /// singleton.
    /// </summary>
    private IEnumerator Cutscene2_9_7Coroutine()
    {
        // Yielding on a nested StartCoroutine suspends this coroutine until the field-setup
        // coroutine finishes, so no panel work happens before the field is ready.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // Resources.Load resolves the path under a Resources folder and yields null if no sprite
        // exists there, so a renamed asset silently blanks the portrait rather than throwing.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-240, 440, 0.5f);
        // Throughout this coroutine the bubble's x-scale is -1 whenever the lone speaker sits at
        // negative x (here -240) and +1 for speakers on the right, mirroring the bubble toward
        // whoever is talking.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        // _textAppearSlowlyJob is a class field reused by every step, so each assignment replaces
        // the previous job. The while loop below yields one frame at a time and only moves on once
        // the current job reports Completed.
        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "We're finally at the top! I never want to do that again!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Slot 0 is reused for Bob, so sprite, scale and position are all rewritten. Bob appears
        // at +240, the mirror of Ross's -240.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "Uhh Ross, you have wings too you know...?"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // The boss portrait comes from the stage's BossUnitId instead of a fixed path, so this
        // step shows whichever boss the current stage data names.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // Slot 1 starts far above the view (y = 1800) at double scale so the tween below can drop
        // it in.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition =
            new Vector3(0, 1800f, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale =
            new Vector3(2f, 2f, 1f);

        // The field shake is started without waiting, so it overlaps the boss drop-in tweens.
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);

        // With the relative flag set, Go.to adds the offsets to the current positions over 0.3 s.
        // The boss slot goes from y 1800 to 1800 - 1650 = 150, and slot 0 slides from x 240 to
        // 1240, pushing Bob off to the right. Neither tween is awaited; the text starts typing
        // while they run.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f,
            new TweenConfig().localPosition(new Vector3(0, -1650f, 0), true));
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f,
            new TweenConfig().localPosition(new Vector3(1000, 0, 0), true));

        // The name is looked up by the same BossUnitId used for the portrait, so title and image
        // always refer to the same unit.
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "*STOMP* Ohh how delightful... Now my meals climb my mountain by themselves!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Hiding slot 1 removes the boss portrait before Bob's reaction.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        // Slot 0 was left at x = 1240 by the earlier tween, so the explicit reset to (240, 440) is
        // what brings Bob back on screen.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/bobHappy"); 
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "Meals.. MEALS?!! TAKE THE BLUE BLOB! He's the most nutritious!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The panel is animated out before the battle. The coroutine then blocks on the victory
        // coroutine, so everything after this point only plays once the fight is won.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

        yield return StartCoroutine(WaitForVictoryCoroutine());

        // The panel reopens for the post-battle scene. Slot 0 is not re-activated here and relies
        // on still being active from the first half. Slot 1 stays hidden, as it was at the end of
        // that half.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/xenorosHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(65, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "HA! How entertaining!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Two speakers share this step: Scylla at +270 in slot 0 and Ross at -270 in slot 1. The
        // title names both, and the bubble keeps its +1 facing.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(270, 440, 0.5f);
        
        // Slot 1 is turned back on here; it is switched off again as soon as this single line has
        // finished.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite =
            Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition =
            new Vector3(-270, 440, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla and Ross";

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "Xenoros ..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Returning to Xenoros alone means hiding Ross's slot and restoring Xenoros's portrait,
        // scale and the (65, 500) spot used earlier in this half.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/xenorosHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(65, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "Roslinda.. how pleasant it is to see you again! Oh and you've unlocked your powers too, Goddess of Light..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/rossBigAngry");
        // Roslinda's portrait sits left at -150 and is mirrored with an x-scale of -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-150, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Roslinda, Goddess of Light";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "Yeah... AND YOU'RE ABOUT TO BURN IN IT!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Slot 1 is already hidden by the earlier step; the Xenoros state is written again in full
        // because slot 0 still holds the mirrored Roslinda sprite.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
          Resources.Load<Sprite>("cutscenes/xenorosHappy");
        // Resetting the x-scale to +1 is required here: without it Xenoros would inherit the -1
        // mirror from the Roslinda step.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(65, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "Oh, but your sister here. She's not much more than a little girl isn't she?"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // Consecutive lines by the same speaker only start a new text job; portrait, title and
        // bubble stay as the previous step left them.
        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "HAH! You and your guardian don't have the power to slay me AND protect her!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // The player's NameForTranslation is concatenated once, when the job is created, so the
        // typed line uses the name as it is at that moment.
        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "If you attack me, she DIES! Along with your friend, "+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+" here... MUAHAHAHA!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Scylla speaks from the left at -182 with the bubble mirrored to match, reusing slot 0
        // while slot 1 stays hidden.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
           Resources.Load<Sprite>("cutscenes/scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "... ... DO IT ROSS!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Xenoros is restored to the same scale, position and bubble facing used for his other
        // lines in this half.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/xenorosHappy"); 
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(65, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "HAHAHA! She can't! That's the thing with the Light you see...")); 
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "Next we meet, I'll have enough power to deal with BOTH of you... ONCE AND FOR ALL!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The alpha tween on slot 0's hierarchy is started without waiting, so Xenoros fades while
        // the next line is still typing.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject, 0.7f, 1, 0);

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "(disappears in a puff of smoke *poof*)"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // Setting the color back to Color.white restores full alpha after the fade above. Without
        // it, the next portrait loaded into the same slot would stay faded.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = Color.white;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
           Resources.Load<Sprite>("cutscenes/rossCrying");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "*sobs* I... I.. really couldn't."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Scylla moves to +182, the mirror of her earlier -182, with the bubble facing flipped
        // back to +1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale =
            new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition =
            new Vector3(182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";

        // As before, the player's name is read from PersistentDataController.Instance.User when
        // this line's job is built.
        _textAppearSlowlyJob =
            Job.Make(TextAppearSlowlyCoroutine(
                "Don't sweat it Ross... I am sure "+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + " is glad to be alive too..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Animating the panel out is the final action: the coroutine ends right after, with no
        // further wait.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }

    #endregion
}
