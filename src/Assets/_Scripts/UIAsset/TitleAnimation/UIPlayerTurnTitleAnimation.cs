/*
 * Plays the player-turn title: two title texts slide in from opposite sides, and in co-op mode a
 * name label shows whose turn it is. The name label is optional. When it is assigned, it is shown
 * only in co-op, and its tweens run only under the same null and mode check. The waits add up to
 * 0.6 s, after which the node is hidden and onComplete runs.
 */
using System.Collections;
using System;
using UnityEngine;
using TMPro;

public class UIPlayerTurnTitleAnimation : BaseTitleAnimation
{
    [SerializeField]
    private TextMeshPro _titleTextMesh;
    [SerializeField]
    private TextMeshPro _title2TextMesh;
    [SerializeField]
    private TextMeshPro _nameTextMesh;
    [SerializeField]
    private AudioClip _activateAnimationAudio;

    public override Coroutine Activate(Action onComplete = null)
    {
        return StartCoroutine(ActivateCoroutine(onComplete));
    }

    private IEnumerator ActivateCoroutine(Action onComplete)
    {
        // Unity's implicit bool check on the component: an unassigned or destroyed reference skips
        // the name setup entirely.
        if (_nameTextMesh)
        {
            if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop)
            {
                _nameTextMesh.gameObject.SetActive(true);
                // The name is picked by the active player's owner index, clamped to the range 0 to
                // Count.
                _nameTextMesh.text = CoreGameManager.Setup.CoopPlayerNames[Mathf.Clamp(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitOwnerIdx, 0, CoreGameManager.Setup.CoopPlayerNames.Count)];
            }
            else
            {
                _nameTextMesh.gameObject.SetActive(false);
            }
        }

        _activationNodeGO.SetActive(true);
        tk2dUIAudioManager.Instance.Play(_activateAnimationAudio);

        // Titles start offset by (-150, 15) and (150, -15) from their placed positions and ease in
        // over 0.6 s.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_titleTextMesh.gameObject, 0.4f, 0, 1f, null, 0, true, EaseType.CubicOut);
        Go.from(_titleTextMesh.transform, 0.6f, new TweenConfig()
            .localPosition(new Vector3(-150, 15, 0), true)
            .setEaseType(EaseType.QuadOut));
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_title2TextMesh.gameObject, 0.4f, 0, 1f, null, 0, true, EaseType.CubicOut);
        Go.from(_title2TextMesh.transform, 0.6f, new TweenConfig()
            .localPosition(new Vector3(150, -15, 0), true)
            .setEaseType(EaseType.QuadOut));
        if (_nameTextMesh != null && CoreGameManager.Setup.GameMode == GameModeEnum.Coop)
        {
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_nameTextMesh.gameObject, 0.2f, 0, 1f, null, 0, true, EaseType.CubicOut);
            Go.from(_nameTextMesh.transform, 0.6f, new TweenConfig()
                .localPosition(new Vector3(25, 5, 0), true)
                .setEaseType(EaseType.QuadOut));
        }

        // At 0.4 s the fade-out tweens start while the 0.6 s slides are still finishing.
        yield return new WaitForSeconds(0.4f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_titleTextMesh.gameObject, 0.2f, 1, 0, null, 0, true, EaseType.Linear);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_title2TextMesh.gameObject, 0.2f, 1, 0, null, 0, true, EaseType.Linear);
        if (_nameTextMesh != null && CoreGameManager.Setup.GameMode == GameModeEnum.Coop)
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_nameTextMesh.gameObject, 0.1f, 1, 0, null, 0, true, EaseType.Linear);

        // The node is hidden at 0.6 s in total, the moment the slide tweens end.
        yield return new WaitForSeconds(0.2f);
        _activationNodeGO.SetActive(false);

        if (onComplete != null)
            onComplete();
    }
}
