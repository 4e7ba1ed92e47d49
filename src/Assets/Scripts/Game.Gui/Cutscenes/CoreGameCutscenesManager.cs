/*
 * Plays two scripted story cutscenes as coroutines on a shared cutscenes panel, each split into a
 * pre-battle talk, a boss entrance and a post-battle talk. Each dialogue line follows the same
 * steps: put a speaker portrait into sprite slot 0, set its scale and position, mirror the text
 * bubble, set the speaker's name, then start a text-reveal job and poll it once per frame until it
 * completes. Slot 1 is used only for the boss, which drops in while the field shakes and slot 0
 * slides away. The panel is hidden for the fight, and the coroutine waits for victory before
 * showing the panel again for the closing lines. Each line's reveal job is stored in the same
 * `_textAppearSlowlyJob` field, and the polling loops make sure only one reveal runs at a time.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{

    #region STORY_2_8

    /// <summary>
    /// Runs the story 2-8 cutscene in a fixed order: it waits for the game field, plays four
    /// pre-battle lines, shows the boss entrance and roar, has one reply, then hides the panel.
    /// After `WaitForVictoryCoroutine` finishes it plays four more lines. All speakers reuse slot
    /// 0, so each step must set sprite, scale, position, bubble and title again, or the previous
    /// speaker's values carry over.
    /// </summary>
    private IEnumerator Cutscene2_8_7Coroutine()
    {
        // wait until GameField init
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // show all characters
        CutscenesPanel.Instance.AnimateIn(0f);
        // Slot 0 is turned on once here and is never turned off in this method, so the post-battle
        // lines depend on it staying active after `AnimateOut` and `AnimateIn`.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        // show initial character in this cutscene
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        // The portrait's x scale of 1 or -1 mirrors the art. It does not follow one fixed rule,
        // because Bob faces one way at x 240 and is flipped at x -240.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // The speaker's side is set by the sign of x. A z of 0.5 is the depth used for slot 0
        // here, while the boss slot uses 0.4.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        // Across this file, the bubble's x scale matches the side of the speaker: 1 when the
        // portrait's x is positive (240, 182) and -1 when it is negative (-240, -182). Keep this
        // pairing when adding new lines.
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        // Starts the reveal of this line and keeps the job in the shared field. The next line
        // replaces that field, so it must not be reassigned until this job reports `Completed`.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Careful Godfrey!", true));

        // Without this wait, the next speaker's sprite, title and job would be set in the same
        // frame, and the player would only see the last line.
        while (!_textAppearSlowlyJob.Completed)
        {
            // Yielding null resumes on the next frame, so `Completed` is checked once per frame.
            yield return null;
        }

        // show other character too
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        // Godfrey sits on the left at x -240 with a mirrored portrait, so the bubble below is
        // flipped to -1 as well.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Careful Bob!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }


        // show other character too
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop messing around you oversized blobs! There could be danger around the corner!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // back to first character
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // Bob returns on the left, x -240, mirrored. This is where slot 0 sits when the boss
        // entrance slides it away.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ohh look at these crystals! So pretty!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // shake ground + boss appears
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // The boss portrait comes from `DynamicAssetsManager` by the stage's boss unit id, not
        // from a fixed `Resources` path, so the same code shows whichever boss the stage data
        // names.
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // The boss starts far above the view at y 1800 and at double scale. Its z of 0.4 differs
        // from the 0.5 depth used by slot 0.
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, .4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);

        // The shake and both tweens below are started but not awaited. The roar text begins in the
        // same frame while they play.
        GameField.Instance.ShakeField(25f);
        // GoKit tween over 0.3 s with the relative flag set, so -1550 is added to the start value:
        // y goes from 1800 to 250.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, .3f, new TweenConfig().localPosition(new Vector3(0f, -1550f, 0f), true));
        // Also relative: slot 0 moves 1000 to the left, from x -240 (set for Bob above) to -1240,
        // clearing the stage for the boss.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, .3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0f), true));


        // boss roars
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        // The title shows the boss's name from unit data looked up with the same boss id used for
        // the portrait, so the name and image stay in step.
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("RAWRRRRRR!!!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The boss slot is hidden again before the reply. Its portrait only appears during the
        // roar.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Setting an absolute position here brings slot 0 back from where the -1000 slide left it.
        // Scale, bubble and title are reset for the same reason.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Argh, not again!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Hides the panel so the battle can be played. The cutscene does not continue until the
        // next wait ends.
        CutscenesPanel.Instance.AnimateOut(true);

        // The post-battle lines run only after `WaitForVictoryCoroutine` finishes. If that
        // coroutine never ends, this cutscene stays suspended here.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // let's show this again for post-battle intro
        CutscenesPanel.Instance.AnimateIn(0f);

        // post-convo uses Ross
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        // No `SetActive` call comes before this, because slot 0 is still active from the
        // pre-battle part. Slot 1 stays hidden.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, .5f);
        // Ross is on the left at x -240 but unmirrored, while the bubble still flips to -1 to
        // match the left side.
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop touching everything Bob!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm sorrrrrryyyyy!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Scylla's happy portrait is on the left at x -182, with the bubble flipped to -1.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmph! Well, at least defeating that Golem cleared a way out of these caves.", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Godfrey is on the right here at x 240 with scale 1, unlike his mirrored left-side
        // placement before the battle.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yay! One step closer to facing the Dragonlord!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The same Scylla setup as two lines earlier is repeated in full, because Godfrey's values
        // were written into slot 0 in between.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I'm not so sure we should be looking forward to that...", true));


        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Hides the panel after the last post-battle line. The coroutine ends here with slot 0
        // still active.
        CutscenesPanel.Instance.AnimateOut(true);
    }
    #endregion

    #region STORY_2_9

    /// <summary>
    /// Runs the story 2-9 cutscene with the same steps as 2-8: six pre-battle lines, the boss
    /// entrance and roar, one reply, the battle, then two closing lines by Scylla. The boss lands
    /// 50 units lower than in 2-8.
    /// </summary>
    private IEnumerator Cutscene2_9_1Coroutine()
    {
        // wait until GameField init
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // show all characters
        CutscenesPanel.Instance.AnimateIn(0f);
        // Slot 0 is activated once and reused for every speaker, including the closing lines after
        // the battle.
        CutscenesPanel.Instance.CutsceneSprites[0].gameObject.SetActive(true);

        // show initial character in this cutscene
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Scylla opens on the left at x -182 with an unmirrored portrait, so only the bubble is
        // flipped.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Careful! These ridges are really dangerous!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // show other character too
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Bob on the right at x 240, scale 1, bubble 1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("HA! Luckily, I can fly!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        // Godfrey on the left at x -240, both portrait and bubble mirrored.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Actually, I would call that more of floating...", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // third character
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        // Ross on the right at x 240, bubble 1.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Are you absolutely sure that this is the right way?", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Scylla, Ross and Godfrey alternate below, and each line rewrites every slot 0 property,
        // since the previous speaker's values are left in place.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("My gut feeling tells me so.", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ARGH!! IT'S TOO SCARY!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Guys, let's rest on this snowbank here! It's so fluffy...", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // shake ground + boss appears
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // The boss portrait is looked up again by the stage's boss unit id, so this cutscene shows
        // whatever boss the current stage data names.
        CutscenesPanel.Instance.CutsceneSprites[1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // The boss again starts at y 1800 at double scale, above the view.
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(0f, 1800f, .4f);
        CutscenesPanel.Instance.CutsceneSprites[1].transform.localScale = new Vector3(2f, 2f, 1f);

        GameField.Instance.ShakeField(25f);
        // Relative tween over 0.3 s: 1800 + (-1600) puts the boss at y 200, lower than the 250
        // used in 2-8.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[1].transform, .3f, new TweenConfig().localPosition(new Vector3(0f, -1600f, 0f), true));
        // Slot 0 slides from Godfrey's x -240 to -1240. The position is reset by hand before the
        // next speaker.
        Go.to(CutscenesPanel.Instance.CutsceneSprites[0].transform, .3f, new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0f), true));

        // boss roars
        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);
        // The title is set to the boss's name from unit data so the roar is shown under the boss's
        // own name.
        CutscenesPanel.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("BrrrAAAAAHH! WHO DARES SIT ON OLD JINKI?", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Hides the boss before Godfrey's reply. Slot 0 is then placed back at an absolute
        // position.
        CutscenesPanel.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Godfrey";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AHHH! Everything is alive here I tell you... EVERYTHING!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Hides the panel for the battle. The next statement suspends until victory.
        CutscenesPanel.Instance.AnimateOut(true);

        // The closing lines depend on this wait finishing. Until then, the panel stays hidden.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // let's show this again for post-battle intro
        CutscenesPanel.Instance.AnimateIn(0f);

        // post-convo uses Scylla
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
        // Slot 0 is still active from before the battle, so only its look and place are set here.
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        CutscenesPanel.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, .5f);
        CutscenesPanel.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        CutscenesPanel.Instance.TitleTextMesh.text = "Scylla";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Touch this... Sit on that?! When are you bunch gonna quit fooling around!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Only the sprite changes, so Scylla keeps the position, scale, bubble side and title from
        // the previous line.
        CutscenesPanel.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaSad");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sigh... I give up!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Hides the panel after Scylla's last line, ending the cutscene.
        CutscenesPanel.Instance.AnimateOut(true);

    }


    #endregion
}
