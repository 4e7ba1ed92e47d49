/*
 * One shop list row: its icon, texts and buy button, plus the single coin, valor or gem item the
 * panel bound to it.
 */
using UnityEngine;
using TMPro;

public class ShopPanelScrollItem : SolvaraMonoBehaviour {

	public tk2dSprite Icon;
	public TextMeshPro TitleTextMesh;
	public TextMeshPro DescriptionTextMesh;
	public TextMeshPro PriceTextMesh;
	public tk2dUIItem BuyBtn;

	public CoinShopItem AttachedCoinItem{get;set;}
	public ValorShopItem AttachedValorItem{get;set;}
	public PurchasableItem AttachedGemItem{get;set;}
}
