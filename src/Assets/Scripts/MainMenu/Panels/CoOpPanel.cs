/*
 * Runs the co-op lobby screen: the player either hosts a Photon room for an adventure stage or a
 * battle tower stage, or picks a team and joins a host's room by typing the host's name. Every
 * participant first publishes its "team" JSON and "name" as Photon player properties.
 * UpdateUnitsListingInRoom reads those properties back into the five-slot _partyTeam and
 * _partyTeamPlayerIdx arrays and into the joined-room list. When the host presses start, a service
 * call is made after a short delay, and its completion handler builds a CoreGameSetup that is
 * sent, encrypted, to every other client through the StartCoOpGame RPC. AnimateIn must run first,
 * because it registers all button handlers and adds this object to PUN's message targets; without
 * that, none of the OnPhoton callbacks reach this panel.
 */
using ExitGames.Client.Photon;
using GA;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Displays the Co-op game menu panel.
/// </summary>
public class CoOpPanel : NonStackablePanel< CoOpPanel > {
	/// <summary>
	/// Text used to prefill the host name field. SetDisplayType copies it into the field only when
	/// entering JoinGameSelectTeam and the text is non-empty. Any edit to the field empties it
	/// again, so a stale prefill is not reapplied on a later visit. Being static, it is shared by
	/// every instance of the panel.
	/// </summary>
	public static string HostNameInputString = string.Empty;
	
	/// <summary>
	/// RPCs go out through this view; AnimateIn forces its viewID to 1 on first show.
	/// </summary>
	[SerializeField] PhotonView _photonView = null;
	
	[SerializeField] GameObject _mainNode = null;
	
	[SerializeField] GameObject _joinGameSelectTeam = null;
	
	[SerializeField] GameObject _joinedRoomNode = null;
	
	[SerializeField] tk2dUIItem _joinGameBtn = null;
	
	[SerializeField] TextMeshProTextInput _hostNameInput = null;
	
	[SerializeField] tk2dUIItem _selectedTeamSearchGameBtn = null;

	/// Components to allow browsing through different teams
	[SerializeField] tk2dUIItem _teamSelectLeftBtn = null;
	[SerializeField] tk2dUIItem _teamSelectRightBtn = null;
	[SerializeField] tk2dUIScrollableArea _teamSelectScrollableArea = null;
	[SerializeField] TeamPanelScrollItem _teamSelectScrollItemTemplate = null;
	
	/// <summary>
	/// Horizontal step between cloned team items, also used for the scroll lengths. For example,
	/// with a spacing of 400 and five teams, item 3 sits at x = 1200, the content length is 2000
	/// and the visible length is 400, so exactly one team fits in view.
	/// </summary>
	[SerializeField] int _teamSelectScrollItemXSpacing = 0;
	
	/// Components related to AEM or battle tower icons
	[SerializeField] tk2dSprite _chapterIcon = null;
	[SerializeField] TMPro.TextMeshPro _stageNameTextmesh = null;
	
	/// Components to display all joined players in the room
	[SerializeField] tk2dUIQuickScrollableArea _joinedRoomQuickScroll = null;
	
	[SerializeField] tk2dSlicedSprite _joinedRoomQuickScrollBg = null;
	
	[SerializeField] Transform _joinRoomQuickScrollBtmMaskTransform = null;
	
	/// Components related to starting the battle
	[SerializeField] tk2dUIItem _startBattleBtn = null;
	
	[SerializeField] TMPro.TextMeshPro _waitForHostTextmesh = null;
	
	[SerializeField] tk2dUIItem _worldChatBtn = null;
	
	[SerializeField] AudioClip _startBattleSfx = null;
	
	/// <summary>
	/// Sprites whose names get "_" plus the language name appended when the user's language is not
	/// English.
	/// </summary>
	[SerializeField] tk2dSprite[] _panelBtnTexts = null;
	
	/// <summary>
	/// Guards the one-time event wiring in AnimateIn. OnDestroy unsubscribes only when this is set.
	/// </summary>
	bool _isInitialised = false;
    
	/// <summary>
	/// Read by the back button, the Photon callbacks and the team-select scroll coroutine to decide
	/// what to do next.
	/// </summary>
	DisplayType _curDisplayType = DisplayType.Main;

    /// <summary>
    /// Set to true by HandleHostFinishBattleTowerSelection and to false by the join button;
    /// otherwise it changes only through the public setter. It decides whether the room shows the
    /// start button and whether the back button leaves the room.
    /// </summary>
    bool _isHost = false;
    public bool IsHost {
        get { return _isHost; }
        set { _isHost = value; }
    }

    public TextMeshProTextInput HostNameInput {
        get { return _hostNameInput; }
    }

	/// <summary>
	/// Activates exactly one of the three nodes and records the choice. Any value other than Main
	/// or JoinGameSelectTeam is treated as Room. Entering team select re-runs SetupTeamSelect each
	/// time, which also restarts the scroll coroutine.
	/// </summary>
	public void SetDisplayType( DisplayType type ) {
		if( type == DisplayType.Main ) {
			_mainNode.SetActive( true );
			_joinedRoomNode.SetActive( false );
			_joinGameSelectTeam.SetActive( false );
		} else if( type == DisplayType.JoinGameSelectTeam ) {
			_mainNode.SetActive( false );
			_joinedRoomNode.SetActive( false );
			_joinGameSelectTeam.SetActive( true );
			SetupTeamSelect();
			
			// Continue with searching for the game
			if( !string.IsNullOrEmpty( HostNameInputString ) ) {
				_hostNameInput.Text = HostNameInputString;
			}
		} else { // joined room
			_mainNode.SetActive( false );
			_joinedRoomNode.SetActive( true );
			_joinGameSelectTeam.SetActive( false );
		}
		_curDisplayType = type;
	}

    /// <summary>
    /// Publishes the given team, the user name and playerIdx 0 as local player properties. This
    /// happens before the room exists, so the properties are already present when
    /// UpdateUnitsListingInRoom reads them. The method then restarts the battle tower hosting
    /// coroutine.
    /// </summary>
    public void HandleHostFinishBattleTowerSelection( UserUnitData[] team ) {     
        ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();
        
        // Set the custom properties        
        string teamStr = Newtonsoft.Json.JsonConvert.SerializeObject( team );
        customProperties.Add( "team", teamStr );            
        customProperties.Add( "name", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name );
        customProperties.Add( "playerIdx", 0 );
        
        PhotonNetwork.SetPlayerCustomProperties( customProperties );
        
        // Kills an unfinished earlier host job, so two coroutines never race to create the same
        // room.
        if( _hostGameJob != null && !_hostGameJob.Completed ) {
            _hostGameJob.Kill();
        }
        
        _isHost = true;
        _coOpType = CoOpType.BattleTower;
		_hostGameJob = Job.Make( HostBattleTowerCoroutine() );
    }

