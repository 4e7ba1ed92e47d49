// The start: points the game's settings at this machine, starts the web server stand-in, registers the scenes and
// runs Unity's player loop from PreLoadScene, pressing the buttons named on the command line when they show.
//   dotnet run --project example -- [--seconds S] [--press ButtonName]... [--mongo-id ID] [--data DIR]
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		float seconds = 60f;
		var presses = new Queue<string>();
		string mongoId = null;
		string data = Path.Combine(Path.GetTempPath(), "game-example-" + Environment.ProcessId);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--seconds": seconds = float.Parse(args[i + 1]); break;
				case "--press": presses.Enqueue(args[i + 1]); break;
				case "--mongo-id": mongoId = args[i + 1]; break;
				case "--data": data = args[i + 1]; break;
			}
		}

		using var server = new GameServer(0);
		server.Start();
		Start(server.Url, data);
		if (mongoId != null)
		{
			// A device that has played before keeps the backup of its account id.
			PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(mongoId));
			PlayerPrefs.Save();
		}

		Application.LoadLevel("PreLoadScene");
		int frames = (int)(seconds / UnityHost.FrameDeltaTime);
		string scene = null;
		int requests = 0;
		for (int i = 0; i < frames; i++)
		{
			UnityHost.Step();
			if (scene != Application.loadedLevelName)
			{
				scene = Application.loadedLevelName;
				Debug.Log("[host] scene " + scene);
			}
			for (; requests < server.Requests.Count; requests++)
			{
				string path = server.Requests[requests].path;
				if (requests == 0 || path != server.Requests[requests - 1].path)
				{
					Debug.Log("[server] " + path);
				}
			}
			if (presses.Count > 0 && Press(presses.Peek()))
			{
				Debug.Log("[host] pressed " + presses.Dequeue());
			}
		}
		Debug.Log("[host] " + seconds + " s played, in " + Application.loadedLevelName);
		return 0;
	}

	// What Unity and the device give the game: the server address setting, the persistent data folder, the scenes.
	public static void Start(string serverUrl, string persistentDataPath)
	{
		GameGlobals.WebServerAddr = GameGlobals.WebServerAddrHttp = GameGlobals.ChatServerAddr = serverUrl;
		Directory.CreateDirectory(persistentDataPath);
		UnityHost.PersistentDataPath = persistentDataPath;
		Scenes.Register();
	}

	// Clicks the active button whose object has this name, as a tap on it would.
	public static bool Press(string name)
	{
		foreach (tk2dUIItem item in UnityEngine.Object.FindObjectsOfType<tk2dUIItem>())
		{
			if (item.name == name && item.gameObject.activeInHierarchy)
			{
				item.SimulateClick();
				return true;
			}
		}
		return false;
	}
}
