// The host's part of Unity's scenes (the scene files are not rebuilt): for each scene the game loads, the root
// components it holds; the Unity stand-in's placeholders fill their serialized fields.
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		UnityHost.RegisterScene("PreLoadScene", 0, () => {
			Root<CameraAnchor>();
			Root<PreLoadSceneManager>();
		});
		UnityHost.RegisterScene("MainMenuScene", 1, () => {
			Root<CameraAnchor>();
			Root<MainMenuManager>();
			Root<AdventureMap>();
			Root<MainMenuBtmBar>();
			Root<MainMenuTopBar>();
			Root<ChatInterface>();
			Root<MainMenuTutorialManager>();
		});
		UnityHost.RegisterScene("CoreGameScene", 2, () => {
			Root<CameraAnchor>();
			Root<GameField>();
			Root<CoreGameManager>();
			Root<CoreGameInputController>();
			Root<CoreGameNetworkController>();
			Root<CoreGameCutscenesManager>();
			Root<CoreGameTutorialManager>();
			Root<CoreGameStateController>();
			Root<CoreGameAIController>();
			Root<CoreGameMissionsController>();
			Root<CoreGameFixedUpdateController>();
			Root<CoreGameBtmPanel>();
			Root<EnemyStatusPanel>();
			Root<UIToastController>();
			Root<UITurnTitleController>();
			Root<UIUnitHighlightController>();
			Root<UIInfoHintTextController>();
		});
	}

	static T Root<T>() where T : Component
	{
		var go = (GameObject)Object.Instantiate(Resources.Load(typeof(T).Name));
		go.name = typeof(T).Name;
		return go.GetComponent<T>();
	}
}
