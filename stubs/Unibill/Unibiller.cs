// Stand-in for Unibill (Unibiller and PurchasableItem; no app store is reached from here): the store knows no items
// and answers every purchase unpaid through onPurchaseFailed. Only a test's own call to SucceedNextPurchaseForTest()
// makes the next purchase answer onPurchaseComplete instead.
using System;

public class PurchasableItem
{
	public string Id;
	public string name;
	public string description;
	public string localizedPriceString;

	public PurchasableItem(string id) { Id = id; }
}

public static class Unibiller
{
	static bool _succeedNextPurchase;

	public static event Action<PurchasableItem> onPurchaseComplete;
	public static event Action<PurchasableItem> onPurchaseFailed;

	public static PurchasableItem[] AllPurchasableItems { get { return new PurchasableItem[0]; } }

	public static void initiatePurchase(string purchasableId)
	{
		bool paid = _succeedNextPurchase;
		_succeedNextPurchase = false;
		Action<PurchasableItem> answer = paid ? onPurchaseComplete : onPurchaseFailed;
		if (answer != null) answer(new PurchasableItem(purchasableId));
	}

	// Test hook: the next initiatePurchase answers as paid. Nothing in the game calls this.
	public static void SucceedNextPurchaseForTest()
	{
		_succeedNextPurchase = true;
	}
}
