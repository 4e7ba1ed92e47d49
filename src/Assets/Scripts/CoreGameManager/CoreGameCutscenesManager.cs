/*
 * Plays scripted dialogue sequences on the shared CutscenesPanel singleton, one private coroutine
 * per sequence. Each one sets up three portrait slots: slot 0 gets the stage boss portrait, and
 * slots 1 and 2 are hidden. It then waits for WaitForGameFieldSetCoroutine, animates the panel in,
 * and shows each line through TextAppearSlowlyCoroutine wrapped in a Job. That Job is kept in the
 * shared _textAppearSlowlyJob field and polled every frame until it completes. A speaker change
 * sets the title text, mirrors TextBubble.scale and swaps which portrait slot is active; some
 * sequences close the panel, wait for WaitForVictoryCoroutine, then reopen it for post-battle
 * lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {

    /// <summary>
    /// Two-sided exchange with one boss line, one Ross line, another boss line and one Bob line,
    /// then the panel closes. The setup block below is repeated unchanged at the top of every
    /// sequence: slot 0 is shown with the portrait returned for
    /// CoreGameManager.Setup.StageData.BossUnitId, and slots 1 and 2 are hidden.
    /// </summary>
    private IEnumerator Cutscene1_13_1Coroutine() {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // Slot 1 is positioned while still hidden, so it already sits at (325, 440) whenever a
        // later step activates it. Both slots use z = 0.5.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        // The boss portrait in slot 0 sits at (-240, 135) and is enlarged to 1.5 times on x and y,
        // with z scale left at 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);

        // Yielding a nested StartCoroutine suspends this sequence until
        // WaitForGameFieldSetCoroutine finishes. Nothing is shown before that, because AnimateIn
        // only runs after this line.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Start of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // TextBubble.scale is not set for this first line, so the bubble keeps whatever scale it
        // already had. Later boss lines set x = -1 explicitly.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Frozlop";

        // The text uses TextMeshPro-style rich-text tags, where <#ffff44>…</color> colors the
        // enclosed names #ffff44. The Job handle goes into the shared field so the loop below can
        // poll it.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Muahahaha! <#ffff44>Wizard of Coast</color> command us to destroy you!", true));
        // Yielding null waits one frame per check, so the next step runs only after the current
        // line's Job reports Completed. Because every sequence writes the same field, the loop
        // tracks whichever Job was stored last.
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // When the speaker changes to the party side, four things happen together: the title
        // changes, the bubble is unmirrored (x = 1), slot 0 is hidden and slot 1 is shown.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // Resources.Load reads the sprite by its path under a Resources folder each time it is
        // called; nothing here caches it. Slot 1 takes a new sprite per speaker while the title
        // carries the name.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We just need passage through to the <#ffff44>Pallid Peaks</color>! We're representatives of the <#ffff44>Council of Spherea</color>!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Frozlop";
        // x = -1 mirrors the bubble horizontally. Across these sequences it is paired with the
        // boss portrait in slot 0, while x = 1 is paired with slot 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        // Slot 1 is hidden before slot 0 is shown, so only one portrait is visible during the boss
        // line. Slot 0 still holds the boss sprite from setup.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Trickery!! <#ffff44>Council</color> say, \"<#ffff44>Great Evil</color> is coming!\", me thinks \"<#ffff44>Great Evil</color>\" is you!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // Bob's line uses the "cutscenes/bobHappy" sprite. It replaces the one loaded for Ross,
        // since both speakers share slot 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uh oh...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // End of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }
    /// <summary>
    /// Two-phase sequence. The boss line and the Bob/Ross reply play first, the panel closes for
    /// the fight, and after victory the boss and Ross exchange one more line each.
    /// </summary>
    private IEnumerator Cutscene1_13_6Coroutine() {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Start of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // The first line comes from the boss portrait in slot 0, with the bubble scale inherited
        // as in the other sequences.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Swondine";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("So it falls to me to apprehend the insurgents... The <#ffff44>Wizard</color> will not be too pleased with you when I bring you to him...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The switch to Bob sets x = 1 and shows slot 1. The following Ross line relies on both of
        // these staying in place.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Who is this mysterious \"<#ffff44>Wizard of the Coast</color>\" anyway?", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // Between two party speakers only the title and slot 1 sprite change. The active slot and
        // bubble scale carry over from Bob's line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sounds like someone we should avoid! Run!!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // End of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
        // The panel has just been animated out, so it stays closed while this sequence is
        // suspended until WaitForVictoryCoroutine ends.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // After reopening, the title, bubble scale and active slot are all set again. Otherwise
        // the last pre-battle state (Ross, slot 1, x = 1) would still be on the singleton panel.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Swondine";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // A \n inside the string breaks the line in the bubble. "\n\n" leaves one blank line
        // between the two sentences.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("And so, now the responsibility rests on the <#ffff44>Hero of the Savannah</color> to rid this land of you...\n\nI must... rest...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The reply switches back to slot 1 and reloads the "cutscenes/bobRossAngry" sprite.
        // Before the battle the slot was last set to "cutscenes/rossAngry".
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        // Single \n breaks put each of the three sentences on its own line within the one bubble.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We don't have to fight!\nWe're only looking to make contact with the <#ffff44>Council</color>!\nWhy don't any of the denizens believe us??", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // End of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }
    /// <summary>
    /// Single-phase sequence where the boss speaks two consecutive lines, followed by one Ross
    /// reply before the panel closes.
    /// </summary>
    private IEnumerator Cutscene1_14_1Coroutine() {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Start of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // The title is set once and holds for both boss lines below, since nothing changes between
        // them.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Calerin";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Stop right there!\n\nYou must be the terrorists the <#ffff44>Wizard of the Coast</color> was talking about! Leaving a trail of havoc in your wake...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // A second Job replaces the first in the shared field only after the first has completed.
        // The poll loop above guarantees that order.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WE WILL STOP YOU!!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The usual party-side switch: x = 1, slot 0 hidden, slot 1 shown with the
        // "cutscenes/bobRossAngry" sprite.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh no...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // End of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }
    /// <summary>
    /// Two-phase sequence. One boss line plays before the battle; after victory come two more boss
    /// lines and a Ross reply.
    /// </summary>
    private IEnumerator Cutscene1_14_6Coroutine() {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Start of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // Setting this title also carries it into the post-victory lines, which never set a title
        // of their own.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Calerin";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("These intruders must be stopped!\n\nRally the elite guard!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // End of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
        // The panel stays closed from the AnimateOut just above until WaitForVictoryCoroutine
        // ends.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // Unlike the other post-victory reopenings, nothing is reset here. The lines below keep
        // the "Calerin" title, the visible slot 0 boss portrait and the bubble scale left from
        // before the battle.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Why are you doing this to us?? You MUST be the \"<#ffff44>Great Evil</color>\" the <#ffff44>Council</color> told us about...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The same speaker continues with no state change, so this is the third consecutive line
        // shown with the same title and portrait.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Our land is now broken, take what you want and leave us be...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // Only here does the post-victory part switch to the party side. Slot 1 shows the
        // "cutscenes/rossAngry" sprite with x = 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
        // Even a short line like "... ..." goes through the same gradual text Job, and the
        // sequence waits for it to complete.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... ...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // End of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }
    /// <summary>
    /// Single-phase sequence that opens on the party side. The boss portrait set up in slot 0 is
    /// hidden right after AnimateIn, so Ross speaks first.
    /// </summary>
    private IEnumerator Cutscene1_15_1Coroutine() {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Start of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // The title, x = 1, the hidden slot 0 and the shown slot 1 are all set just after
        // AnimateIn, before the first line starts.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No no no no no... This is going all wrong...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // Ross continues with no change to the sprite, slot or scale.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Spherea's</color> inhabitants think we're the bad guys now...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The speaker "Lerat" uses the slot 0 portrait loaded in setup, with the mirrored bubble.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lerat";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*squeal* *squeak* *squeak* *squeak*", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The return to the party side loads the "cutscenes/bobHappy" sprite into slot 1,
        // replacing the "cutscenes/rossAngry" sprite set at the start.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Uh oh... more trouble up ahead!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // End of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

    }
    /// <summary>
    /// Two-phase sequence. Before the battle: two Ross lines, a boss line, then Bob. After victory:
    /// three party lines in a row, with only the slot 1 sprite changing between them.
    /// </summary>
    private IEnumerator Cutscene1_15_6Coroutine() {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite =
            SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 135, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1.5f, 1.5f, 1f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // Start of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // As in the sequence above, the party side opens right after AnimateIn, so the boss
        // portrait configured in setup is hidden until the "Grondine" line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("UGH! Where is the <#ffff44>Council</color>!?", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // This is a second Ross line with the same title, sprite and scale; only a new text Job is
        // started.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Why would they ask the inhabitants of the land to block access to their retreat... then not be here?!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The switch to the boss: title "Grondine", x = -1, slot 1 hidden before slot 0 is shown.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Grondine";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Grrrrr...", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        // Bob's line uses the "cutscenes/bobHappy" sprite in slot 1. This is the last line before
        // the panel closes for the fight.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("C.. C.. C.. CAT!!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // End of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
        // Execution pauses here with the panel closed until WaitForVictoryCoroutine ends. Only
        // then does the post-battle part play.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // Every element of the party-side state is set again on reopening, even though the last
        // pre-battle line left slot 1 visible with x = 1. Only the sprite actually differs.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Look Bob! Someone's left a trap door open!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The title stays "Ross" for all three post-victory lines. Only the slot 1 sprite
        // switches, first to "cutscenes/rossAngry" here and back to "cutscenes/bobRossAngry"
        // below.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ewww, what is that stench? ... This must lead to... the forbidden pits of the <#ffff44>Nef Abyss</color>!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The sprite switches back before the last line. After that line the panel is animated out
        // and the sequence ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("C'mon, we have to go, if they're down there, we have to find them!", true));
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }
        // End of Cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }
}
