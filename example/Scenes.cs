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
			// The map's worlds and their nodes, each node's button named for a tap.
			var map = Root<AdventureMap>();
			var blanks = (AdventureMapWorld[])Get(map, "_worlds");
			var tower = Root<AdventureMapBattleTowerWorld>();
			tower.transform.parent = map.transform;
			tower.StageBtnTemplate.name = tower.StageBtnTemplate.UIItem.name = "TowerStageNode";
			tower.StageBtnTemplate.NodeType = AdvMapNodeType.BattleTowerStage;
			tower.StageBtnTemplate.transform.parent = tower.Node.transform;
			Set(map, "_worlds", new[] {
				MapWorld(blanks[0], 0, MapNode("World1PortalNode", AdvMapNodeType.WorldPortal, 1, 1), MapNode("ArenaNode", AdvMapNodeType.Arena),
					MapNode("CoOpNode", AdvMapNodeType.CoOp), MapNode("LiveDuelNode", AdvMapNodeType.LiveDuel), MapNode("HallOfFameNode", AdvMapNodeType.HallOfFame),
					MapNode("EventsNode", AdvMapNodeType.Events), MapNode("TowerPortalNode", AdvMapNodeType.BattleTowerEnterPortal)),
				MapWorld(blanks[1], 1, MapNode("Chapter1Node", AdvMapNodeType.AdventureChapter, 1, 1), MapNode("Chapter2Node", AdvMapNodeType.AdventureChapter, 1, 2),
					MapNode("World0PortalNode", AdvMapNodeType.WorldPortal, 0, 0, AdvMapNodeType.WorldPortal)),
				MapWorld(tower, GameGlobals.BATTLE_TOWER_WORLD_ID, MapNode("TowerExitNode", AdvMapNodeType.BattleTowerExitPortal)) });
			for (int i = 2; i < blanks.Length; i++)
				Object.Destroy(blanks[i].gameObject);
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
		// The panel prefabs whose lists (their own, their tabs' and grids') hold a row.
		foreach (string panel in new[] { "MailPanel", "MissionPanel", "FriendListPanel", "SearchFriendsPanel", "InviteFriendsPanel",
			"SummonPanel", "SummonHighlightsPanel", "ShopPanel", "AdventurePanel", "UnitsInventoryPanel", "FusionPanel", "EvolvePanel",
			"BattleTowerPanel", "CoOpPanel", "ArenaPanel", "ArenaHallOfFamePanel" })
			UnityHost.RegisterPrefab(panel, Rows);
		// The deposits' prefabs (Resources deposits/<name>) carry their own deposit type.
		foreach (var (deposit, type) in new[] { ("Heal", typeof(HealDeposit)), ("Attack", typeof(AttackBonusDeposit)),
			("Speed", typeof(SpeedBonusDeposit)), ("Defense", typeof(DefenseBonusDeposit)) })
			UnityHost.RegisterPrefab(deposit, go => go.AddComponent(type));
		// In the top bar's package strip an item's own object is its button.
		UnityHost.RegisterPrefab("MainMenuTopBar", go => {
			foreach (LeftBarScrollItem item in (System.Collections.Generic.List<LeftBarScrollItem>)Get(go.GetComponent<MainMenuTopBar>(), "_instantiatedScrollItems"))
				item.Btn = item.gameObject.AddComponent<tk2dUIItem>();
		});
		// The loading screen's tip variants; its continue button lies on its "Tap to Continue" text, and shows with it.
		UnityHost.RegisterPrefab("SceneTransitionTipsOverlay", go => {
			var overlay = go.GetComponent<SceneTransitionTipsOverlay>();
			Set(overlay, "_tipPrefabs", new[] {
				Resources.Load<ScreenTransitionMonsterFeatureWithTipText>("ScreenTransitionMonsterFeatureWithTipText").gameObject,
				Resources.Load<SceneTransitionUnitDetails>("SceneTransitionUnitDetails").gameObject,
				Resources.Load<SceneTransitionCustomFromWeb>("SceneTransitionCustomFromWeb").gameObject,
				Resources.Load<ScreenTransitionSparks>("ScreenTransitionSparks").gameObject });
			((Component)Get(overlay, "_continueBtn")).transform.parent = ((Component)Get(overlay, "_readyText")).transform;
		});
		// The language panel's toggle buttons, one a language, in the order of its SelectedIndex.
		UnityHost.RegisterPrefab("LanguagePanel", go => {
			string[] languages = { "EnglishBtn", "ChineseSimplifiedBtn", "ChineseTraditionalBtn", "ThaiBtn", "VietnameseBtn" };
			tk2dUIToggleButton[] toggles = go.GetComponent<LanguagePanel>().LanguageBtnGrp.ToggleBtns;
			for (int i = 0; i < toggles.Length; i++) toggles[i].name = languages[i];
		});
	}

	// The row each quick-scroll list of the panel prefabs holds: the list's owner, its field, the row.
	static readonly (System.Type owner, string list, System.Type row)[] rows = {
		(typeof(MailPanel), "_quickScroll", typeof(MailListScrollItem)),
		(typeof(MissionPanel), "_quickScroll", typeof(MissionPanelScrollItem)),
		(typeof(FriendListPanel), "_quickScrollArea", typeof(FriendListPanelScrollItem)),
		(typeof(SearchFriendsPanel), "_fbFriendsQuickScrollArea", typeof(AddFriendsPanelFbScrollItem)),
		(typeof(InviteFriendsPanel), "_quickScrollArea", typeof(InviteFriendsPanelScrollItem)),
		(typeof(SummonPanel), "SummonTypesQuickScroll", typeof(SummonPanelSummonTypeScrollItem)),
		(typeof(SummonHighlightsPanel), "_quickScroll", typeof(SummonHighlightsPanelScrollItem)),
		(typeof(ShopPanel), "_quickScroll", typeof(ShopPanelScrollItem)),
		(typeof(AdventurePanel), "_chapterQuickScroll", typeof(AdventurePanelChapterScrollItem)),
		(typeof(AdventurePanel), "_stageQuickScroll", typeof(AdventurePanelStageScrollItem)),
		(typeof(UnitsSelectionGrid), "_unitsQuickScroll", typeof(UnitsSelectionGridScrollItemRow)),
		(typeof(CoOpPanel), "_joinedRoomQuickScroll", typeof(CoOpPanelJoinedRoomPlayerScrollItem)),
		(typeof(BattlersTab), "_arenaOpponentsScrollableArea", typeof(ArenaPanelBattlerScrollItem)),
		(typeof(RankingsTab), "_arenaRankingScrollableArea", typeof(ArenaPanelRankingScrollItem)),
		(typeof(WeeklyRewardsTab), "_arenaRewardsScrollableArea", typeof(ArenaPanelRewardScrollItem)),
		(typeof(ArenaHallOfFamePanel), "_quickScroll", typeof(ArenaHallOfFamePanelScrollItem)),
		(typeof(BattleTowerLeaderboardsTab), "_quickScroll", typeof(BattleTowerLeaderboardsTabScrollItem)),
	};

	// A panel prefab's lists get their row, a child of the list, and a scrollable area where the placeholder's blanks
	// do not reach.
	static void Rows(GameObject prefab)
	{
		foreach (MonoBehaviour owner in prefab.GetComponentsInChildren<MonoBehaviour>(true))
			foreach (var (type, list, row) in rows)
				if (owner.GetType() == type && Get(owner, list) is tk2dUIQuickScrollableArea quick)
				{
					var item = (GameObject)Object.Instantiate(Resources.Load(row.Name));
					item.name = row.Name;
					item.transform.parent = quick.transform;
					quick.ScrollItemTemplate = (SolvaraMonoBehaviour)item.GetComponent(row);
					if (quick.ScrollableArea == null)
						(quick.ScrollableArea = new GameObject("ScrollableArea").AddComponent<tk2dUIScrollableArea>()).transform.parent = quick.transform;
				}
	}

	static T Root<T>() where T : Component
	{
		var go = (GameObject)Object.Instantiate(Resources.Load(typeof(T).Name));
		go.name = typeof(T).Name;
		return go.GetComponent<T>();
	}

	// A world of the map: its id and its nodes, placed in a row under its root object, hidden until the map shows the
	// world (the blank nodes go).
	static AdventureMapWorld MapWorld(AdventureMapWorld world, int id, params AdventureMapNode[] nodes)
	{
		world.Node.SetActive(false);
		foreach (AdventureMapNode blank in world.Nodes)
			Object.Destroy(blank.gameObject);
		world.WorldId = id;
		world.Nodes = nodes;
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i].transform.parent = world.Node.transform;
			nodes[i].transform.localPosition = new Vector3(200 * i, 0, 0);
		}
		return world;
	}

	// A map node: what it opens, the world and node (chapter) it names, where a portal lands, and its button's name.
	static AdventureMapNode MapNode(string name, AdvMapNodeType type, int worldId = 0, int nodeId = 0, AdvMapNodeType goTo = AdvMapNodeType.AdventureChapter)
	{
		var node = Root<AdventureMapNode>();
		node.name = node.UIItem.name = name;
		node.NodeType = type;
		node.WorldId = worldId;
		node.NodeId = nodeId;
		node.GoToNodeType = goTo;
		return node;
	}

	// A unit prefab of CoreGameManager's: a kinematic body, the tap item on the unit, its movement controller pointing
	// back at it, and (a player unit) a trigger sphere and a sphere child for casting.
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
