/*
 * Serializable shop entry records: a valor item grants a RewardData for a price, capped by
 * MaxPurchaseCount, while a coin item grants a number of coins.
 */
using UnityEngine;
using System;
[System.Serializable]
public class ValorShopItem
{
    public string ItemId;
    public string Title;
    public string Description;
    public RewardData Reward;
    public int Price;
    public string CustomSprite;
    public int MaxPurchaseCount;
}

[System.Serializable]
public class CoinShopItem
{
    public string ItemId;
    public string Title;
    public string Description;
    public int Coins;
    public int Price;
    public string CustomSprite;
}
