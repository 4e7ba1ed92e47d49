/// <summary>
/// Holds the sprites and quantity text of one reward icon.
/// </summary>
public class PanelRewardCollectionIcon : SolvaraMonoBehaviour
{
    public tk2dSprite Icon;
    public tk2dSprite IconOverlay;
    public TMPro.TextMeshPro QtyTextMesh;
}
