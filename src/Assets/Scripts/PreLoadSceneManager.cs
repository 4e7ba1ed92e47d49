/*
 * Runs the start-up sequence of the preload scene as one long coroutine, then moves to the main
 * menu or back into a saved battle. Start sets up the analytics, attribution and ad SDKs for the
 * release region and turns on the game's services. It then waits on their readiness flags in a
 * fixed order: disk data, network, language pack, account id, server clock, unit data, assets,
 * stage, user and shop data. A player with no account id is first asked to restore an account or
 * play the tutorial. Any other path goes through unit selection until the server assigns an id. A
 * second coroutine shows the shared _loadingMessage field with cycling dots, and Update turns the
 * Escape key into a quit prompt or a back-button press.
 */
using System.Collections;
using System.Collections.Generic;
using GoPlaySDK;
using MATSDK;
using Prime31;
using UnityEngine;

public class PreLoadSceneManager : SolvaraMonoBehaviour
{
    /// <summary>
    /// Starts playing once the persisted disk data has loaded, before any network wait, so music
    /// runs through the rest of loading.
    /// </summary>
    public AudioClip MainMenuBGM;

    /// <summary>
    /// Holds both restore buttons. It is shown only for a player with no account id who has not yet
    /// played the tutorial.
    /// </summary>
    public GameObject RestoreGroupGO;
    public tk2dUIItem FBRestoreBtn;
    public tk2dUIItem GoPlayRestoreBtn;
    public tk2dUIItem StartGameBtn;
    public TMPro.TextMeshPro LoadingText;    

    /// <summary>
    /// Written by Start at each loading stage and read every 0.37 s by AnimateLoadingTextWithDots,
    /// which adds the dots. Start only needs to set this field to change the on-screen text.
    /// </summary>
    private string _loadingMessage = string.Empty;

    // Use this for initialization
    void Awake()
    {
        // Hides the choice buttons before the first frame is drawn. Start shows them again only on
        // the new-player path.
        StartGameBtn.gameObject.SetActive(false);
        RestoreGroupGO.gameObject.SetActive(false);
    }

    /// <summary>
    /// Set-up steps run strictly in order, and each while-loop yields a frame at a time until its
    /// flag flips. A later step can therefore rely on every earlier flag being true.
    /// </summary>
    IEnumerator Start()
    {
        // Yields one frame before any set-up runs, so the other scene objects have their Awake and
        // Start calls first.
        yield return null;
        EtceteraAndroid.enableImmersiveMode(true);

        // Development builds take the development token whatever the region. If no branch matches,
        // the token keeps its previous value.
        if(GameGlobals.ConnectionType == ConnectionTypeEnum.Development)
        {
            Mixpanel.Token = "YOUR_MIXPANEL_TOKEN_DEV";
        }
        else if(GameGlobals.Region == ReleaseRegion.MiddleEast)
        {
            Mixpanel.Token = "YOUR_MIXPANEL_TOKEN_MENA";
        }
        else if(GameGlobals.Region == ReleaseRegion.SouthEastAsia)
        {
            Mixpanel.Token = "YOUR_MIXPANEL_TOKEN_SEA";
        }
        else if (GameGlobals.Region == ReleaseRegion.China)
        {
            Mixpanel.Token = "YOUR_MIXPANEL_TOKEN_CN";
        }


        GoPlaySdk.Instance.UseLiveServer = true;
        // Caps rendering at 60 frames per second for the rest of the session.
        Application.targetFrameRate = 60;
        // Starts the dot animation now, so each later change to _loadingMessage appears within
        // about 0.37 s.
        StartCoroutine(AnimateLoadingTextWithDots());

        if (GameGlobals.Region != ReleaseRegion.China)
        {
            WebViewPanel.ShowNews = true;
        }

        _loadingMessage = "Disk Data";

        // Every later read of User or UserPref depends on the persisted data, so nothing else runs
        // until it reports initialised.
        while (!PersistentDataController.Instance.IsInitialised)
        {
            yield return null;
        }

        tk2dUIAudioManager.Instance.PlayBgm(MainMenuBGM);

        // The dialog's Retry button gets no handler here. The loop below polls reachability every
        // frame and closes the dialog by itself once any connection appears.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "No network access detected", "Retry", null, false, false);

            while (Application.internetReachability == NetworkReachability.NotReachable)
                yield return null;

            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(true);
        }


