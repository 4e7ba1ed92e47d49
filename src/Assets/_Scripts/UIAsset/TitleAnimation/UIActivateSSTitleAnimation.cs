/*
 * Plays a unit's portrait intro with the skill name. Activate looks up the portrait by UnitId. If
 * one is found, it shows the node and runs PlayCoroutine; otherwise EmptyCoroutine waits one frame
 * and calls back. Callers set UnitId, SkillTitle and Element before Activate, because the
 * coroutine reads them. tk2dUIManager input is off for the whole played sequence, about 2.21 s (1
 * + 0.7 + 0.51), and is turned back on just before the node is hidden and onComplete runs.
 */
using System.Collections;
using System;
using UnityEngine;
using TMPro;

public class UIActivateSSTitleAnimation : BaseTitleAnimation
{
    [SerializeField]
    private tk2dSprite Fader;

    [SerializeField]
    private ParticleSystem BgParticle;

    [SerializeField]
    private ParticleSystem UnitParticle;

    [SerializeField]
    private TextMeshPro SkillNameTextMesh;

    [SerializeField]
    private Transform UnitSpriteTransform;

    [SerializeField]
    private SpriteRenderer UnitSprite;

    [SerializeField]
    private AudioClip _activateSSAudio;

    public int UnitId { get; set; }
    public string SkillTitle { get; set; }
    public ElementEnum Element { get; set; }

    public override Coroutine Activate(Action onComplete = null)
    {
        Sprite sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(UnitId);
        if (sprite != null)
        {
            UnitSprite.sprite = sprite;
            _activationNodeGO.SetActive(true);
            return StartCoroutine(PlayCoroutine(onComplete));
        }

        // Without a portrait the node stays hidden, but the callback still fires a frame later, so
        // a caller waiting on it still moves on.
        return StartCoroutine(EmptyCoroutine(onComplete));
    }

    private IEnumerator PlayCoroutine(Action onComplete)
    {
        tk2dUIManager.Instance.InputEnabled = false;

        // Adjust bgm
        tk2dUIAudioManager.Instance.FadeBgmForSeconds(3.7f, 0.3f);

        // Play activate audio
        tk2dUIAudioManager.Instance.Play(_activateSSAudio);

        // Assign values
        SkillNameTextMesh.text = SkillTitle;
        // Background and unit particles take the element's two colours, set before Play so the new
        // emission uses them.
        BgParticle.startColor = SolvaraColor.GetElementColor1(Element);
        BgParticle.Play();
        UnitParticle.startColor = SolvaraColor.GetElementColor2(Element);
        UnitParticle.Play();

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SkillNameTextMesh.gameObject, 1, 0, 1f);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Fader.gameObject, 0.5f, 0, 0.5f);

        UnitSprite.color = Color.white;
        // All three path points share z = orgZ - 52, so only x and y change along the spline: it
        // runs from the upper right, across to x = 540, then down to y = 960.
        var orgZ = transform.position.z;
        var path = new[]{
                new Vector3(1260, 1820, orgZ-52),
                new Vector3(540, 1820, orgZ-52),
                new Vector3(540, 960, orgZ-52)
            };
        // Starting from zero scale, the sprite grows to full size while it follows the path over 1
        // s.
        UnitSpriteTransform.localScale = Vector3.zero;
        Go.to(UnitSpriteTransform, 1, new TweenConfig()
            .positionPath(new GoSpline(path))
            .scale(Vector3.one)
            .setEaseType(EaseType.ExpoOut));

        // The name starts 820 units below its end point (y -260 to 560) at 20x scale and settles
        // at normal scale over 1 s.
        SkillNameTextMesh.transform.localPosition = new Vector3(540, -260, -51);
        SkillNameTextMesh.transform.localScale = new Vector3(20, 20, 1);
        Go.to(SkillNameTextMesh.transform, 1, new TweenConfig()
            .localPosition(new Vector3(540, 560, -51))
            .scale(Vector3.one)
            .setEaseType(EaseType.ExpoOut));
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SkillNameTextMesh.gameObject, 1, 0, 1f);

        yield return new WaitForSeconds(1);

        // Relative move: the sprite drifts 20 units down from wherever the path left it, during
        // the 0.7 s wait that follows.
        Go.to(UnitSpriteTransform, 0.7f, new TweenConfig()
            .localPosition(new Vector3(0, -20), true));
        yield return new WaitForSeconds(0.7f);

        // Exit: particles stop, and both the name and the sprite scale up to 20x over 0.5 s while
        // the fader, name and sprite get alpha tweens.
        UnitParticle.Stop();
        BgParticle.Stop();
        Go.to(SkillNameTextMesh.transform, 0.5f, new TweenConfig().scale(new Vector3(20, 20, 1)).setEaseType(EaseType.QuadOut));
        Go.to(UnitSpriteTransform, 0.5f, new TweenConfig().scale(new Vector3(20, 20, 1)).setEaseType(EaseType.QuadOut));

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(Fader.gameObject, 0.4f, 0);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SkillNameTextMesh.gameObject, 0.4f, 0);
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(UnitSprite.gameObject, 0.4f, 0);
        // 0.51 s outlasts the 0.5 s scale tweens, so they finish before input returns and the node
        // is hidden.
        yield return new WaitForSeconds(0.51f);
        tk2dUIManager.Instance.InputEnabled = true;

        _activationNodeGO.SetActive(false);
        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Fallback when no portrait exists: it yields one frame so the callback still runs from a
    /// coroutine, as on the played path.
    /// </summary>
    private IEnumerator EmptyCoroutine(Action onComplete)
    {
        yield return null;
        if (onComplete != null)
            onComplete();
    }
}
