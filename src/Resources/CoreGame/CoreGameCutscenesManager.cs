/*
 * Plays scripted dialogue scenes as coroutines on the shared CutscenesPanel singleton. Each scene
 * first lays out the portrait slots while the panel is still hidden: it enables slot 0, disables
 * slots 1 and 2, loads the sprites and sets their positions. It then waits for the game field to
 * be set, or for a victory, before calling AnimateIn, so the panel appears only once play reaches
 * that point. Each dialogue line sets the speaker title, starts TextAppearSlowlyCoroutine through
 * Job.Make into the shared _textAppearSlowlyJob field, and polls its Completed flag every frame
 * before the next line may start. Every scene ends with AnimateOut(true); two scenes also hide the
 * panel mid-way, wait for a victory, and show it again for a second part.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {

    //L1_7_1
    //Council decree that mobs must be shifted from Collie to Wyr
    IEnumerator Cutscene1_7_1Coroutine()
    {
        // Every scene here starts from the same layout, with slot 0 shown and slots 1 and 2
        // hidden, so portraits left visible by an earlier scene do not carry into this one.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);


        // Sprites are loaded by path from a Resources folder each time they are needed. The sprite
        // and position are set before the wait below, so the slot is ready before the panel
        // animates in.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        // Runs the wait as a nested coroutine and resumes only when it finishes, so no dialogue
        // appears until the game field has been set.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        // The title names the current speaker. It is changed only when the speaker changes, so
        // consecutive lines by one speaker keep the title set for the first of them.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Job.Make wraps the typing coroutine, and the handle goes into the shared
        // _textAppearSlowlyJob field. Each new line overwrites that field, so only the newest
        // line's progress can be polled.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmm... <#ffff44>The Council</color> has just issued a decree that <#ffff44>496th Games</color> participants should neutralise all aggressive wildlife from <#ffff44>Collie Town</color> to the <#ffff44>Wyr Sanctuary</color>...", true));
        // Polling once per frame holds this scene until the line reports Completed. Without this
        // loop, the next line would replace the title and text before the current one had
        // finished.
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The slot and sprite stay the same while the title switches between Ross and Bob, so one
        // shared portrait serves both speakers in this scene.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Why would they allow something like that? There must be something they're not telling us!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah... that's certainly out of character...\n\nBob! We have to get to the bottom of this!!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The player's name is read when this string is built, at the start of the line, and
        // wrapped in the same colour tag used for place and group names.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>, it's not nice, but I guess you should do as the Council decrees for now...\n\nBob and I will be back soon...", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Passes true, as every scene here does when it closes the panel.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }

    //L1_8_6
    //Off to the council!
    IEnumerator Cutscene1_8_6Coroutine()
    {
        // Uses the same starting layout as the other scenes, but with the happy sprite, because
        // the angry one is swapped in partway through the dialogue.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        // This scene waits only for a victory, not for the field setup, so it plays after the
        // stage has been won.
        yield return StartCoroutine(WaitForVictoryCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ah! There you are, <#ffff44>"+SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation+"</color>...\n\nThis is so frustrating! Argh!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Unlike the other lines, this one passes false as the second argument. The loop further
        // down then holds the scene until a left mouse press of its own.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Lady Svara</color> refuses to give a reason for the <#ffff44>Council's</color> order... And all these creatures are being quashed by <#ffff44>Battlers</color> like you!", false));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The sprite turns angry as soon as this line reports Completed, before the player clicks,
        // so the reaction shows while the line is still on screen.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        // GetMouseButtonDown is true only in the frame the left button goes down. The loop
        // therefore resumes on the first fresh press after the sprite swap, and a button already
        // held does not count.
        while (!Input.GetMouseButtonDown(0))
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Calm down Ross! Don't take your anger out on <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>...\n\nIt -is- in the decree after all...", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The sprite goes back to happy before Ross's apology, and the title is switched back from
        // Bob on the next line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I guess you're right... Sorry, <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>...\n\nI've seen enough... Bob and I are gonna head back to the <#ffff44>Council's Keep</color>...", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }

    //L1_11_6
    //Council's Keep is deserted. Ross/Bob want to go to the Wyr!
    IEnumerator Cutscene1_11_6Coroutine()
    {
        // Part one plays once the field is set. The panel is then hidden for the battle, and part
        // two plays after the victory.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Can you believe it! The <#ffff44>Council's Keep</color> was locked! ... Abandoned!\n\nHow could they do this to us!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        // Slot 0 doubles as Bob's portrait here. Only the sprite and title change; the bubble
        // scale is not touched anywhere in this scene.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Get your gameface on, <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>... I think Ross is about to take this into her own hands!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Bob keeps speaking, so the title and the Bob sprite from the line before carry over.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You -are- coming with us, right?", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Hides the panel for the battle. The coroutine keeps running and resumes at the victory
        // wait below.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

        yield return StartCoroutine(WaitForVictoryCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        // Switches back from the Bob sprite set in part one, because part two opens with Ross and
        // then alternates the title between the pair.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Well... We're at the edge of the <#ffff44>Wyr Sanctuary</color>...\n\nThe <#ffff44>Council</color> said this was the boundary, but I say we press on!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*gulp*", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // The player's name is read again when this string is built, so it reflects the value at
        // this point in the scene.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Be prepared for anything <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>... Something in the air is definitely amiss!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }

    //L1_12_1
    //See Lady Svara for the first time!
    IEnumerator Cutscene1_12_1Coroutine()
    {
        // This scene uses two slots: slot 0 on the left for Lady Svara and slot 1 on the right for
        // the pair. Only one slot is active at a time.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);


        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/ladySvaraGood");
        // Slot 1 gets its sprite and position now but stays inactive until Ross first speaks.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

        // The x positions -240 and 325 place slot 0 on the left and slot 1 on the right, both at
        // height 440.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325f, 440f, 0.5f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        // No bubble scale is set before this first line, so the bubble keeps whatever scale the
        // panel last held.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("... <#ffff44>Ross</color>? <#ffff44>Bob</color>?? What are you doing here? And who's this you have with you?", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // Each change of speaker swaps the active slot: Lady Svara's lines use slot 0, and the
        // pair's lines use slot 1.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        // In this scene and the next, x is 1 while slot 1 is active and -1 while slot 0 is active,
        // so the bubble's orientation follows the side of the visible portrait.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Lady Svara</color>! What a relief! Oh this is <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color>, Bob and I think he's a top candidate for the 496th games!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Only the expression changes for this second Ross line; the title, slot and bubble carry
        // over.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Where have you and the <#ffff44>Council</color> been?", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We've headed to our retreat in the <#ffff44>Pallid Peaks</color> for... some investigative work...", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Lady Svara speaks twice in a row, so the slot, bubble and title set above stay as they
        // are.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I am heading back to <#ffff44>Collie Town</color> to leave some instructions with the town elders...\n\nAre you coming with me?", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wha? No.. What's with the decree to cull the aggressive wildlife?!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("All will be revealed in time child..\n\nScurry along back now! Farewell friends!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        
        // Slot 1 switches from the pair sprite to Bob alone for his single line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Something's not right... Investigative work??", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);

        // Once Lady Svara has left, slot 0 is reused for Ross with a Ross-only sprite. The bubble
        // therefore goes to -1 to match slot 0, even though the speaker belongs to the pair.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah.. it's going to be a long arduous trek, but we need to get to the <#ffff44>Pallid Peaks</color>!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Ross keeps speaking, so only the expression on slot 0 changes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("From what we've seen, its nothing <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation + "</color> can't handle.. right??", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }

    /// <summary>
    /// Two-part scene. When the field is set, the stage's boss confronts the pair on an enlarged
    /// slot 0. After the victory, the pair talk and slot 0 shows Ross, so its layout must first be
    /// restored to the common one.
    /// </summary>
    IEnumerator Cutscene1_12_6Coroutine()
    {
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);


        // The portrait comes from the boss unit id in the current stage data, while the title
        // below is fixed text, so the shown name does not follow the unit.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325f, 440f, 0.5f);
        // The boss portrait sits lower than the usual height, at y 135 instead of 440, and at
        // double scale. Both are reset after the battle.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 135f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(2f, 2f, 1f);

        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        // No bubble scale is set for this first line, so it keeps the panel's previous value, as
        // in the scene above.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Naiad";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("HALT! ... Guards, dispose of the trespassers!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // The slot and bubble follow the same pairing as before: slot 1 with x 1 for Ross, and
        // slot 0 with x -1 for the boss.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WHOA?!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Naiad";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Council's</color> orders! None are to pass through these lands!!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wait.. What?? We're LOOKING for the <#ffff44>Council</color>....", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Hides the panel for the battle. The enlarged boss layout on slot 0 stays in place until
        // the reset below.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);

        yield return StartCoroutine(WaitForVictoryCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        // Restores slot 0 to the common position and unit scale, because slot 0 shows Ross later
        // in this part. The other scenes here set slot 0's position but never its scale, so they
        // rely on this reset.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240f, 440f, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // Slot 1 still holds the angry pair sprite from part one; here it becomes Bob alone.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Ross</color>! We are going to be crushed to a pulp!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1f, 1f, 1f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // Slot 0 now shows Ross instead of the boss portrait, with the bubble at -1 to match slot
        // 0.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I don't get it... I'm getting the feeling the <#ffff44>Council</color> is trying to hide something!", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // The same slot and title carry over for Ross's second line; only the expression changes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's see if anyone up the <#ffff44>Rief Coast</color> has any idea what's going on...", true));
        while (_textAppearSlowlyJob.Completed == false)
        {
            yield return null;
        }

        // Closes the scene after the second part, as at the end of every other scene.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }
}
