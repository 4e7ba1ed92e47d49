/*
 * Shows a game-over banner in two calls. Activate darkens the screen to 75% black, drops the text
 * in with a bounce, and calls onComplete after 2 s with the node left visible. Deactivate later
 * moves the text back up and hides the node after 1 s.
 */
using System.Collections;
using System;
using UnityEngine;

public class UIGameOverTitleAnimation : BaseTitleAnimation
{
    [SerializeField]
    private tk2dSprite _fader;

    [SerializeField]
    private Transform _textMeshTransform;

    [SerializeField]
    private TMPro.TextMeshPro _textMesh;

    public override Coroutine Activate(Action onComplete = null)
    {
        return StartCoroutine(ActivateCoroutine(onComplete));
    }

    private IEnumerator ActivateCoroutine(Action onComplete)
    {
        _activationNodeGO.SetActive(true);

        _fader.color = Color.clear;
        Go.to(_fader, 1.5f, new TweenConfig()
            .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0f, 0f, 0f, 0.75f)))
            .setEaseType(EaseType.QuadOut));


        // Go.from with a relative offset: the text starts 840 units above its set position and
        // bounces down to it over 1.5 s.
        Go.from(_textMeshTransform, 1.5f, new TweenConfig()
            .localPosition(new Vector3(0, 840, 0), true)
            .setEaseType(EaseType.BounceOut));

        yield return new WaitForSeconds(2);

        if (onComplete != null)
            onComplete();
    }

    public Coroutine Deactivate()
    {
        return StartCoroutine(DeactivateCoroutine());
    }

    private IEnumerator DeactivateCoroutine()
    {
        // Fader is set clear at once; the tween that follows then targets a fully transparent
        // colour.
        _fader.color = Color.clear;
        Go.to(_fader, 0.5f, new TweenConfig()
            .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0f, 0f, 0f, 0f)))
            .setEaseType(EaseType.QuadIn));

        // Relative move: the text goes 840 units up from where it sits, over 0.5 s, inside the 1 s
        // wait.
        Go.to(_textMeshTransform, 0.5f, new TweenConfig()
           .localPosition(new Vector3(0, 840, 0), true)
           .setEaseType(EaseType.QuartOut));

        yield return new WaitForSeconds(1);

        _activationNodeGO.SetActive(false);
    }
}
