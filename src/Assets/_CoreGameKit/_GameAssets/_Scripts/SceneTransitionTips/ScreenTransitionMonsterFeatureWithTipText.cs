/*
 * Shows a tip for a unit picked at random from a fixed list of unit numbers: its name and
 * portrait, with a particle effect.
 */
using System;
using UnityEngine;

public class ScreenTransitionMonsterFeatureWithTipText : SceneTransitionTipsBase
{
    public TMPro.TextMeshPro TitleText;

    public SpriteRenderer UnitSprite;

    public ParticleSystem ParticalSystem;

    public override void Initialise()
    {
        int[] units = new int[]
        {
            24, 28, 32, 36, 40, 43, 46, 49, 52, 55,
            118, 121, 124, 127, 130, 133, 136, 139, 142, 145
        };

        // Picks any of the 20 entries. If no portrait loads, the name, sprite and particles are
        // all left unchanged.
        int randomUnit = units[UnityEngine.Random.Range(0, units.Length)];

        var newSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(randomUnit);
        
        if (newSprite != null)
        {
            TitleText.text = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(randomUnit).Name;
            UnitSprite.sprite = newSprite;
            ParticalSystem.Play();
        }
    }
}
