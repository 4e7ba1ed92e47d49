/*
 * Keeps the player's saved state in one serialisable structure that survives scene loads. Start
 * loads it from an encrypted file, and it is written back on pause or on request. Loading runs
 * disk, then decrypt, then JSON deserialise into _data, and any missing member is then given an
 * empty default. The public properties read and write _data directly. Saves serialise _data to
 * JSON with type names and pass it to EncryptedFileStream, either on the calling thread or on a
 * new thread, and both paths lock on _data while writing.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;
using UnityEngine;

[Serializable]
public class MonitoredDataFilesVersion
{
	public int								UnitData;
	public int								WorldData;
}

[Serializable]
public class PersistentDataController : SolvaraMonoSingleton<PersistentDataController>
{
	[Serializable]
	private class DataStructure
	{
		public UserData						User;
		public UnitData[]					Units;
		public WorldData[]					Worlds;
		public TranslationData				LanguagePack				= new TranslationData();
		public SaveGameState				SaveGame;
		public UserPreference 				UserPref;
		public MonitoredDataFilesVersion	LocalFileVersions;
	}

	private static readonly string			SAVE_PATH					= "/gameData.dat";

	private				string				_persistentDataPath;
	private				DataStructure		_data;
	private				bool				_isInitialised				= false;

	public				bool				IsInitialised				{ get { return _isInitialised; } }
	/// <summary>
	/// Getters return null until LoadLocalData has run in Start. Setters dereference _data, so they
	/// need it loaded.
	/// </summary>
	public				UserData			User						{ get { if (_data == null) return null; return _data.User; } set { _data.User = value; } }
	public				UnitData[]			Units						{ get { if (_data == null) return null; return _data.Units; } set { _data.Units = value; } }
	public				WorldData[]			Worlds						{ get { if (_data == null) return null; return _data.Worlds; } set { _data.Worlds = value; } }
	public				TranslationData		LanguagePack				{ get { if (_data == null) return null; return _data.LanguagePack; } set { _data.LanguagePack = value; } }
	public				SaveGameState		SaveGame					{ get { if (_data == null) return null; return _data.SaveGame; } set { _data.SaveGame = value; } }
	public				UserPreference		UserPref					{ get { if (_data == null) return null; return _data.UserPref; } set { _data.UserPref = value; } }
	public				MonitoredDataFilesVersion LocalFileVersions		{ get { if (_data == null) return null; return _data.LocalFileVersions; } set { _data.LocalFileVersions = value; } }

	#region Unity Calls
	protected override void Awake ()
	{
		base.Awake();
		// Keeps this object, and with it the loaded data, alive across scene changes.
		DontDestroyOnLoad (this);
	}

    void Start ()
	{
		_persistentDataPath = Application.persistentDataPath + SAVE_PATH;
        LoadLocalData();
	}

    void OnApplicationPause (bool pause)
	{
        // Only the pause transition saves; resuming writes nothing.
        if (pause)
		{
            SaveLocalData();
		}
	}
	#endregion

	#region PersistentDataController Functions
	public bool HasDiskData
	{
		get
		{
			// Before Start sets the path it is null, and File.Exists then returns false.
			return File.Exists (_persistentDataPath);
		}
	}
	
	/// <summary>
	/// Keeps units, worlds, language pack and file versions. Only the user's id, the save game and
	/// the preferences are reset, and the result is written to disk at once.
	/// </summary>
	public void ClearUserData ()
	{
		Debug.Log ("Clearing User Data");
		_data.User.MongoId = null;
		_data.SaveGame = null;
		_data.UserPref = new UserPreference();
		SaveLocalData ();
	}
	
	
	private void LoadLocalData()
	{
		string json = EncryptedFileStream.Read(_persistentDataPath);
		if (json != null)
		{
			StreamReader reader = new StreamReader(new FileStream(_persistentDataPath, FileMode.Open));
			json = reader.ReadToEnd();
			reader.Close();
			json = SolvaraAES.Instance.Decrypt (json);
		}

        if (json != null)
        {
			try
			{
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
                jsonSettings.TypeNameHandling = TypeNameHandling.Auto;
                jsonSettings.SerializationBinder = new CoreGameNetworkController.GameTypesBinder();
                _data = JsonConvert.DeserializeObject<DataStructure>(json, jsonSettings);
			} 
			catch(Exception e)
			{
                // A parse failure is only logged, which leaves _data null so the defaults below
                // build a fresh structure.
                Debug.LogError(e.Message);
			}
        }
		
		// Fills each missing member so callers can use User, Units, Worlds, UserPref and
		// LocalFileVersions without null checks. SaveGame is left null.
		if (_data == null)
			_data = new DataStructure();
		
		if (_data.User  == null)
			_data.User  = new UserData();

		if (_data.Units == null)
			_data.Units = new UnitData[0];

		if (_data.Worlds == null)
			_data.Worlds = new WorldData[0];

		if (_data.UserPref == null)
			_data.UserPref = new UserPreference ();

		if (_data.LocalFileVersions == null)
			_data.LocalFileVersions = new MonitoredDataFilesVersion ();

		_isInitialised = true;
	}

	public void SaveLocalData ()
	{
		if (_data == null)
		{
			return;
		}
		
		JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
		jsonSettings.TypeNameHandling = TypeNameHandling.Auto;
		lock (_data)
		{
			string json = JsonConvert.SerializeObject (_data, Newtonsoft.Json.Formatting.None, jsonSettings);
			if (Debug.isDebugBuild) Debug.Log("Writing user data to path: " + Application.persistentDataPath + SAVE_PATH);
			EncryptedFileStream.Write(Application.persistentDataPath + SAVE_PATH, json);
		}
	}

	public void SaveLocalDataAsync ()
	{
		if (_data == null)
		{
			return;
		}
		
		// The game's data and Unity's API are the main thread's: the data is serialised here, the thread only writes it
		JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
		jsonSettings.TypeNameHandling = TypeNameHandling.Auto;
		string json = JsonConvert.SerializeObject (_data, Newtonsoft.Json.Formatting.None, jsonSettings);
		if (Debug.isDebugBuild) Debug.Log("Writing user data to path: " + _persistentDataPath);
		// The closure captures the string already built, so later changes to _data don't reach
		// this write. The lock in SaveThread keeps it from overlapping a synchronous save.
		new Thread (() => SaveThread (json)).Start ();
	}
	
	private void SaveThread (string json)
	{
		lock (_data)
		{
			EncryptedFileStream.Write(_persistentDataPath, json);
		}
	}
	#endregion
}
