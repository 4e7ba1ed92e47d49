/*
 * Pooled row view for FriendListPanel, holding the text, sprites and buttons the panel fills in
 * and the FriendData each row currently shows for click handling.
 */
using UnityEngine;
using TMPro;

public class FriendListPanelScrollItem : SolvaraMonoBehaviour {
  public TextMeshPro NameTextMesh;
  public TextMeshPro LvTextMesh;
  public tk2dSprite UnitIcon;
  public TextMeshPro UnitLvTextMesh;
  public TextMeshPro DetailsTextMesh;
  public tk2dSlicedSprite DetailsBg;
  public tk2dUIItem MainBtn;
  public tk2dUIItem Btn1;
  public TextMeshPro Btn1TextMesh;
  public tk2dSlicedSprite Btn1FrameSprite;
  public tk2dUIItem Btn2;
  public TextMeshPro Btn2TextMesh;
  public tk2dSlicedSprite Btn2FrameSprite;
  public GameObject SendFriendOrbSpriteGO;

  public FriendData AssociatedFriendData {
    get; set;
  }
}
