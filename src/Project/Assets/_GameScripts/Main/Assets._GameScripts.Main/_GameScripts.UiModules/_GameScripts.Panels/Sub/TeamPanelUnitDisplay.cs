/*
 * Holds scene references to a unit's sprite renderer, shadow sprite and sprite transform.
 */
using UnityEngine;

public class TeamPanelUnitDisplay : SolvaraMonoBehaviour
{
    public SpriteRenderer Sprite;
    public tk2dSprite Shadow;
    public Transform SpriteTransform;
}