    /// <summary>
    /// Works like the battle tower path, but takes the team from PreBattlePanel and runs
    /// HostGameCoroutine. It leaves _isHost as it is.
    /// </summary>
    public void HandleHostFinishPrebattleSelection(  ) {        
        ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();
       
        // Set the custom properties        
        string teamStr = Newtonsoft.Json.JsonConvert.SerializeObject( SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.UserTeam );
        customProperties.Add( "team", teamStr );            
        customProperties.Add( "name", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name );
        customProperties.Add( "playerIdx", 0 );
        
        PhotonNetwork.SetPlayerCustomProperties( customProperties );
        
        if( _hostGameJob != null && !_hostGameJob.Completed ) {
            _hostGameJob.Kill();
        }
        
        _coOpType = CoOpType.AdvNEvents;
		_hostGameJob = Job.Make( HostGameCoroutine() );
    }

	/// <summary>
	/// Checks, in order, that the shown team has a unit, that the host name has at least four
	/// characters and that it is not the user's own name. Each failure opens a dialog and stops. On
	/// success it publishes the team and name and restarts the room search.
	/// </summary>
	public void HandleFinishJoinGameTeamSelection() {	
		// Do not allow players to choose 0 units
		UserUnitData[] units = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam( _curTeamShown );
		// Breaks at the first non-null slot. The dialog appears only when the loop reaches the
		// last index with every slot null. For example, [null, null, u, null] breaks at x = 2.
		for( int x = 0; x < units.Length; x++ ) {
			if( units[ x ] != null ) {
				break;
			}
			
			if( x == units.Length - 1 ) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "Battle", "Bring some units along to battle!", "Ok", null, true, false );
				return;
			}
		}
		
		// "abc" is rejected and "abcd" passes; the dialog text matches this, since four characters
		// is more than three.
		if( _hostNameInput.Text.Length < 4 ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Host's username should be more than 3 characters long.", "Ok", null, true, false );
			return;
		}
		
		// string.Equals here compares ordinally and case-sensitively, so "Bob" typed by the user
		// "bob" passes this check.
		if( _hostNameInput.Text.Equals( SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name ) ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "You cannot join your own game.", "Ok", null, true, false );
			return;
		}
		
		// No "playerIdx" is set for a joiner here. StartCoOpGame writes it once the host sends the
		// setup.
		ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();
		
		// Set the custom properties		
		string teamStr = Newtonsoft.Json.JsonConvert.SerializeObject( SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam( _curTeamShown ) );
		customProperties.Add( "team", teamStr );			
		customProperties.Add( "name", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name );
		
		PhotonNetwork.SetPlayerCustomProperties( customProperties );
		
		if( _searchForGamesJob != null && !_searchForGamesJob.Completed ) {
			_searchForGamesJob.Kill();
		}
		_searchForGamesJob = Job.Make( SearchForGamesCoroutine() );
	}

	/// <summary>
	/// The base animation runs on every call. The block below runs only on the first call and wires
	/// handlers, Photon message delivery and layout tweaks, so repeated calls never subscribe
	/// twice.
	/// </summary>
	public override void AnimateIn( float offset = 0 ) {
		base.AnimateIn( offset );
		if( !_isInitialised ) {
			_isInitialised = true;
			
			// IMPORTANT: must use 1 so it works for android/ios
			_photonView.viewID = 1;
			
			if( SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English ) {			
				for( int x = 0; x < _panelBtnTexts.Length; x++ ) {
					_panelBtnTexts[ x ].SetSprite( _panelBtnTexts[ x ].CurrentSprite.name + "_" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString() );
				}
			}
			
			_backBtn.OnClick += HandleOnBackBtnClick;
			_joinGameBtn.OnClick += HandleJoinGameBtnOnClick;
			_selectedTeamSearchGameBtn.OnClick += HandleFinishJoinGameTeamSelection;
			
			_startBattleBtn.OnClick += HandleStartBattleBtnOnClick;
			
			_joinedRoomQuickScroll.Initialise();
			_joinedRoomQuickScroll.OnUpdateScrollItem += HandleOnUpdateJoinedRoomScrollItem;
						
			// PUN calls methods such as OnPhotonPlayerConnected and OnPhotonJoinRoomFailed only on
			// objects in SendMonoMessageTargets. The set is created if absent, and then this
			// object is added.
			if( PhotonNetwork.SendMonoMessageTargets == null ) {
				PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
			}
			PhotonNetwork.SendMonoMessageTargets.Add( gameObject );
			SolvaraMonoSingleton<UserDataService>.Instance.OnStartCoOpGameComplete += HandleOnStartCoOpGameComplete;
			
			// For devices with weird aspect ratio
			if( ( tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width ) > 1.75f ) {
				_joinedRoomQuickScroll.ScrollableArea.VisibleAreaLength += 240;
				Vector2 dimensions = _joinedRoomQuickScrollBg.dimensions;
				dimensions.y += 240;
				_joinedRoomQuickScrollBg.dimensions = dimensions;
				
				_joinRoomQuickScrollBtmMaskTransform.Translate( 0, -240, 0, Space.Self );
				_startBattleBtn.transform.Translate( 0, -240, 0, Space.Self );
				_waitForHostTextmesh.transform.Translate( 0, -240, 0, Space.Self );
			}		
			
			_worldChatBtn.OnClick += () => {
				SolvaraMonoSingleton<ChatInterface>.Instance.OpenFullFrame();
			};
			
			// Reset the prefilled input
			_hostNameInput.OnTextChange += ( TextMeshProTextInput a ) => {
				HostNameInputString = string.Empty;
			};
		}
	}

	/// <summary>
	/// Disconnects before animating out, so closing the panel also ends the Photon session and
	/// empties the party.
	/// </summary>
	public override void AnimateOut( bool setInactiveAfterAnimateOut ) {
		Disconnect();
		base.AnimateOut( setInactiveAfterAnimateOut );
	}

	/// <summary>
	/// Unsubscribes only what AnimateIn subscribed. The service is reached through Reference, and
	/// only when that reference is set.
	/// </summary>
	protected override void OnDestroy() {
		if( _isInitialised ) {
			if( SolvaraMonoSingleton<UserDataService>.Reference ) {
				SolvaraMonoSingleton<UserDataService>.Reference.OnStartCoOpGameComplete -= HandleOnStartCoOpGameComplete;
			}
			PhotonNetwork.SendMonoMessageTargets.Remove(this.gameObject);
		}
		base.OnDestroy();
	}
	
	/// <summary>
	/// Joining always makes this client a non-host before it shows team selection.
	/// </summary>
	void HandleJoinGameBtnOnClick() {
		_isHost = false;
		SetDisplayType( DisplayType.JoinGameSelectTeam );
	}
	
	/// <summary>
	/// From Main, the panel closes. From team select, it returns to Main. From Room, a host reopens
	/// the stage selection panel that matches _coOpType while staying in the room; a joiner leaves
	/// the room and goes back to team select.
	/// </summary>
	void HandleOnBackBtnClick() {
		if( _curDisplayType == DisplayType.Main ) {
			AnimateOut( true );
		} else if( _curDisplayType == DisplayType.JoinGameSelectTeam ) {
			SetDisplayType( DisplayType.Main );
		} else if( _curDisplayType == DisplayType.Room ) {
			if( _isHost ) {
                if( _coOpType == CoOpType.AdvNEvents ) {
				    SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn();
                } else {
                    SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.AnimateIn(); 
                }
			} else {
				LeaveRoom();
				SetDisplayType( DisplayType.JoinGameSelectTeam );
			}
		}
	}

	/// Team Selction-------------
	bool _teamSelectorInitialised = false;
	/// <summary>
	/// One item per team. Slot 0 is the template itself and the rest are clones.
	/// </summary>
	TeamPanelScrollItem[] _scrollItems = new TeamPanelScrollItem[ GameGlobals.NumTeamsTotal ];
	/// <summary>
	/// The first call clones the template into a horizontal strip and sets the scroll lengths.
	/// Every call then resets the view to the user's active team, redraws all items and starts the
	/// magnet coroutine.
	/// </summary>
	void SetupTeamSelect() {
		if( !_teamSelectorInitialised ) {
			_teamSelectorInitialised = true;
			_teamSelectLeftBtn.OnDown += OnLeftBtnClick;
			_teamSelectRightBtn.OnDown += OnRightBtnClick;
			
			_scrollItems[ 0 ] = _teamSelectScrollItemTemplate;
			for( int x = 1; x < GameGlobals.NumTeamsTotal; x++ ) {
				TeamPanelScrollItem scrollItem = Instantiate( _teamSelectScrollItemTemplate ) as TeamPanelScrollItem;
				scrollItem.transform.parent = _teamSelectScrollItemTemplate.transform.parent;
				// Item x is placed at x times the spacing on the template's own y and z, under the
				// same parent.
				scrollItem.transform.localPosition = new Vector3( x * _teamSelectScrollItemXSpacing, 
					_teamSelectScrollItemTemplate.transform.localPosition.y,
					_teamSelectScrollItemTemplate.transform.localPosition.z );
				_scrollItems[ x ] = scrollItem;
			}
			
			_teamSelectScrollableArea.ContentLength = GameGlobals.NumTeamsTotal * _teamSelectScrollItemXSpacing;
			_teamSelectScrollableArea.VisibleAreaLength = _teamSelectScrollItemXSpacing;
		}
		
		_curTeamShown = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex;
		// Maps the team index onto 0..1. For example, team 2 of 5 gives 2 / 4 = 0.5.
		_scrollPercent = (float)_curTeamShown / (float)( GameGlobals.NumTeamsTotal - 1 );
		_teamSelectScrollableArea.SetScrollPercentWithoutEvent( _scrollPercent );
		
		for( int x = 0; x < _scrollItems.Length; x++ ) {
			// Each item shows four unit slots and the team whose index matches its position.
			_scrollItems[ x ].SetDisplayUnitCount( 4 );
			_scrollItems[ x ].SetDisplayTeam( x );
		}
		
		StartCoroutine( MagnetScrollableAreaCoroutine() );
	}

	int _curTeamShown = 0;
	/// <summary>
	/// Only the target index and percent change here. The coroutine glides the scroll there on the
	/// following frames.
	/// </summary>
	void OnRightBtnClick() {
		_curTeamShown++;
		_curTeamShown = Mathf.Clamp( _curTeamShown, 0, GameGlobals.NumTeamsTotal - 1 );
		_scrollPercent = (float)_curTeamShown / (float)( GameGlobals.NumTeamsTotal - 1 );
	}
	void OnLeftBtnClick() {
		_curTeamShown--;
		_curTeamShown = Mathf.Clamp( _curTeamShown, 0, GameGlobals.NumTeamsTotal - 1 );
		_scrollPercent = (float)_curTeamShown / (float)( GameGlobals.NumTeamsTotal - 1 );
	}
	
	/// <summary>
	/// Hides the right arrow on the last team and the left arrow on the first.
	/// </summary>
	void SetLeftRightBtnActive() {
		_teamSelectRightBtn.gameObject.SetActive( _curTeamShown + 1 < GameGlobals.NumTeamsTotal );
		_teamSelectLeftBtn.gameObject.SetActive( _curTeamShown > 0 );
	}

	float _scrollPercent = 0;
	/// <summary>
	/// A zero vector means no press is in progress. The coroutine records the start of a drag only
	/// while this is zero.
	/// </summary>
	Vector2 _touchInitPosition = Vector2.zero;
	int _initCurTeamShown = 0;
	Vector2 _lastTouchPosition = Vector2.zero;
	/// <summary>
	/// Runs once per frame while the panel shows team select. While pressed, it snaps _curTeamShown
	/// to the nearest index under the scroll. After release, a long enough swipe that stayed on the
	/// same index moves one step, and the scroll then eases toward the target percent.
	/// </summary>
	System.Collections.IEnumerator MagnetScrollableAreaCoroutine() {
		// Real work starts on the next frame.
		yield return null;
		while( IsShowing && _curDisplayType == DisplayType.JoinGameSelectTeam ) {
			SetLeftRightBtnActive();
			
			// Implement Magnet slicky scroll
			if( _teamSelectScrollableArea.backgroundUIItem.IsPressed ) {			
				// For example, with five teams a scroll value of 0.6 gives round(2.4) = 2, so the
				// target percent becomes 0.5.
				_curTeamShown = Mathf.RoundToInt( _teamSelectScrollableArea.Value * ( GameGlobals.NumTeamsTotal - 1 ) );
				_scrollPercent = (float)_curTeamShown / (float)( GameGlobals.NumTeamsTotal - 1 );
				
				// First time pressed
				if( _touchInitPosition == Vector2.zero ) {
					_initCurTeamShown = _curTeamShown;
					_touchInitPosition = Input.mousePosition; 
					_lastTouchPosition = Input.mousePosition;
				}
				
				_lastTouchPosition = Input.mousePosition;
			} else {				
				// After released, decide which index to scroll to
				if( _initCurTeamShown == _curTeamShown ) {
					// Check to the left
					if( _lastTouchPosition.x - _touchInitPosition.x < -Screen.width * 0.15f ) {
						_curTeamShown++;
						_curTeamShown = Mathf.Min( _curTeamShown, GameGlobals.NumTeamsTotal - 1 );
						_scrollPercent = (float)_curTeamShown / (float)( GameGlobals.NumTeamsTotal - 1 );
					} else if( _lastTouchPosition.x - _touchInitPosition.x > Screen.width * 0.15f ) {
						_curTeamShown--;
						_curTeamShown = Mathf.Max( _curTeamShown, 0 );
						_scrollPercent = (float)_curTeamShown / (float)( GameGlobals.NumTeamsTotal - 1 );
					}
				}
				
				// Clears the sentinel so the next press records a fresh start. Vector3.zero
				// converts implicitly to Vector2.
				_touchInitPosition = Vector3.zero;
				_lastTouchPosition = Vector3.zero;
				// Zeroing the swipe velocity keeps the scroll area's own momentum from fighting
				// the easing below.
				_teamSelectScrollableArea.SwipeScrollingVelocity = 0;
				// Moves a fraction of the way each frame. At 60 fps the factor is about 0.117, so
				// a value of 0.3 heading to 0.5 becomes about 0.323.
				_teamSelectScrollableArea.SetScrollPercentWithoutEvent( Mathf.Lerp( _teamSelectScrollableArea.Value, _scrollPercent, Time.deltaTime * 7 ) );
			}
			
			yield return null;
		}
	}
	
	/// Joining and leaving Room--------------
	void LeaveRoom() {
		if( PhotonNetwork.room != null ) {
			PhotonNetwork.LeaveRoom();
			
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Disconnecting.\nPlease wait...", null, null, true, false );
			float animateInTime = Time.timeSinceLevelLoad;
			ContinuationManager.Add( () => { return PhotonNetwork.room == null && Time.timeSinceLevelLoad - animateInTime > 0.7f; }, () => {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut();
			} );
		}
	}
	
	/// <summary>
	/// Always empties the party slots. It disconnects only when connected and not already
	/// disconnecting, and the dialog closes once the state reaches Disconnected and 0.7 seconds
	/// have passed.
	/// </summary>
	void Disconnect() {
		Array.Clear( _partyTeam, 0, _partyTeam.Length );
		
		if( PhotonNetwork.connected && PhotonNetwork.connectionState != ConnectionState.Disconnecting ) {
			PhotonNetwork.Disconnect();
			
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Disconnecting.\nPlease wait...", null, null, true, false );
			float animateInTime = Time.timeSinceLevelLoad;
			ContinuationManager.Add( () => { return PhotonNetwork.connectionState == ConnectionState.Disconnected && Time.timeSinceLevelLoad - animateInTime > 0.7f; }, () => {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut();
			} );
		}
	}
	
	/// <summary>
	/// One entry per joined-room row, five in all, filled by UpdateUnitsListingInRoom and handed to
	/// the game setup as Team1StartingUnits. _partyTeamPlayerIdx holds the owning player for each
	/// slot, with 0 for the host and for empty slots.
	/// </summary>
	UserUnitData[] _partyTeam = new UserUnitData[ 5 ];
	int[] _partyTeamPlayerIdx = new int[ 5 ];
    /// <summary>
    /// Kept so a new request can kill an unfinished hosting or search coroutine before starting
    /// another.
    /// </summary>
    private Job _hostGameJob;
    private Job _searchForGamesJob;

	
	/// <summary>
	/// Connects if needed and waits up to 10 seconds. It then waits for the lobby for up to 10
	/// seconds, or until the peer reports Disconnected. Next it creates a room of up to five
	/// players, described by stage and chapter properties, and waits until the client is inside. On
	/// success it shows the room.
	/// </summary>
	System.Collections.IEnumerator HostGameCoroutine() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
		float t = Time.timeSinceLevelLoad;
		
		// Connect to photon-------
		if( !PhotonNetwork.connected ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Connecting to server...", null, null, true, false );
			
			// Connect to photon
			PhotonNetwork.playerName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			PhotonNetwork.ConnectUsingSettings( GameGlobals.PhotonBuildString );
			
			// Wait till we recieve response from photone saying we've connected
			while( !PhotonNetwork.connectedAndReady && Time.timeSinceLevelLoad - t < 10 ) {
				yield return null;
			}
			
			// No response from photon, display error
			if( !PhotonNetwork.connectedAndReady ) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Fail to join server!", "Ok", null, true, false );
				yield break;
			}
		}
		
		// Wait for player to be authenticated
		t = Time.timeSinceLevelLoad;
		// Refreshes the dialog text every frame until the peer is inside the lobby.
		while( !PhotonNetwork.networkingPeer.insideLobby ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Connected!\nAuthenticating...", null, null, true, false );
			yield return null;
			
			// Wait for this state, cause sometimes it doens't geta caught
			// because we have another state of the connection === DisconnectingFromMasterServer
			if( PhotonNetwork.connectionStateDetailed == PeerState.Disconnected || Time.timeSinceLevelLoad - t > 10 ) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Fail to join server!", "Ok", null, true, false );
				yield break;
			}
		}
		
		// Create game-------------
		t = Time.timeSinceLevelLoad;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Creating room...", null, null, true, false );
		
		RoomOptions options = new RoomOptions();
		options.maxPlayers = 5;
		
		ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
		// Flattens the chapter name to one line and puts the stage on a second line. For example,
		// chapter "Forest\nRuins" with stage "1-3" gives "Forest Ruins\n1-3".
		string stageNChapterName = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData.Name.Replace( '\n', ' ' ) + "\n" + SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData.Name;
		ht.Add( "stageNChapterName", stageNChapterName );
		AdventureMapNode chapterBtn = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode( 
			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.WorldData.Id, 
			AdvMapNodeType.AdventureChapter, 
			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData.Id  );
		// The icon property is added only when the adventure map has a node for this chapter.
		// UpdateUnitsListingInRoom skips missing keys.
		if( chapterBtn != null ) {
			ht.Add( "chapterIcon", chapterBtn.IconSprite.CurrentSprite.name );
		}
		
		options.customRoomProperties = ht;
		options.isVisible = true;
		
		// Naming the room after the user name plus "coop" is what lets a joiner reach it by typing
		// that user name.
		PhotonNetwork.CreateRoom( SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name + "coop", options, null );
		
		// Closing the dialog also ends the wait, as does the 10-second limit.
		while( !PhotonNetwork.inRoom && SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing && 
			Time.timeSinceLevelLoad - t < 10 ) {
			yield return null;
		}
		
		// On failure the dialog is left as it is. OnPhotonCreateRoomFailed may already have put an
		// error in it.
		if( !PhotonNetwork.inRoom ) {
			yield break;
		}
		
		// SUCCESS
		if( !IsShowing ) { AnimateIn(); }
		SetDisplayType( DisplayType.Room );
		
		// Update display
		UpdateUnitsListingInRoom();	
		
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut();
	}
    
	/// <summary>
	/// Decides which selection panel the back button reopens and which start path
	/// HandleStartBattleBtnOnClick takes.
	/// </summary>
	private CoOpType _coOpType = CoOpType.AdvNEvents;
	/// <summary>
	/// Follows the same steps as HostGameCoroutine, except that the lobby wait has no time limit,
	/// the room holds two players, and the room advertises "coOpType" so every client lays out the
	/// battle tower party.
	/// </summary>
	System.Collections.IEnumerator HostBattleTowerCoroutine() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
		float t = Time.timeSinceLevelLoad;
		
		// Connect to photon-------
		if( !PhotonNetwork.connected ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Connecting to server...", null, null, true, false );
			
			// Connect to photon
			PhotonNetwork.playerName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			PhotonNetwork.ConnectUsingSettings( GameGlobals.PhotonBuildString );
			
			// Wait till we recieve response from photone saying we've connected
			while( !PhotonNetwork.connectedAndReady && Time.timeSinceLevelLoad - t < 10 ) {
				yield return null;
			}
			
			// No response from photon, display error
			if( !PhotonNetwork.connectedAndReady ) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Fail to join server!", "Ok", null, true, false );
				yield break;
			}
		}
		
		// Wait for player to be authenticated
		while( !PhotonNetwork.networkingPeer.insideLobby ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Connected!\nAuthenticating...", null, null, true, false );
			yield return null;
	
			// Wait for this state, cause sometimes it doens't geta caught
			// because we have another state of the connection === DisconnectingFromMasterServer
			if( PhotonNetwork.connectionStateDetailed == PeerState.Disconnected ) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Fail to join server!", "Ok", null, true, false );
				yield break;
			}
		}
		
		t = Time.timeSinceLevelLoad;
		// Create game-------------
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Creating room...", null, null, true, false );
		
		RoomOptions options = new RoomOptions();
		options.maxPlayers = 2;
		
		ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
		string stageNChapterName = "Battle Tower Stage " + 
			SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
		ht.Add( "stageNChapterName", stageNChapterName );
		ht.Add( "chapterIcon", "iconBattleTower" );
		// UpdateUnitsListingInRoom reads this back with an int cast. Rooms without the key are
		// treated as AdvNEvents.
		ht.Add( "coOpType", CoOpType.BattleTower );
		
		options.customRoomProperties = ht;
		options.isVisible = true;
		
		PhotonNetwork.CreateRoom( SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name + "coop", options, null );
		
		while( !PhotonNetwork.inRoom && SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing && 
			Time.timeSinceLevelLoad - t < 10 ) {
			yield return null;
		}
		
		if( !PhotonNetwork.inRoom ) {
			yield break;
		}
		
		// SUCCESS
		if( !IsShowing ) { AnimateIn(); }
		SetDisplayType( DisplayType.Room );		

		// Update display
		UpdateUnitsListingInRoom();
		
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut();
	}
	
	/// <summary>
	/// Called by PUN through the message targets. It only changes the dialog text, and the hosting
	/// coroutine then exits because the client never entered a room.
	/// </summary>
	void OnPhotonCreateRoomFailed( object[] codeAndMsg ) {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Failed to create room", "Ok", null, true, false );
	}
	
	/// <summary>
	/// Shows the panel if needed, connects with a 10-second limit, waits for the lobby and joins
	/// the room named after the typed host name plus "coop". A room that has been hidden is left at
	/// once; the host hides its room when the battle starts, so a game already under way cannot be
	/// joined.
	/// </summary>
	System.Collections.IEnumerator SearchForGamesCoroutine() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
		if( !IsShowing ) { AnimateIn(); }
		float t = Time.timeSinceLevelLoad;
		
		// Connect to photon-------
		if( !PhotonNetwork.connected ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Connecting to server...", null, null, true, false );
			
			PhotonNetwork.playerName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
			PhotonNetwork.ConnectUsingSettings( GameGlobals.PhotonBuildString );
			
			// Wait till we recieve response from photone saying we've connected
			while( !PhotonNetwork.connectedAndReady && Time.timeSinceLevelLoad - t < 10 ) {
				yield return null;
			}
			
			// No response from photon, display error
			if( !PhotonNetwork.connectedAndReady ) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Fail to join server!", "Ok", null, true, false );
				yield break;
			}
		}
		
		// Wait for player to be recognised by server
		while( !PhotonNetwork.networkingPeer.insideLobby ) {
			yield return null;
		}
		
		/// Join game
		/// Take extra in case
		t = Time.timeSinceLevelLoad;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Connected! Looking for host...", null, null, true, false );
		PhotonNetwork.JoinRoom( _hostNameInput.Text + "coop" );
		while( !PhotonNetwork.inRoom && SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing && 
			Time.timeSinceLevelLoad - t < 10 ) {
			yield return null;
		}
		
		if( !PhotonNetwork.inRoom ) {
			yield break;
		}
		
		// Check if room is visible
		if( !PhotonNetwork.room.visible ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Unable to join room", "Ok", null, true, false );
			PhotonNetwork.LeaveRoom();
			yield break;
		}
		
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut();
		
		// SUCCESS
		if( !IsShowing ) { AnimateIn(); }
		SetDisplayType( DisplayType.Room );

		// Update display
		UpdateUnitsListingInRoom();
	}
	
	/// <summary>
	/// Shows the server's message from index 1 when PUN supplies one, and a generic text otherwise.
	/// </summary>
	void OnPhotonJoinRoomFailed( object[] codeAndMsg ) {
		if( codeAndMsg != null && codeAndMsg.Length > 1 ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", codeAndMsg[ 1 ].ToString(), "Ok", null, true, false );
		} else {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Unable to join room", "Ok", null, true, false );
		}
	}
	
	/// <summary>
	/// Rebuilds the list each time someone enters, but only while the room view is shown.
	/// </summary>
	void OnPhotonPlayerConnected( PhotonPlayer newPlayer ) {
		if( _curDisplayType != DisplayType.Room ) return;
		UpdateUnitsListingInRoom();
	}
	
	void OnPhotonPlayerDisconnected( PhotonPlayer otherPlayer ) {
		if( _curDisplayType != DisplayType.Room ) return;
		
		// If the host leaves, every remaining client leaves too, returns to Main and is told why.
		// Other departures just rebuild the list.
		if( otherPlayer.isMasterClient ) {
			PhotonNetwork.LeaveRoom();
			SetDisplayType( DisplayType.Main );
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "The host has left the game.", "Ok", null, true, false );
		} else {
			UpdateUnitsListingInRoom();
		}
	}
	
	/// <summary>
	/// Any change of master client is treated as the host having left.
	/// </summary>
	void OnMasterClientSwitched( PhotonPlayer masterPlayer ) {
		if( _curDisplayType != DisplayType.Room ) return;
		PhotonNetwork.LeaveRoom();
		SetDisplayType( DisplayType.Main );
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "The host has left the game.", "Ok", null, true, false );
	}
	
	/// <summary>
	/// Fills the stage name and icon from the room properties, then rebuilds all five rows and the
	/// party arrays from each player's "team" and "name" properties. Finally it shows the start
	/// button to the host or the waiting text to a joiner.
	/// </summary>
	void UpdateUnitsListingInRoom() {
		/// Update stage-------
		string str = null;
		object obj = null;
		PhotonNetwork.room.customProperties.TryGetValue( "stageNChapterName", out obj );
		if( obj != null ) {
			str = obj as string;
			if( str != null ) {
				_stageNameTextmesh.text = str;
			}
		}
		
		obj = null;
		PhotonNetwork.room.customProperties.TryGetValue( "chapterIcon", out obj );
		if( obj != null ) {
			str = obj as string;
			if( str != null ) {
				_chapterIcon.SetSprite( str );
			}
		}
		
		CoOpType coOpType = CoOpType.AdvNEvents;
		obj = null;
		PhotonNetwork.room.customProperties.TryGetValue( "coOpType", out obj );
		if( obj != null ) {
			// Photon carries the enum back as a boxed integer, so it is unboxed to int before the
			// conversion.
			coOpType = (CoOpType)(int)obj;
		}
		
		/// Update joined player list------
		// Sort via playerID
		PhotonPlayer[] playerArray = PhotonNetwork.playerList;
		// Photon actor IDs grow in join order, so sorting by ID puts the room creator first and
		// gives every client the same order.
		Array.Sort( playerArray, ( PhotonPlayer x, PhotonPlayer y ) => {  
			return x.ID.CompareTo( y.ID );  
		} );
		
	
		// Both arrays are cleared first, so slots nobody fills stay null and owned by player 0.
		for( int x = 0; x < _partyTeam.Length; x++ ) {
			_partyTeam[ x ] = null;
			_partyTeamPlayerIdx[ x ] = 0;
		}
		
		// Players share the five slots round-robin: player a takes slots a, a+n, a+2n and so on,
		// using unit yy of their team. With two players, P1 fills slots 0, 2 and 4 and P2 fills
		// slots 1 and 3. With three players, P1 gets 0 and 3, P2 gets 1 and 4, and P3 gets 2.
		if( coOpType == CoOpType.AdvNEvents ) {
			for( int a = 0; a < playerArray.Length; a++ ) {
				ExitGames.Client.Photon.Hashtable customProperties = playerArray[ a ].customProperties;
				
				// Inverse string to Json and then into an array of userunitdata
				UserUnitData[] playerTeam = JsonConvert.DeserializeObject<UserUnitData[]>( customProperties[ "team" ] as string );
				
				string userName = customProperties[ "name"] as string;
				
				int yy = 0;
				for( int x = a; x < 5; x += playerArray.Length, yy++ ) {
					UserUnitData userData = null;
					CoOpPanelJoinedRoomPlayerScrollItem scrollItem = _joinedRoomQuickScroll.ScrollListItemInstances[ x ] 
						as CoOpPanelJoinedRoomPlayerScrollItem;

					// yy reaches 4 only when one player is alone, at slot 4.
					if( yy < 4 ) {
						// A lone host fills slot 0 only, and the other rows say they are waiting.
						if( playerArray.Length == 1 && x > 0 ) {
							scrollItem.PlayerCountTextMesh.text = string.Empty;
							scrollItem.PlayerCountTextMesh.color = Color.white;
							scrollItem.UsernameTextMesh.text = "Waiting for players...";
							scrollItem.UsernameTextMesh.color = new Color( 0.9f, 0.9f, 0.9f );
						} else {					
							// A null entry in the player's team leaves the slot empty, and the
							// code below shows a blank icon for it.
							userData = playerTeam[ yy ];
							_partyTeam[ x ] = userData;
							scrollItem.PlayerCountTextMesh.text = "P" + ( a + 1 );
							scrollItem.PlayerCountTextMesh.color = SolvaraColor.PlayersColor[ a ];
							scrollItem.UsernameTextMesh.text = userName;
							scrollItem.UsernameTextMesh.color = SolvaraColor.PlayersColor[ a ];
						}
					} else {
						if( playerArray.Length == 1 && x > 0 ) {
							scrollItem.PlayerCountTextMesh.text = string.Empty;
							scrollItem.PlayerCountTextMesh.color = Color.white;
							scrollItem.UsernameTextMesh.text = "Waiting for players..";
							scrollItem.UsernameTextMesh.color = new Color( 0.9f, 0.9f, 0.9f );
						} else {
							scrollItem.PlayerCountTextMesh.text = string.Empty;
							scrollItem.UsernameTextMesh.text = string.Empty;
						}
					}
					
					// Set array for player on that uniem idx
					if( userData != null ) {
						_partyTeamPlayerIdx[ x ] = a;
						
						// Set icon
						tk2dSpriteCollectionData iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit( userData.UnitNum );
						scrollItem.Icon.SetSprite( iconCollection, userData.UnitNum.ToString() );
						
						// Set lvl
						UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData( userData.UnitNum );
						// The level shown is computed from the unit's experience curve and level
						// cap.
						scrollItem.UnitLvlTextMesh.text = "LV " + userData.CalculateCurLvl( unitData.ExpCurve, unitData.MaxLvl );
					} else {
						_partyTeamPlayerIdx[ x ] = 0;
						
						// Remove icon
						tk2dSpriteCollectionData iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit( 1 );
						scrollItem.Icon.SetSprite( iconCollection, "blank" );
						
						// Remove Lvl
						scrollItem.UnitLvlTextMesh.text = string.Empty;
					}
				}
			}
		} else {
			// For battle tower
			ExitGames.Client.Photon.Hashtable customProperties = playerArray[ 0 ].customProperties;
			string host_userName = customProperties[ "name"] as string;
			UserUnitData[] host_UserUnitDataArray = JsonConvert.DeserializeObject<UserUnitData[]>( customProperties[ "team" ] as string );
			
			string companion_userName = null;
			UserUnitData companion_UserUnitDataArray = null;
			if( playerArray.Length > 1 ) {
				customProperties = playerArray[ 1 ].customProperties;
				companion_userName = customProperties[ "name"] as string;
				UserUnitData[] companion_UserUnitDataArray1 = JsonConvert.DeserializeObject<UserUnitData[]>( customProperties[ "team" ] as string );
				
				// Find the first unit with a valid mongo id
				for( int x = 0; x < companion_UserUnitDataArray1.Length; x++ ) {
					if( companion_UserUnitDataArray1[ x ] == null ) continue;
					
					companion_UserUnitDataArray = companion_UserUnitDataArray1[ x ];
					break;
				}
			}
			
			for( int x = 0; x < 5; x++ ) {
				UserUnitData userData = null;
				CoOpPanelJoinedRoomPlayerScrollItem scrollItem = _joinedRoomQuickScroll.ScrollListItemInstances[ x ] 
					as CoOpPanelJoinedRoomPlayerScrollItem;
				
				if( x == 4 ) {
					if( companion_userName == null ) {
						scrollItem.PlayerCountTextMesh.text = string.Empty;
						scrollItem.PlayerCountTextMesh.color = Color.white;
						scrollItem.UsernameTextMesh.text = "Waiting for players...";
						scrollItem.UsernameTextMesh.color = new Color( 0.9f, 0.9f, 0.9f );
					} else {
						userData = companion_UserUnitDataArray;
						_partyTeam[ x ] = userData;
						_partyTeamPlayerIdx[ x ] = 1;
						scrollItem.PlayerCountTextMesh.text = "P2";
						scrollItem.PlayerCountTextMesh.color = SolvaraColor.PlayersColor[ 1 ];
						scrollItem.UsernameTextMesh.text = companion_userName;
						scrollItem.UsernameTextMesh.color = SolvaraColor.PlayersColor[ 1 ];
					}
				} else {
					userData = host_UserUnitDataArray[ x ];
					_partyTeam[ x ] = userData;
					_partyTeamPlayerIdx[ x ] = 0;
					scrollItem.PlayerCountTextMesh.text = "P1";
					scrollItem.PlayerCountTextMesh.color = SolvaraColor.PlayersColor[ 0 ];
					scrollItem.UsernameTextMesh.text = host_userName;
					scrollItem.UsernameTextMesh.color = SolvaraColor.PlayersColor[ 0 ];
				}
					
				// Set array for player on that uniem idx
				if( userData != null ) {
					// Set icon
					tk2dSpriteCollectionData iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit( userData.UnitNum );
					scrollItem.Icon.SetSprite( iconCollection, userData.UnitNum.ToString() );
					
					// Set lvl
					UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData( userData.UnitNum );
					scrollItem.UnitLvlTextMesh.text = "LV " + userData.CalculateCurLvl( unitData.ExpCurve, unitData.MaxLvl );
				} else {
					// Remove icon
					tk2dSpriteCollectionData iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit( 1 );
					scrollItem.Icon.SetSprite( iconCollection, "blank" );
					
					// Remove Lvl
					scrollItem.UnitLvlTextMesh.text = string.Empty;
				}
			}
		}
		
		
		// Only the host can start, so the button and the waiting text swap on _isHost.
		if( _isHost ) {
			_startBattleBtn.gameObject.SetActive( true );
			_waitForHostTextmesh.gameObject.SetActive( false );
		} else {
			_startBattleBtn.gameObject.SetActive( false );
			_waitForHostTextmesh.gameObject.SetActive( true );
		}
	}
	
	/// <summary>
	/// Rows from index 5 on are hidden, keeping the list to the five party slots.
	/// </summary>
	void HandleOnUpdateJoinedRoomScrollItem( int rowIdx, SolvaraMonoBehaviour scrollItemBase ) {
		if( rowIdx >= 5 ) {
			scrollItemBase.gameObject.SetActive( false );
		} else {
			scrollItemBase.gameObject.SetActive( true );
		}
	}
	
	/// <summary>
	/// PUN calls this after a disconnect. It returns a visible panel to Main.
	/// </summary>
	void OnDisconnectedFromPhoton() {
		if( IsShowing ) {
			SetDisplayType( DisplayType.Main );
		}
	}
	
	/// <summary>
	/// Requires at least two players. It hides the room from searches, schedules the start after
	/// one round trip, and at once tells the other clients through the PrepareStartCoOpGame RPC.
	/// That RPC goes out before the scheduled call runs, because ContinuationManager.Add only
	/// schedules it.
	/// </summary>
	void HandleStartBattleBtnOnClick() {
		if( !_isHost ) return;
		
		if( PhotonNetwork.room.playerCount == 1 ) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Cannot start game with only 1 player", "Ok", null, true, false );
			return;
		}
	
		// Close the open game so that we do not display it to other players who are
		// browsing through the joinable games
		PhotonNetwork.room.visible = false;
		
		// Delay startcoroutine a little for all players
		// Delay give other players time to receive the message as we sent it only once
		// both master and other clients will start at the same time
		ContinuationManager.Add( PhotonNetwork.networkingPeer.RoundTripTime / 1000f, () => {
			// Extract name for other players
			PhotonPlayer[] playerArray = PhotonNetwork.playerList;
			string[] userNames = new string[ playerArray.Length ];
			for( int a = 0; a < playerArray.Length; a++ ) {
				userNames[ a ] = playerArray[ a ].name;
			}
			
			// The adventure path asks UserDataService to start the game, and its completion event
			// reaches HandleOnStartCoOpGameComplete.
			if( _coOpType == CoOpType.AdvNEvents ) {
				SolvaraMonoSingleton<UserDataService>.Instance.StartCoOpGame( 
					SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.WorldData, 
					SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData, 
					SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData, 
					_partyTeam,
					userNames );
            } else {
                // Produces one entry per party slot, five in all. Each slot holds the unit's
                // MongoId when the host owns it and null otherwise, so the companion's unit in
                // slot 4 is sent as null. userNames[1] is the second player's Photon name.
                List<string> mongoIdStrArray = new List<string>( 4 );
        
                for( int a = 0; a < _partyTeam.Length; a++ ) {
                    if( _partyTeam[ a ] != null && _partyTeamPlayerIdx[ a ] == 0 ) {
                        mongoIdStrArray.Add( _partyTeam[ a ].MongoId );
                    } else {
                        mongoIdStrArray.Add( null );
                    }
                }
            

                SolvaraMonoSingleton<BattleTowerService>.Instance.StartStage( 
                    mongoIdStrArray.ToArray(),
                    userNames[ 1 ],
                    HandleBattleTowerStartOnComplete
                    );
			}
        } );

		_photonView.RPC( "PrepareStartCoOpGame", PhotonTargets.Others );
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Facilitating other players. Please wait!", null, null, true, false );
		
		tk2dUIAudioManager.Instance.Play( _startBattleSfx );
	}
	
	/// <summary>
	/// Runs when UserDataService finishes starting a co-op game. On failure it closes the loading
	/// overlay. On success it builds the host's setup from the pre-battle selection and the
	/// server's reply, sends it encrypted to the others, and starts loading the game scene.
	/// </summary>
	void HandleOnStartCoOpGameComplete( bool success, UserDataService.StartGameReturnData returnData ) {
		if( !success ) {
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut();
			return;
		}
		
		// Shouldn't reach here
		if( !_isHost ) {
			Debug.LogError( "Non master should not reach here" );
			SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut();
			return;
		}
		
		CoreGameSetup setupObj = new CoreGameSetup();
		setupObj.ChapterName = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData.Name.Replace( "\n", " " );
		setupObj.ChapterCreationTimestamp = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData.CreationTimestamp;
		
		setupObj.GameInstanceId = returnData.GameInstanceId;
		setupObj.GameMode = GameModeEnum.Coop;
		setupObj.RoomName = PhotonNetwork.room.name;
		setupObj.RandomSeed = returnData.RandomSeed;
		
		setupObj.WorldType = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.WorldData.Type;
		setupObj.StageData = returnData.StageData;
		
		setupObj.WorldId = returnData.WorldId;
		setupObj.ChapterId = returnData.ChapterId;
		setupObj.StageId = returnData.StageData.Id;
		setupObj.Difficulty = SolvaraMonoSingletonPanel<AdventurePanel>.Instance.SelectedDifficulty;
		
		// Setup for player teams
		setupObj.TeamIdx = 1;
		
		setupObj.PlayerIdx = 0;
		setupObj.Team1StartingUnits = _partyTeam;
		setupObj.Team1UnitsPlayerIdx = _partyTeamPlayerIdx;
		
		// Adventure co-op gets a 0.1 attack and HP bonus multiplier; battle tower sets both to 0.
		setupObj.AtkBonusMultiplier = 0.1f;
		setupObj.HpBonusMultiplier = 0.1f;
		
		// Setup player name
		setupObj.CoopPlayerNames = new List< string >();
		// Names are collected in PhotonNetwork.playerList order from each player's "name"
		// property.
		PhotonPlayer[] playerArray = PhotonNetwork.playerList;
		for( int n = 0; n < playerArray.Length; n++ ) {
			ExitGames.Client.Photon.Hashtable customProperties = playerArray[ n ].customProperties;
			string userName = customProperties[ "name"] as string;
			setupObj.CoopPlayerNames.Add( userName );
		}
		
		// Ensure that hosting player load new game instead of loading from saved game
		// Must be set or else some bits will try to load from saved game
		CoreGameManager.IsLoadingSavedGame = false;
		CoreGameManager.Setup = setupObj;

		// Other clients get the setup as encrypted JSON and decode it in StartCoOpGame.
		_photonView.RPC( "StartCoOpGame", PhotonTargets.Others, 
			SolvaraAES.Instance.Encrypt( Newtonsoft.Json.JsonConvert.SerializeObject( setupObj ) ) );
		
		tk2dUIAudioManager.Instance.FadeBgm();
		
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;
	}
	
	/// <summary>
	/// Called by BattleTowerService.StartStage. A null reply means failure, and the code shows an
	/// error. Otherwise it builds the battle tower setup, sends it to the other clients and loads
	/// the game scene.
	/// </summary>
	void HandleBattleTowerStartOnComplete( BattleTowerService.StartStageReturnData returnData ) {
        if( returnData == null ) {
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "Error", "An error has occured. Please try again.",
                                                                    "Ok", null, true, false );
        } else {
            CoreGameManager.Setup = new CoreGameSetup();
            CoreGameManager.Setup.GameMode = GameModeEnum.Coop;
            CoreGameManager.Setup.RoomName = PhotonNetwork.room.name;
            CoreGameManager.Setup.RandomSeed = returnData.RandomSeed;
            CoreGameManager.Setup.GameInstanceId = returnData.GameInstanceId;
            
            CoreGameManager.Setup.WorldId = GameGlobals.BATTLE_TOWER_WORLD_ID;
            CoreGameManager.Setup.ChapterId = 1;
            // The stage id joins the world id, chapter 1 and the displayed stage number with
            // dashes. For example, world W at stage 7 gives "W-1-7".
            CoreGameManager.Setup.StageId = CoreGameManager.Setup.WorldId + "-" + CoreGameManager.Setup.ChapterId + "-" + SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;

            CoreGameManager.Setup.ChapterName = "Battle Tower";
            CoreGameManager.Setup.ChapterCreationTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
        
            CoreGameManager.Setup.StageData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageData;
            CoreGameManager.Setup.StageData.Name = "Level " + ( SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay );
            CoreGameManager.Setup.WorldType = WorldTypeEnum.BattleTower;
            
            // Setup
            CoreGameManager.Setup.TeamIdx = 1;
            
            CoreGameManager.Setup.PlayerIdx = 0;
            CoreGameManager.Setup.Team1StartingUnits = _partyTeam;
            CoreGameManager.Setup.Team1UnitsPlayerIdx = _partyTeamPlayerIdx;
		            
            // Battle tower co-op gets no stat bonus.
            CoreGameManager.Setup.AtkBonusMultiplier = 0;
            CoreGameManager.Setup.HpBonusMultiplier =  0;
            
            // Setup player name
            CoreGameManager.Setup.CoopPlayerNames = new List< string >();
            PhotonPlayer[] playerArray = PhotonNetwork.playerList;
            for( int n = 0; n < playerArray.Length; n++ ) {
                ExitGames.Client.Photon.Hashtable customProperties = playerArray[ n ].customProperties;
                string userName = customProperties[ "name"] as string;
                CoreGameManager.Setup.CoopPlayerNames.Add( userName );
            }
            
            // For enemies
            CoreGameManager.Setup.Team2StartingUnits = null;
            
            // Back up
            CoreGameManager.Setup.GameInstanceId = returnData.GameInstanceId;
            // The starting wave and the remaining enemy HP come from the user's saved battle tower
            // progress.
            CoreGameManager.Setup.BTStartWaveIdx = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageWave;
            CoreGameManager.Setup.BTCreepsHpLeft = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageEnemiesHp;

            _photonView.RPC( "StartCoOpGame", PhotonTargets.Others, SolvaraAES.Instance.Encrypt( Newtonsoft.Json.JsonConvert.SerializeObject( CoreGameManager.Setup ) ) );
				
            tk2dUIAudioManager.Instance.FadeBgm();
            
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;
            
            // The stage number is captured now, so the battle tower panel reopens on the same
            // stage when the menu scene loads again.
            int stageNum = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
            MainMenuManager.ACTION_ON_LOADSCENE = () => {
                SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay = stageNum;
                SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.AnimateIn();
            };
        }
    }

	[PunRPC]
	void PrepareStartCoOpGame() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn( 0 );
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel( "CO-OP", "Host is starting the game. Please wait!", null, null, true, false );
	}
	
	[PunRPC]
	void StartCoOpGame( string coreGameSetupString, PhotonMessageInfo msg ) {
		CoreGameSetup setupObj = JsonConvert.DeserializeObject<CoreGameSetup>( SolvaraAES.Instance.Decrypt( coreGameSetupString ) );
		
		// Update the player id
		PhotonPlayer[] playerArray = PhotonNetwork.playerList;
		for( int n = 0; n < playerArray.Length; n++ ) {
			// PlayerIdx becomes this client's position in PhotonNetwork.playerList.
			if( playerArray[ n ] == PhotonNetwork.player ) {
				setupObj.PlayerIdx = n;
				break;				
			}
		}

		// Setup the controller payload
		CoreGameManager.Setup = setupObj;
		
		CoreGameManager.IsLoadingSavedGame = false;
		
		/// For post battle purposes--------
		// Update the "playerIdx" custom 
		ExitGames.Client.Photon.Hashtable customProperties = PhotonNetwork.player.customProperties;
		// The property is added or overwritten, so a repeated start still leaves one up-to-date
		// value.
		if( !customProperties.ContainsKey( "playerIdx" ) ) {
			customProperties.Add( "playerIdx", setupObj.PlayerIdx );
		} else {
			customProperties[ "playerIdx" ] = setupObj.PlayerIdx;
		}
		PhotonNetwork.player.SetCustomProperties( customProperties, null, false );
		
		/// Update records
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoopModeAttempted++;
		
		tk2dUIAudioManager.Instance.FadeBgm();
		
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowPause = false;
		
		if( GameGlobals.ActivateAnalytics ) {
			// The run counts as farming when the stage is already in the user's cleared stages.
			bool isFarming = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey( setupObj.StageId );
			if( CoreGameManager.Setup.WorldType == WorldTypeEnum.BattleTower ) {
				GA.API.Design.NewEvent( "Start BT Coop:" + setupObj.StageId );
				Mixpanel.SendEvent( "Start BT Coop", new string[] { "Id" }, new object[] { setupObj.StageId } );
			} else {
				GA.API.Design.NewEvent( "Start Coop:" + setupObj.StageId + ":" + 
					( isFarming ? "Farm" : "New" ) );
				
				Mixpanel.SendEvent( "Start Coop", new string[] { "Id", "IsFarming", "Players" }, 
					new object[] { setupObj.StageId, isFarming, playerArray.Length } );
			}
		}
	}

	
	///-----------------------------
	public enum DisplayType {
		/// <summary>
		/// Main shows the host and join choices, JoinGameSelectTeam shows team browsing and the
		/// host name field, and Room shows the joined party.
		/// </summary>
		Main,
		JoinGameSelectTeam,
		Room
	}
	
	/// <summary>
	/// AdvNEvents covers adventure stages and uses five shared slots. BattleTower is a two-player
	/// room where the host brings four units and the companion one.
	/// </summary>
	enum CoOpType {
		AdvNEvents,
		BattleTower
	}
}
