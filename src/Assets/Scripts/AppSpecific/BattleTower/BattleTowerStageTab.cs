/*
 * Draws one Battle Tower stage and lets the player pick a four-unit team, open reward chests and
 * start a solo or co-op battle. The stage shown comes from BattleTowerPanel.StageNumToDisplay.
 * Initialise redraws the stage only when that number differs from _curDisplayedStage, but it
 * refreshes the team icons on every call. The team is filled in two steps: clicking a slot icon
 * records _lastSelectedSlot and switches to the inventory tab, and SetEquippedUnit later writes
 * the chosen unit into that slot. Opening a chest resets _curDisplayedStage to -1 so the next
 * Initialise redraws the chests.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class BattleTowerStageTab : SolvaraMonoBehaviour {

	[SerializeField]private AudioClip _startBattleSfx;
	[SerializeField]private tk2dSpriteCollectionData _guiCollection;

    public tk2dUIItem LeftBtn, RightBtn, LeaderboardsBtn, RulesAndRewardsBtn;
    public TextMeshPro StageTitleTextMesh;
    public GameObject HighestLevelTitleGO;
    public GameObject[] CreepsRootGO;
    public SpriteRenderer[] CreepsSprite, CreepsShadowSprite;
    public SolvaraProgressBar[] CreepsHpBar;
    public TextMeshPro[] CreepsLvlSprite;
    public Transform ChestsRootTransform;
    public GameObject[] ChestsGO, ChestsOpenCostGO, ChestsOpenClaimGO;
    public tk2dSprite[] ChestsSprite;
    public tk2dUIItem[] ChestsUIItem;
    public tk2dUIItem MustClaimChestUIItem;
    public Collider MustClainChestUIItemCollider;
    public GameObject RareToastTextGO;
    public Transform RareToastTextTransform;
    public TextMeshPro RareToastText;
    public GameObject RareRewardNodeGO, RareRewardCollectedNodeGO;
    public BattleTowerRulesAndRewardsTabRewardIcon RareRewardIcon;
    public TeamPanelUnitIcon[] UnitIcons;
    public tk2dUIItem CoOpBtn;
    public GameObject CoOpCountGO;
    public TextMeshPro CoOpCountTextmesh;
    public tk2dUIItem BattleBtn;
    /// <summary>
    /// Returns the live array rather than a copy, so a caller that changes a slot changes the team
    /// this tab sends to battle.
    /// </summary>
    public UserUnitData[] Team { get{return _team;} }
    private bool _isInitialised;
    /// <summary>
    /// -1 matches no stage number, so the first Initialise always redraws; HandleChestOnClick sets
    /// it back to -1 for the same reason.
    /// </summary>
    private int _curDisplayedStage = -1;
    /// <summary>
    /// Four slots in fixed positions, with null meaning an empty slot; SetDisplayTeam loops over
    /// exactly four, so UnitIcons needs at least four entries.
    /// </summary>
    private UserUnitData[] _team = new UserUnitData[4];
    /// <summary>
    /// Written by HandleTeamIconOnClick and read by SetEquippedUnit; it stays 0 until the player
    /// clicks a slot.
    /// </summary>
    private int _lastSelectedSlot;
    /// <summary>
    /// Static, so every instance shares it; it is filled from the sprite named "blank" on the first
    /// Initialise and used for empty slots.
    /// </summary>
    private static int _emptyIconSpriteId = -1;

    /// <summary>
    /// Can be called repeatedly: handlers are wired once, the stage is redrawn only when its number
    /// changed, and the team icons are refreshed on each call.
    /// </summary>
    public void Initialise()
    {
        if (!_isInitialised)
        {
            _isInitialised = true;
            _emptyIconSpriteId = UnitIcons[0].IconSprite.GetSpriteIdByName("blank");

            for (int i = 0; i < ChestsUIItem.Length; i++)
            {
                // A copy is taken because each lambda would otherwise capture the single loop
                // variable and see its final value.
                var localI = i;
                ChestsUIItem[i].OnClick += () =>
                {
                    HandleChestOnClick(localI);
                };
            }

            for (int i = 0; i < UnitIcons.Length; i++)
            {
                var localI = i;
                UnitIcons[i].Btn.OnClick += () => 
                {
                    HandleTeamIconOnClick(localI);
                };
            }

            LeftBtn.OnClick += () =>
            {
                SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay--;
                Initialise();
            };
            RightBtn.OnClick += () =>
            {
                SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay++;
                Initialise();
            };
            BattleBtn.OnClick += HandleBattleOnClick;
            CoOpBtn.OnClick += HandleCoOpOnClick;
            LeaderboardsBtn.OnClick += HandleLeaderboardsOnClick;
            RulesAndRewardsBtn.OnClick += HandleRulesAndRewardsOnClick;
            MustClaimChestUIItem.OnClick += HandleMustClaimChestOnClick;
            RareRewardIcon.Btn.OnClick += HandleRareRewardIconOnClick;

            RareToastTextGO.SetActive(false);
        }

        int stageNum = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
        StageTitleTextMesh.text = "LEVEL " + stageNum;

        // Skips the whole stage redraw when the same stage is already shown, such as when
        // returning from the inventory tab.
        if (_curDisplayedStage != stageNum)
        {
            _curDisplayedStage = stageNum;

            LeftBtn.gameObject.SetActive(_curDisplayedStage > 1);
            // CurStageNum is the highest stage the player can view, so no right arrow is shown
            // there.
            RightBtn.gameObject.SetActive(_curDisplayedStage < SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum);

            // Three cases follow: the current stage with no stage data, the current stage with
            // data (boss wave and battle buttons), and an earlier stage (chests only).
            if (stageNum == SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum)
            {
                // With no stage data there is nothing to fight, so only the highest-level title is
                // shown and creeps, chests and both battle buttons are hidden.
                if (SolvaraMonoSingleton<BattleTowerService>.Instance.CurStageData == null)
                {
                    HighestLevelTitleGO.SetActive(true);

                    for (int i = 0; i < CreepsRootGO.Length; i++)
                    {
                        CreepsRootGO[i].SetActive(false);
                    }

                    for (int i = 0; i < ChestsGO.Length; i++)
                    {
                        ChestsGO[i].SetActive(false);
                    }

                    BattleBtn.gameObject.SetActive(false);
					CoOpBtn.gameObject.SetActive(false);

                    MustClainChestUIItemCollider.enabled = false;
                }
                else
                {
                    HighestLevelTitleGO.SetActive(false);

                    // Chests sit higher here (y -210) than on earlier stages (y -320), so they can
                    // appear below the creep row as a preview.
                    Vector3 lp = ChestsRootTransform.localPosition;
                    lp.y = -210f;
                    ChestsRootTransform.localPosition = lp;

                    // Both chest labels are hidden because these chests can't be opened yet;
                    // clicking one shows the defeat-the-enemies dialog in HandleChestOnClick.
                    for (int i = 0; i < ChestsGO.Length; i++)
                    {
                        ChestsGO[i].SetActive(true);
                        ChestsOpenClaimGO[i].SetActive(false);
                        ChestsOpenCostGO[i].SetActive(false);
                    }

                    StageCreepWaveData[] stageCreepWaves = SolvaraMonoSingleton<BattleTowerService>.Instance.CurStageData.CreepWaves;            
                    // Only the last wave is drawn, and it is the one expected to hold the boss.
                    StageCreepWaveData bossCreepWave = stageCreepWaves[stageCreepWaves.Length - 1];

                    int bossIdx = 0;
                    CreepUnitData bossData = null;
                    List<CreepUnitData> normCreepDataList = new List<CreepUnitData>(5);
                    // The first creep flagged IsBoss becomes the boss, and every other creep,
                    // including any later IsBoss one, goes into the normal list in wave order. For
                    // example, creeps [A, B(boss), C] give bossIdx 1 and list [A, C]. The boss
                    // slot below reads bossData, so the last wave is expected to contain a boss.
                    for (int i = 0; i < bossCreepWave.Creeps.Length; i++)
                    {
                        if (bossCreepWave.Creeps[i].IsBoss && bossData == null)
                        {
                            bossData = bossCreepWave.Creeps[i];
                            bossIdx = i;
                        }
                        else
                        {
                            normCreepDataList.Add(bossCreepWave.Creeps[i]);
                        }
                    }

                    // Saved HP values are used only when the saved wave index is the last wave,
                    // and they are indexed like Creeps. Otherwise, or when none are saved, every
                    // creep starts at 1f, a full bar.
                    float[] creepsCurHp = null;
                    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageWave == stageCreepWaves.Length -1)
                        creepsCurHp = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageEnemiesHp;
                    if (creepsCurHp == null)
                    {
                        creepsCurHp = new float[bossCreepWave.Creeps.Length];
                        for (int i = 0; i < creepsCurHp.Length; i++)
                        {
                            creepsCurHp[i] = 1f;
                        }
                    }
                    
                    CreepsRootGO[0].SetActive(true);
                    CreepsSprite[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(bossData.UnitNum);
                    CreepsShadowSprite[0].sprite = CreepsSprite[0].sprite;
                    // The HP bar is as wide as the scaled portrait and is shifted left by half its
                    // width so it is centred under the sprite; a sprite 2 units wide at scale 50
                    // gives width 100 and x -50.
                    float w = CreepsSprite[0].sprite.bounds.size.x * CreepsSprite[0].transform.localScale.x;
                    CreepsHpBar[0].SetWidth(w);
                    CreepsHpBar[0].Value = creepsCurHp[bossIdx];
                    lp = CreepsHpBar[0].transform.localPosition;
                    lp.x = -w/2f;
                    CreepsHpBar[0].transform.localPosition = lp;
                    CreepsLvlSprite[0].text = "Lv " + bossData.Lvl;

                    // normIdx walks creepsCurHp in wave order and skips bossIdx, while i walks the
                    // shorter normal list. With bossIdx 1, i=0 reads HP index 0 and i=1 reads HP
                    // index 2; with bossIdx 0, normIdx starts at 1.
                    int normIdx = 0;
                    if (normIdx == bossIdx) normIdx++;
                    // Slot 0 holds the boss and slots 1 onward hold normal creeps; slots with no
                    // creep left in the list are hidden.
                    for (int i = 0; i + 1 < CreepsRootGO.Length; i++)
                    {
                        var j = i + 1;
                        if (i < normCreepDataList.Count)
                        {
                            // A creep at 0 HP is hidden, but normIdx still advances so the creeps
                            // after it keep the right HP values.
                            if (creepsCurHp[normIdx] > 0f)
                            {
                                CreepsRootGO[j].SetActive(true);
                                CreepsSprite[j].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(normCreepDataList[i].UnitNum);
                                CreepsShadowSprite[j].sprite = CreepsSprite[j].sprite;
                                w = CreepsSprite[j].sprite.bounds.size.x * CreepsSprite[j].transform.localScale.x;
                                CreepsHpBar[j].SetWidth(w);
                                CreepsHpBar[j].Value = creepsCurHp[normIdx];
                                lp = CreepsHpBar[j].transform.localPosition;
                                lp.x = -w/2f;
                                CreepsHpBar[j].transform.localPosition = lp;
                                CreepsLvlSprite[j].text = "Lv " + normCreepDataList[i].Lvl;
                            }
                            else
                            {
                                CreepsRootGO[j].SetActive(false);
                            }
                            normIdx++;
                            if (normIdx == bossIdx) normIdx++;
                        }
                        else
                        {
                            CreepsRootGO[j].SetActive(false);
                        }
                    }

                    BattleBtn.gameObject.SetActive(true);

                    MustClainChestUIItemCollider.enabled = false;

                    // A non-zero CoOpLeft shows the co-op button, and a negative value shows it
                    // without a count. Zero hides co-op and moves the battle button to x 0 to
                    // centre it.
                    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CoOpLeft != 0)
                    {
                        CoOpBtn.gameObject.SetActive(true);
                        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CoOpLeft < 0)
                        {
                            CoOpCountGO.SetActive(false);
                        }
                        else
                        {
                            CoOpCountTextmesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CoOpLeft.ToString();
                        }
                    }
                    else
                    {
                        CoOpBtn.gameObject.SetActive(false);
                        lp = BattleBtn.transform.localPosition;
                        lp.x = 0f;
                        BattleBtn.transform.localPosition = lp;
                    }
                }
            }
            else
            {
                // For a stage already passed, creeps and battle buttons are hidden and only the
                // reward chests remain, lower on screen at y -320.
                HighestLevelTitleGO.SetActive(false);

                for (int i = 0; i < CreepsRootGO.Length; i++)
                {
                    CreepsRootGO[i].SetActive(false);
                }

                Vector3 lp = ChestsRootTransform.localPosition;
                lp.y = -320f;
                ChestsRootTransform.localPosition = lp;
                // OpenedChests is keyed by the stage number as a string and lists the chest
                // indices already opened; a stage with no entry is treated as none opened.
                int[] openChestsIdx = new int[0];
                string stageKey = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay.ToString();
                if (SolvaraMonoSingleton<BattleTowerService>.Instance.OpenedChests.ContainsKey(stageKey))
                {
                    openChestsIdx = SolvaraMonoSingleton<BattleTowerService>.Instance.OpenedChests[stageKey];
                }
                for (int i = 0; i < ChestsGO.Length; i++)
                {
                    ChestsGO[i].SetActive(true);
                    // With nothing opened, each chest shows its claim label; after the first open,
                    // the rest show a cost label instead, matching the 5-gem check in
                    // HandleChestOnClick. Opened chests are hidden by the next loop.
                    ChestsOpenClaimGO[i].SetActive(openChestsIdx.Length == 0);
                    ChestsOpenCostGO[i].SetActive(openChestsIdx.Length > 0);
                }
                for (int i = 0; i < openChestsIdx.Length; i++)
                {
                    ChestsGO[openChestsIdx[i]].SetActive(false);
                }
                // Until one chest is claimed, the chest root moves to z -200 and the must-claim
                // collider is turned on; clicking that collider shows the claim-a-chest dialog.
                // HandleChestOnClick puts z back to 0.
                if (openChestsIdx.Length <= 0)
                {
                    lp = ChestsRootTransform.transform.localPosition;
                    lp.z = -200;
                    ChestsRootTransform.transform.localPosition = lp;
                    MustClainChestUIItemCollider.enabled = true;
                }
                else
                {
                    MustClainChestUIItemCollider.enabled = false;
                }

                CoOpBtn.gameObject.SetActive(false);
                BattleBtn.gameObject.SetActive(false);
            }

            // The rare-reward array is indexed by stage minus one (stage 1 uses index 0); stages
            // past its end show no rare reward.
            if (_curDisplayedStage <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.StageRareRewards.Length)
            {
                RareRewardNodeGO.SetActive(true);
                RewardData reward = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.StageRareRewards[_curDisplayedStage - 1];
                // For unit and shard rewards, Params[0] is the unit number: it selects the sprite
                // collection and is also the sprite name, and the shard overlay is shown. Other
                // rewards use ItemIcon from the GUI collection.
                if (reward.Type == RewardData.RewardTypeEnum.Unit || reward.Type == RewardData.RewardTypeEnum.Shard)
                {
                    int unitNum = reward.Params[0];
                    tk2dSpriteCollectionData spriteCollectionData = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum);
                    RareRewardIcon.Icon.SetSprite(spriteCollectionData, reward.Params[0].ToString());
                    RareRewardIcon.IconOverlay.SetSprite("shard");
                    RareRewardIcon.IconOverlay.gameObject.SetActive(true);
                }
                else
                {
                    RareRewardIcon.Icon.SetSprite(_guiCollection, reward.ItemIcon);
                    RareRewardIcon.IconOverlay.gameObject.SetActive(false);
                }
                // The collected marker shows when this stage number is in OpenedRareChests.
                RareRewardCollectedNodeGO.gameObject.SetActive(System.Array.IndexOf(SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedRareChests, _curDisplayedStage) >= 0);
            }
            else
            {
                RareRewardNodeGO.SetActive(false);
            }
        }

        // Runs even when the stage didn't change, so a unit set by SetEquippedUnit appears when
        // the tab is shown again.
        SetDisplayTeam();
    }

    /// <summary>
    /// Uses the same range check and indexing as Initialise. Only unit and shard rewards respond:
    /// they open the unit description panel on a unit built from Params[0], with its back button
    /// leading to the Battle Tower panel.
    /// </summary>
    private void HandleRareRewardIconOnClick()
    {
        if (_curDisplayedStage <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.StageRareRewards.Length)
        {
            RewardData reward = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.StageRareRewards[_curDisplayedStage - 1];
            if (reward.Type == RewardData.RewardTypeEnum.Unit || reward.Type == RewardData.RewardTypeEnum.Shard)
            {
                SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance;
                SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowVirtualUnit;
                SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = new UserUnitData { UnitNum = reward.Params[0] };
                SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0f);
            }
        }
    }

    private void HandleMustClaimChestOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower",
            "Claim a treasure chest before proceeding.",
            "Ok", null, true, false);
    }

    /// <summary>
    /// The ranking list is fetched first, and the tab switches only when the callback reports
    /// success.
    /// </summary>
    private void HandleLeaderboardsOnClick()
    {
        SolvaraMonoSingleton<BattleTowerService>.Instance.GetRankingList((bool obj) =>
        {
            if (obj) SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Rankings);
        });
    }

    /// <summary>
    /// Same pattern as the leaderboards handler: load the reward pool, then switch tabs only on
    /// success.
    /// </summary>
    private void HandleRulesAndRewardsOnClick()
    {
        SolvaraMonoSingleton<BattleTowerService>.Instance.GetRewardPool((bool obj) =>
        {
            if (obj) SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.RulesAndRewards);
        });
    }

    /// <summary>
    /// The loop stops at the first filled slot; it reaches the dialog only if all four are null.
    /// For example, [null, null, X, null] breaks at i = 2 and the battle goes ahead.
    /// </summary>
    private void HandleBattleOnClick()
    {
        for (int i = 0; i < _team.Length; i++)
        {
            if (_team[i] != null) break;
            if (i == _team.Length - 1)
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower",
                    "Bring some units along to battle!",
                    "Ok", null, true, false);
                return;
            }
        }

        tk2dUIAudioManager.Instance.Play(_startBattleSfx);

        // One entry per slot in slot order, with null for empty slots, so the server receives all
        // four positions.
        List<string> list = new List<string>(4);
        for (int i = 0; i < _team.Length; i++)
        {
            if (_team[i] != null)
            {
                list.Add(_team[i].MongoId);
            }
            else
            {
                list.Add(null);
            }
        }

        // The transition overlay starts before the request, but AllowSceneChange stays false until
        // the server replies. On failure the overlay animates out and an error dialog shows; on
        // success the setup is filled and scene change is allowed.
        SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
        SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = false;
        SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn(0f);

        SolvaraMonoSingleton<BattleTowerService>.Instance.StartStage(list.ToArray(), null, (BattleTowerService.StartStageReturnData returnData) =>
        {
            if (returnData == null)
            {
                SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut(true);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
                    "An error has occured. Please try again.",
                    "Ok", null, true, false);
            }
            else
            {
                // A new setup is built for each battle. StageId joins the world id, chapter 1 and
                // the stage number with dashes, so stage 7 ends in "-1-7".
                CoreGameManager.Setup = new CoreGameSetup();
                CoreGameManager.Setup.GameMode = GameModeEnum.SinglePlayerPve;
                CoreGameManager.Setup.RandomSeed = returnData.RandomSeed;
                CoreGameManager.Setup.WorldId = GameGlobals.BATTLE_TOWER_WORLD_ID;
                CoreGameManager.Setup.ChapterId = 1;
                CoreGameManager.Setup.StageId = CoreGameManager.Setup.WorldId + "-" + CoreGameManager.Setup.ChapterId + "-" + SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
                CoreGameManager.Setup.ChapterName = "Battle Tower";
                CoreGameManager.Setup.ChapterCreationTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
                CoreGameManager.Setup.StageData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageData;
                CoreGameManager.Setup.StageData.Name = "Level " + SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
                CoreGameManager.Setup.WorldType = WorldTypeEnum.BattleTower;
                // All four slots are copied, empty ones included as null, and Team1UnitsPlayerIdx
                // gets one zero per slot, all assigned to player 0.
                List<UserUnitData> listUnits = new List<UserUnitData>(5);
                listUnits.AddRange(_team);
                CoreGameManager.Setup.Team1StartingUnits = listUnits.ToArray();
                CoreGameManager.Setup.FriendBrought = null;
                CoreGameManager.Setup.IsFriendBroughtStranger = false;
                CoreGameManager.Setup.TeamIdx = 1;
                CoreGameManager.Setup.PlayerIdx = 0;
                CoreGameManager.Setup.Team1UnitsPlayerIdx = new int[CoreGameManager.Setup.Team1StartingUnits.Length];
                CoreGameManager.Setup.Team2StartingUnits = null;
                CoreGameManager.Setup.GameInstanceId = returnData.GameInstanceId;
                CoreGameManager.Setup.AtkBonusMultiplier = 0f;
                CoreGameManager.Setup.HpBonusMultiplier = 0f;
                // The battle starts from the saved wave and saved enemy HP, the same values
                // Initialise uses to draw the boss wave.
                CoreGameManager.Setup.BTStartWaveIdx = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageWave;
                CoreGameManager.Setup.BTCreepsHpLeft = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageEnemiesHp;

                tk2dUIAudioManager.Instance.FadeBgm(1f);
                SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
                // The stage number is captured now, so the delegate reopens the Battle Tower panel
                // on this same stage when it is invoked.
                int stageNum = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
                MainMenuManager.ACTION_ON_LOADSCENE = delegate() {
                    SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay = stageNum;
                    SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.AnimateIn(0f);
                };
            }
        });
    }

	/// <summary>
	/// Uses the same empty-team check as HandleBattleOnClick, then passes the team array itself,
	/// not a copy, to the co-op panel.
	/// </summary>
	private void HandleCoOpOnClick()
	{
		for (int i = 0; i < _team.Length; i++)
		{
			if (_team[i] != null) break;
			if (i == _team.Length - 1)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower",
					"Bring some units along to battle!",
					"Ok", null, true, false);
				return;
			}
		}

		SolvaraMonoSingletonPanel<CoOpPanel>.Instance.HandleHostFinishBattleTowerSelection(_team);
	}

	/// <summary>
	/// Each of the four slots shows either the unit's icon and computed level, or the blank sprite
	/// and no level text. A slot whose unit number has no local unit data is drawn as empty, though
	/// the unit stays in _team.
	/// </summary>
	public void SetDisplayTeam()
	{
		for (int i = 0; i < 4; i++)
		{
            if (_team[i] == null)
            {
                UnitIcons[i].AssociatedUserUnit = null;
                tk2dSpriteCollectionData spriteCollectionData = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                UnitIcons[i].IconSprite.SetSprite(spriteCollectionData, _emptyIconSpriteId);
                UnitIcons[i].LevelTextMesh.text = string.Empty;
            }
            else
            {
                UnitData userData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_team[i].UnitNum);
                if (userData != null)
                {
                    UnitIcons[i].AssociatedUserUnit = _team[i];
                    tk2dSpriteCollectionData spriteCollectionData = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(_team[i].UnitNum);
                    UnitIcons[i].IconSprite.SetSprite(spriteCollectionData, _team[i].UnitNum.ToString());
                    // The level is derived from the unit's own data using that unit type's
                    // experience curve and level cap.
                    int level = _team[i].CalculateCurLvl(userData.ExpCurve, userData.MaxLvl);
                    UnitIcons[i].LevelTextMesh.text = "Lv " + level;
                }
                else
                {
                    UnitIcons[i].AssociatedUserUnit = null;
                    tk2dSpriteCollectionData spriteCollectionData = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                    UnitIcons[i].IconSprite.SetSprite(spriteCollectionData, _emptyIconSpriteId);
                    UnitIcons[i].LevelTextMesh.text = string.Empty;
                }
            }
		}
	}

	/// <summary>
	/// Writes only the slot chosen by the last icon click and redraws nothing; the icons update on
	/// the next SetDisplayTeam or Initialise.
	/// </summary>
	public void SetEquippedUnit(UserUnitData userUnitData)
	{
		_team[_lastSelectedSlot] = userUnitData;
	}

	private void HandleTeamIconOnClick(int slotIdx)
	{
		_lastSelectedSlot = slotIdx;
		SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Inventory);
	}

	/// <summary>
	/// On the current stage chests only show a hint. On passed stages the first open is free; once
	/// any chest is opened, the call passes true for a paid open and is blocked locally below 5
	/// gems.
	/// </summary>
	private void HandleChestOnClick(int chestIndex)
	{
        if (SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay == SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower",
                "Defeat the enemies in this stage to open the treasure chests!",
                "Ok", null, true, false);
        }
        else
        {
            // Undoes the z -200 that Initialise applies while a chest must still be claimed.
            Vector3 lp = ChestsRootTransform.transform.localPosition;
            lp.z = 0f;
            ChestsRootTransform.transform.localPosition = lp;
            int[] openChestsIdx = new int[0];
            string stageKey = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay.ToString();
            if (SolvaraMonoSingleton<BattleTowerService>.Instance.OpenedChests.ContainsKey(stageKey))
            {
                openChestsIdx = SolvaraMonoSingleton<BattleTowerService>.Instance.OpenedChests[stageKey];
            }

            if (openChestsIdx.Length > 0 && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < 5)
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Gems",
                    "Not enough Gems!\nDo you wish to buy some?",
                    "Ok", "Cancel", true, true);
                // Each handler removes both subscriptions, so whichever button is pressed, neither
                // handler stays attached to later dialogs.
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleBuyGemsDialogOkBtn;
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleBuyGemsDialogCancelBtn;
                return;
            }

            SolvaraMonoSingleton<BattleTowerService>.Instance.OpenRewardChest(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay, chestIndex, openChestsIdx.Length > 0, (BattleTowerService.OpenChestReturnData returnData) =>
            {
                if (returnData == null)
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
                        "An error has occured.",
                        "Ok", null, true, false);
                }
                else
                {
                    // For a rare chest, input is turned off while a toast appears at the chest, 17
                    // units nearer the camera; it scales up from zero, rises and falls 100 units,
                    // then fades. The fade's completion turns input back on and opens the reward
                    // panel, so the panel waits for the toast.
                    if (returnData.IsRareChest)
                    {
                        tk2dUIManager.Instance.InputEnabled = false;
                        RareToastTextTransform.position = ChestsGO[chestIndex].transform.position + new Vector3(0f, 0f, -17f);
                        RareToastTextGO.SetActive(true);
                        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(RareToastTextGO, 0.1f, 0f, 1f, null, 0f, true, EaseType.Linear);
                        Go.to(RareToastTextTransform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, 100f, 0f), true).setEaseType(EaseType.CircOut));
                        Go.to(RareToastTextTransform, 0.3f, new TweenConfig().localPosition(new Vector3(0f, -100f, 0f), true).setEaseType(EaseType.CircIn).setDelay(0.3f));
                        Go.from(RareToastTextTransform, 0.45f, new TweenConfig().scale(Vector3.zero, false).setEaseType(EaseType.QuadOut));
                        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(RareToastTextGO, 0.5f, 0f, (AbstractTween a) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;
                            SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = new RewardData[1] { returnData.Reward };
                            SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn(0f);
                        }, 0.45f, true, EaseType.Linear);
                    }
                    else
                    {
                        SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = new RewardData[1] { returnData.Reward };
                        SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn(0f);
                    }

                    // Forcing -1 makes Initialise redraw the chests so the newly opened one is
                    // hidden and the labels switch to cost.
                    _curDisplayedStage = -1;
                    Initialise();
                }
            });
        }
	}

	/// <summary>
	/// Removes both dialog subscriptions before opening the shop on its gems section.
	/// </summary>
	private void HandleBuyGemsDialogOkBtn()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleBuyGemsDialogOkBtn;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleBuyGemsDialogCancelBtn;
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(0f);
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
	}

	/// <summary>
	/// Only removes the subscriptions made in HandleChestOnClick; the dialog itself is left to
	/// close on its own.
	/// </summary>
	private void HandleBuyGemsDialogCancelBtn()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleBuyGemsDialogOkBtn;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleBuyGemsDialogCancelBtn;
	}
}