        // Chooses the attribution keys and package name by the same precedence as the token above:
        // development first, then region.
        if (GameGlobals.ConnectionType == ConnectionTypeEnum.Development)
        {
            MATBinding.Init("YOUR_MAT_ADVERTISER_ID", "YOUR_MAT_CONVERSION_KEY");
            MATBinding.SetPackageName("com.brarolin.battlespheres.test");
        }

        else if (GameGlobals.Region == ReleaseRegion.MiddleEast)
        {
            MATBinding.Init("YOUR_MENA_MAT_ADVERTISER_ID", "YOUR_MENA_MAT_CONVERSION_KEY");  
            MATBinding.SetPackageName("com.obdelor.battlespheres");     
        }
        else if (GameGlobals.Region == ReleaseRegion.China)
        {
            MATBinding.Init("YOUR_MAT_ADVERTISER_ID", "YOUR_MAT_CONVERSION_KEY");
            MATBinding.SetPackageName("com.brarolin.battlespheres.cn");
        }
        else if (GameGlobals.Region == ReleaseRegion.SouthEastAsia)
        {
            MATBinding.Init("YOUR_MAT_ADVERTISER_ID", "YOUR_MAT_CONVERSION_KEY");
            MATBinding.SetPackageName("com.brarolin.battlespheres");

        }

        // Attaches the stored id and name to the attribution session only when an id already
        // exists on disk.
        if(!string.IsNullOrEmpty(PersistentDataController.Instance.User.MongoId))
        {
            MATBinding.SetUserId(PersistentDataController.Instance.User.MongoId);
            MATBinding.SetUserName(PersistentDataController.Instance.User.Name);
        }
        MATBinding.SetGoogleAdvertisingId(GA.SettingsGA.GetAdvertisingIDAndroid(), false);
        if (PersistentDataController.Instance.User.MongoId == null || PersistentDataController.Instance.User.MongoId.Length <= 0)
            MATBinding.SetUserId(PersistentDataController.Instance.User.MongoId);

        // Reports this session to the attribution SDK, after the user id and advertising id have
        // been set.
        MATBinding.MeasureSession();

        // Turns on the service components here, after disk data and network are ready. The loops
        // further down poll flags on these same instances.
        MaintenanceService.Instance.enabled = true;
        GeneralService.Instance.enabled = true;
        IAPService.Instance.enabled = true;
        ShopService.Instance.enabled = true;
        WorldDataService.Instance.enabled = true;
        UnitDataService.Instance.enabled = true;
        DynamicAssetsManager.Instance.enabled = true;

        //Show Language panel only if language not selected
        if (PersistentDataController.Instance.User.PreferredLanguage == Language.Undefined)
        {
            _loadingMessage = string.Empty;
            // Clears the text and pauses 0.7 s before the language panel animates in.
            yield return new WaitForSeconds(0.7f);
            if (GameGlobals.Region == ReleaseRegion.SouthEastAsia)
            {
                SolvaraMonoSingletonPanel<LanguagePanel>.Instance.AnimateIn(0);
            }
            else if (GameGlobals.Region == ReleaseRegion.MiddleEast)
            {
                SolvaraMonoSingletonPanel<LanguagePanelMENA>.Instance.AnimateIn(0);
            }
            else if (GameGlobals.Region == ReleaseRegion.China)
            {
                DynamicAssetsManager.Instance.LoadChineseSimplifiedResources();
                SolvaraMonoSingletonPanel<LanguagePanel>.Instance.AnimateIn(0);
            }

            // Blocks until the panel stores a choice in PreferredLanguage.
            while (PersistentDataController.Instance.User.PreferredLanguage == Language.Undefined)
            {
                yield return null;
            }
        }
        else if (GameGlobals.Region == ReleaseRegion.China && string.IsNullOrEmpty(PersistentDataController.Instance.User.MongoId))
        {
            DynamicAssetsManager.Instance.LoadChineseSimplifiedResources();
            SolvaraMonoSingletonPanel<LanguagePanel>.Instance.AnimateIn(0);
        }
        else
        {
            DynamicAssetsManager.Instance.PullLanguagePack();
        }
        // Each frame the text shows download progress while a request exists. For example,
        // progress 0.4235 gives "Loading Language Pack (42.35%)", since the "0.00%" format
        // multiplies by 100.
        _loadingMessage = "Loading Language Pack";
        while (!DynamicAssetsManager.Instance.IsLanguageLoadingComplete)
        {
            if (DynamicAssetsManager.Instance.CurrentWWW != null)
            {
                if (DynamicAssetsManager.Instance.CurrentWWW.progress > 0)
                {
                    _loadingMessage = "Loading Language Pack (" + DynamicAssetsManager.Instance.CurrentWWW.progress.ToString("0.00%") + ")";
                }
                else
                {
                    _loadingMessage = "Loading Language Pack";
                }
            }
            yield return null;
        }

