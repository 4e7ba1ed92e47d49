/*
 * A persistent singleton that reacts to server maintenance notices by showing a dialog. Depending
 * on the notice type, its Ok button either opens the store page or resets the services and reloads
 * the preload scene. It also starts the anti-cheat injection and speed-hack detectors once per
 * process. Duplicates created by later scene loads destroy themselves in Awake.
 */
using System;
using CodeStage.AntiCheat.Detectors;
using Prime31;
using UnityEngine;

public class MaintenanceService : SolvaraMonoSingleton<MaintenanceService>
{
    /// <summary>
    /// Static, so the subscription and detector setup in Start run once per process even if a
    /// second instance reaches Start.
    /// </summary>
    static bool _runOnce = false;

    protected override void Awake ()
    {
        // Checked before base.Awake, so a duplicate is destroyed without registering itself.
        if (SolvaraMonoSingleton<MaintenanceService>.Reference != null)
        {
            Destroy (gameObject);
        }
        else
        {
            base.Awake();
            DontDestroyOnLoad(this);
        }
    }

    void Start ()
    {

        if (_runOnce)
        {
            return;
        }

        _runOnce = true;
        WWWUtility.OnMaintainence +=new WWWUtility.OnMaintainenceDelegate(ShowDialogPanel);

        InjectionDetector.StartDetection(() => 
        {
            // An injection detection quits the application.
            Application.Quit();
        });

        if (InjectionDetector.Instance)
        {
            // keepAlive is set only when a detector instance exists.
            InjectionDetector.Instance.keepAlive = true;
        }

        SpeedHackDetector.StartDetection(() => 
        {
            // A speed-hack detection calls Rainbow(2) on the user data service.
            SolvaraMonoSingleton<UserDataService>.Instance.Rainbow(2);
        });

        if (SpeedHackDetector.Instance)
        {
            SpeedHackDetector.Instance.keepAlive = true;
        }
    }

    void OnApplicationFocus (bool focusStatus)
    {
        if (focusStatus)
        {
            EtceteraAndroid.enableImmersiveMode(true);
        }
    }

    protected override void OnDestroy ()
    {
        // A freshly created delegate still removes the handler, because delegates compare equal by
        // target and method.
        WWWUtility.OnMaintainence -=new WWWUtility.OnMaintainenceDelegate(ShowDialogPanel);
        base.OnDestroy ();
    }

    void ShowDialogPanel (MaintenanceType maintainenceType, string msg)
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn ();

        // every call answered during maintenance shows the dialog again: Ok keeps one handler
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= OpenAppStoreURL;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= RestartClient;

        // Any other maintenance type leaves Ok with no handler attached.
        if(maintainenceType == MaintenanceType.UpdateApp)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += OpenAppStoreURL;
        }
        else if(maintainenceType == MaintenanceType.Restart)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += RestartClient;
        }
        else if(maintainenceType == MaintenanceType.Maintenance)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += RestartClient;
        }

        // The notice must contain a colon: "Server: back soon" gives the title "Server" and the
        // message "back soon". Without a colon, IndexOf returns -1 and Substring throws.
        string              title = msg.Substring(0, msg.IndexOf(":"));

        msg = msg.Substring(msg.IndexOf(":")+1).Trim();

        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel (title, msg, "Ok", null, false, false);
    }

    void OpenAppStoreURL()
    {
        // Unhooks itself, so this handler runs only once per dialog.
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= OpenAppStoreURL;
        Application.OpenURL(GameGlobals.APP_STORE_URL);
    }

    void RestartClient()
    {
        // Every listed service is reset before the preload scene loads, so the reload starts from
        // cleared state.
        SolvaraMonoSingleton<GeneralService>.Instance.Reset();
        SolvaraMonoSingleton<WorldDataService>.Instance.Reset();
        SolvaraMonoSingleton<UnitDataService>.Instance.Reset();
        SolvaraMonoSingleton<UserDataService>.Instance.Reset();
        SolvaraMonoSingleton<ArenaService>.Instance.Reset();
        SolvaraMonoSingleton<ShopService>.Instance.Reset();
        SolvaraMonoSingleton<IAPService>.Instance.Reset();
        SolvaraMonoSingleton<DynamicAssetsManager>.Instance.Reset ();

        Application.LoadLevel ("PreLoadScene");
    }
}
