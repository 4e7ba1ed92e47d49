/*
 * Keeps one player marker on a set of map worlds, only one of which is shown at a time, and moves
 * it between nodes. Start waits for saved data, assets and world data, then restores the last
 * visited world and node from the user preferences. After that, ChangeWorld swaps worlds and
 * HandlePlayerMoveToNode moves the marker within the current world. The three finders resolve a
 * requested or saved position against a world's nodes, and each call to HandlePlayerMoveToNode or
 * a matched ChangeWorld writes the world, node type and node id back to the preferences. Animated
 * moves run as one Job, which a newer move kills before starting its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdventureMap : SolvaraMonoSingleton<AdventureMap>
{
	[SerializeField]
	private Transform _playerSpriteRootTransform;

	[SerializeField]
	private SpriteRenderer _playerSprite;

	[SerializeField]
	private TrailRenderer _playerSpriteTrail;

	[SerializeField]
	private AudioClip _playerSpriteTravelSfx;

	[SerializeField]
	private CloudParticleSystem _cloudSystem;

	[SerializeField]
	private AdventureMapWorld[] _worlds;

	/// <summary>
	/// Node the marker stands on. HandlePlayerMoveToNode compares against it to treat a repeat move
	/// as already arrived, and CenterOnPlayerCurrentPosition reads its position, so it must be set
	/// before centering is requested.
	/// </summary>
	private SolvaraMonoBehaviour _playerMarkerCurNode;

	/// <summary>
	/// Start replaces this initial value with the saved world id. ChangeWorld updates it only after
	/// its portal lookup, so during that lookup it still names the world being left.
	/// </summary>
	private int _playerMarkerCurrentWorldId = -1000;

	/// <summary>
	/// The running move or centering coroutine. It is kept so a newer request can call Kill on it,
	/// when it is not Completed, before replacing it.
	/// </summary>
	private Job _playerMovingNodeJob;

	public int CurWorldId
	{
		get
		{
			return _playerMarkerCurrentWorldId;
		}
	}

	public Transform PlayerSpriteRootTransform
	{
		get
		{
			return _playerSpriteRootTransform;
		}
	}

	public void UpdateLeaderUnit(int unitNumber)
	{
		_playerSprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit(unitNumber);
	}

	/// <summary>
	/// Resolves chapter node 1 of world 1 through FindNode, so FindNode's fallback rules apply when
	/// that node is missing or hidden.
	/// </summary>
	public AdventureMapNode TutorialChapter
	{
		get
		{
			return FindNode(1, AdvMapNodeType.AdventureChapter, 1);
		}
	}

	/// <summary>
	/// Walks the world's active nodes of the given type in array order. An exact NodeId match wins;
	/// otherwise, when a higher id follows an earlier candidate, that candidate is returned;
	/// failing both, the last match is. With ids 1, 2, 4, 5: nodeIdx 3 gives 2, nodeIdx 0 gives 1
	/// and nodeIdx 9 gives 5. The fallback is the nearest lower node only if Nodes is sorted by
	/// NodeId. Returns null for an unknown world or when no active node has the type.
	/// </summary>
	public AdventureMapNode FindNode(int worldId, AdvMapNodeType type, int nodeIdx = 0)
	{
		AdventureMapWorld adventureMapWorld = null;
		for (int i = 0; i < _worlds.Length; i++)
		{
			if (worldId == _worlds[i].WorldId)
			{
				adventureMapWorld = _worlds[i];
				break;
			}
		}
		AdventureMapNode adventureMapNode = null;
		if (adventureMapWorld != null)
		{
			for (int j = 0; j < adventureMapWorld.Nodes.Length; j++)
			{
				if (adventureMapWorld.Nodes[j].gameObject.activeSelf && type == adventureMapWorld.Nodes[j].NodeType)
				{
					if (adventureMapWorld.Nodes[j].NodeId == nodeIdx)
					{
						return adventureMapWorld.Nodes[j];
					}
					if (adventureMapNode != null && adventureMapWorld.Nodes[j].NodeId > nodeIdx)
					{
						return adventureMapNode;
					}
					adventureMapNode = adventureMapWorld.Nodes[j];
				}
			}
		}
		return adventureMapNode;
	}

	/// <summary>
	/// Returns the first active portal node in worldId whose own WorldId equals worldIdParam,
	/// otherwise null. ChangeWorld passes the world being left, so the marker lands on the portal
	/// tied to it.
	/// </summary>
	public AdventureMapNode FindWorldPortalNode(int worldId, int worldIdParam)
	{
		AdventureMapWorld adventureMapWorld = null;
		for (int i = 0; i < _worlds.Length; i++)
		{
			if (worldId == _worlds[i].WorldId)
			{
				adventureMapWorld = _worlds[i];
				break;
			}
		}
		if (adventureMapWorld != null)
		{
			for (int j = 0; j < adventureMapWorld.Nodes.Length; j++)
			{
				if (adventureMapWorld.Nodes[j].gameObject.activeSelf && adventureMapWorld.Nodes[j].NodeType == AdvMapNodeType.WorldPortal && worldIdParam == adventureMapWorld.Nodes[j].WorldId)
				{
					return adventureMapWorld.Nodes[j];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Ignores type and active state and picks by array position, clamping nodeIdx into the array.
	/// With five nodes, -3 gives the first and 9 the last. It is the last fallback when a typed
	/// lookup finds nothing.
	/// </summary>
	public AdventureMapNode FindNodeAnyType(int worldId, int nodeIdx = 0)
	{
		AdventureMapWorld adventureMapWorld = null;
		for (int i = 0; i < _worlds.Length; i++)
		{
			if (worldId == _worlds[i].WorldId)
			{
				adventureMapWorld = _worlds[i];
				break;
			}
		}
		if (adventureMapWorld != null)
		{
			return adventureMapWorld.Nodes[Mathf.Clamp(nodeIdx, 0, adventureMapWorld.Nodes.Length - 1)];
		}
		return null;
	}

	/// <summary>
	/// Targets the node FindNode resolves for id 0, which is the first active node of that type
	/// when ids start above 0. When there is none, onComplete still runs at once, so callers can
	/// chain on it either way.
	/// </summary>
	public void MoveToNodeIfExistInCurWorld(AdvMapNodeType nodeType, Action onComplete, bool immediate = false, bool animateCentering = false)
	{
		AdventureMapNode adventureMapNode = FindNode(_playerMarkerCurrentWorldId, nodeType);
		if (adventureMapNode != null)
		{
			HandlePlayerMoveToNode(adventureMapNode, onComplete, immediate, animateCentering);
		}
		else if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Records the target in the preferences before anything else, even when the marker is already
	/// on that node.
	/// </summary>
	public void HandlePlayerMoveToNode(AdventureMapNode node, Action onComplete, bool immediate = false, bool animateCentering = false)
	{
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld = _playerMarkerCurrentWorldId;
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType = node.NodeType;
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx = node.NodeId;
		// Re-selecting the current node completes at once, and onComplete runs before the optional
		// recentering starts.
		if (node == _playerMarkerCurNode)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			if (animateCentering)
			{
				CenterOnPlayerCurrentPosition();
			}
		}
		else
		{
			_playerMarkerCurNode = node;
			Vector3 localPosition = node.transform.localPosition;
			// Immediate moves snap the marker while keeping its own z, so its depth is unchanged,
			// and pan the camera without animation.
			if (immediate)
			{
				Vector3 playerPosition = localPosition;
				playerPosition.z = _playerSpriteRootTransform.localPosition.z;
				_playerSpriteRootTransform.localPosition = playerPosition;
				SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo(localPosition, true);
				if (onComplete != null)
				{
					onComplete();
				}
			}
			else
			{
				// A move still in flight is stopped, so only the new coroutine goes on to call
				// onComplete.
				if (_playerMovingNodeJob != null && !_playerMovingNodeJob.Completed)
				{
					_playerMovingNodeJob.Kill();
				}
				// The node position serves as both the camera target and the marker destination;
				// the Vector2 parameter drops z for the camera.
				_playerMovingNodeJob = Job.Make(AnimateMapAndUserPieceCoroutine(localPosition, localPosition, onComplete, animateCentering));
			}
		}
	}

	/// <summary>
	/// Enters the battle tower world at the stage node for the user's current stage number, using
	/// FindNode's fallbacks if that stage node is absent.
	/// </summary>
	public void ChangeWorldToBattleTower()
	{
		ChangeWorld(GameGlobals.BATTLE_TOWER_WORLD_ID, AdvMapNodeType.BattleTowerStage, SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum);
	}

	/// <summary>
	/// Does nothing when no world has worldId. Otherwise it initialises that world, shows only its
	/// root and applies its camera bounds, zoom and marker scale, then snaps the marker and camera
	/// to the chosen node.
	/// </summary>
	public void ChangeWorld(int worldId, AdvMapNodeType goToNodeType, int idx = 0)
	{
		AdventureMapWorld adventureMapWorld = null;
		for (int i = 0; i < _worlds.Length; i++)
		{
			if (_worlds[i].WorldId == worldId)
			{
				adventureMapWorld = _worlds[i];
				break;
			}
		}
		if (adventureMapWorld != null)
		{
			adventureMapWorld.Initialise();
			for (int j = 0; j < _worlds.Length; j++)
			{
				if (adventureMapWorld == _worlds[j])
				{
					_worlds[j].Node.SetActive(true);
				}
				else
				{
					_worlds[j].Node.SetActive(false);
				}
			}
			SolvaraMonoSingleton<CameraPinchZoom>.Instance.SetBounds(adventureMapWorld.CameraXBounds, adventureMapWorld.CameraYBounds);
			SolvaraMonoSingleton<CameraPinchZoom>.Instance.SetZoom(adventureMapWorld.ZoomMinBounds, adventureMapWorld.ZoomMaxBounds);
			_playerSprite.transform.localScale = new Vector3(adventureMapWorld.PlayerSpriteSize, adventureMapWorld.PlayerSpriteSize, 1f);
			AdventureMapNode adventureMapNode = (goToNodeType != AdvMapNodeType.WorldPortal) ? FindNode(worldId, goToNodeType, idx) : FindWorldPortalNode(worldId, _playerMarkerCurrentWorldId);
			if (adventureMapNode == null)
			{
				adventureMapNode = FindNodeAnyType(worldId);
			}
			if (adventureMapNode != null)
			{
				Vector3 localPosition = adventureMapNode.transform.localPosition;
				Vector3 playerPosition = localPosition;
				playerPosition.z = _playerSpriteRootTransform.localPosition.z;
				_playerSpriteRootTransform.localPosition = playerPosition;
				_playerMarkerCurNode = adventureMapNode;
				SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo(localPosition, true);
			}
			_playerMarkerCurrentWorldId = worldId;
			_playerSpriteTrail.gameObject.SetActive(false);
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld = worldId;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx = adventureMapNode.NodeId;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType = goToNodeType;
		}
	}

	/// <summary>
	/// Restarts the job with animatePiece false, so the marker snaps to its current node, only the
	/// camera pans with animation, and there is no onComplete. This needs a current node, which
	/// Start, ChangeWorld or a move sets.
	/// </summary>
	public void CenterOnPlayerCurrentPosition()
	{
		Vector3 localPosition = _playerMarkerCurNode.transform.localPosition;
		if (_playerMovingNodeJob != null && !_playerMovingNodeJob.Completed)
		{
			_playerMovingNodeJob.Kill();
		}
		_playerMovingNodeJob = Job.Make(AnimateMapAndUserPieceCoroutine(localPosition, localPosition, null, true, false));
	}

	/// <summary>
	/// Hides every node of the current world that is not an adventure chapter. This method and
	/// DisableNodesExcept index _worlds by the current world id directly, unlike the finders, which
	/// match WorldId, so they rely on each world sitting at the index equal to its id. Hidden nodes
	/// then drop out of FindNode and FindWorldPortalNode, which skip inactive nodes, but not out of
	/// FindNodeAnyType.
	/// </summary>
	public void DisableSpecialNodes()
	{
		for (int i = 0; i < _worlds[_playerMarkerCurrentWorldId].Nodes.Length; i++)
		{
			if (_worlds[_playerMarkerCurrentWorldId].Nodes[i].NodeType != AdvMapNodeType.AdventureChapter)
			{
				_worlds[_playerMarkerCurrentWorldId].Nodes[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Same as DisableSpecialNodes, but it keeps only nodes of the given type.
	/// </summary>
	public void DisableNodesExcept(AdvMapNodeType type)
	{
		for (int i = 0; i < _worlds[_playerMarkerCurrentWorldId].Nodes.Length; i++)
		{
			if (_worlds[_playerMarkerCurrentWorldId].Nodes[i].NodeType != type)
			{
				_worlds[_playerMarkerCurrentWorldId].Nodes[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Drives one marker move. It tweens the root to the target while the sprite hops, optionally
	/// pans the camera, waits out the travel time, calls onComplete, and hides the trail half a
	/// second later.
	/// </summary>
	private IEnumerator AnimateMapAndUserPieceCoroutine(Vector2 mapPosition, Vector3 playerPosition, Action onComplete, bool animateCentering, bool animatePiece = true)
	{
		Vector3 finalPos = playerPosition;
		finalPos.z = _playerSpriteRootTransform.localPosition.z;
		// Travel time is distance over 1080 units per second, clamped to 0.7–1.1 s. For example,
		// 540 units gives 0.5, raised to 0.7; 972 gives 0.9; and 1620 gives 1.5, cut to 1.1.
		float duration = (playerPosition - _playerSpriteRootTransform.localPosition).magnitude / 1080f;
		duration = Mathf.Clamp(duration, 0.7f, 1.1f);
		if (animatePiece)
		{
			Vector3 initialPos = _playerSpriteRootTransform.localPosition;
			Vector3 travelVector = finalPos - initialPos;
			float magnitude = travelVector.magnitude;
			Go.to(_playerSpriteRootTransform, duration, new TweenConfig().localPosition(finalPos, false));
			tk2dUIAudioManager.Instance.Play(_playerSpriteTravelSfx);
			// The sprite makes two hops inside the root tween, using relative offsets that cancel
			// out. It rises and falls by a third of the distance over the first 60% of the time,
			// then by half that height over the last 40%; for 900 units that is 300, then 150.
			float upHeight = magnitude / 3f;
			Go.to(_playerSprite.transform, duration * 0.3f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, upHeight, 0f))).setEaseType(EaseType.QuadOut));
			Go.to(_playerSprite.transform, duration * 0.3f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, -upHeight, 0f))).setEaseType(EaseType.QuadIn).setDelay(duration * 0.3f));
			upHeight *= 0.5f;
			Tween tween = Go.to(_playerSprite.transform, duration * 0.2f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, upHeight, 0f))).setEaseType(EaseType.QuadOut).setDelay(duration * 0.6f));
			// The travel sound plays again when the second hop begins.
			tween.setOnStartHandler(delegate
			{
				tk2dUIAudioManager.Instance.Play(_playerSpriteTravelSfx);
			});
			Go.to(_playerSprite.transform, duration * 0.2f, new TweenConfig().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, -upHeight, 0f))).setEaseType(EaseType.QuadIn).setDelay(duration * 0.8f));
			_playerSpriteTrail.gameObject.SetActive(true);
		}
		else
		{
			// Without piece animation the marker snaps, but the wait below still uses the
			// distance-based duration.
			_playerSpriteRootTransform.localPosition = finalPos;
		}
		if (animateCentering)
		{
			SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo(mapPosition, false);
		}
		yield return new WaitForSeconds(duration);
		if (onComplete != null)
		{
			onComplete();
		}
		// Keeps the trail visible for a short time after arrival before hiding it.
		yield return new WaitForSeconds(0.5f);
		_playerSpriteTrail.gameObject.SetActive(false);
	}

	/// <summary>
	/// Polls once per frame until saved data, dynamic assets and world data are all ready, before
	/// any saved position is read.
	/// </summary>
	private IEnumerator Start()
	{
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}
		while (!SolvaraMonoSingleton<DynamicAssetsManager>.Instance.IsLoadingComplete)
		{
			yield return null;
		}
		while (!SolvaraMonoSingleton<WorldDataService>.Instance.IsWorldDataPulled)
		{
			yield return null;
		}
		// A negative saved world is replaced with chapter 1 of world 1.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld < 0)
		{
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld = 1;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx = 1;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType = AdvMapNodeType.AdventureChapter;
		}
		// A saved battle tower position is dropped when the tower's CurSeason differs from
		// CurDataSeason, which sends the player to the tower entry portal in world 0.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld == GameGlobals.BATTLE_TOWER_WORLD_ID && SolvaraMonoSingleton<BattleTowerService>.Instance.CurSeason != SolvaraMonoSingleton<BattleTowerService>.Instance.CurDataSeason)
		{
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld = 0;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx = 0;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType = AdvMapNodeType.BattleTowerEnterPortal;
		}
		_playerMarkerCurrentWorldId = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld;
		// Only the saved world is initialised, gets its camera, marker scale and clouds set up,
		// and stays active; every other world root is switched off.
		for (int i = 0; i < _worlds.Length; i++)
		{
			bool isLastVisitedWorld = _worlds[i].WorldId == SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld;
			if (isLastVisitedWorld)
			{
				_worlds[i].Initialise();
				SolvaraMonoSingleton<CameraPinchZoom>.Instance.SetBounds(_worlds[i].CameraXBounds, _worlds[i].CameraYBounds);
				SolvaraMonoSingleton<CameraPinchZoom>.Instance.SetZoom(_worlds[i].ZoomMinBounds, _worlds[i].ZoomMaxBounds);
				_playerSprite.transform.localScale = new Vector3(_worlds[i].PlayerSpriteSize, _worlds[i].PlayerSpriteSize, 1f);
				_cloudSystem.ResetNStart(_worlds[i].CameraXBounds, _worlds[i].CameraYBounds);
			}
			_worlds[i].Node.SetActive(isLastVisitedWorld);
		}
		// If the saved node no longer resolves, array entry 0 of that world is used. If the world
		// itself is not found, the marker is not placed.
		AdventureMapNode lastVisitedNode = FindNode(SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld, SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType, SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx);
		if (lastVisitedNode == null)
		{
			lastVisitedNode = FindNodeAnyType(_playerMarkerCurrentWorldId);
		}
		if (lastVisitedNode != null)
		{
			// The marker is placed immediately, and this call also writes the resolved node back
			// to the preferences.
			HandlePlayerMoveToNode(lastVisitedNode, null, true, true);
		}
		UpdateLeaderUnit(SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit.UnitNum);
		_playerSpriteTrail.gameObject.SetActive(false);
	}
}
