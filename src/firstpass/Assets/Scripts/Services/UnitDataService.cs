/*
 * Keeps one instance alive across scene loads that fetches unit data and a summon shop ad image
 * from the web server, plus gacha highlights on request. Start waits for PersistentDataController
 * to initialise, pulls the encrypted unit data, then waits for the user's MongoId before
 * requesting the ad image. A successful unit pull writes the units and their data version into
 * PersistentDataController and sets the timestamp that IsInitialised and IsUnitDataPulled test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class UnitDataService : SolvaraMonoSingleton<UnitDataService> {
    public Action OnGetSummonShopAdComplete;

    #region Properties
    Texture2D _summonShopAdImage;
    public Texture2D SummonShopAdImage{
        get{
            return _summonShopAdImage;
        }
    }
	
	public List<SummonHighlightsData> _premiumGachaHighlights;
	public List<SummonHighlightsData> PremiumGachaHighlights {
		get{ return _premiumGachaHighlights; }
	}
	
	/// <summary>
	/// Zero means no pull has succeeded since the last request began, so a reply whose Timestamp is
	/// 0 still leaves the service reporting not pulled.
	/// </summary>
	int _lastPulledTimestamp = 0;
	public bool IsInitialised { get { return _lastPulledTimestamp > 0; } }
	
	public bool IsUnitDataPulled {
		get { return _lastPulledTimestamp > 0; }
	}
	
	public int LastPulledTimestamp {
		get {
			return _lastPulledTimestamp;
		}
	}

	#endregion
	
	#region Unity Hooks

    protected override void Awake() {
        base.Awake();
        DontDestroyOnLoad(this);
    }
	#endregion
	
	public class UnitDataReturnCall {
		public int Timestamp;
		public int Version;
		public UnitData[] Units;
	}
	
	/// <summary>
	/// Clears the pulled state and runs the whole startup sequence again, including the ad image
	/// request.
	/// </summary>
	public void Reset() {
		_lastPulledTimestamp = 0;
		StartCoroutine(Start());
	}

	/// <summary>
	/// unitNum is one-based, so unit 1 maps to Units[0]. Any value out of range, such as 0 or 11
	/// when there are 10 units, logs in debug builds and falls back to Units[0].
	/// </summary>
	public UnitData GetLocalGameUnitData(int unitNum) {
		if (unitNum > 0 && unitNum - 1 < SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length) {
			return SolvaraMonoSingleton<PersistentDataController>.Instance.Units[unitNum-1];
		}
		
		if (Debug.isDebugBuild) { Debug.LogError("Loading out of bounds unit data " + unitNum); }
		return SolvaraMonoSingleton<PersistentDataController>.Instance.Units[0];
	}
	
	/// <summary>
	/// The unit pull needs the stored data version and restart count from the controller. The ad
	/// request waits further for a MongoId so that it can send the user field.
	/// </summary>
	IEnumerator Start() {
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised) {
			yield return null;
		}
		PullDataFromServer();
		while (string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId)) {
			yield return null;
		}
		GetSummonShopAdImage();
	}
	
	public void PullDataFromServer() {
		if (Debug.isDebugBuild) { Debug.Log("Pulling unit data from server"); }
		
		WWWForm form = new WWWForm();
		// The server encrypts its reply with this vector, and the callback captures the same
		// string to decrypt it.
		string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", iv);
		form.AddField("dataVersion", SolvaraMonoSingleton<PersistentDataController>.Instance.LocalFileVersions.UnitData);
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		// Cleared before the request so the service reads as not pulled while the request is in
		// flight.
		_lastPulledTimestamp = 0;
		
		string m_phpAdress = GameGlobals.WebServerAddr + "/dataUnits.php";
		// The callback returns false on a transport error, an "error:" body, or a decrypt or parse
		// exception, and true otherwise.
		WWWUtility.RepeatIfUnsucessfulJob(m_phpAdress, form, (www) => {
			
			//Check if the page has an error loading
			if(www.error != null){
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}

			//Check for an in-page error
			if(www.text.StartsWith("error:")){		
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				return false;
			}
			
			try {
				string decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
				UnitDataReturnCall call = JsonConvert.DeserializeObject<UnitDataReturnCall>(decrypted);

				// A reply that parses to null is accepted without changing any state. A reply
				// without Units keeps the current array but still takes the new version.
				if (call != null) {
					_lastPulledTimestamp = call.Timestamp;
					if (call.Units != null) {
						SolvaraMonoSingleton<PersistentDataController>.Instance.Units = call.Units;
					}
					
					SolvaraMonoSingleton<PersistentDataController>.Instance.LocalFileVersions.UnitData = call.Version;
				}	
				
				return true;
			}catch (Exception e) {
				Debug.LogError(e.Message);
                return false;
            }
		});	
	}
	
	public void GetSummonShopAdImage() {

		WWWForm form = new WWWForm();
        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        form.AddField("language", (int)SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
        if (tk2dCamera.Instance != null) {
            // Tall screens ask for the large image. For example, 1920/1080 gives 1.78 and sends
            // large=1, but 1600/1000 gives 1.6 and does not.
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
                form.AddField("large", 1);
            }
        }
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised && SolvaraMonoSingleton<PersistentDataController>.Instance.User != null && SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId != null) {
			form.AddField("user", SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId);
		}
		
		string m_phpAdress = GameGlobals.WebServerAddrHttp + "/imageSummonPanelAd.php";
		WWWUtility.RepeatIfUnsucessfulJob(m_phpAdress, form, (www) => {
			
			//Check if the page has an error loading
			if(www.error != null){
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			
			// A reply with no texture is accepted but keeps the previous image and raises no
			// event.
			if (!www.texture) {
				return true;
			}
			
			_summonShopAdImage = www.texture;
			
			if (OnGetSummonShopAdComplete != null) {
				OnGetSummonShopAdComplete();
			}
			
			return true;
		});		
	}
	
	/// <summary>
	/// A decrypt or parse failure still returns true to the job and reports false to onComplete.
	/// onComplete is not called when the callback returns false.
	/// </summary>
	public void GetSummonShopHighlights(Action<bool> onComplete) {
		WWWForm form = new WWWForm();
        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		form.AddField("user", SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId);
		
		string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", iv);
		
		string m_phpAdress = GameGlobals.WebServerAddr + "/dataGachaHighlights.php";
		WWWUtility.DialogIfUnsucessfulJob(m_phpAdress, form, true, true, (www) => {
			
			//Check if the page has an error loading
			if(www.error != null){
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			
			//Check for an in-page error
			if(www.text.StartsWith("error:")){		
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				return false;
			}

			try {
				string decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
				if (Debug.isDebugBuild) {
					Debug.Log("dataGachaHighlights.php: " + decrypted);
				}
				// Replaces the whole highlights list, and does so before onComplete runs.
				this._premiumGachaHighlights = JsonConvert.DeserializeObject<List<SummonHighlightsData>>(decrypted);
				if (onComplete != null) {
					onComplete(true);
				}
			} catch {
				if (onComplete != null) {
					onComplete(false);
				}
			}
			
			return true;
		});		
	}
}
