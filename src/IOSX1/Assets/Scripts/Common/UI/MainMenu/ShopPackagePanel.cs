/*
 * Shows one IAP package (its name and downloaded texture), and its buy button starts a Unibiller
 * purchase of the package id. PackageData must be set before AnimateIn. Handlers are wired once,
 * on the first AnimateIn. A completed or failed purchase reported while the panel shows opens a
 * dialog.
 */
using UnityEngine;
using TMPro;

public class ShopPackagePanel : StackablePanel<ShopPackagePanel>
{
	[SerializeField] private TextMeshPro _titleTextMesh;
	[SerializeField] private Renderer _packageImageRenderer;
	[SerializeField] private tk2dUIItem _buyBtn;

	private bool _isInitialised;

	public IAPService.IAPPackage PackageData { get; set; }

	public override void AnimateIn(float offset = 0f)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;

			_backBtn.OnClick += () => AnimateOut(true);
			_buyBtn.OnClick += () => Unibiller.initiatePurchase(PackageData.PackageId);

			IAPService.Instance.OnTransactionComplete += HandleOnTransactionComplete;
			Unibiller.onPurchaseFailed += HandleOnPurchaseFailed;
		}

		_titleTextMesh.text = PackageData.PackageName;
		// PackageTexture may still be null if the download has not finished; the material then
		// gets no texture.
		_packageImageRenderer.material.mainTexture = PackageData.PackageTexture;
	}

	protected override void OnDestroy()
	{
		// Reference, not Instance, so destroying the panel never creates a new IAPService just to
		// unsubscribe.
		if (IAPService.Reference)
		{
			IAPService.Instance.OnTransactionComplete -= HandleOnTransactionComplete;
		}
		Unibiller.onPurchaseFailed -= HandleOnPurchaseFailed;

		base.OnDestroy();
	}

	private void HandleOnTransactionComplete(PurchasableItem item)
	{
		// The event fires for any completed purchase. Only a showing panel whose package id
		// matches closes and thanks the player.
		if (!_isShowing || !item.Id.Equals(PackageData.PackageId))
		{
			return;
		}

		AnimateOut(true);
		DialogPanel.Instance.AnimateIn();
		DialogPanel.Instance.UpdatePanel("Purchase Complete", "Thank you for your purchase!", "Ok", null, true, false);
	}

	private void HandleOnPurchaseFailed(PurchasableItem item)
	{
		if (!_isShowing)
		{
			return;
		}

		DialogPanel.Instance.AnimateIn();
		DialogPanel.Instance.UpdatePanel("Purchase Failed", "Your purchase could not be completed.", "Ok", null, true, false);
	}
}
