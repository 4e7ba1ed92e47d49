using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// General service.
/// Loads the server clock (all timers in the game run on server time) and sends misc logs to the web server.
/// </summary>
public class GeneralService : SolvaraMonoSingleton<GeneralService>
{
	public class ServerTimeReturnData
	{
		public int Timestamp;
	}

	private int _serverTimestampWhenLoaded = 0;
	private float _realtimeWhenLoaded = 0;

	public bool IsServerClockLoaded { get { return _serverTimestampWhenLoaded > 0; } }

	/// <summary>
	/// The server's time now (unix seconds), 0 until the server clock is loaded.
	/// </summary>
	public int ServerTimestamp
	{
		get
		{
			if (!IsServerClockLoaded)
				return 0;

			return _serverTimestampWhenLoaded + (int)(Time.realtimeSinceStartup - _realtimeWhenLoaded);
		}
	}

	/// <summary>
	/// The server's time now if the server clock is loaded, else the device's time.
	/// </summary>
	public int TryGetServerTime
	{
		get
		{
			if (IsServerClockLoaded)
				return ServerTimestamp;

			return (int)Utility.DateTimeToUnixTimestamp(DateTime.UtcNow);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(this);
	}

	IEnumerator Start()
	{
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}
		PullServerTime();
	}

	public void Reset()
	{
		_serverTimestampWhenLoaded = 0;
		StartCoroutine(Start());
	}

	public void PullServerTime()
	{
		WWWForm form = new WWWForm();
		string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", iv);
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string m_phpAdress = GameGlobals.WebServerAddr + "/serverTime.php";
		WWWUtility.RepeatIfUnsucessfulJob(m_phpAdress, form, (www) => {

			//Check if the page has an error loading
			if (www.error != null) {
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}

			//Check for an in-page error
			if (www.text.StartsWith("error:")) {
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				return false;
			}

			try {
				string decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
				ServerTimeReturnData call = JsonConvert.DeserializeObject<ServerTimeReturnData>(decrypted);
				if (call == null || call.Timestamp <= 0) {
					return false;
				}

				_realtimeWhenLoaded = Time.realtimeSinceStartup;
				_serverTimestampWhenLoaded = call.Timestamp;
				return true;
			} catch (Exception e) {
				Debug.LogError(e.Message);
				return false;
			}
		});
	}

	/// <summary>
	/// Sends a misc log entry (a table of values) to the web server; the answer is not used.
	/// </summary>
	public void SendLogMisc(Hashtable logParams)
	{
		WWWForm form = new WWWForm();
		string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", iv);
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(logParams), iv));

		string m_phpAdress = GameGlobals.WebServerAddr + "/logMisc.php";
		WWWUtility.RepeatIfUnsucessfulJob(m_phpAdress, form, (www) => {
			if (www.error != null) {
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
			}
			return true;
		});
	}
}
