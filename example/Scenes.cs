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
			// Its unit templates are prefabs, not objects in the scene.
			var manager = Root<CoreGameManager>();
			foreach (string field in new[] { "_playerUnitTemplatePrefab", "_creepUnitTemplatePrefab" })
			{
				var blank = ((Component)Get(manager, field)).gameObject;
				blank.SetActive(false);
				Object.Destroy(blank);
			}
			Set(manager, "_playerUnitTemplatePrefab", UnitPrefab<WanJiaQiu>());
			Set(manager, "_creepUnitTemplatePrefab", UnitPrefab<CreepUnit>());
			// The hit effect prefabs of the units (Resources hitFx/<HitEffect>) are pooled animation effects.
			foreach (UnitData unit in PersistentDataController.Instance.Units ?? new UnitData[0])
				if (Resources.Load("hitFx/" + unit.HitEffect) is GameObject fx && fx.GetComponent<PooledAnimationEffect>() == null)
					fx.AddComponent<PooledAnimationEffect>();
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
			var toasts = Root<UIToastController>();
			toasts.ToastTextMeshPrefab = Resources.Load<TMPro.TextMeshPro>("ToastText").gameObject;
			toasts.HealToastTextPrefab = Resources.Load<HealToastText>("HealToastText").gameObject;
			toasts.HitEffectPrefab = Resources.Load<AbilityHitEffect>("AbilityHitEffect").gameObject;
			// Its title animations are typed BaseTitleAnimation; the scene holds these.
			var titles = Root<UITurnTitleController>();
			Set(titles, "_startGameAnimation", Root<UIStartGameTitleAnimation>());
			Set(titles, "_playerTurnAnimation", Root<UIPlayerTurnTitleAnimation>());
			Set(titles, "_enemyTurnAnimation", Root<UIEnemyTurnTitleAnimation>());
			Set(titles, "_bossWarningAnimation", Root<UIBossWarningTitleAnimation>());
			Set(titles, "_gameWonAnimation", Root<UIStageClearTitleAnimation>());
			Root<UIUnitHighlightController>();
			Root<UIInfoHintTextController>();
		});

		// The language panel's toggle buttons, one a language, in the order of its SelectedIndex.
		UnityHost.RegisterPrefab("LanguagePanel", go => {
			string[] languages = { "EnglishBtn", "ChineseSimplifiedBtn", "ChineseTraditionalBtn", "ThaiBtn", "VietnameseBtn" };
			tk2dUIToggleButton[] toggles = go.GetComponent<LanguagePanel>().LanguageBtnGrp.ToggleBtns;
			for (int i = 0; i < toggles.Length; i++) toggles[i].name = languages[i];
		});
		// The loading overlay's continue button lies on its "Tap to Continue" text, and shows with it.
		UnityHost.RegisterPrefab("SceneTransitionTipsOverlay", go => {
			var overlay = go.GetComponent<SceneTransitionTipsOverlay>();
			((Component)Get(overlay, "_continueBtn")).transform.parent = ((Component)Get(overlay, "_readyText")).transform;
		});
	}

	static T Root<T>() where T : Component
	{
		var go = (GameObject)Object.Instantiate(Resources.Load(typeof(T).Name));
		go.name = typeof(T).Name;
		return go.GetComponent<T>();
	}

	// A unit prefab of CoreGameManager's: a kinematic body and a trigger sphere, the tap item on the unit, its
	// movement controller pointing back at it, and (a player unit) a sphere child for casting.
	static T UnitPrefab<T>() where T : UnitEntity
	{
		var unit = Resources.Load<T>(typeof(T).Name);
		if (unit.GetComponent<Rigidbody>() == null)
		{
			unit.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			Set(unit, "_uiItem", unit.gameObject.AddComponent<tk2dUIItem>());
			Set(Get(unit, "_mvtControl"), "_parent", unit);
			if (unit is WanJiaQiu)
			{
				unit.gameObject.AddComponent<SphereCollider>().isTrigger = true;
				var cast = new GameObject("ColliderCast");
				cast.transform.parent = unit.transform;
				Set(unit, "_colliderCast", cast.AddComponent<SphereCollider>());
			}
		}
		return unit;
	}

	// A serialized field as the scene file sets it.
	static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

	static object Get(object target, string field) => Field(target, field).GetValue(target);

	static System.Reflection.FieldInfo Field(object target, string field)
	{
		for (var t = target.GetType(); ; t = t.BaseType)
		{
			var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
			if (f != null) return f;
		}
	}
}
