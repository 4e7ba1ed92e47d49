// The start: points the game's settings at this machine, starts the web server stand-in, registers the scenes and
// runs Unity's player loop from PreLoadScene, pressing the buttons named on the command line when they show,
// typing the texts into the keyboards that open, tapping and dragging a finger on the screen and waiting the seconds
// given, in the order given. When the run ends the user leaves the game: the device pauses it.
//   dotnet run --project example -- [--seconds S] [--press ButtonName | --type TEXT | --tap X,Y | --drag X,Y,X2,Y2 | --wait S]...
//     [--mongo-id ID] [--data DIR]
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		float seconds = 60f;
		var inputs = new Queue<(string arg, string value)>();
		string mongoId = null;
		string data = Path.Combine(Path.GetTempPath(), "game-example-" + Environment.ProcessId);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--seconds": seconds = float.Parse(args[i + 1]); break;
				case "--press": case "--type": case "--tap": case "--drag": case "--wait": inputs.Enqueue((args[i], args[i + 1])); break;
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
		PanelBase shown = null;
		float waited = 0f;
		int requests = 0;
		for (int i = 0; i < frames; i++)
		{
			UnityHost.Step();
			if (scene != Application.loadedLevelName)
			{
				scene = Application.loadedLevelName;
				Debug.Log("[host] scene " + scene);
			}
			// What the screen shows on top: the stacked panel (a dialog), else the panel.
			PanelBase top = StackablePanelStacks.Stacks[0] ?? NonStackablePanelCurrentDisplay.CurrentDisplayedPanel;
			if (top != shown)
			{
				shown = top;
				Debug.Log("[host] panel " + (top == null ? "none" : top.GetType().Name));
			}
			for (; requests < server.Requests.Count; requests++)
			{
				string path = server.Requests[requests].path;
				if (requests == 0 || path != server.Requests[requests - 1].path)
				{
					Debug.Log("[server] " + path);
				}
			}
			if (inputs.Count > 0 && Do(inputs.Peek().arg, inputs.Peek().value, ref waited))
			{
				var done = inputs.Dequeue();
				Debug.Log("[host] " + done.arg switch { "--press" => "pressed ", "--type" => "typed ", "--tap" => "tapped ", "--drag" => "dragged ", _ => "waited " } + done.value);
				waited = 0f;
			}
		}
		Debug.Log("[host] " + seconds + " s played, in " + Application.loadedLevelName);
		UnityHost.SendMessageToAll("OnApplicationPause", true);
		return 0;
	}

	// One input of the user's, called once a frame until it is done: a press, a text typed, a finger's tap or drag, or
	// a wait; true once done. "waited" is the time the input has taken so far.
	public static bool Do(string arg, string value, ref float waited)
	{
		switch (arg)
		{
			case "--press": return Press(value);
			case "--type": return UnityHost.TypeText(value);
			case "--tap": return Finger(value + "," + value, 1, ref waited);
			case "--drag": return Finger(value, 10, ref waited);
			default: return (waited += UnityHost.FrameDeltaTime) >= float.Parse(value);
		}
	}

	// A finger on the screen ("X,Y,X2,Y2", screen pixels): put down at the first point, moved to the second over the
	// given frames, then lifted there.
	static bool Finger(string points, int moveFrames, ref float waited)
	{
		float[] p = Array.ConvertAll(points.Split(','), float.Parse);
		int frame = (int)Math.Round(waited / UnityHost.FrameDeltaTime);
		waited += UnityHost.FrameDeltaTime;
		float t = Math.Min(1f, (float)frame / moveFrames);
		UnityHost.SetMouse(new Vector3(p[0] + (p[2] - p[0]) * t, p[1] + (p[3] - p[1]) * t, 0), frame <= moveFrames);
		return frame > moveFrames;
	}

	// What Unity and the device give the game: the server address setting, the persistent data folder, the scenes.
	public static void Start(string serverUrl, string persistentDataPath)
	{
		GameGlobals.WebServerAddr = GameGlobals.WebServerAddrHttp = GameGlobals.ChatServerAddr = serverUrl;
		Directory.CreateDirectory(persistentDataPath);
		UnityHost.PersistentDataPath = persistentDataPath;
		Scenes.Register();
	}

	// Taps the active, enabled button whose object (or the object it is part of, such as a text field) has this name
	// and that is not held down already, or the active UI input field of this name, once the UI takes input.
	// "Panel/Name" taps the button of that name inside the object whose name starts with Panel.
	public static bool Press(string name)
	{
		if (!tk2dUIManager.Instance.InputEnabled) return false;
		string within = name.Contains('/') ? name.Substring(0, name.IndexOf('/')) : null;
		name = name.Substring(name.IndexOf('/') + 1);
		foreach (tk2dUIItem item in UnityEngine.Object.FindObjectsOfType<tk2dUIItem>())
		{
			if ((item.name == name || item.transform.parent?.name == name) && item.gameObject.activeInHierarchy && item.enabled && !item.IsPressed
				&& (within == null || Within(item.transform, within)))
			{
				item.Tap();
				return true;
			}
		}
		foreach (UnityEngine.UI.InputField field in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.InputField>())
		{
			if (field.name == name)
			{
				field.ActivateInputField();
				return true;
			}
		}
		return false;
	}

	static bool Within(Transform t, string prefix)
	{
		for (; t != null; t = t.parent)
			if (t.name.StartsWith(prefix)) return true;
		return false;
	}
}
