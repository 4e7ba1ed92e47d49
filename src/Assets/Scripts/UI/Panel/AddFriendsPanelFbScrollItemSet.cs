/*
 * One friend entry: name text, renderer, add-friend button and the FriendData it shows.
 */
using TMPro;
using UnityEngine;

public class AddFriendsPanelFbScrollItemSet : SolvaraMonoBehaviour {

	public TextMeshPro NameTextMesh;
	public Renderer Renderer;
	public tk2dUIItem AddFriendBtn;

	public FriendData AssociatedFriendData { get; set; }

}
