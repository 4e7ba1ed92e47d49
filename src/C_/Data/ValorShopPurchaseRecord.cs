/*
 * Valor shop purchase count and the season of the last purchase.
 */
using UnityEngine;
using System;

[Serializable]
public class ValorShopPurchaseRecord
{
	public int PurchaseCount;
	public int LastPurchaseSeason;
}
