/*
 * Plays the start-of-game title. A flare fades to half alpha while sliding in from a (-800, -800)
 * offset, and two title lines slide in from opposite sides while their alpha tweens. After 1.5 s,
 * the titles and flare tween out over 0.5 s and the activation node is hidden. onComplete runs
 * last.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class UIStartGameTitleAnimation : BaseTitleAnimation {

    [SerializeField]
    private tk2dSprite _flare;
    [SerializeField]
    private TextMeshPro _titleTextMesh;
    [SerializeField]
    private TextMeshPro _title2TextMesh;
    [SerializeField]
    private AudioClip _activateAnimationAudio;

    public override Coroutine Activate(Action onComplete = null) {
        return StartCoroutine(ActivateCoroutine(onComplete));
    }

    private IEnumerator ActivateCoroutine(Action onComplete) {

        _activationNodeGO.SetActive(true);

        // Audio
        tk2dUIAudioManager.Instance.Play(_activateAnimationAudio);

        _flare.color = new Color(1, 1, 1, 0);        
        Go.to(_flare, 1f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(1, 1, 1, 0.5f))));

        // Go.from starts at the offset from the current position and eases back to it over 2 s.
        Go.from(_flare.transform, 2f, new TweenConfig()
            .localPosition(new Vector3(-800, -800, 0), true)
            .setEaseType(EaseType.QuadOut));

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_titleTextMesh.gameObject, 0.5f, 0, 1);
        
        Go.from(_titleTextMesh.transform, 2f, new TweenConfig()
            .localPosition(new Vector3(200, 0, 0), true)
            .setEaseType(EaseType.QuadInOut));

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_title2TextMesh.gameObject, 0.5f, 0, 1);

        Go.from(_title2TextMesh.transform, 2f, new TweenConfig()
            .localPosition(new Vector3(-200, 0, 0), true)
            .setEaseType(EaseType.QuadInOut));
                
        // The 1.5 s hold ends before the 2 s slides do, so they are still finishing when the
        // fade-out begins.
        yield return new WaitForSeconds(1.5f);

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_titleTextMesh.gameObject, 0.5f, 1, 0);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_title2TextMesh.gameObject, 0.5f, 1, 0);
        Go.to(_flare, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(1, 1, 1, 0f))));
        yield return new WaitForSeconds(0.5f);

        _activationNodeGO.SetActive(false);

        if (onComplete != null) {
            onComplete();
        }
    }
}
