/*
 * Holds the icon, text meshes, receive button and attached mail data that one mail-list row
 * displays.
 */
using UnityEngine;
using TMPro;

public class MailListScrollItem : SolvaraMonoBehaviour {

	public tk2dSprite Icon;
	public tk2dSprite IconOverlay;
	public TextMeshPro QtyTextMesh;
	public TextMeshPro MailTitle;
	public TextMeshPro MailDescription;
	public MailData AttachedMail{get;set;}
	public tk2dUIItem ReceiveMailBtn;
	public TextMeshPro ExpiryTextMesh;
}
