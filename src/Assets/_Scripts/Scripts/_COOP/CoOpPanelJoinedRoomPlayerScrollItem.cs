/*
 * Holds inspector-assigned references to one player row's two buttons, icon and three text labels;
 * it has no logic.
 */
using UnityEngine;

public class CoOpPanelJoinedRoomPlayerScrollItem : SolvaraMonoBehaviour
{
    public tk2dUIItem UnitBtn;
    public tk2dUIItem PlayerBtn;
    public tk2dSprite Icon;
    public TMPro.TextMeshPro PlayerCountTextMesh;
    public TMPro.TextMeshPro UnitLvlTextMesh;
    public TMPro.TextMeshPro UsernameTextMesh;
}
