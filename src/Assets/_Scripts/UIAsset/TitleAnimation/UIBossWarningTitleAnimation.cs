/*
 * Plays a boss warning banner: the screen darkens, two sirens spin in opposite directions, two
 * warning texts slide in from opposite sides, and a boss label pops in and shakes. The coroutine's
 * waits set the timing: 0.3 s, then 1.7 s, then 0.5 s for the fade-out, about 2.5 s in total. The
 * spinning tweens loop forever, so they are destroyed at the end, before the node is hidden and
 * onComplete runs. The player's preferred language changes one argument of the warning text tweens
 * and whether those texts are faded at the end.
 */
using System.Collections;
using System;
using UnityEngine;
using TMPro;

public class UIBossWarningTitleAnimation : BaseTitleAnimation
{
    [SerializeField]
    private tk2dSprite _fader;

    [SerializeField]
    private GameObject _sirenGO;

    [SerializeField]
    private GameObject _siren2GO;

    [SerializeField]
    private TextMeshPro _warningTextMesh;

    [SerializeField]
    private TextMeshPro _warning2TextMesh;

    [SerializeField]
    private GameObject _bossTextMeshGO;

    [SerializeField]
    private AudioClip _activateAnimationAudio;

    public override Coroutine Activate(Action onComplete = null)
    {
        return StartCoroutine(ActivateCoroutine(onComplete));
    }

    private IEnumerator ActivateCoroutine(Action onComplete)
    {
        _activationNodeGO.SetActive(true);
        tk2dUIAudioManager.Instance.Play(_activateAnimationAudio);

        // The boss label gets its alpha tween before anything is shown; it is only activated and
        // revealed after the first 0.3 s wait.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_bossTextMeshGO, 0f, 0f);

        // Fader starts clear and tweens to 75% opaque black over 0.5 s.
        _fader.color = Color.clear;
        Go.to(_fader, 0.5f, new TweenConfig()
            .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0f, 0f, 0f, 0.75f)))
            .setEaseType(EaseType.QuadOut));

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_sirenGO, 0.5f, 0, 0.5f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_siren2GO, 0.5f, 0, 0.5f);
        // Each siren turns a full 360 degrees every 2 s, in opposite directions. -1 iterations
        // loops forever, so both tween handles are kept for destroy.
        var rotateTween = Go.to(_sirenGO.transform, 2, new TweenConfig()
            .localEulerAngles(new Vector3(0, 0, 360))
            .setIterations(-1));
        var rotateTween2 = Go.to(_siren2GO.transform, 2, new TweenConfig()
            .localEulerAngles(new Vector3(0, 0, -360))
            .setIterations(-1));

        // Both branches slide the two texts in from 840 units to either side over 3 s; they differ
        // only in the last alpha tween argument, 1 for Arabic and 0.7 otherwise.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic)
        {
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_warningTextMesh.gameObject, 0.5f, 0, 1f);
            Go.from(_warningTextMesh.transform, 3, new TweenConfig()
                .localPosition(new Vector3(-840, 0, 0), true));

            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_warning2TextMesh.gameObject, 0.5f, 0, 1f);
            Go.from(_warning2TextMesh.transform, 3, new TweenConfig()
                .localPosition(new Vector3(840, 0, 0), true));
        }
        else
        {
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_warningTextMesh.gameObject, 0.5f, 0, 0.7f);
            Go.from(_warningTextMesh.transform, 3, new TweenConfig()
                .localPosition(new Vector3(-840, 0, 0), true));

            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_warning2TextMesh.gameObject, 0.5f, 0, 0.7f);
            Go.from(_warning2TextMesh.transform, 3, new TweenConfig()
                .localPosition(new Vector3(840, 0, 0), true));
        }

        yield return new WaitForSeconds(0.3f);

        // _bossTextMeshGO is already a GameObject, so .gameObject returns the same object.
        _bossTextMeshGO.gameObject.SetActive(true);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_bossTextMeshGO, 0.3f, 0f, 1f);
        // Go.from with a relative scale starts the label enlarged and shrinks it back to its set
        // scale in 0.3 s.
        Go.from(_bossTextMeshGO.transform, 0.3f, new TweenConfig()
            .scale(new Vector3(5, 5, 1), true)
            .setEaseType(EaseType.QuintOut));
        // Position shake with magnitude (15, 15, 1) for 3 s, outlasting the 2.2 s left in the
        // sequence.
        Go.to(_bossTextMeshGO.transform, 3, new TweenConfig()
            .shake(new Vector3(15, 15, 1), ShakeType.Position));

        yield return new WaitForSeconds(1.7f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_sirenGO.gameObject, 0.5f, 0f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_siren2GO.gameObject, 0.5f, 0f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_fader.gameObject, 0.5f, 0f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_bossTextMeshGO, 0.5f, 0f);

        // Arabic warning texts get no fade here, so they keep their alpha until the node is
        // hidden.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.Arabic)
        {
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_warningTextMesh.gameObject, 0.5f, 0f);
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_warning2TextMesh.gameObject, 0.5f, 0f);
        }

        yield return new WaitForSeconds(0.5f);

        // The looping rotations never finish on their own; destroying them stops them from running
        // on hidden transforms.
        rotateTween.destroy();
        rotateTween2.destroy();

        _activationNodeGO.SetActive(false);
        if (onComplete != null)
            onComplete();
    }
}
