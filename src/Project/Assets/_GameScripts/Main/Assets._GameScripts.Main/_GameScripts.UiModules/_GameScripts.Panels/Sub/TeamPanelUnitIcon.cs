/*
 * Holds one slot's sprite, level text, button and the unit shown.
 */
using TMPro;
using UnityEngine;

public class TeamPanelUnitIcon : SolvaraMonoBehaviour
{
    public tk2dSprite IconSprite;
    public TextMeshPro LevelTextMesh;
    public tk2dUIItem Btn;

    public UserUnitData AssociatedUserUnit { get; set; }
}