        // Outside the editor, a missing id is recovered from the encrypted PlayerPrefs copy
        // written later in this method. An absent copy leaves the id null.
        if (!Application.isEditor)
        {
            //Check if mongoID is lost. If so, restore from backup.
            if (PersistentDataController.Instance.User.MongoId == null || PersistentDataController.Instance.User.MongoId.Length <= 0)
            {
                Debug.LogWarning("Mongo Id lost. Have to get from backup!");
                string mongoIdHashed = PlayerPrefs.GetString("MongoId");
                string mongoId = null;
                if (!string.IsNullOrEmpty(mongoIdHashed))
                {
                    mongoId = SolvaraAES.Instance.Decrypt(mongoIdHashed);
                }
                PersistentDataController.Instance.User.MongoId = mongoId;
            }
        }

        // FirstLoad is set and saved only while analytics is on. With analytics off, the "First
        // Load" event stays pending for a later launch.
        if (!PersistentDataController.Instance.UserPref.FirstLoad)
        {
            if (GameGlobals.ActivateAnalytics)
            {
                PersistentDataController.Instance.UserPref.FirstLoad = true;
                PersistentDataController.Instance.SaveLocalData();
                GA.API.Design.NewEvent("UA: First Load");
            }
        }

        if (!GameGlobals.ActivateAnalytics)
        {
            Debug.LogWarning("Analytics is off!");
        }

