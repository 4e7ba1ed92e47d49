/*
 * Registers the Android device for push notifications through Google Cloud Messaging and keeps the
 * game server's copy of the device token in step. Start waits until persistent data is initialised
 * and the server clock is loaded, then subscribes the GCM handlers and calls register. On success,
 * a coroutine waits for user data. It sends the token to the server only when it differs from the
 * saved one, then adds it to the Mixpanel profile. The request's JSON package is encrypted with a
 * fresh IV, and the same IV decrypts the reply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using System;
using Newtonsoft.Json;

public class NotificationService : SolvaraMonoSingleton<NotificationService>
{
    /// <summary>
    /// Set only by registrationSucceededEvent and never reset here, not even by the unregistration
    /// handlers.
    /// </summary>
    private bool _isRegistrationComplete;
    public bool IsRegistrationComplete
    {
        get { return _isRegistrationComplete; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Keeps this object alive across scene loads, so the GCM subscriptions made in Start stay
        // attached.
        DontDestroyOnLoad(this);
    }

    private IEnumerator Start()
    {
        // Each loop yields one frame, so registration and its handlers, which read
        // PersistentDataController, only run after both conditions hold.
        while (!PersistentDataController.Instance.IsInitialised)
            yield return null;

        while (!GeneralService.Instance.IsServerClockLoaded)
            yield return null;

        // Handlers are attached before register is called so the registration result cannot arrive
        // unobserved.
        GoogleCloudMessagingManager.notificationReceivedEvent += notificationReceivedEvent;
        GoogleCloudMessagingManager.registrationSucceededEvent += registrationSucceededEvent;
        GoogleCloudMessagingManager.unregistrationFailedEvent += unregistrationFailedEvent;
        GoogleCloudMessagingManager.registrationFailedEvent += registrationFailedEvent;
        GoogleCloudMessagingManager.unregistrationSucceededEvent += unregistrationSucceededEvent;

        GoogleCloudMessaging.register(GameGlobals.AndroidProjectNumber);
    }

    #region GCM

    private void notificationReceivedEvent(Dictionary<string, object> dict)
    {
        Debug.Log("notificationReceivedEvent");
        Utils.logObject(dict);
    }

    private void registrationSucceededEvent(string registrationId)
    {
        Debug.Log("registrationSucceededEvent: " + registrationId);

        _isRegistrationComplete = true;

        // The token comparison is deferred to a coroutine because it must wait for user data to be
        // pulled.
        StartCoroutine(CheckDeviceTokenAndUpdate(registrationId, DeviceTypeEnum.Android));
    }

    private void unregistrationFailedEvent(string error)
    {
        Debug.Log("unregistrationFailedEvent: " + error);
    }

    private void registrationFailedEvent(string error)
    {
        Debug.Log("registrationFailedEvent: " + error);
    }

    private void unregistrationSucceededEvent()
    {
        Debug.Log("UnregistrationSucceededEvent");
    }

    #endregion

    private IEnumerator CheckDeviceTokenAndUpdate(string deviceToken, DeviceTypeEnum deviceType)
    {
        while (!UserDataService.Instance.IsUserDataPulled)
            yield return null;

        // Any mismatch triggers an update, including a first run where the saved token is null:
        // Compare(null, "abc") is negative.
        if (string.Compare(PersistentDataController.Instance.UserPref.DeviceToken, deviceToken) != 0)
            updateServerNotification(deviceToken, PersistentDataController.Instance.UserPref.DeviceToken, deviceType);

        // Runs on every successful registration whether or not the token changed.
        Mixpanel.SendProfile("$union", new[] { "$android_devices" }, new object[] { new[] { deviceToken } });
    }

    private void updateServerNotification(string deviceToken, string oldDeviceToken, DeviceTypeEnum deviceType)
    {
        // return if there is no user mongo id
        if (PersistentDataController.Instance.User.MongoId == null)
            return;

        WWWForm form = new WWWForm();

        // send current build number
        form.AddField("build", GameGlobals.Build.ToString());

        // generate encryption vector
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

        // data package
        Dictionary<string, string> data = new Dictionary<string, string>();
        // Known to be non-null because of the guard above.
        data["user"] = PersistentDataController.Instance.User.MongoId;
        data["deviceToken"] = deviceToken;
        data["oldDeviceToken"] = oldDeviceToken;
        data["deviceType"] = ((int)deviceType).ToString();

        // encrypt the package and send it
        string json = JsonConvert.SerializeObject(data);
        // The iv kept here is reused below to decrypt the server's reply.
        form.AddField("data", SolvaraAES.Instance.Encrypt(json, iv));

        // send it to the server
        var url = GameGlobals.WebServerAddr + "/notificationRegistration.php";
        // The callback returns false only when the request itself failed. A reply starting with
        // "error:" and a normal reply both return true.
        WWWUtility.RepeatIfUnsucessfulJob(url, form, www =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                return false;
            }
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                return true;
            }
            else
            {
                if (Debug.isDebugBuild)
                    Debug.Log("notificationRegistration.php: " + www.text);

                // decrypt data
                string decryptedText = SolvaraAES.Instance.Decrypt(www.text, iv);

                if (Debug.isDebugBuild)
                    Debug.Log("notificationRegistration.php: " + decryptedText);

                // The token is saved only after a successful reply. After any failure, the next
                // registration still sees a mismatch and sends the update again.
                PersistentDataController.Instance.UserPref.DeviceToken = deviceToken;

                return true;
            }
        });
    }
}
