/*
 * Stores one room-list row's button, icon and two labels, plus the name of its associated room.
 */
using UnityEngine;

public class CoOpPanelRoomListScrollItem : SolvaraMonoBehaviour
{
    public tk2dUIItem Btn;
    public tk2dSprite Icon;
    public TMPro.TextMeshPro Username;
    public TMPro.TextMeshPro StageName;

    public string AssociatedRoomName;
}
