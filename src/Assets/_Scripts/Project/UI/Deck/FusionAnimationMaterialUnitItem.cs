/*
 * Exposes a unit sprite renderer and a flare sprite as public fields.
 */
using UnityEngine;

public class FusionAnimationMaterialUnitItem : SolvaraMonoBehaviour {
    public SpriteRenderer UnitSprite;
    public tk2dSprite Flare;
}
