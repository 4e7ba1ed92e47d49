/*
 * Relays turn actions between Photon peers in co-op and duel games. Local shots, special-skill
 * activations and aim-arrow updates go out as RPCs. Incoming shots and skill activations are
 * queued with their turn number and applied in FixedUpdate once the turn matches; entries from
 * earlier turns are dropped. Game-state snapshots travel as AES-encrypted JSON with earnings and
 * setup stripped, and the receiver either queues them for a per-turn integrity check or loads them
 * at once. After a disconnect, FixedUpdate pauses while a coroutine reconnects, rejoins the room
 * and requests state from the master client; a dictionary tracks which players are connected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json;

public class CoreGameNetworkController : SolvaraMonoSingleton<CoreGameNetworkController>
{
    /// <summary>
    /// A received shot waits in the queue until both its turn and its team match the current ones.
    /// </summary>
    [System.Serializable]
    class ShotRPC
    {
        public int TurnIdx;
        public int TeamIdx;
        public Vector2 DragAngleAndPower;
    }

    /// <summary>
    /// A received skill activation waits in the queue until its turn is current, then activates on
    /// the given team and unit index.
    /// </summary>
    [System.Serializable]
    class ActivateSSRPC
    {
        public int TurnIdx;
        public int TeamIdx;
        public int UnitIdx;
    }

    /// <summary>
    /// Binds the type names in a peer's game state or the saved game to the game's own types only (the statuses), never to another assembly's.
    /// </summary>
    public class GameTypesBinder : Newtonsoft.Json.Serialization.DefaultSerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type type = base.BindToType(assemblyName, typeName);
            // A type from any assembly other than the one holding SaveGameState raises an
            // exception here, which aborts the whole deserialization.
            if (type.Assembly != typeof(SaveGameState).Assembly)
            {
                throw new JsonSerializationException("Type not allowed in a game state: " + typeName);
            }
            return type;
        }
    }

    [SerializeField]
    private PhotonView _photonView;
    /// <summary>
    /// The game-state queue is kept sorted by TurnNum with at most one entry per turn, so
    /// FixedUpdate only ever inspects index 0.
    /// </summary>
    private List<SaveGameState> RPCGameStateRecvQueue = new List<SaveGameState>(3);
    private List<ShotRPC> RPCShotRecvQueue = new List<ShotRPC>(3);
    private List<ActivateSSRPC> RPCActivateSSRecvQueue = new List<ActivateSSRPC>(3);
    /// <summary>
    /// Compared against the manager's turn number by IsSyncedToCurrentTurn. The reconnect coroutine
    /// sets it to -1 so the client counts as unsynced until new state arrives.
    /// </summary>
    private int _lastSyncedTurnNum;
    /// <summary>
    /// Set while reconnecting. Only a forced state load in _ReceiveGameState clears it, so queued
    /// RPCs are not applied against stale local state.
    /// </summary>
    private bool _disableFixedUpdate;
    /// <summary>
    /// Maps player index to connection state. Players with no entry count as connected.
    /// </summary>
    private Dictionary<int, bool> _playerConnected = new Dictionary<int, bool>(5);
    private Job _reconnectingJob;

    public bool IsSyncedToCurrentTurn
    {
        get { return _lastSyncedTurnNum == SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber; }
    }

    public Dictionary<int, bool> PlayerConnectionStatus
    {
        get { return _playerConnected; }
    }

    public void UpdateSyncedTurnDueToLoad()
    {
        _lastSyncedTurnNum = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
    }

    public void ReleaseShot(Vector2 dragAngleAndPower)
    {
        // OthersBuffered keeps the RPC in the room buffer, so a player who joins or rejoins later
        // also receives it.
        _photonView.RPC("_ReleaseShot", PhotonTargets.OthersBuffered,
           SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber,
           SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx,
           dragAngleAndPower);
    }

    [PunRPC]
    void _ReleaseShot(int turnNum, int activeTeam, Vector2 dragAngleAndPower, PhotonMessageInfo info)
    {
        ShotRPC rpcData = new ShotRPC();
        rpcData.TurnIdx = turnNum;
        rpcData.TeamIdx = activeTeam;
        rpcData.DragAngleAndPower = dragAngleAndPower;
        RPCShotRecvQueue.Add(rpcData);
    }

    public void ActivateSS(int teamIdx, int unitIdx)
    {
        _photonView.RPC("_ActivateSS", PhotonTargets.OthersBuffered,
             SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber,
             teamIdx,
             unitIdx);
    }

    [PunRPC]
    void _ActivateSS(int turnNum, int teamIdx, int unitIdx)
    {
        ActivateSSRPC rpcData = new ActivateSSRPC();
        rpcData.TurnIdx = turnNum;
        rpcData.TeamIdx = teamIdx;
        rpcData.UnitIdx = unitIdx;
        RPCActivateSSRecvQueue.Add(rpcData);

        // Receiving a remote skill activation also resets the co-op timers.
        SolvaraMonoSingleton<CoreGameManager>.Instance.ResetCoOpTimers();
    }

    /// <summary>
    /// The value starts at -10 so the first call always sends. After that, at most one update goes
    /// out per 0.2 s: calls every 0.05 s send at 0, 0.25, 0.5 and so on, and values in between are
    /// dropped. The RPC is not buffered.
    /// </summary>
    float _lastSentUpdateAngleTime = -10.0f;
    public void UpdateAngle(int unitIdx, float magnitude, float rotation)
    {
        if(Time.timeSinceLevelLoad - _lastSentUpdateAngleTime > 0.2f) 
        {
            _lastSentUpdateAngleTime = Time.timeSinceLevelLoad;
            _photonView.RPC("_UpdateAngle", PhotonTargets.Others,
                 unitIdx,
                 magnitude,
                 rotation);
        }
    }

    [PunRPC]
    void _UpdateAngle(int unitIdx, float magnitude, float rotation)
    {
        // An update for any unit other than the currently active player unit is ignored.
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitIdx == unitIdx)
        {
            SolvaraMonoSingleton<CoreGameInputController>.Instance.OnNetworkReceiveArrowDrag(magnitude, rotation);
        }
    }

    public void SendGameState()
    {
        // Earnings and Setup are cleared before serializing so they are not sent, then restored so
        // the local save keeps them. A null Earnings comes back as its default value.
        SaveGameState gameState = SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame;
        CoreGameEarnings earnings = gameState.Earnings.GetValueOrDefault();
        CoreGameSetup setup = gameState.Setup;
        gameState.Earnings = null;
        gameState.Setup = null;
        // TypeNameHandling.Auto writes type names for values whose runtime type differs from the
        // declared type, so the receiver can rebuild the same subclasses through GameTypesBinder.
        var microsoftDateFormatSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        string gameStateJson = SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(gameState, Formatting.None, microsoftDateFormatSettings));
        gameState.Earnings = earnings;
        gameState.Setup = setup;

        // Sent with forceLoad false, so receivers queue it for the per-turn sync check instead of
        // loading it outright.
        _photonView.RPC("_ReceiveGameState", PhotonTargets.Others, gameStateJson, false);
    }

    [PunRPC]
    void _ReceiveGameState(string gameStateJson, bool forceLoad)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Receive _ReceiveGameState:\n" + SolvaraAES.Instance.Decrypt(gameStateJson));
        }
        var microsoftDateFormatSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new GameTypesBinder()
        };
        SaveGameState gameState = JsonConvert.DeserializeObject<SaveGameState>(SolvaraAES.Instance.Decrypt(gameStateJson), microsoftDateFormatSettings);

        // The state is loaded immediately if it was requested or is more than one turn ahead. With
        // a local turn of 4, a state for turn 6 loads, while one for turn 5 is queued. The
        // receiver's own Earnings and Setup are put back because the sender stripped them.
        if (forceLoad || gameState.TurnNum > SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber + 1)
        {
            gameState.Earnings = CoreGameManager.Earnings;
            gameState.Setup = CoreGameManager.Setup;
            SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = gameState;
            SolvaraMonoSingleton<CoreGameManager>.Instance.LoadSavedGame();
            SolvaraMonoSingleton<CoreGameManager>.Instance.RestartMainLoop();
            // Queued shots and skill activations from turns before the loaded turn are discarded.
            // The i-- re-checks the entry that shifted into the removed slot.
            for(int i=0;i<RPCShotRecvQueue.Count;i++)
            {
                if (RPCShotRecvQueue[i].TurnIdx < SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
                {
                    RPCShotRecvQueue.RemoveAt(i);
                    i--;
                }
            }
            for (int i = 0; i < RPCActivateSSRecvQueue.Count; i++)
            {
                if (RPCActivateSSRecvQueue[i].TurnIdx < SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
                {
                    RPCActivateSSRecvQueue.RemoveAt(i);
                    i--;
                }
            }
            // A forced load is the point that resumes queue processing after a reconnect.
            _disableFixedUpdate = false;
        }
        else
        {
            // A second state for the same turn replaces the first. New turns are appended and the
            // list is re-sorted so the earliest turn stays at index 0.
            for (int i = 0; i < RPCGameStateRecvQueue.Count; i++)
            {
                if (RPCGameStateRecvQueue[i].TurnNum == gameState.TurnNum)
                {
                    RPCGameStateRecvQueue[i] = gameState;
                    return;
                }
            }
            RPCGameStateRecvQueue.Add(gameState);
            RPCGameStateRecvQueue.Sort((SaveGameState x, SaveGameState y) => { return x.TurnNum.CompareTo(y.TurnNum); });
        }
    }

    [PunRPC]
    void _RequestGameState(PhotonMessageInfo info)
    {
        SolvaraMonoSingleton<CoreGameStateController>.Instance.SaveGameState();
        SaveGameState gameState = SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame;
        CoreGameEarnings earnings = gameState.Earnings.GetValueOrDefault();
        CoreGameSetup setup = gameState.Setup;
        gameState.Earnings = null;
        gameState.Setup = null;
        var microsoftDateFormatSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        string gameStateJson = SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(gameState, Formatting.None, microsoftDateFormatSettings));
        gameState.Earnings = earnings;
        gameState.Setup = setup;
        _photonView.RPC("_ReceiveGameState", info.sender, gameStateJson, true);
    }

    public void HandleGameOver(bool didNotRevive)
    {
        // Not buffered, so only players currently in the room see the game-over result.
        _photonView.RPC("_HandleGameOver", PhotonTargets.Others, didNotRevive);
    }

    [PunRPC]
    void _HandleGameOver(bool didNotRevive)
    {
        // If the host did not revive, a dialog whose OK button leaves the game is shown. Otherwise
        // the end panel closes, the revive title shows, and after 0.35 s team 1's HP is set back
        // to its maximum.
        if (didNotRevive)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Game Over", "Host has given up on this battle!",
                                                                    "Ok", null, true, false);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleLeaveGameOnClick;
        }
        else
        {
            ContinuationManager.Add(0.35f, delegate { SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP; });
            SolvaraMonoSingletonPanel<StageEndPanel>.Instance.AnimateOut(true);
            SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameRevive();
        }
    }

    /// <summary>
    /// An index never recorded counts as connected, so players who never dropped need no entry.
    /// </summary>
    public bool IsPlayerConnected(int playerIdx)
    {
        if (_playerConnected.ContainsKey(playerIdx))
        {
            return _playerConnected[playerIdx];
        }
        return true;
    }

    protected override void Awake()
    {
        // Only co-op and duel games use this component. Other modes disable it and return before
        // base.Awake runs.
        if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
        {
            enabled = true;
        }
        else
        {
            enabled = false;
            return;
        }

        try
        {
            // Registering the object lets Photon deliver callbacks such as
            // OnDisconnectedFromPhoton and OnPhotonPlayerConnected to this component. Exceptions
            // are swallowed.
            PhotonNetwork.SendMonoMessageTargets.Add(gameObject);
        }
        catch
        {

        }
        base.Awake();
    }

    protected override void OnDestroy()
    {
        // Mirrors Awake by unregistering only when the component is enabled.
        if (enabled)
        {
            try
            {
                PhotonNetwork.SendMonoMessageTargets.Remove(gameObject);
            }
            catch
            {
            }
        }
        base.OnDestroy();
    }

    void FixedUpdate()
    {
        if (_disableFixedUpdate)
        {
            return;
        }

        // Each step first drops states for past turns. For example, with a queue of [3, 5] at turn
        // 4, turn 3 is removed and turn 5 waits.
        while (RPCGameStateRecvQueue.Count > 0 && RPCGameStateRecvQueue[0].TurnNum < SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
        {
            RPCGameStateRecvQueue.RemoveAt(0);
        }
        // A state is consumed only when it is for the current turn and the manager is waiting for
        // co-op sync. If the integrity check fails, the whole state is loaded; if it passes, only
        // the deposits are taken from it. Either way the turn is marked synced.
        if (RPCGameStateRecvQueue.Count > 0 && RPCGameStateRecvQueue[0].TurnNum == SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber
            && SolvaraMonoSingleton<CoreGameManager>.Instance.IsWaitingForCoOpGameSync)
        {
            SaveGameState gameState = RPCGameStateRecvQueue[0];
            if (!SolvaraMonoSingleton<CoreGameManager>.Instance.CheckDataIntegrityWithSaveGame(gameState))
            {
                gameState.Earnings = CoreGameManager.Earnings;
                gameState.Setup = CoreGameManager.Setup;
                SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = gameState;
                Debug.LogError("DESYNC! Loading synced state");
                SolvaraMonoSingleton<CoreGameManager>.Instance.LoadSavedGame();
            }
            else
            {
                SolvaraMonoSingleton<CoreGameManager>.Instance.LoadDeposits(gameState.DepositsSaveState);
            }
            _lastSyncedTurnNum = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
            RPCGameStateRecvQueue.RemoveAt(0);
        }


        // Remote actions apply only while a player unit is active. Each step applies at most one
        // skill activation and then at most one shot, and a future-turn entry at the head of a
        // queue holds back everything behind it.
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit != null)
        {
            if (RPCActivateSSRecvQueue.Count > 0)
            {
                ActivateSSRPC ssData = RPCActivateSSRecvQueue[0];
                if (ssData.TurnIdx == SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
                {
                    // Team indexes 1 and 2 select the unit list. Any other index only refreshes
                    // the skill-turn display before the entry is dropped.
                    if (ssData.TeamIdx == 1)
                    {
                        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[ssData.UnitIdx].ActivateSpecialSkill();
                    }
                    else if (ssData.TeamIdx == 2)
                    {
                        SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[ssData.UnitIdx].ActivateSpecialSkill();
                    }
                    SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UpdateSkillTurns();
                    RPCActivateSSRecvQueue.RemoveAt(0);
                }
                else if (ssData.TurnIdx < SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
                {
                    RPCActivateSSRecvQueue.RemoveAt(0);
                }
            }

            if (RPCShotRecvQueue.Count > 0)
            {
                ShotRPC rpcData = RPCShotRecvQueue[0];

                // The shot must match the active team as well as the turn. A current-turn shot for
                // the other team stays at the head of the queue.
                if (rpcData.TurnIdx == SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber
                    && rpcData.TeamIdx == SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx)
                {
                    SolvaraMonoSingleton<CoreGameInputController>.Instance.AttackMovePlayerUnit(
                        SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit,
                        rpcData.DragAngleAndPower,
                        false,
                        false
                        );
                    RPCShotRecvQueue.RemoveAt(0);
                }
                else if (rpcData.TurnIdx < SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
                {
                    RPCShotRecvQueue.RemoveAt(0);
                }
            }
        }
    }

    void OnDisconnectedFromPhoton()
    {
        // A disconnect caused by leaving the game on purpose is ignored.
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.IsLeavingGame)
        {
            return;
        }

        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
        string title = CoreGameManager.Setup.GameMode == GameModeEnum.Coop ? "CO-OP" : "DUEL";
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(title, "You have disconnected from the game due to unstable network. Locating network...", null, null, true, false);
        // Only one reconnect job runs at a time. Queue processing stays paused until a forced
        // state load clears the flag.
        if(_reconnectingJob == null || _reconnectingJob.Completed)
        {
            _disableFixedUpdate = true;
            _reconnectingJob = Job.Make(ReconnectCoroutine());
        }
    }

    /// <summary>
    /// The coroutine first waits for internet reachability. It then retries the server connection
    /// up to 201 times, waiting up to 10 s each, then waits for the lobby and joins the room by
    /// name. Finally it asks the master client for state up to 3 times, 7 s each, until
    /// IsSyncedToCurrentTurn is true; each failure leaves a dialog whose button leaves the game.
    /// </summary>
    IEnumerator ReconnectCoroutine()
    {
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return null;
        }
        string title = CoreGameManager.Setup.GameMode == GameModeEnum.Coop ? "CO-OP" : "LIVE DUEL";
        float t = Time.timeSinceLevelLoad;
        if (!PhotonNetwork.connected)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(title, "Connecting to server...", null, null, true, false);
            int tries = 0;
            while (PhotonNetwork.connectedAndReady == false && tries <= 200)
            {
                PhotonNetwork.ConnectUsingSettings(GameGlobals.PhotonBuildString);
                t = Time.timeSinceLevelLoad;
                while (PhotonNetwork.connectedAndReady == false && Time.timeSinceLevelLoad - t < 10.0f)
                {
                    yield return null;
                }
                tries++;
            }
            if (PhotonNetwork.connectedAndReady == false)
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(title, "Fail to join server!", "Leave", null, true, false);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleLeaveGameOnClick;
                yield break;
            }
        }

        while(PhotonNetwork.networkingPeer.insideLobby == false)
        {
            yield return null;
        }

        t = Time.timeSinceLevelLoad;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(title, "Connected! Looking for host...", null, null, true, false);
        PhotonNetwork.JoinRoom(CoreGameManager.Setup.RoomName);

        // The wait also ends early if the dialog is hidden. The inRoom check below then decides
        // the outcome.
        while (PhotonNetwork.inRoom == false && SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing
               && Time.timeSinceLevelLoad - t < 10.0f)
        {
            yield return null;
        }

        if(PhotonNetwork.inRoom == false)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(title, "Fail to join server!", "Leave", null, true, false);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleLeaveGameOnClick;
            yield break;
        }

        int tryCount = 0;
        _lastSyncedTurnNum = -1;
        while (tryCount < 3 && !IsSyncedToCurrentTurn)
        {
            _photonView.RPC("_RequestGameState", PhotonTargets.MasterClient);
            tryCount ++;
            t = Time.timeSinceLevelLoad;
            while(!IsSyncedToCurrentTurn && Time.timeSinceLevelLoad - t < 7.0f)
            {
                yield return null;
            }
        }
        if (!IsSyncedToCurrentTurn)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(title, "Fail to join server!", "Leave", null, true, false);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleLeaveGameOnClick;
            yield break;
        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(true);
        }
    }

    void HandleLeaveGameOnClick()
    {
        // The handler unsubscribes first, so it runs only once per subscription.
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleLeaveGameOnClick;
        SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // Disconnects are ignored while the stage end panel is showing.
        if (SolvaraMonoSingletonPanel<StageEndPanel>.Reference != null && SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing)
        {
            return;
        }
        ExitGames.Client.Photon.Hashtable props = otherPlayer.customProperties;
        // A player without a playerIdx property is recorded under -1. The fallback name is based
        // on the index, so index 1 gives "P2".
        int playerIdx = -1;
        if (props.ContainsKey("playerIdx"))
        {
            playerIdx = (int)props["playerIdx"];
        }
        _playerConnected[playerIdx] = false;
        string name = "P" + (playerIdx + 1);
        if (props.ContainsKey("name"))
        {
            name = props["name"] as string;
        }

        if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop)
        {
            // In co-op only the master client reacts. If others remain and the disconnected player
            // owns the active unit that has not moved yet, the master's timers reset and input is
            // enabled so it can play that unit.
            if (PhotonNetwork.isMasterClient)
            {
                if (PhotonNetwork.room.playerCount > 1)
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Disconnected", name + " has disconnected from the game.\nYou gain control of his/her units.", "Ok", null, true, false);
                    if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit != null
                        && SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitOwnerIdx == playerIdx
                        && !SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet)
                    {
                        SolvaraMonoSingleton<CoreGameManager>.Instance.ResetCoOpTimers();
                        SolvaraMonoSingleton<UIUnitHighlightController>.Instance.HighlightUnit(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);
                        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
                    }
                }
                else
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Disconnected", name + " has disconnected from the game.\n\nAlly control not possible with only 1 player.", "Ok", null, true, false);
                }
            }
        }
        else if (CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Disconnected", name + " has disconnected from the game.", "Ok", null, true, false);
        }
    }

    void OnPhotonPlayerConnected(PhotonPlayer otherPlayer)
    {
        ExitGames.Client.Photon.Hashtable props = otherPlayer.customProperties;
        int playerIdx = -1;
        if (props.ContainsKey("playerIdx"))
        {
            playerIdx = (int)props["playerIdx"];
        }
        string name = "P" + (playerIdx + 1);
        if (props.ContainsKey("name"))
        {
            name = props["name"] as string;
        }

        if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop)
        {
            // The reconnect dialog shows only if this player was marked disconnected. The
            // returning owner of the active, unmoved unit gets that turn back: timers reset and
            // local input is disabled.
            if (PhotonNetwork.isMasterClient && !IsPlayerConnected(playerIdx))
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Connected", name + " has reconnected to the game.", "Ok", null, true, false);
            }

            if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitOwnerIdx == playerIdx
                    && !SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet)
            {
                SolvaraMonoSingleton<CoreGameManager>.Instance.ResetCoOpTimers();
                SolvaraMonoSingleton<UIUnitHighlightController>.Instance.HighlightUnit(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);
                SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
                if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit != null)
                {
                    SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.UpdateTimeLeftAndPlayerTurnText(true);
                }
            }
        }
        else if (CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
        {
            if (!IsPlayerConnected(playerIdx))
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Connected", name + " has reconnected to the game.", "Ok", null, true, false);
            }
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitOwnerIdx == playerIdx
                    && !SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet)
            {
                SolvaraMonoSingleton<CoreGameManager>.Instance.ResetCoOpTimers();
            }
        }
        // The player is marked connected last, so the checks above still see the earlier state.
        _playerConnected[playerIdx] = true;
    }

    /// <summary>
    /// A linear search that returns the first index whose co-op player name equals the given name,
    /// or -1 if none does.
    /// </summary>
    private int FindPlayerIdx(string name)
    {
        for (int i = 0; i < CoreGameManager.Setup.CoopPlayerNames.Count; i++)
        {
            if (CoreGameManager.Setup.CoopPlayerNames[i].Equals(name))
            {
                return i;
            }
        }
        return -1;
    }
}
