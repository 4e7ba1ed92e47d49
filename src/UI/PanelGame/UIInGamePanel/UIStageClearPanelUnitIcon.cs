/*
 * Holds the scene references for one unit icon on the stage-clear panel.
 */
using TMPro;
using UnityEngine;

public class UIStageClearPanelUnitIcon : MonoBehaviour {
    public tk2dSprite Icon;
    public tk2dSprite Disk;
    public TextMeshPro LowerTextMesh;
    public ParticleSystem ParticleSmoke;
}
