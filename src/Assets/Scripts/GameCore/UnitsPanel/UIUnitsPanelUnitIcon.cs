/*
 * Scene references for one unit icon in the units panel, plus the WanJiaQiu it shows; no
 * behaviour.
 */
using UnityEngine;
using TMPro;

public class UIUnitsPanelUnitIcon : SolvaraMonoBehaviour
{
    public tk2dSprite IconSprite;
    public TextMeshPro SSCooldownTM;
    public TextMeshPro PlayerIdxTM;
    public tk2dSprite SkillReadyGlowSprite;
    public tk2dUIItem UIItem;
    public Transform ScaleTransform;
    public ParticleSystem ReadyEffectPS;

    public WanJiaQiu AssociatedUserUnit { get; set; }
}
