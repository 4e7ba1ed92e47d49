/*
 * Row view for the invite list: name and info text, picture renderer, toggle and the friend
 * currently shown.
 */
using TMPro;
using UnityEngine;

public class InviteFriendsPanelScrollItem : SolvaraMonoBehaviour {

	public TextMeshPro NameTextMesh;
	public TextMeshPro InfoTextMesh;
	public Renderer Renderer;
	public tk2dUIToggleButton ToggleBtn;

	public FacebookNonAppFriend AssociatedFriend { get; set; }

}
