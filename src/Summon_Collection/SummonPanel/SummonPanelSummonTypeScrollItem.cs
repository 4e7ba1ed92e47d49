/*
 * Scroll item for the summon-type carousel. It holds the item's button, icon, text and count
 * widgets, and its Alpha setter lets the carousel fade the item.
 */
using UnityEngine;

/*
 * SummonPanelSummonTypeScrollItem.cs
 * 
 * Description: Alias for Scroll Item in SummonPanel.
 */

public class SummonPanelSummonTypeScrollItem : SolvaraMonoBehaviour
{
    public tk2dUIItem Btn;
    public tk2dSprite IconSprite;
    public tk2dSprite IconTextSprite;
    public TMPro.TextMeshPro SummonCountTextMesh;
    public GameObject SummonCountNode;
    public tk2dSprite SummonCountBackingSprite;

    /// <summary>
    /// Write-only. It sets the given alpha on the icon sprite, on all four corners of the count
    /// text's gradient with their colours kept, and on the count backing sprite; IconTextSprite is
    /// left unchanged.
    /// </summary>
    public float Alpha
    {
        set
        {
            var c       = IconSprite.color;
            c.a         = value;
            IconSprite.color = c;
            var vertexGradient = new TMPro.VertexGradient();
            vertexGradient.topLeft = SummonCountTextMesh.colorGradient.topLeft;
            vertexGradient.topRight = SummonCountTextMesh.colorGradient.topRight;
            vertexGradient.bottomLeft = SummonCountTextMesh.colorGradient.bottomLeft;
            vertexGradient.bottomRight = SummonCountTextMesh.colorGradient.bottomRight;
            vertexGradient.topLeft.a = value;
            vertexGradient.topRight.a = value;
            vertexGradient.bottomLeft.a = value;
            vertexGradient.bottomRight.a = value;
            // Enabling the vertex gradient makes the text use it, so the new corner alphas take
            // effect.
            SummonCountTextMesh.enableVertexGradient = true;
            SummonCountTextMesh.colorGradient = vertexGradient;

            c = SummonCountBackingSprite.color;
            c.a = value;
            SummonCountBackingSprite.color = c;
        }
    }
}
