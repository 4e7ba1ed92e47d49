/*
 * Shows a label built from WaveNumber and TotalWaves, which callers set before Activate. The label
 * slides 50 units down into place, and the node is hidden after 2.5 s, before onComplete runs.
 */
using System.Collections;
using System;
using UnityEngine;
using TMPro;

public class UINextWaveTitleAnimation : BaseTitleAnimation
{
    public int WaveNumber { get; set; }
    public int TotalWaves { get; set; }

    [SerializeField]
    private TextMeshPro _textMesh;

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

        // For WaveNumber 2 and TotalWaves 5 the label reads "Wave 2/5".
        _textMesh.text = "Wave " + WaveNumber + "/" + TotalWaves;
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_textMesh.gameObject, 0.5f, 0, 1f);
        Go.from(_textMesh.transform, 1.5f, new TweenConfig()
            .localPosition(new Vector3(0, 50, 0), true)
            .setEaseType(EaseType.QuadInOut));

        // The second alpha tween starts at 1 s, inside the 1.5 s slide; the 1.5 s wait then ends
        // the sequence at 2.5 s.
        yield return new WaitForSeconds(1);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_textMesh.gameObject, 0.5f, 1, 0);
        yield return new WaitForSeconds(1.5f);
        _activationNodeGO.SetActive(false);

        if (onComplete != null)
            onComplete();
    }
}
