/*
 * A scroll row holding an array of friend entry sets; no behaviour.
 */
using UnityEngine;

public class AddFriendsPanelFbScrollItem : SolvaraMonoBehaviour {

	public AddFriendsPanelFbScrollItemSet[] Sets;

}
