/*
 * Plays one story cutscene as a coroutine on the shared cutscenes panel. It sets up two portraits,
 * waits for another coroutine, animates the panel in, types two lines of dialogue one after
 * another, then animates the panel out. Each line is tracked by a job that is polled every frame,
 * so the second line never starts before the first finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region Story Objective 1 - Demon

    /// <summary>
    /// StoryObjective1 Cutscene 1 Coroutine here
    /// </summary>
    private IEnumerator Cutscene1_16_1Coroutine()
    {
        // Only slot 0 is visible at the start; slot 2 is hidden and gets no sprite here.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/rossAngry");
       
        // Both portraits share one height and sit on opposite sides, so the speaker swap reads as
        // a change of side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325, 440, 0.5f);

        // The panel does not animate in until this awaited coroutine has finished.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*Chattering of teeth*", true));

        // Polls once per frame; the title and portrait change only after typing completes.
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        } 

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1f, 1f, 1f);

        // Overwrites the shared job field, so from here on only this second line is tracked.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("C'mon Bob this is no time to be scared, its too late to turn back now... Let's get a move on!", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Reached only after the second line completes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(true);
    }

    #endregion
}
