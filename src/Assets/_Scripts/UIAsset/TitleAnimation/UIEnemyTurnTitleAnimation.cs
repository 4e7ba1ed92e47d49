/*
 * Slides the enemy-turn title in from 100 units to the right over 0.8 s, then calls onComplete
 * once the 0.8 s wait ends. Activate never shows or hides the activation node.
 */
using System.Collections;
using System;
using UnityEngine;
using TMPro;

public class UIEnemyTurnTitleAnimation : BaseTitleAnimation
{
    [SerializeField]
    private TextMeshPro _titleTextMesh;

    public override Coroutine Activate(Action onComplete = null)
    {
        return StartCoroutine(ActivateCoroutine(onComplete));
    }

    private IEnumerator ActivateCoroutine(Action onComplete)
    {
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_titleTextMesh.gameObject, 0.25f, 0, 1f);
        Go.from(_titleTextMesh.transform, 0.8f, new TweenConfig()
            .localPosition(new Vector3(100, 0, 0), true)
            .setEaseType(EaseType.QuadOut));
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_titleTextMesh.gameObject, 0.1f, 1, 0, null, 0.7f);

        yield return new WaitForSeconds(0.8f);

        if (onComplete != null)
            onComplete();
    }
}
