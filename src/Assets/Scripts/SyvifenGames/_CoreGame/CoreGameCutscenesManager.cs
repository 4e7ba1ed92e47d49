/*
 * Scripts two story dialogue sequences as Unity coroutines on the cutscene manager singleton. Each
 * sequence first waits for the game field to be set. It then slides the shared CutscenesPanel in
 * and plays a fixed run of lines. For each line it swaps the sprite, scale and position of the
 * panel's sprite slots, mirrors the text bubble, sets the speaker title, and starts
 * TextAppearSlowlyCoroutine through Job, polling once per frame until that job reports Completed.
 * Both sequences then animate the panel out, wait on WaitForVictoryCoroutine, and play a second
 * run of lines before animating out again. Every step shares the _textAppearSlowlyJob field and
 * the panel's sprite slots, so each line inherits whatever the previous one left set.
 */
using System.Collections;
using UnityEngine;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region Cutscene2_5_6

    /// <summary>
    /// Runs in a fixed order: an opening exchange, the boss portrait dropping in while two sprites
    /// are tweened away, a retort, AnimateOut, the wait for victory, then a post-victory exchange.
    /// Slot 2 holds the boss portrait, slot 1 holds a second character when two are shown together,
    /// and slot 0 holds whichever single speaker is talking.
    /// </summary>
    private IEnumerator Cutscene2_5_6Coroutine()
    {
        // Yielding the nested coroutine suspends this one until WaitForGameFieldSetCoroutine
        // finishes, so no panel or sprite is touched before that point.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        // Slot 0 is activated once here and then re-skinned for every later speaker.
        // Resources.Load looks the path up under a Resources folder and returns null when nothing
        // is found there, which would leave the slot without a sprite.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        // The bubble's x scale follows the sign of the speaker's x position: 1 here for x 240, and
        // -1 below for x -182. Moving a speaker to the other side means flipping this scale as
        // well.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Job.Make wraps the typing coroutine, and the loop yields null once per frame until the
        // job is Completed, so the next speaker is only set up after this line has finished.
        // Reassigning the shared field replaces a job that has already completed by then.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Are we reaching the other side of the lake? I see a valley!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah magic was emanating from here, but not any more... this is way too quiet..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }


        // Two characters speak this line together. Bob stays in slot 0 at x 290, and Godfrey goes
        // into slot 1 at x -290 with x scale -1, which mirrors his image. Both are pushed away by
        // the tweens below.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(-290, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob and Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Look out!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(true);
        // The boss portrait is chosen by the stage's BossUnitId rather than a fixed Resources
        // path. It starts at y 1800, far above the y 440 used for the speaker sprites, and at
        // double scale.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform.localPosition = new Vector3(0f, 1800f, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform.localScale = new Vector3(2f, 2f, 1f);

        // Each call passes true to localPosition, so it tweens relative to the current position
        // over 0.3 seconds. The portrait moves from y 1800 by -1650 to y 150, slot 0 moves from x
        // 290 to 1290, and slot 1 from x -290 to -1290. None of these tweens is awaited, so the
        // boss line starts typing while they run.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform, .3f,
                        new TweenConfig().localPosition(new Vector3(0f, -1650f, 0f), true));

        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, .3f,
            new TweenConfig().localPosition(new Vector3(1000f, 0f, 0f), true));

        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, .3f,
            new TweenConfig().localPosition(new Vector3(-1000f, 0f, 0f), true));


        // The boss's display name comes from its unit data, looked up with the same BossUnitId as
        // the portrait. The name is kept in this local and reused for both boss lines.
        var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(CoreGameManager.Setup.StageData.BossUnitId);

        // No bubble scale is set for the boss line, so it keeps the x scale of 1 left by the
        // previous line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You shall not pass, weaklings! My master demands it!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }      
        
        // Slot 1 and the boss portrait are hidden for Scylla's reply. Slot 0 is given an explicit
        // position again below, so the x 1290 the tween was sending it to is overwritten.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You will tell us what is happening! Or I will.. I will! Attack you!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }


        // Scylla is hidden and the boss portrait is shown again without resetting its position.
        // The bubble keeps the -1 x scale from Scylla's line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = unitData.Name;
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You have no power yet, puny Goddess!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

       
        // AnimateOut(true) takes the panel away for play. The next statement then suspends this
        // coroutine until WaitForVictoryCoroutine finishes, so the rest of the sequence runs only
        // after that.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);


        yield return StartCoroutine(WaitForVictoryCoroutine());



        // This code sets no sprite, title or bubble before this line. The line therefore relies on
        // what the last boss line left: the boss name as title, slot 2 still active, and a bubble
        // scale of -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Dragonloorrddd.. I have failed youu..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // The portrait is hidden from here on. Slot 0 is switched back on because it was turned
        // off before the boss's last line ahead of the fight.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Dragonlord... no it can't be! Xenoros has returned? Why didn't you say Scylla? You of all people should have sensed ..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // Ross speaks twice in a row, so the second line changes no sprite or title. Its job is
        // created only after the first one has completed.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("It makes sense now! Scylla! You haven't regained your full strength?! Why didn't you tell!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Scylla is placed at x 182 with bubble scale 1, the mirror of her earlier -182 placement
        // with -1. This keeps the bubble sign tied to the speaker's side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*sulk* I didn't want to appear weak in-front of my sister? *sobs*"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("There there... There's nothing to be embarrassed about... *hugs*"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Only the sprite changes for this last line. Position, scale, title and bubble stay as
        // Ross's previous line set them.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now.. let's hunt down this Dragonlord!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }


        // The sequence ends by animating the panel out and does not deactivate slot 0 itself.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

    }

    #endregion


    #region Cutscene2_6_1

    /// <summary>
    /// Follows the same pattern as the sequence above. A pre-fight exchange alternates Ross at x
    /// 240 and Scylla at x -182 through slot 0, then the fight runs, then a post-victory exchange
    /// plays. No boss portrait or unit data is used; every sprite comes from a fixed Resources
    /// path.
    /// </summary>
    private IEnumerator Cutscene2_6_1Coroutine()
    {
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("C'mon! Let's get going!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Shouldn't we be thinking of a plan first? We don't even know what he's capable of!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        // Each switch back to Ross repeats the full setup of sprite, scale, position, bubble and
        // title, because slot 0 and the bubble still hold Scylla's values from the previous line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Huh? You don't remember?"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Remember what?!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("The Ancient Beast Wars?"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What ancient..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("AHHHHHH!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(290, 440f, 0.5f);
        // Two characters reply together. Ross stays in slot 0 at x 290, and Scylla goes into slot
        // 1 at x -290 with x scale -1 to mirror her. The title names both, and the bubble uses 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/scyllaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localScale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(-290, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla and Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Bob?!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        // This code leaves slot 1 active when the panel animates out. Slot 1 is only switched off
        // after the panel animates back in below.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);


        yield return StartCoroutine(WaitForVictoryCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn();
        // Slot 1 is hidden first so that only one speaker shows after the fight. Slot 0 is then
        // reused, starting with Scylla at x -240 and bubble -1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Bob! Stop it! All this wandering off the beaten track is attracting lots of unwanted attention!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
      
        // From here the speakers alternate between x 240 with bubble 1 and x -240 with bubble -1,
        // still all through slot 0.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ahhh, Scylla's being scary!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("..."));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wait, what were you saying about the Ancient Beast Wars, Ross?"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        // No bubble scale is set for this line or the next two. They rely on the 1 left by
        // Godfrey's line, which matches their positive x positions of 182 and 240.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Don't change the topic Godfrey!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("But I wanna know!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/scyllaSad");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182f, 440f, 0.5f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        // Scylla's last line keeps the x 182 position and the bubble scale of 1, so only the
        // sprite and title differ from her previous line.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Sigh.. It's not safe here... Let's get out of this valley first!"));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        // The panel animates out with Scylla's sprite still set in slot 0. No victory wait follows
        // in this sequence.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }

    #endregion




}