        // A missing id means either a new player or a lost account. Everything up to the wait for
        // MongoId below resolves it.
        if (PersistentDataController.Instance.User.MongoId == null || PersistentDataController.Instance.User.MongoId.Length <= 0)
        {
            // Turns an empty id into null, because the wait further down tests only for null. Left
            // as an empty string, that wait would pass at once.
            PersistentDataController.Instance.User.MongoId = null;

            _loadingMessage = "Unit Data";
            while (!UnitDataService.Instance.IsInitialised)
            {
                yield return null;
            }

            // Shows bundle progress as "<type> <index+1>/<total> (<percent>)". For example, index
            // 0 of 5 bundles at progress 0.5 gives "<type> 1/5 (50.00%)".
            while (!DynamicAssetsManager.Instance.IsSkillsLoadingComplete)
            {
                if (DynamicAssetsManager.Instance.CurrentWWW != null)
                {
                    if (DynamicAssetsManager.Instance.CurrentWWW.progress > 0)
                    {
                        _loadingMessage = DynamicAssetsManager.Instance.CurrentLoadingBundleType + " " + (DynamicAssetsManager.Instance.CurrentWWWIdx + 1) + "/" + DynamicAssetsManager.Instance.TotalBundles + " (" + DynamicAssetsManager.Instance.CurrentWWW.progress.ToString("0.00%") + ")";
                    }
                    else
                    {
                        _loadingMessage = "Unit Skills";
                    }
                }
                yield return null;
            }

            // The flag is saved whether or not analytics is on, so the matching event can fire at
            // most once per saved profile.
            if (!PersistentDataController.Instance.UserPref.FirstDynamicAssetsLoad)
            {
                PersistentDataController.Instance.UserPref.FirstDynamicAssetsLoad = true;
                PersistentDataController.Instance.SaveLocalData();

                if (GameGlobals.ActivateAnalytics)
                {
                    GA.API.Design.NewEvent("UA: DynamicAssets Load Complete");
                }
            }

            // Hides the loading text while the player chooses between restoring and starting the
            // tutorial.
            LoadingText.gameObject.SetActive(false);

            //Show Tutorial Popup
            if (!PersistentDataController.Instance.UserPref.WentThroughDemoGame)
            {
                // New-player path: shows the choice buttons. China hides the whole restore group,
                // and the Middle East hides only the GoPlay restore button.
                RestoreGroupGO.gameObject.SetActive(true);
                StartGameBtn.gameObject.SetActive(true);

                if(GameGlobals.Region == ReleaseRegion.China)
                {
                    RestoreGroupGO.SetActive(false);
                }
                else if(GameGlobals.Region == ReleaseRegion.MiddleEast)
                {
                    GoPlayRestoreBtn.gameObject.SetActive(false);
                }

                // Animates the alpha of the text and sprite instances under both button groups.
                RestoreGroupGO.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(1.0f, 0.0f, 1.0f);
                StartGameBtn.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(1.0f, 0.0f, 1.0f);

                // The coroutine now falls through to wait for MongoId. A successful restore sets
                // the id and lets it continue. The tutorial button instead leaves for
                // CoreGameScene.
                FBRestoreBtn.OnClick += HandleFBRestoreOnClick;
                GoPlayRestoreBtn.OnClick += HandleGoPlayRestoreOnClick;
                StartGameBtn.OnClick += HandleStartNewGameOnClick;
            }
            else
            {
                RestoreGroupGO.gameObject.SetActive(false);
                StartGameBtn.gameObject.SetActive(false);

                if (GameGlobals.ActivateAnalytics && !PersistentDataController.Instance.UserPref.FirstUnitSelection)
                {
                    PersistentDataController.Instance.UserPref.FirstUnitSelection = true;
                    PersistentDataController.Instance.SaveLocalData();
                    GA.API.Design.NewEvent("UA: Unit Selection");
                }

                SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.AnimateIn(0);
                // Waits for unit selection to close, then for any login panel it opened to close
                // too.
                while (SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.IsShowing)
                {
                    yield return null;
                }

                if (GameGlobals.ActivateAnalytics && !PersistentDataController.Instance.UserPref.FirstUsernameSelection)
                {
                    PersistentDataController.Instance.UserPref.FirstUsernameSelection = true;
                    PersistentDataController.Instance.SaveLocalData();
                    GA.API.Design.NewEvent("UA: Username Selection");
                }

                while (SolvaraMonoSingletonPanel<LoginPanel>.Instance.IsShowing || SolvaraMonoSingletonPanel<GoPlayLoginPanel>.Instance.IsShowing)
                {
                    yield return null;
                }
                // The server clock must be loaded before user data is pulled from the server.
                while (!GeneralService.Instance.IsServerClockLoaded)
                {
                    yield return null;
                }

                UserDataService.Instance.PullDataFromServer();


                LoadingText.gameObject.SetActive(true);
                _loadingMessage = "Creating account";
            }

            // Both sub-paths meet here. Nothing continues until some handler stores a non-null
            // account id.
            while (PersistentDataController.Instance.User.MongoId == null)
            {
                yield return null;
            }

            if (GameGlobals.ActivateAnalytics)
            {
                GA.API.Design.NewEvent("UA: Username Selected");
                MATBinding.SetUserId(PersistentDataController.Instance.User.MongoId);
                MATBinding.MeasureSession();

                // A player with no experience counts as brand new. Only they get the new-user
                // event and the alias that links the anonymous analytics id to the account id.
                if (PersistentDataController.Instance.User.Progression.Exp <= 0)
                {
                    GA.API.User.NewUser(userID: PersistentDataController.Instance.User.MongoId, advertisingId: GA.SettingsGA.GetAdvertisingIDAndroid());

                    //Mixpanel
                    Mixpanel.SendEvent("$create_alias", new string[] { "alias" }, new object[] { PersistentDataController.Instance.User.MongoId });
                }
            }
        }

        //Mixpanel
        Mixpanel.DistinctID = PersistentDataController.Instance.User.MongoId;

