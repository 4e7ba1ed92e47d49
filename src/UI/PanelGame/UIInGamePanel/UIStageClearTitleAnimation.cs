/*
 * Plays the stage-clear title: a sunburst grows, brightens and spins behind the text, while the
 * text grows from 30% of its font size with an elastic ease and tweens toward its gradient colors.
 * Activate runs the sequence as a coroutine on this component and returns it, so a caller can
 * yield on it. After 1.5 s, both parts run 1 s alpha tweens. onComplete runs only after a further
 * 1 s wait that matches those tweens.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class UIStageClearTitleAnimation : BaseTitleAnimation {
    [SerializeField]
    private tk2dSprite _sunburstSprite;
    [SerializeField]
    private TextMeshPro _textMesh;
    [SerializeField]
    private ParticleSystem _starsPS;
    [SerializeField]
    private AudioClip _activateAnimationAudio;

    public override Coroutine Activate(Action onComplete = null) {
        return StartCoroutine(AnimationCoroutine(onComplete));
    }

    private IEnumerator AnimationCoroutine(Action onComplete) {

        _activationNodeGO.SetActive(true);

        // Audio
        tk2dUIAudioManager.Instance.Play(_activateAnimationAudio);

        _sunburstSprite.scale = Vector3.zero;
        _sunburstSprite.color = new Color(1, 1, 1, 0);

        // The inspector font size is kept as the tween target, and the text starts at 30% of it;
        // for example, 60 becomes 18.
        float fontSize = _textMesh.fontSize;
        _textMesh.fontSize = fontSize * 0.3f;

        var color1 = _textMesh.colorGradient.topLeft;
        var color2 = _textMesh.colorGradient.bottomLeft;

        // For Arabic, the top color also takes the bottom-left value, so the text tweens to one
        // flat color.
        if (PersistentDataController.Instance.User.PreferredLanguage == Language.Arabic) {
            color1 = _textMesh.colorGradient.bottomLeft;
        }

        _starsPS.Play();
        // A zero-duration alpha tween hides the text at once, before any of the tweens below
        // begin.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_textMesh.gameObject, 0f, 0f, null, 0f);
        
        Go.to(_sunburstSprite, 0.7f, new TweenConfig()
            .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new Vector3(5, 5, 1)))
            .setEaseType(EaseType.QuadOut));

        Go.to(_sunburstSprite, 0.3f, new TweenConfig()
            .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(1, 1, 0.7f, 0.5f))));

        // One full turn takes 8 s, which outlasts the 2.5 s sequence.
        Go.to(_sunburstSprite.transform, 8f, new TweenConfig().localEulerAngles(new Vector3(0, 0, -360)));

        Go.to(_textMesh, 0.7f, new TweenConfig()
            .addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(fontSize))
            .setEaseType(EaseType.ElasticOut));

        Go.to(_textMesh, 0.7f, new TweenConfig()
            .addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(color1, color2)));

        // Color is a struct, so the tween above keeps the opaque colors. Only the gradient written
        // back here has zero alpha, so the text starts transparent.
        color1.a = 0f;
        color2.a = 0f;
        var gradiant = _textMesh.colorGradient;
        gradiant.topLeft = color1;
        gradiant.topRight = color1;
        gradiant.bottomLeft = color2;
        gradiant.bottomRight = color2;
        _textMesh.colorGradient = gradiant;
        
        yield return new WaitForSeconds(1.5f);

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_sunburstSprite.gameObject, 1f, 0f, null, 0f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_textMesh.gameObject, 1f, 0f, null, 0f);
        yield return new WaitForSeconds(1f);

        if (onComplete != null) {
            onComplete();
        }
    }
}
