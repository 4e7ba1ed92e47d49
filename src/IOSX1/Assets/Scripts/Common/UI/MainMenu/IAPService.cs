/*
 * Start waits until PersistentDataController is initialised and the user has an id, then
 * GetIAPPackageData posts the build, restart version, a fresh iv and the AES-encrypted user id and
 * language. The reply is decrypted with the same iv and parsed into packages and subscriptions.
 * Their textures are then requested, IsPackageDataPulled is set, and OnIAPPackagesPulled and the
 * caller's callback run. Purchases that Unibiller reports complete are passed on through
 * OnTransactionComplete. Reset clears the packages and runs the wait-and-pull again.
 * FilterIAPPackages drops the packages that are not on sale at the current server time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// IAP service.
/// Pulls the real-money packages and subscriptions on sale from the web server and passes on the purchases
/// completed through the billing plug-in (Unibill).
/// </summary>
public class IAPService : SolvaraMonoSingleton<IAPService>
{
	/// <summary>
	/// One package as the server's JSON gives it. StartTimestamp and EndTimestamp are compared with
	/// GeneralService's server time in FilterIAPPackages. PackageTexture is not part of the JSON;
	/// LoadPackageTextures fills it later.
	/// </summary>
	public class IAPPackage
	{
		public string PackageId;
		public string PackageName;
		public int StartTimestamp;
		public int EndTimestamp;
		public string PackageIngameSpriteName;
		public string PackageImageUrl;
		[JsonIgnore]
		public Texture2D PackageTexture;
	}

	/// <summary>
	/// The decrypted reply: two lists, and either one may be missing.
	/// </summary>
	public class IAPPackagesReturnData
	{
		public List<IAPPackage> Packages;
		public List<IAPPackage> Subscriptions;
	}

	/// <summary>
	/// Null until the first successful pull and again after Reset. The subscriptions list starts
	/// empty instead.
	/// </summary>
	private List<IAPPackage> _iapPackages;
	private List<IAPPackage> _iapSubscriptions = new List<IAPPackage>();
	private bool _isPackageDataPulled = false;

	public List<IAPPackage> IAPPackages { get { return _iapPackages; } }
	public List<IAPPackage> IAPSubscriptions { get { return _iapSubscriptions; } }
	public bool IsPackageDataPulled { get { return _isPackageDataPulled; } }

	public event Action<PurchasableItem> OnTransactionComplete;
	public event Action OnIAPPackagesPulled;

	/// <summary>
	/// base.Awake registers this instance as the singleton. The object then lives across scene
	/// loads, keeping its Unibiller subscription.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(this);
		Unibiller.onPurchaseComplete += HandleOnPurchaseComplete;
	}

	protected override void OnDestroy()
	{
		// Unsubscribed before base.OnDestroy clears the singleton reference.
		Unibiller.onPurchaseComplete -= HandleOnPurchaseComplete;
		base.OnDestroy();
	}

	IEnumerator Start()
	{
		while (!PersistentDataController.Instance.IsInitialised)
		{
			yield return null;
		}

		// The request carries the user's id, so the pull waits until the id is set.
		while (string.IsNullOrEmpty(PersistentDataController.Instance.User.MongoId))
		{
			yield return null;
		}

		GetIAPPackageData(null);
	}

	/// <summary>
	/// Also called directly as a method. It restarts the same wait-then-pull coroutine, and the
	/// packages stay null until it succeeds again.
	/// </summary>
	public void Reset()
	{
		_isPackageDataPulled = false;
		_iapPackages = null;
		StartCoroutine(Start());
	}

	private void HandleOnPurchaseComplete(PurchasableItem item)
	{
		if (OnTransactionComplete != null)
		{
			OnTransactionComplete(item);
		}
	}

	/// <summary>
	/// Pulls the packages on sale for the user (in the user's language); onComplete is called once they are in.
	/// </summary>
	public void GetIAPPackageData(Action onComplete)
	{
		var form = new WWWForm();
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		// A new iv for each request. The callback decrypts the reply with this same iv, so the two
		// must stay paired.
		var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", iv);

		var data = new Hashtable(2);
		data["user"] = PersistentDataController.Instance.User.MongoId;
		data["language"] = (int)PersistentDataController.Instance.User.PreferredLanguage;
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(data), iv));

		var addr = GameGlobals.WebServerAddr + "/dataIAPPackages.php";

		// Returning false reports the attempt as unsuccessful to RepeatIfUnsucessfulJob. That
		// happens on a transport error, an "error:" reply, or a decrypt or parse exception.
		// Success returns true.
		WWWUtility.RepeatIfUnsucessfulJob(addr, form, www =>
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}

			// Server errors come back as plain text starting "error:", not encrypted, so they are
			// caught before decrypting.
			if (www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				return false;
			}

			try
			{
				var decryptedMessage = SolvaraAES.Instance.Decrypt(www.text, iv);

				if (Debug.isDebugBuild)
					Debug.Log("dataIAPPackages.php: " + decryptedMessage);

				var ret = JsonConvert.DeserializeObject<IAPPackagesReturnData>(decryptedMessage);
				// Missing lists become empty ones, so LoadPackageTextures and the callers can loop
				// without null checks.
				_iapPackages = ret.Packages ?? new List<IAPPackage>();
				_iapSubscriptions = ret.Subscriptions ?? new List<IAPPackage>();
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
				return false;
			}

			LoadPackageTextures(_iapPackages);
			LoadPackageTextures(_iapSubscriptions);

			// The flag is set before the event and the callback, so their handlers already see
			// IsPackageDataPulled as true.
			_isPackageDataPulled = true;

			if (OnIAPPackagesPulled != null)
			{
				OnIAPPackagesPulled();
			}

			if (onComplete != null)
			{
				onComplete();
			}

			return true;
		});
	}

	private void LoadPackageTextures(List<IAPPackage> packages)
	{
		for (int i = 0; i < packages.Count; i++)
		{
			// package is a new local on each pass, so each download callback writes the texture to
			// its own package.
			var package = packages[i];
			SolvaraMonoSingleton<WorldDataService>.Instance.GetImageFromCacheOrDownload(package.PackageImageUrl, (url, texture) =>
			{
				package.PackageTexture = texture;
			});
		}
	}

	/// <summary>
	/// Keeps only the packages on sale now.
	/// </summary>
	public void FilterIAPPackages()
	{
		if (_iapPackages == null)
		{
			return;
		}

		// Keeps packages whose StartTimestamp <= now < EndTimestamp. With now 1000, a package
		// running 900–1000 is removed and one running 1000–2000 is kept. Only the packages list is
		// filtered, not subscriptions.
		int now = GeneralService.Instance.TryGetServerTime;
		_iapPackages.RemoveAll(package => package.StartTimestamp > now || package.EndTimestamp <= now);
	}
}
