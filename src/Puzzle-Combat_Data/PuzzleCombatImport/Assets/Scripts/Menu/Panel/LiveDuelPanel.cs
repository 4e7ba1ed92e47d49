/*
 * Runs the live duel lobby panel, which moves between three views: a main menu, team selection and
 * a joined room. From the main view the player can host, join by host name, or matchmake at
 * random. Each choice goes through team selection, which publishes the chosen team, name and exp
 * as Photon player properties and then starts one of three connection coroutines. Photon callbacks
 * reach the panel by message because its GameObject is registered as a message target, and they
 * update the room view. The host's start button sends two RPCs. Both clients then build a shared
 * CoreGameSetup and load the core game scene.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Collections;


public class LiveDuelPanel : NonStackablePanel<LiveDuelPanel> {

	/// <summary>
	/// Static, so its value outlives this panel instance.
	/// </summary>
	public static string CopiedHostName = string.Empty;
	/// <summary>
	/// Holds a host name between visits to team selection. Any edit to the input clears it, and
	/// SetDisplayType copies it back into the input only when it is non-empty.
	/// </summary>
	public static string HostNameInputString = string.Empty;

	public TextMeshProTextInput HostNameInput {
		get { return _hostNameInput; }
	}


	[SerializeField]
	private PhotonView _photonView;


	[SerializeField]
	private GameObject _mainNode;
	[SerializeField]
	private GameObject _joinGameSelectTeam;
	[SerializeField]
	private GameObject _joinedRoomNode;


	[SerializeField]
	private tk2dUIItem _hostGameBtn;
	[SerializeField]
	private tk2dUIItem _joinGameBtn;
	[SerializeField]
	private tk2dUIItem _randomGameBtn;
	
	[SerializeField]
	private GameObject _hostNameInputGO;
	[SerializeField]
	private TextMeshProTextInput _hostNameInput;
	[SerializeField]
	private TMPro.TextMeshPro _selectedTeamSearchOrHostGameBtnTextmesh;
	[SerializeField]
	private tk2dUIItem _selectedTeamSearchOrHostGameBtn;

	[SerializeField]
	private Transform _teamSelectRootTransform;
	
	[SerializeField]
	private tk2dUIItem _teamSelectLeftBtn;
	[SerializeField]
	private tk2dUIItem _teamSelectRightBtn;
	[SerializeField]
	private tk2dUIScrollableArea _teamSelectScrollableArea;
	
	[SerializeField]
	private TeamPanelScrollItem _teamSelectScrollItemTemplate;
	[SerializeField]
	private int _teamSelectScrollItemXSpacing;
	/// <summary>
	/// One scroll item per team. Slot 0 is the template itself, and SetupTeamSelect fills the other
	/// slots with clones.
	/// </summary>
	private TeamPanelScrollItem[] _scrollItems = new TeamPanelScrollItem[GameGlobals.NumTeamsTotal];
	
	[SerializeField]
	private TeamPanelScrollItem _hostTeamDisplay;
	[SerializeField]
	private TeamPanelScrollItem _challengerTeamDisplay;
	[SerializeField]
	private GameObject _waitingForPlayerTitleGO;
	[SerializeField]
	private tk2dUIItem _startBattleBtn;
	[SerializeField]
	private TMPro.TextMeshPro _waitForHostTextmesh;
	[SerializeField]
	private tk2dUIItem _worldChatBtn;


	[SerializeField]
	private AudioClip _startBattleSfx;
	[SerializeField]
	private tk2dSprite[] _panelBtnTexts;

	
	/// <summary>
	/// Guards the one-time wiring in AnimateIn, so handlers are never added twice. OnDestroy also
	/// reads it, so it only unregisters a message target that was actually added.
	/// </summary>
	private bool _isInitialised;


	private DisplayType _curDisplayType;
	public enum DisplayType {
		Main,
		TeamSelect,
		Room,
	}

	/// <summary>
	/// True for both hosting and random matchmaking. It selects the team-select labels, and in the
	/// room view it decides whether the start button shows.
	/// </summary>
	private bool _isHost;
	/// <summary>
	/// Index of the team currently centred in the selector. The arrow buttons and swipes change it,
	/// and HandleFinishTeamSelection submits it.
	/// </summary>
	private int _curTeamShown;
	/// <summary>
	/// The host and challenger caches are filled from Photon player properties, in
	/// UpdateRoomDisplay or at the end of random matchmaking. HostPrepareGame and StartDuelGame
	/// later read them to build the game setup.
	/// </summary>
	private UserUnitData[] _hostTeamCache;
	private int _hostPlayerExp;
	private string _hostName;
	private UserUnitData[] _challengerTeamCache;
	private int _challengerPlayerExp;
	private string _challengerName;
	private bool _randomMatchmake;
	private bool _teamSelectorInitialised;
	/// <summary>
	/// Target scroll position in the range 0 to 1, equal to _curTeamShown divided by (NumTeamsTotal
	/// - 1). For example, with five teams, index 2 gives 0.5.
	/// </summary>
	private float _scrollPercent;
	/// <summary>
	/// The touch fields hold the drag start, the last drag point and the team index when the press
	/// began. Vector2.zero in _touchInitPosition means no drag is in progress.
	/// </summary>
	private Vector2 _touchInitPosition;
	private int _initCurTeamShown;
	private Vector2 _lastTouchPosition;

	/// <summary>
	/// Each connection flow keeps its own Job handle so that starting it again kills a
	/// still-running copy first.
	/// </summary>
	private Job _hostGameJob;
	private Job _searchForHostJob;
	private Job _randomMatchmakeJob;
	/// <summary>
	/// Set by OnPhotonRandomJoinFailed so the matchmaking loop stops waiting on a JoinRandomRoom
	/// attempt that failed.
	/// </summary>
	private bool _randomJoinRoomFailed;


	/// <summary>
	/// Shows exactly one of the three view nodes. Entering TeamSelect rebuilds the selector through
	/// SetupTeamSelect and restores any remembered host name. Any value other than Main or
	/// TeamSelect shows the room node.
	/// </summary>
	public void SetDisplayType(DisplayType type) {
		if (type == DisplayType.Main) {
			_mainNode.SetActive(true);
			_joinedRoomNode.SetActive(false);
			_joinGameSelectTeam.SetActive(false);
		} else if (type == DisplayType.TeamSelect) {
			_mainNode.SetActive(false);
			_joinedRoomNode.SetActive(false);
			_joinGameSelectTeam.SetActive(true);
			SetupTeamSelect();
			if (!string.IsNullOrEmpty(HostNameInputString)) {
				_hostNameInput.Text = HostNameInputString;
			}
		} else {
			_mainNode.SetActive(false);
			_joinedRoomNode.SetActive(true);
			_joinGameSelectTeam.SetActive(false);
		}

		_curDisplayType = type;
	}


	/// <summary>
	/// Calls the base animation first. The wiring below runs only on the first call, but every call
	/// resets the panel to the main view.
	/// </summary>
	public override void AnimateIn (float offset = 0f)
	{
		base.AnimateIn(offset);
		
		if (!_isInitialised) {
			_isInitialised = true;
			
			// A fixed view ID gives the panel the same PhotonView ID on every client, so RPCs sent
			// from one client reach this panel on the other.
			_photonView.viewID = 2;
			
			// Set app language
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English) {
				// Swaps each button label sprite for its localized version, named as the current
				// sprite name plus an underscore and the language enum's name.
				for (int i = 0; i < _panelBtnTexts.Length; i++) {
					_panelBtnTexts[i].SetSprite(_panelBtnTexts[i].CurrentSprite.name + "_" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString());
				}
			}
			
			_backBtn.OnClick += new System.Action(HandleOnBackBtnClick);
			_hostGameBtn.OnClick += HandleHostGameBtnOnClick;
			_joinGameBtn.OnClick += HandleJoinGameBtnOnClick;
			_randomGameBtn.OnClick += HandleMatchmakeBtnOnClick;
			_selectedTeamSearchOrHostGameBtn.OnClick += HandleFinishTeamSelection;
			_startBattleBtn.OnClick += HandleStartBattleBtnOnClick;
			_worldChatBtn.OnClick += delegate {
				SolvaraMonoSingleton<ChatInterface>.Instance.OpenFullFrame();
			};
			// Photon delivers callbacks such as OnPhotonRandomJoinFailed and
			// OnPhotonPlayerConnected by message only to GameObjects in this set, so the set is
			// created if needed and this panel is added.
			if (PhotonNetwork.SendMonoMessageTargets == null) {
				PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
			}
			PhotonNetwork.SendMonoMessageTargets.Add(gameObject);
			_hostNameInput.OnTextChange += delegate(TextMeshProTextInput obj) {
				HostNameInputString = string.Empty;
			};
		} 
		
		SetDisplayType(DisplayType.Main);
	}
	

	/// <summary>
	/// Leaving the panel always drops the Photon connection before the base animation runs.
	/// </summary>
	public override void AnimateOut(bool setInactiveAfterAnimateOut)
	{
		Disconnect();
		base.AnimateOut(setInactiveAfterAnimateOut);
	}


	protected override void OnDestroy ()
	{
		if (_isInitialised) {
			PhotonNetwork.SendMonoMessageTargets.Remove(gameObject);
		}

		base.OnDestroy();
	}
	
	
	/// <summary>
	/// The three entry buttons differ only in these two flags: host (true, false), join (false,
	/// false) and random (true, true). HandleFinishTeamSelection reads the flags to choose a
	/// coroutine.
	/// </summary>
	private void HandleHostGameBtnOnClick() {
		_isHost = true;
		_randomMatchmake = false;
		SetDisplayType(DisplayType.TeamSelect);
	}
	private void HandleJoinGameBtnOnClick() {
		_isHost = false;
		_randomMatchmake = false;
		SetDisplayType(DisplayType.TeamSelect);
	}
	private void HandleMatchmakeBtnOnClick() {
		_isHost = true;
		_randomMatchmake = true;
		SetDisplayType(DisplayType.TeamSelect);
	}

	/// <summary>
	/// Back steps one view back. From the room view it also leaves the Photon room, so returning to
	/// team selection does not keep a half-joined room.
	/// </summary>
	void HandleOnBackBtnClick() {
		if (_curDisplayType == DisplayType.Main) {
			AnimateOut(true);
		} else if (_curDisplayType == DisplayType.TeamSelect) {
			SetDisplayType(DisplayType.Main);

		} else if (_curDisplayType == DisplayType.Room) {
			LeaveRoom();
			SetDisplayType(DisplayType.TeamSelect);
		}
	}
	
	/// <summary>
	/// Checks the selection, publishes the local player's duel data, then starts the coroutine for
	/// the chosen mode.
	/// </summary>
	public void HandleFinishTeamSelection()
	{
		UserUnitData[] userUnits = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown);
		// Stops at the first non-null unit. The dialog shows only when the loop reaches the last
		// slot with every slot null. An empty array skips the loop and passes the check.
		for (int i = 0; i < userUnits.Length; i++) {
			if (userUnits[i] != null) {
				break;
			}
			if (i == userUnits.Length - 1) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "Bring some units along to battle!", "Ok", null);
				return;
			}
		}

		// Joiners must type a host name of at least 4 characters, because it becomes the room name
		// to join.
		if (!_isHost && _hostNameInput.Text.Length < 4) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Host's username should be more than 3 characters long.", "Ok", null);
			return;
		}
		
		if (!_isHost && _hostNameInput.Text.Equals(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name)) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "You cannot join your own game.", "Ok", null);
			return;
		}

		// The team travels as a JSON string under "team", along with "name" and "exp".
		// UpdateRoomDisplay and the random matchmaking flow read these keys back on every client.
		ExitGames.Client.Photon.Hashtable playerProperty = new ExitGames.Client.Photon.Hashtable();
		string jsonTeam = JsonConvert.SerializeObject(SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown));
		playerProperty.Add("team", jsonTeam);
		playerProperty.Add("name", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name);
		playerProperty.Add("exp", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp);
		PhotonNetwork.SetPlayerCustomProperties(playerProperty);
		
		// Random matchmaking is tested first because it also sets _isHost. Each branch kills its
		// previous job if it is unfinished, so two copies of the same flow never run at once.
		if (_randomMatchmake) {
			if (_randomMatchmakeJob != null && !_randomMatchmakeJob.Completed) {
				_randomMatchmakeJob.Kill();
			}
			_randomMatchmakeJob = Job.Make(RandomMatchmakeCoroutine());
		} else if (_isHost) {
			if (_hostGameJob != null && !_hostGameJob.Completed) {
				_hostGameJob.Kill();
			}
			_hostGameJob = Job.Make(HostGameCoroutine());
		} else {
			if (_searchForHostJob != null && !_searchForHostJob.Completed) {
				_searchForHostJob.Kill();
			}
			_searchForHostJob = Job.Make(SearchForGamesCoroutine());
		}
	}
	
	/// <summary>
	/// Builds the selector once, then on every entry re-centres it on the user's active team and
	/// sets the layout for host or joiner.
	/// </summary>
	void SetupTeamSelect()
	{
		if (!_teamSelectorInitialised) {
			_teamSelectorInitialised = true;
			
			_teamSelectLeftBtn.OnDown += HandleOnLeftBtnClick;
			_teamSelectRightBtn.OnDown += HandleOnRightBtnClick;

			_scrollItems[0] = _teamSelectScrollItemTemplate;
			// Clones are placed side by side at i times the spacing on X and keep the template's Y
			// and Z. With spacing 400, for example, team 3 sits at x = 1200.
			for (int i = 1; i < GameGlobals.NumTeamsTotal; i++) {
				TeamPanelScrollItem item = Instantiate(_teamSelectScrollItemTemplate) as TeamPanelScrollItem;
				item.transform.parent = _teamSelectScrollItemTemplate.transform.parent;
				item.transform.localPosition = new Vector3(i * _teamSelectScrollItemXSpacing, _teamSelectScrollItemTemplate.transform.localPosition.y, _teamSelectScrollItemTemplate.transform.localPosition.z);
				
				_scrollItems[i] = item;
			}
			// Content is one spacing per team and the visible area is one spacing wide, so the
			// scroll range shows exactly one team at a time.
			_teamSelectScrollableArea.ContentLength = GameGlobals.NumTeamsTotal * _teamSelectScrollItemXSpacing;
			_teamSelectScrollableArea.VisibleAreaLength = _teamSelectScrollItemXSpacing;
		}
		
		_curTeamShown = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex;
		_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
		// Sets the position without raising the scroll event, so the jump to the active team is
		// not handled as a user scroll.
		_teamSelectScrollableArea.SetScrollPercentWithoutEvent(_scrollPercent);

		for (int i = 0; i < _scrollItems.Length; i++) {
			_scrollItems[i].SetDisplayUnitCount(4);
			_scrollItems[i].SetDisplayTeam(i);
		}

		// The host layout has no host-name field, so the team selector moves up (y -245 instead of
		// -545), and the button text reflects hosting or searching.
		if (_isHost) {
			_teamSelectRootTransform.localPosition = new Vector3(0, -245, 0);
			_hostNameInputGO.SetActive(false);
			if (_randomMatchmake) {
				_selectedTeamSearchOrHostGameBtnTextmesh.text = "Find Opponent";
			} else {
				_selectedTeamSearchOrHostGameBtnTextmesh.text = "Host Game";
			}
		} else {
			_teamSelectRootTransform.localPosition = new Vector3(0, -545, 0);
			_hostNameInputGO.SetActive(true);
			_selectedTeamSearchOrHostGameBtnTextmesh.text = "Search for Host";
		}

		// The snapping coroutine stops by itself once the panel hides or the view leaves
		// TeamSelect.
		StartCoroutine(MagnetScrollableAreaCoroutine());
	}

	/// <summary>
	/// The arrow buttons only move the target index and percent. MagnetScrollableAreaCoroutine then
	/// eases the scroll area toward the target each frame.
	/// </summary>
	void HandleOnRightBtnClick() {
		_curTeamShown++;
		_curTeamShown = Mathf.Clamp(_curTeamShown, 0, GameGlobals.NumTeamsTotal - 1);
		_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
	}
	
	void HandleOnLeftBtnClick() {
		_curTeamShown--;
		_curTeamShown = Mathf.Clamp(_curTeamShown, 0, GameGlobals.NumTeamsTotal - 1);
		_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
	}

	/// <summary>
	/// Hides the right arrow on the last team and the left arrow on the first.
	/// </summary>
	void SetLeftRightBtnActive() {
		_teamSelectRightBtn.gameObject.SetActive(_curTeamShown + 1 < GameGlobals.NumTeamsTotal);
		_teamSelectLeftBtn.gameObject.SetActive(_curTeamShown > 0);
	}
	
	/// <summary>
	/// Snaps the selector to whole teams and turns short swipes into one-team steps. It waits one
	/// frame before the first check.
	/// </summary>
	IEnumerator MagnetScrollableAreaCoroutine()
	{
		yield return null;
		
		while (IsShowing && _curDisplayType == DisplayType.TeamSelect) {
			SetLeftRightBtnActive();
			if (_teamSelectScrollableArea.backgroundUIItem.IsPressed) {
				// While pressed, the index follows the nearest team to the live scroll value. For
				// example, with five teams a value of 0.6 rounds 2.4 to team 2.
				_curTeamShown = Mathf.RoundToInt(_teamSelectScrollableArea.Value * (GameGlobals.NumTeamsTotal - 1));
				_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
				
				// The first pressed frame of a drag records the start point and starting index,
				// and later frames only update the last point.
				if (_touchInitPosition == Vector2.zero) {
					_initCurTeamShown = _curTeamShown;
					_touchInitPosition = Input.mousePosition;
					_lastTouchPosition = Input.mousePosition;
				}
				_lastTouchPosition = Input.mousePosition;
			} else {
				
				// A swipe counts only if dragging did not already change the team. A leftward drag
				// longer than 15% of the screen width (162 px on a 1080 px screen) moves to the
				// next team, and a rightward drag moves to the previous one.
				if (_initCurTeamShown == _curTeamShown) {
					if (_lastTouchPosition.x - _touchInitPosition.x < -Screen.width * 0.15f) {
						_curTeamShown = Mathf.Min(_curTeamShown + 1, GameGlobals.NumTeamsTotal - 1);
						_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
					} else if (_lastTouchPosition.x - _touchInitPosition.x > Screen.width * 0.15f){
						_curTeamShown = Mathf.Max(_curTeamShown - 1, 0);
						_scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
					}
				}
				
				_touchInitPosition = Vector3.zero;
				_lastTouchPosition = Vector3.zero;
				// After release, the touch state resets, fling velocity is cancelled and the
				// scroll eases toward _scrollPercent at a rate of 7 times the frame time, so it
				// settles on one team.
				_teamSelectScrollableArea.SwipeScrollingVelocity = 0;
				_teamSelectScrollableArea.SetScrollPercentWithoutEvent(Mathf.Lerp(_teamSelectScrollableArea.Value, _scrollPercent, Time.deltaTime * 7));
			}
			yield return null;
		}
	}

	/// <summary>
	/// Shows a wait dialog while leaving. It closes only when the room is gone and at least 0.7 s
	/// has passed, so the message never just flickers.
	/// </summary>
	void LeaveRoom() {
		if (PhotonNetwork.room != null) {
			PhotonNetwork.LeaveRoom();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Disconnecting.\nPlease wait...", null, null);
			float animateInTime = Time.timeSinceLevelLoad;
			ContinuationManager.Add(()=> { return (PhotonNetwork.room == null && Time.timeSinceLevelLoad - animateInTime > 0.7f); }, 
			    delegate {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut();
				});
		}
	}

	/// <summary>
	/// Does nothing if already disconnected or disconnecting. Otherwise it uses the same 0.7 s
	/// minimum dialog as LeaveRoom, but waits for the Disconnected state.
	/// </summary>
	void Disconnect() {
		if (PhotonNetwork.connected && PhotonNetwork.connectionState != ConnectionState.Disconnecting) {
			PhotonNetwork.Disconnect();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Disconnecting.\nPlease wait...", null, null);
			float animateInTime = Time.timeSinceLevelLoad;
			ContinuationManager.Add(()=> { return PhotonNetwork.connectionState == ConnectionState.Disconnected && Time.timeSinceLevelLoad - animateInTime > 0.7f; }, 
			    delegate {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut();
				});
		}
	}
	
	#region Host Game

	/// <summary>
	/// Connects if needed, waits for the lobby, creates a two-player visible room named after the
	/// user, then switches to the room view.
	/// </summary>
	IEnumerator HostGameCoroutine()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		
		float t = Time.timeSinceLevelLoad;
		if (!PhotonNetwork.connected) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Connecting to server...", null, null);
			PhotonNetwork.playerName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			PhotonNetwork.ConnectUsingSettings(GameGlobals.PhotonBuildString);
			// Gives the connection up to 10 seconds before reporting failure.
			while (!PhotonNetwork.connectedAndReady && Time.timeSinceLevelLoad - t < 10f) {
				yield return null;
			}
			if (!PhotonNetwork.connectedAndReady) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Fail to join server!", "Ok", null);
				yield break;
			}
		}

		// The timer restarts here, and the room-creation wait below reuses it. The lobby wait and
		// room creation therefore share one 10-second budget.
		t = Time.timeSinceLevelLoad;
		
		while (!PhotonNetwork.networkingPeer.insideLobby) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Connected!\nAuthenticating...", null, null);
			yield return null;
			if (PhotonNetwork.connectionStateDetailed == PeerState.Disconnected || Time.timeSinceLevelLoad - t > 10f) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Fail to join server!", "Ok", null);
				yield break;
			}
		}
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Creating room...", null, null);
		RoomOptions options = new RoomOptions();
		options.maxPlayers = 2;
		options.isVisible = true;
		// Start create
		PhotonNetwork.CreateRoom(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name + "duel", options, null);
		// The wait also ends when the dialog stops showing. This lets a failure message with an Ok
		// button, such as the one from OnPhotonCreateRoomFailed, end the wait.
		while (!PhotonNetwork.inRoom && SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing && Time.timeSinceLevelLoad - t < 10f) {
			yield return null;
		}
		if (!PhotonNetwork.inRoom) {
			yield break;
		}
		if (!IsShowing) {
			AnimateIn();
		}
		SetDisplayType(DisplayType.Room);
		UpdateRoomDisplay();

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut();
	}

	/// <summary>
	/// Photon failure callback. Adding an Ok button lets the user dismiss the dialog, which
	/// releases the host coroutine's wait.
	/// </summary>
	private void OnPhotonCreateRoomFailed() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Failed to create room", "Ok", null);
	}
	
	/// <summary>
	/// Joins the host's room by name. Unlike hosting, neither the connection wait nor the lobby
	/// wait has a timeout here.
	/// </summary>
	private IEnumerator SearchForGamesCoroutine() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		
		if (!IsShowing) {
			AnimateIn();
		}
		
		if (!PhotonNetwork.connected) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Connecting to server...", null, null);
			PhotonNetwork.playerName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			PhotonNetwork.ConnectUsingSettings(GameGlobals.PhotonBuildString);
			while (!PhotonNetwork.connectedAndReady) {
				yield return null;
			}
		}
		
		while (!PhotonNetwork.networkingPeer.insideLobby) {
			yield return null;
		}

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Connected! Looking for host...", null, null);
		
		// Start search
		PhotonNetwork.JoinRoom(_hostNameInput.Text + "duel");
		// Waits until inside the room or until the dialog stops showing, for example after
		// OnPhotonJoinRoomFailed shows its Ok message.
		while (!PhotonNetwork.inRoom && SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing) {
			yield return null;
		}
		if (!PhotonNetwork.inRoom) {
			yield break;
		}
		// The host hides its room when the battle starts, so a joiner who lands in a room that is
		// no longer visible leaves it instead of entering a game in progress.
		if (!PhotonNetwork.room.visible) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Unable to join room", "Ok", null);
			PhotonNetwork.LeaveRoom();
			yield break;
		}
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut();
		
		if (!IsShowing) {
			AnimateIn();
		}
		SetDisplayType(DisplayType.Room);
		UpdateRoomDisplay();
	}
	
	/// <summary>
	/// Scores the team, then alternates between joining a room with a similar score and hosting
	/// one. The random choice decides which is tried first, and the loop runs two rounds in total.
	/// </summary>
	private IEnumerator RandomMatchmakeCoroutine()
	{
		// Get game meta score
		int teamMetaScore = 0;
		UserUnitData[] userUnits = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown);
		for (int i = 0; i < userUnits.Length; i++) {
			if (userUnits[i] == null) {
				continue;
			}
			UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnits[i].UnitNum);
			int lvl = userUnits[i].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
			// Each unit adds round(level × rarity / 2) + rarity × 10. For example, a level 20,
			// rarity 3 unit adds 30 + 30 = 60, so four of them score 240.
			teamMetaScore += Mathf.RoundToInt((lvl * unitData.Rarity) / 2f) + unitData.Rarity * 10;
		}
		
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Connecting to server...", null, null);
		
		if (!IsShowing) {
			AnimateIn();
		}
		
		if (!PhotonNetwork.connected) {
			PhotonNetwork.playerName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			PhotonNetwork.ConnectUsingSettings(GameGlobals.PhotonBuildString);
			while (!PhotonNetwork.connectedAndReady) {
				yield return null;
			}
		}
		
		while (!PhotonNetwork.networkingPeer.insideLobby) {
			yield return null;
		}

		int joinGameAndHostGameCount = 0;
		bool tryJoinGameFirst = UnityEngine.Random.Range(0, 2) == 0;
		TypedLobby sqlLobby = new TypedLobby("myLobby", LobbyType.SqlLobby);
		float metaScoreBounds = 0.15f;
		// Counts one join round and one host round. The even/odd tests on the count run the join
		// branch on even counts when joining first, and on odd counts otherwise.
		while (joinGameAndHostGameCount < 2) {
			if ((tryJoinGameFirst && joinGameAndHostGameCount % 2 == 0) || (!tryJoinGameFirst && joinGameAndHostGameCount % 2 != 0)) {
				
				joinGameAndHostGameCount++;
				
				// Up to four join attempts. After each miss the band doubles (0.15, 0.3, 0.6,
				// 1.2), and a random wait of 2 to 4 seconds follows.
				for (int i = 0; i < 4; i++) {
					
					string lookingForHost = string.Empty;
					if (i == 0) {
						lookingForHost = "Looking for available game..";
					} else if (i == 1) {
						lookingForHost = "Looking for available game...";
					} else if (i == 2) {
						lookingForHost = "Looking for available game....";
					} else {
						lookingForHost = "Looking for available game.....";
					}
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", lookingForHost, null, null);
					_randomJoinRoomFailed = false;
					int teamMetaScoreUpperBound = Mathf.RoundToInt(teamMetaScore * (1 + metaScoreBounds));
					int teamMetaScoreLowerBound = Mathf.RoundToInt(teamMetaScore * (1 - metaScoreBounds));
					// The SQL lobby filter keeps rooms whose C0 score lies strictly inside the
					// band. For a score of 240 at 0.15, the filter is "C0 > 204 AND C0 < 276".
					string sqlLobbyFilter = "C0 > " + teamMetaScoreLowerBound + " AND C0 < " + teamMetaScoreUpperBound;
					PhotonNetwork.JoinRandomRoom(null, 2, MatchmakingMode.FillRoom, sqlLobby, sqlLobbyFilter);
					// Waits until Photon either places the player in a room or reports a failed
					// random join through OnPhotonRandomJoinFailed.
					while (!PhotonNetwork.inRoom && !_randomJoinRoomFailed) {
						yield return null;
					}
					if (PhotonNetwork.inRoom) {
						break;
					}
					metaScoreBounds *= 2;
					yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));
				}
				
			}
			if (PhotonNetwork.inRoom) {
				
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Opponent found! Starting game!", null, null);
				float waitTime = 0;
				// The joiner does not start the game. It waits up to 15 seconds for the room's
				// host to send StartDuelGame, and shows a retry message if that does not come.
				while (waitTime < 15f) {
					waitTime += Time.deltaTime;
					
					yield return null;
				}
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Taking too long to start! Please search again!", "Ok", null);
				
			} else if ((tryJoinGameFirst && joinGameAndHostGameCount % 2 == 1) || (!tryJoinGameFirst && joinGameAndHostGameCount % 2 != 1)) {
				
				joinGameAndHostGameCount++;
				
				// A hosted room publishes the team score as C0 and lists C0 for the lobby, so SQL
				// filters from other searchers can match it.
				RoomOptions newRoomOptions = new RoomOptions()
				{
					isOpen 		= true, 
					isVisible 	= true,
					maxPlayers 	= 2,
					customRoomProperties = new ExitGames.Client.Photon.Hashtable() { { "C0", teamMetaScore } },
					customRoomPropertiesForLobby = new string[] { "C0" }
				};
				
				PhotonNetwork.CreateRoom(null, newRoomOptions, sqlLobby);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Looking for players.", null, null);
				while (!PhotonNetwork.inRoom) {
					yield return null;
				}
				
				float waitTime = 0;
				// Waits a random 12 to 21 seconds for a second player, cycling the dots message
				// every 3 seconds.
				float totalWaitTime = UnityEngine.Random.Range(12f, 21f);
				while (PhotonNetwork.room.playerCount <= 1 && waitTime < totalWaitTime) {
					waitTime += Time.deltaTime;
					if (waitTime < 3f) {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Looking for players..", null, null);
					} else if (waitTime < 6f) {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Looking for players...", null, null);
					} else if (waitTime < 9f) {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Looking for players....", null, null);
					} else if (waitTime < 12f) {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Looking for players.", null, null);
					} else if (waitTime < 15f) {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Looking for players..", null, null);
					} else if (waitTime < 18f) {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Looking for players...", null, null);
					} else {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Looking for players....", null, null);
					}

					yield return null;
				}
				// With no opponent the room is left. Otherwise both players' data is read straight
				// from the player list, and this client starts the game as host.
				if (PhotonNetwork.room.playerCount <= 1) {
					PhotonNetwork.LeaveRoom();
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "No available games! Please search again!", "Ok", null);
				} else {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Opponent found! Starting game!", null, null);
					
					PhotonPlayer[] players = PhotonNetwork.playerList;
					ExitGames.Client.Photon.Hashtable playerProps = players[0].customProperties;
					_hostTeamCache = JsonConvert.DeserializeObject<UserUnitData[]>(playerProps["team"] as string);
					_hostName = playerProps["name"] as string;
					_hostPlayerExp = Convert.ToInt32(playerProps["exp"]);
					playerProps = players[1].customProperties;
					_challengerTeamCache = JsonConvert.DeserializeObject<UserUnitData[]>(playerProps["team"] as string);
					_challengerName = playerProps["name"] as string;
					_challengerPlayerExp = Convert.ToInt32(playerProps["exp"]);
					
					HostPrepareGame();
				}
			}
		}
	}

	/// <summary>
	/// Photon join-failure callback. When Photon supplies a message, it is the second element of
	/// the array.
	/// </summary>
	void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
		if (codeAndMsg != null && codeAndMsg.Length > 1) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", codeAndMsg[1].ToString(), "Ok", null);
		} else {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("CO-OP", "Unable to join room", "Ok", null);
		}
	}

	/// <summary>
	/// Unblocks the matchmaking loop's wait for the current attempt.
	/// </summary>
	void OnPhotonRandomJoinFailed() {
		_randomJoinRoomFailed = true;
	}

	#endregion
	
	
	/// <summary>
	/// Photon room callbacks only act while the room view is shown.
	/// </summary>
	void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		if (_curDisplayType != DisplayType.Room) {
			return;
		}
		
		UpdateRoomDisplay();
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		if (_curDisplayType != DisplayType.Room) {
			return;
		}

		// If the departing player was the master client, the room has lost its host. This client
		// then leaves and returns to the main view.
		if (otherPlayer.isMasterClient) {
			PhotonNetwork.LeaveRoom();
			SetDisplayType(DisplayType.Main);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "The host has left the game", "Ok", null);
		} else {
			UpdateRoomDisplay();
		}
	}

	/// <summary>
	/// Any master client change in the room view is treated as the host leaving.
	/// </summary>
	void OnMasterClientSwitched(PhotonPlayer masterPlayer) {
		if (_curDisplayType != DisplayType.Room) {
			return;
		}

		PhotonNetwork.LeaveRoom();
		SetDisplayType(DisplayType.Main);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "The host has left the game", "Ok", null);
	}


	/// <summary>
	/// Rebuilds the room view from Photon player properties and refreshes the host and challenger
	/// caches that HostPrepareGame uses.
	/// </summary>
	void UpdateRoomDisplay()
	{
		PhotonPlayer[] players = PhotonNetwork.playerList;

		// Sorting by actor ID makes the lowest ID the host in players[0], and the next player the
		// challenger.
		Array.Sort(players, delegate(PhotonPlayer x, PhotonPlayer y) {
			return x.ID.CompareTo(y.ID);
		});

		// An empty player list sends the view back to team selection. The blocks below are then
		// skipped.
		if (players.Length <= 0) {
			SetDisplayType(DisplayType.TeamSelect);
		}
		if (players.Length > 0) {
			ExitGames.Client.Photon.Hashtable playerProps = players[0].customProperties;
			_hostTeamCache = JsonConvert.DeserializeObject<UserUnitData[]>(playerProps["team"] as string);
			_hostName = playerProps["name"] as string;
			_hostPlayerExp = Convert.ToInt32(playerProps["exp"]);
			_hostTeamDisplay.SetDisplayUnitCount(4);
			_hostTeamDisplay.SetDisplayTeam(_hostTeamCache);
			_hostTeamDisplay.TeamTitleTextMesh.doNotTranslate = true;
			_hostTeamDisplay.TeamTitleTextMesh.font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PassionOneFontData;
			_hostTeamDisplay.TeamTitleTextMesh.text = _hostName;
		}

		if (players.Length > 1) {
			_waitingForPlayerTitleGO.SetActive(false);
			_challengerTeamDisplay.gameObject.SetActive(true);

			ExitGames.Client.Photon.Hashtable playerProps = players[1].customProperties;
			_challengerTeamCache = JsonConvert.DeserializeObject<UserUnitData[]>(playerProps["team"] as string);
			_challengerName = playerProps["name"] as string;
			_challengerPlayerExp = Convert.ToInt32(playerProps["exp"]);
			_challengerTeamDisplay.SetDisplayUnitCount(4);
			_challengerTeamDisplay.SetDisplayTeam(_challengerTeamCache);
			_challengerTeamDisplay.TeamTitleTextMesh.doNotTranslate = true;
			_challengerTeamDisplay.TeamTitleTextMesh.font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PassionOneFontData;
			_challengerTeamDisplay.TeamTitleTextMesh.text = _challengerName;
		} else {
			_waitingForPlayerTitleGO.SetActive(true);
			_challengerTeamDisplay.gameObject.SetActive(false);
		}

		// Only the host gets the start button. Joiners instead see the wait-for-host text.
		if (_isHost) {
			_startBattleBtn.gameObject.SetActive(true);
		} else {
			_startBattleBtn.gameObject.SetActive(false);
			_waitForHostTextmesh.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Any Photon disconnect while the panel is showing returns it to the main view.
	/// </summary>
	void OnDisconnectedFromPhoton() {
		if (IsShowing) {
			SetDisplayType(DisplayType.Main);
		}
	}

	/// <summary>
	/// Host only, and only with at least two players in the room.
	/// </summary>
	void HandleStartBattleBtnOnClick() {
		if (!_isHost) {
			return;
		}

		if (PhotonNetwork.room.playerCount == 1) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Cannot start game with only 1 player", "Ok", null);
			return;
		}

		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Facilitating other players. Please wait!", null, null);
		tk2dUIAudioManager.Instance.Play(_startBattleSfx);

		// Hiding the room stops new joiners, and the PrepareStartDuelGame RPC shows a wait dialog
		// on the other client.
		PhotonNetwork.room.visible = false;
		_photonView.RPC("PrepareStartDuelGame", PhotonTargets.Others);

		// Delays setup by one round trip, converted from milliseconds. For example, 120 ms gives
		// 0.12 s, so the prepare RPC can arrive before StartDuelGame.
		ContinuationManager.Add(PhotonNetwork.networkingPeer.RoundTripTime / 1000f, () => {
			HostPrepareGame();
		});
	}

	/// <summary>
	/// Builds the duel setup from the host's view, stores it for the core game, sends it to the
	/// other client and starts the scene transition.
	/// </summary>
	void HostPrepareGame() {
		CoreGameSetup coreGameSetup = new CoreGameSetup();
		coreGameSetup.GameMode = GameModeEnum.Duel;
		// The seed comes from the server timestamp and travels inside the serialized setup, so
		// both clients run with the same seed.
		coreGameSetup.RandomSeed = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
		coreGameSetup.RoomName = PhotonNetwork.room.name;
		coreGameSetup.ChapterName = "Live Duel";
		coreGameSetup.TeamIdx = 1;

		PhotonPlayer[] players = PhotonNetwork.playerList;
		// The local player's position in Photon's player list becomes its player index. Team 2
		// units get the other index, 0 or 1.
		for (int i = 0; i < players.Length; i++) {
			if (players [i] == PhotonNetwork.player) {
				coreGameSetup.PlayerIdx = i;
				break;
			}
		}
		
		// Publishes the chosen index as the "playerIdx" player property, adding the key or
		// overwriting it.
		ExitGames.Client.Photon.Hashtable playerProps = PhotonNetwork.player.customProperties;
		if (!playerProps.ContainsKey("playerIdx")) {
			playerProps.Add("playerIdx", coreGameSetup.PlayerIdx);
			PhotonNetwork.SetPlayerCustomProperties(playerProps);
		} else {
			playerProps["playerIdx"] = coreGameSetup.PlayerIdx;
		}
		
		PhotonNetwork.SetPlayerCustomProperties(playerProps);

		coreGameSetup.Team1StartingUnits = _hostTeamCache;
		coreGameSetup.Team1UnitsPlayerIdx = new int[_hostTeamCache.Length];
		for (int i = 0; i < coreGameSetup.Team1UnitsPlayerIdx.Length; i++) {
			coreGameSetup.Team1UnitsPlayerIdx[i] = coreGameSetup.PlayerIdx;
		}

		coreGameSetup.Team2StartingUnits = _challengerTeamCache;
		coreGameSetup.Team2UnitsPlayerIdx = new int[_challengerTeamCache.Length];
		for (int i = 0; i < coreGameSetup.Team2UnitsPlayerIdx.Length; i++) {
			coreGameSetup.Team2UnitsPlayerIdx[i] = (coreGameSetup.PlayerIdx == 1) ? 0 : 1;
		}

		coreGameSetup.OpponentName = _challengerName;
		int lvl = 0;
		int exp = 0;
		UserProgress.CalculateCurLvlAndExp(_challengerPlayerExp, ref lvl, ref exp);
		coreGameSetup.OpponentLevel = lvl;
		CoreGameManager.Setup = coreGameSetup;

		CoreGameManager.IsLoadingSavedGame = false;

		// The receiving client turns this serialized setup into its own view in StartDuelGame.
		_photonView.RPC("StartDuelGame", PhotonTargets.Others, JsonConvert.SerializeObject(coreGameSetup));
		coreGameSetup.OpponentName = _challengerName;
		
		tk2dUIAudioManager.Instance.FadeBgm(1f);
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;

		if (GameGlobals.ActivateAnalytics) {
			if (_randomMatchmake) {
				// Analytics events tag the duel as random or hosted only when analytics are
				// enabled.
				GA.API.Design.NewEvent("Start Duel: Random");
				Mixpanel.SendEvent("Start Duel", new string[] { "Random" }, new object[] { true });
			} else {
				GA.API.Design.NewEvent("Start Duel:Host");
				Mixpanel.SendEvent("Start Duel", new string[] { "Host" }, new object[] { true });
			}
		}
	}

	/// <summary>
	/// Runs on non-host clients when the host presses start. It only shows a wait dialog until
	/// StartDuelGame arrives.
	/// </summary>
	[PunRPC]
	void PrepareStartDuelGame() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Host is starting the game. Please wait!", null, null);
	}
	
	/// <summary>
	/// Adopts the host's setup from the other side. It swaps TeamIdx 1 and 2 and PlayerIdx 0 and 1,
	/// names the cached host as opponent and computes that opponent's level from the cached exp.
	/// </summary>
	[PunRPC]
	void StartDuelGame(string coreGameSetupString, PhotonMessageInfo msg) {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("LIVE DUEL", "Game is starting!", null, null);

		CoreGameSetup coreGameSetup = JsonConvert.DeserializeObject<CoreGameSetup>(coreGameSetupString);
		coreGameSetup.TeamIdx = coreGameSetup.TeamIdx == 1 ? 2 : 1;
		coreGameSetup.OpponentName = _hostName;
		int lvl = 0;
		int exp = 0;
		UserProgress.CalculateCurLvlAndExp(_hostPlayerExp, ref lvl, ref exp);
		coreGameSetup.OpponentLevel = lvl;
		coreGameSetup.PlayerIdx = (coreGameSetup.PlayerIdx == 1) ? 0 : 1;
		ExitGames.Client.Photon.Hashtable playerProps = PhotonNetwork.player.customProperties;
		// Writes the flipped index into the local "playerIdx" property, matching what the host
		// publishes for itself.
		if (!playerProps.ContainsKey("playerIdx")) {
			playerProps.Add("playerIdx", coreGameSetup.PlayerIdx);
		} else {
			playerProps["playerIdx"] = coreGameSetup.PlayerIdx;
		}
		PhotonNetwork.player.SetCustomProperties(playerProps);
		CoreGameManager.Setup = coreGameSetup;
		
		// Uses the same scene transition as the host, with pausing disabled during the load.
		tk2dUIAudioManager.Instance.FadeBgm(1f);
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;

		if (GameGlobals.ActivateAnalytics) {
			if (_randomMatchmake) {
				GA.API.Design.NewEvent("Start Duel: Random");
				Mixpanel.SendEvent("Start Duel", new string[] { "Random" }, new object[] { true });
			} else {
				GA.API.Design.NewEvent("Start Duel:Challenger");
				Mixpanel.SendEvent("Start Duel", new string[] { "Challenger" }, new object[] { false });
			}
		}
	}
}
