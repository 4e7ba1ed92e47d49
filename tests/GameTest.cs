using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The Unity stand-in, the game's singletons and Photon are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts as the start does: a fresh device (persistent data folder), the server stand-in on 127.0.0.1
// and the scenes registered; it then runs the player loop until the job's result.
public abstract class GameTest : IDisposable
{
	public const string MongoId = "5f0a00000000000000000001";

	protected readonly GameServer Server = new GameServer(0);
	readonly string _dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		UnityHost.Reset();
		PhotonNetwork.Disconnect();
		// Each test is a new app launch: the game's statics start as a new process has them.
		typeof(MaintenanceService).GetField("_runOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		CoreGameManager.Setup = new CoreGameSetup();
		MainMenuManager.ACTION_ON_LOADSCENE = null;
		Server.Start();
		Program.Start(Server.Url, _dataPath);
	}

	public void Dispose()
	{
		UnityHost.Reset();
		PhotonNetwork.Disconnect();
		Server.Dispose();
		try { Directory.Delete(_dataPath, true); } catch (IOException) { }
	}

	// Runs frames until done() holds; fails after the given game seconds.
	protected void RunUntil(Func<bool> done, float seconds = 30f)
	{
		Assert.True(UnityHost.RunUntil(done, (int)(seconds / UnityHost.FrameDeltaTime)), "timed out");
	}

	protected void Run(float seconds) => UnityHost.Run((int)(seconds / UnityHost.FrameDeltaTime));

	// A tap on the button once it shows: down, held a frame, then up, and a frame with the finger lifted.
	protected void Press(string button)
	{
		RunUntil(() => Program.Press(button), 10f);
		UnityHost.Run(3);
	}

	// One of the start's inputs (--press, --type, --tap, --drag, --wait), given after each frame until it is done, as
	// the start gives it.
	protected void UserInput(string arg, string value)
	{
		float waited = 0f;
		UnityHost.Step();
		RunUntil(() => Program.Do(arg, value, ref waited), 60f);
	}

	// A finger on the screen, as the start's --tap X,Y or --drag X,Y,X2,Y2 puts it, then a frame with it lifted.
	protected void Touch(string input, string points)
	{
		UserInput(input, points);
		UnityHost.Run(1);
	}

	// Types into the keyboard that a tapped field opened; the field takes the text on its next frame.
	protected void Type(string text)
	{
		RunUntil(() => UnityHost.TypeText(text), 10f);
		UnityHost.Run(1);
	}

	// A returning player on this device: boots from PreLoadScene into MainMenuScene with the server's user.
	protected void BootToMainMenu()
	{
		PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(MongoId));
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");
		Run(2f);
	}

	// Boots into the main menu and closes the login calendar that the boot shows, with its back button.
	protected void BootAndCloseCalendar()
	{
		BootToMainMenu();
		Press("CalendarPanel/_backBtn");
		RunUntil(() => Shown == null);
	}

	// The map's portal to world 1 (the map opens on world 0), then the chapter's node: AdventurePanel on its stages.
	protected void OpenChapterFromMap(int chapter)
	{
		Press("World1PortalNode");
		RunUntil(() => AdventureMap.Instance.CurWorldId == 1);
		Press("Chapter" + chapter + "Node");
		RunUntil(() => AdventurePanel.Instance.IsShowing);
	}

	protected static UserData User => PersistentDataController.Instance.User;

	protected static PanelBase Shown => NonStackablePanelCurrentDisplay.CurrentDisplayedPanel;

	protected static string DialogText => SolvaraMonoSingletonPanel<DialogPanel>.Instance.DialogBoxText.text;

	protected static T Field<T>(object target, string name) =>
		(T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

	// The server stand-in's own answer for an endpoint (its data file), and that answer changed for this test.
	protected static JObject Data(string endpoint) =>
		JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", endpoint + ".json")));

	protected void ChangeAnswer(string endpoint, Action<JObject> change)
	{
		var json = Data(endpoint);
		change(json);
		Server.SetAnswer(endpoint, json.ToString());
	}

	protected int Count(string endpoint)
	{
		lock (Server.Requests) return Server.Requests.Count(r => r.path == endpoint);
	}

	// The decrypted data of the last request that reached this endpoint.
	protected JObject LastRequest(string endpoint)
	{
		lock (Server.Requests)
		{
			var request = Server.Requests.LastOrDefault(r => r.path == endpoint);
			Assert.True(request.path != null, endpoint + " was not called");
			return JObject.Parse(request.data);
		}
	}
}
