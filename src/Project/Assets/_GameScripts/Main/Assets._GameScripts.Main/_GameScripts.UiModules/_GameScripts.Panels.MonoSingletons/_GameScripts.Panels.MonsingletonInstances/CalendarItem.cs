/*
 * Holds scene references to two sprites and two text meshes, with no behaviour of its own.
 */
using UnityEngine;

public class CalendarItem : SolvaraMonoBehaviour
{
    public tk2dSprite IconSprite;
    public TMPro.TextMeshPro QtyTextMesh;
    public tk2dSprite Overlay;
    public TMPro.TextMeshPro ClaimedTextMesh;
}