        //Make backup of MongoID at save path
        PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(PersistentDataController.Instance.User.MongoId));
        // Flushes the encrypted id backup to disk straight away, so the recovery step above can
        // find it even if the app is killed before PlayerPrefs would save on quit.
        PlayerPrefs.Save();


        // Hides the choice buttons again, since a restore can finish while they are still showing.
        RestoreGroupGO.gameObject.SetActive(false);
        StartGameBtn.gameObject.SetActive(false);

        LoadingText.gameObject.SetActive(true);
        _loadingMessage = "Syncing Time";
        while(!GeneralService.Instance.IsServerClockLoaded)
        {
            yield return null;
        }

        // Skips a second pull when the data is already marked as pulled, for example after the
        // pull on the unit-selection path.
        if (!UserDataService.Instance.IsUserDataPulled)
        {
            UserDataService.Instance.PullDataFromServer();
        }

        _loadingMessage = "Unit Data";
        while (!UnitDataService.Instance.IsInitialised)
        {
            yield return null;
        }

        _loadingMessage = "Game Assets";
        // Uses the same progress text as the skills wait above, falling back to "Game Assets"
        // before the first bytes arrive.
        while (!DynamicAssetsManager.Instance.IsLoadingComplete)
        {
            if (DynamicAssetsManager.Instance.CurrentWWW != null)
            {
                if (DynamicAssetsManager.Instance.CurrentWWW.progress > 0)
                {
                    _loadingMessage = DynamicAssetsManager.Instance.CurrentLoadingBundleType + " " + (DynamicAssetsManager.Instance.CurrentWWWIdx + 1) + "/" + DynamicAssetsManager.Instance.TotalBundles + " (" + DynamicAssetsManager.Instance.CurrentWWW.progress.ToString("0.00%") + ")";
                }
                else
                {
                    _loadingMessage = "Game Assets";
                }
            }
            yield return null;
        }

        _loadingMessage = "Stage Data";
        // Stage data needs both the world data and its chapter images.
        while (!WorldDataService.Instance.IsWorldDataPulled)
        {
            yield return null;
        }
        while (!WorldDataService.Instance.IsChapterImagesLoaded)
        {
            yield return null;
        }

        _loadingMessage = "User Data";
        while (!UserDataService.Instance.IsUserDataPulled)
        {
            yield return null;
        }

        _loadingMessage = "Shop Data";
        // The shop-data wait is skipped when there is no account id.
        while (PersistentDataController.Instance.User.MongoId != null
               && !IAPService.Instance.IsPackageDataPulled)
        {
            yield return null;
        }
        if (PersistentDataController.Instance.SaveGame != null)
        {
            // A saved battle is kept only if it is single-player PvE, outside the Battle Tower,
            // with Team1 HP above zero, and never resumed before. For example, ResumeCount 1 or
            // Team1CurHp 0 discards it and saves the change.
            if(PersistentDataController.Instance.SaveGame.Setup.GameMode != GameModeEnum.SinglePlayerPve || PersistentDataController.Instance.SaveGame.Setup.WorldType == WorldTypeEnum.BattleTower
                || PersistentDataController.Instance.SaveGame.Team1CurHp <= 0 || PersistentDataController.Instance.SaveGame.ResumeCount > 0)
            {
                PersistentDataController.Instance.SaveGame = null;
                PersistentDataController.Instance.SaveLocalData();
            }
        }

        if (PersistentDataController.Instance.SaveGame == null)
        {
            _loadingMessage = "Loading Main Menu";
            AsyncOperation loadSceneOpseration = Application.LoadLevelAsync("MainMenuScene");
            // Holds back activation of the loaded scene until FadeOut invokes its delegate, so the
            // scene switches only after the fade.
            loadSceneOpseration.allowSceneActivation = false;
            FadeCamera.FadeOut(0.5f, delegate { loadSceneOpseration.allowSceneActivation = true; });
        }
        //Resume Save
        else
        {
            _loadingMessage = "Resuming battle";
            // DialogPanel is one shared instance, so any open dialog must close before the resume
            // prompt reuses it.
            while (SolvaraMonoSingletonPanel<DialogPanel>.Instance.IsShowing)
            {
                yield return null;
            }
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Resume", "You left the game during the battle. Do you wish to resume the battle?", "Yes", "No", true, true);
            // The handlers are attached after UpdatePanel. Each handler detaches both, so a later
            // dialog does not call them.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleResumeSaveOkOnClick;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleResumeSaveCancelOnClick;
        }
        

        // Scene activation waits for the fade or the resume answer, so the remaining set-up below
        // still runs in this scene.
        NotificationService.Instance.enabled = true;

        // Only the region is tested here, so development builds for these two regions also start
        // ads. Other regions start none.
        if (GameGlobals.Region == ReleaseRegion.SouthEastAsia)
        {
            Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID_SEA", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);
            Heyzap.HZIncentivizedAd.Fetch();
        }
        else if (GameGlobals.Region == ReleaseRegion.MiddleEast)
        {
            Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID_MENA", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);
            Heyzap.HZIncentivizedAd.Fetch();
        }

        MATBinding.SetUserId(PersistentDataController.Instance.User.MongoId);
        // Facebook details go to attribution only when the stored id is longer than 2 characters.
        if (PersistentDataController.Instance.User.FacebookId != null && PersistentDataController.Instance.User.FacebookId.Length > 2)
        {
            MATBinding.SetFacebookUserId(PersistentDataController.Instance.User.FacebookId);
            MATBinding.SetUserName(PersistentDataController.Instance.User.Name);
        }

        //Google Analytics
        if (GameGlobals.ActivateAnalytics && PersistentDataController.Instance.User.MongoId != null &&
            PersistentDataController.Instance.User.MongoId.Length > 0)
        {
            GA.API.GenericInfo.SetSessionUUID();

            Mixpanel.DistinctID = PersistentDataController.Instance.User.MongoId;
            Dictionary<string, object> operation = new Dictionary<string, object>(2);
            operation["username"] = PersistentDataController.Instance.User.Name;
            operation["id"] = PersistentDataController.Instance.User.MongoId;
            // Turns the Unix creation timestamp into a DateTime and writes it in the round-trip
            // "o" format.
            operation["Creation"] = Utility.UnixTimestampToDateTime(PersistentDataController.Instance.User.CreationTime).ToString("o");
            operation["Android"] = true;

            if (PersistentDataController.Instance.User.FacebookId != null && PersistentDataController.Instance.User.FacebookId.Length > 1)
            {
                operation["facebookId"] = PersistentDataController.Instance.User.FacebookId;
            }
            Mixpanel.SendProfile("$set", operation);
        }
    }

    /// <summary>
    /// Sets the static flag before starting the load, so it is already in place when CoreGameScene
    /// starts. Background music fades over the same 0.5 s as the camera.
    /// </summary>
    void HandleResumeSaveOkOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleResumeSaveOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleResumeSaveCancelOnClick;

        CoreGameManager.IsLoadingSavedGame = true;
        tk2dUIAudioManager.Instance.FadeBgm(0.5f);
        AsyncOperation loadSceneOpseration = Application.LoadLevelAsync("CoreGameScene");
        loadSceneOpseration.allowSceneActivation = false;
        FadeCamera.FadeOut(0.5f, delegate { loadSceneOpseration.allowSceneActivation = true; });
    }

    void HandleResumeSaveCancelOnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleResumeSaveOkOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleResumeSaveCancelOnClick;

        // Reports the abandoned battle with its setup and earnings. Null earnings are sent as the
        // default value of their type. The save is then dropped and persisted.
        UserDataService.Instance.IncompleteGame(PersistentDataController.Instance.SaveGame.Setup, PersistentDataController.Instance.SaveGame.Earnings.GetValueOrDefault());

        PersistentDataController.Instance.SaveGame = null;
        PersistentDataController.Instance.SaveLocalData();

        AsyncOperation loadSceneOpseration = Application.LoadLevelAsync("MainMenuScene");
        loadSceneOpseration.allowSceneActivation = false;
        FadeCamera.FadeOut(0.5f, delegate { loadSceneOpseration.allowSceneActivation = true; });
    }


    //Updates
    private void ShowUpdatePanel()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Attention!", "A new update with cool features is available in the app store!", "Ok", null, false, false);
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += OpenAppStoreURL;
    }

    private void OpenAppStoreURL()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= OpenAppStoreURL;
        Application.OpenURL(GameGlobals.APP_STORE_URL);
    }

    /// <summary>
    /// Turns off the button component and sets the flag that CoreGameScene is loaded with, then
    /// loads that scene behind the same fade as the other scene changes.
    /// </summary>
    void HandleStartNewGameOnClick()
    {
        if (GameGlobals.ActivateAnalytics)
        {
            GA.API.Design.NewEvent("UA: Start Demo Game");
        }
        StartGameBtn.enabled = false;
        _loadingMessage = "Starting Tutorial";

        CoreGameTutorialManager.RunDemoGame = true;
        tk2dUIAudioManager.Instance.FadeBgm(0.5f);
        AsyncOperation loadSceneOpseration = Application.LoadLevelAsync("CoreGameScene");
        loadSceneOpseration.allowSceneActivation = false;
        FadeCamera.FadeOut(0.5f, delegate { loadSceneOpseration.allowSceneActivation = true; });
    }


    //Restore Starts
    void HandleFBRestoreOnClick()
    {
        // A failed or cancelled login returns silently. With a login, a spinner shows while the
        // profile is fetched, and a non-null error string there shows an error dialog instead.
        SolvaraFacebook.Instance.InitAndLogin(delegate(bool obj)
        {
            if (!obj)
            {
                return;
            }

            SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0);
            SolvaraFacebook.Instance.GetMe((s, result) =>
            {
                if (s != null)
                {
                    SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Failed to connect to Facebook!", "Ok", null, true, false);
                    return;
                }

                // Subscribes before calling RestoreUsingFacebook, so a completion raised during
                // the call is still received.
                UserDataService.Instance.OnRestoreUsingFacebookComplete += HandleOnRestoreUsingFacebookComplete;
                UserDataService.Instance.RestoreUsingFacebook(result.id, result.name);
            });
        });
    }

    /// <summary>
    /// Unsubscribes at once, so each restore attempt gets one callback. Success needs both the flag
    /// and a stored id, and that id is what releases Start's wait for MongoId.
    /// </summary>
    void HandleOnRestoreUsingFacebookComplete(bool success, string msg)
    {
        SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);

        UserDataService.Instance.OnRestoreUsingFacebookComplete -= HandleOnRestoreUsingFacebookComplete;
        if (PersistentDataController.Instance.User.MongoId == null || !success)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", msg, "Ok", null, true, false);
            return;
        }

        DynamicAssetsManager.Instance.PullLanguagePack(true);
        
        if (GameGlobals.ActivateAnalytics) 
        {
            GA.API.Design.NewEvent("UA: Facebook Restore");
        }
    }

    void HandleGoPlayRestoreOnClick()
    {
        // Sets the panel's mode before it animates in, so it opens for a restore rather than a
        // normal login.
        SolvaraMonoSingletonPanel<GoPlayLoginPanel>.Instance.Mode = GoPlayLoginPanel.ModeEnum.Restore;
        SolvaraMonoSingletonPanel<GoPlayLoginPanel>.Instance.AnimateIn(0);
    }

    //Restore Ends

    IEnumerator AnimateLoadingTextWithDots()
    {
        // Counts 0 to 3: state 0 shows the bare message and states 1 to 3 add that many dots. One
        // full cycle takes 4 × 0.37 = 1.48 s.
        int state = 0;
        while (true)
        {
            yield return new WaitForSeconds(0.37f);
            // Stops the coroutine once LoadingText is null, which Unity also reports for a
            // destroyed object.
            if (LoadingText != null)
            {
                switch (state)
                {
                    default:
                    LoadingText.text = _loadingMessage;
                        break;
                    case 1:
                        LoadingText.text = _loadingMessage + ".";
                        break;
                    case 2:
                        LoadingText.text = _loadingMessage + "..";
                        break;
                    case 3:
                        LoadingText.text = _loadingMessage + "...";
                        break;
                }
                state = (state + 1) % 4;
            }
            else
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Escape is also what the Android back button sends. With no stacked and no non-stackable
    /// panel open, it asks to quit. Otherwise it presses the open panel's back button if that
    /// button is active.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            //No popups, drop down
            if (StackablePanelStacks.Stacks[0] == null && NonStackablePanelCurrentDisplay.CurrentDisplayedPanel == null)
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Quit?", "Do you wish to quit the game?", "Ok", "Cancel", true, false);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleQuitGameDialogOkBtnClick;
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleQuitGameDialogCancelBtnClick;
            }
            //Non-stackables
            else if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null && NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.BackBtn != null && NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.BackBtn.gameObject.activeInHierarchy)
            {
                NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.BackBtn.SimulateClick();
            }
        }
    }

    /// <summary>
    /// Quits without detaching the dialog handlers, since the application is closing.
    /// </summary>
    void HandleQuitGameDialogOkBtnClick()
    {
        Application.Quit();
    }

    /// <summary>
    /// Detaches both quit handlers, so the shared dialog's buttons do nothing stale next time it
    /// opens.
    /// </summary>
    void HandleQuitGameDialogCancelBtnClick()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleQuitGameDialogOkBtnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleQuitGameDialogCancelBtnClick;
    }
}
