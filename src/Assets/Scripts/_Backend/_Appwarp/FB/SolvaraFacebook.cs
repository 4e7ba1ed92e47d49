/*
 * Wraps the Prime31 Facebook plugin for Android in one singleton that survives scene loads,
 * covering login, profile and friend queries, profile pictures, app-request dialogs and screenshot
 * sharing. Login finishes through plugin events, which report to a single stored callback, so only
 * the latest InitAndLogin caller that had no valid session is answered. The me, app-friends and
 * invitable-friends queries each keep their last result in a field and return it without a network
 * call until a caller passes clearCache. Picture fetches and screenshot sharing run as coroutines
 * on this object, so it must stay alive until they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Prime31;
using UnityEngine;

public class SolvaraFacebook : SolvaraMonoSingleton<SolvaraFacebook>
{
    /// <summary>
    /// Callback of the login now waiting on plugin events. Each InitAndLogin call that finds no
    /// valid session replaces it, and it is cleared once either event fires.
    /// </summary>
    private Action<bool>               _onLoginComplete;
    private FacebookMeResult           _meResult;
    private FacebookFriendsResult      _friendsResult;
    private FacebookNonAppFriendsResult _invitableFriendsResult;

    public string FacebookAccessToken
    {
        get
        {
            return Facebook.instance.accessToken;
        }
    }

    /// <summary>
    /// True whenever the plugin holds a non-empty access token; it does not check whether the
    /// session is still valid.
    /// </summary>
    public bool InitAndLoggedIn
    {
        get
        {
            return !string.IsNullOrEmpty(Facebook.instance.accessToken);
        }
    }

    protected override void Awake ()
    {
        base.Awake();
        // Keeps this object, and the coroutines it runs, across scene loads.
        DontDestroyOnLoad(this);
    }

    public void InitAndLogin (Action<bool> onComplete)
    {
        FacebookAndroid.init(true);
        // When a session is already valid, the callback runs at once and synchronously, and no
        // events are hooked.
        if (FacebookAndroid.isSessionValid())
        {
            if (onComplete != null)
            {
                onComplete(true);
            }
        }
        else
        {
            _onLoginComplete = onComplete;

            // Removing before adding keeps exactly one subscription per handler, however many
            // times login is tried; without it, each retry would stack another copy of both
            // handlers.
            FacebookManager.sessionOpenedEvent -= HandlesessionOpenedEvent;
            FacebookManager.loginFailedEvent   -= HandleloginFailedEvent;

            FacebookManager.sessionOpenedEvent += HandlesessionOpenedEvent;
            FacebookManager.loginFailedEvent   += HandleloginFailedEvent;

            FacebookAndroid.loginWithReadPermissions (new string[]{ "user_friends"});
        }
    }

    private void HandlesessionOpenedEvent ()
    {
        if (_onLoginComplete != null)
        {
            _onLoginComplete(true);
        }
        // Clearing makes a later session event with no login pending do nothing, and stops one
        // callback from being answered twice.
        _onLoginComplete = null;
    }

    private void HandleloginFailedEvent (P31Error obj)
    {
        if (_onLoginComplete != null)
        {
            _onLoginComplete(false);
        }
        _onLoginComplete = null;
    }

    public void Logout ()
    {
        FacebookAndroid.logout();
    }

    public void GetMe (Action<string, FacebookMeResult> completionHandler, bool clearCache=false)
    {
        // A cached result is returned with a null error. A fetch stores whatever result came back,
        // so a null result leaves the cache empty and the next call fetches again.
        if (_meResult != null && clearCache == false)
        {
            if (completionHandler != null)
            {
                completionHandler(null, _meResult);
            }
        }
        else
        {
            Facebook.instance.getMe(
                (error, result) => 
                {
                    _meResult = result;
                    if (completionHandler != null)
                    {
                        completionHandler(error, result);
                    }
                }
            );
        }
    }
	
    public void GetFacebookPicture(string id, Action<string, Texture2D> OnComplete)
    {
        // The id is passed back with the texture so that callers making several fetches can match
        // each result to its user.
        Facebook.instance.fetchProfileImageForUserId(
            id,
            (Texture2D obj) =>
            {
                if(OnComplete != null)
                {
                    OnComplete(id, obj);
                }
            });
    }

    public void GetFacebookPictureAtUrl (string url, Action<string, Texture2D> OnComplete)
    {
        // fetchImageAtUrl is an enumerator, so it only runs when started as a coroutine on this
        // object.
        StartCoroutine(Facebook.instance.fetchImageAtUrl(url, (Texture2D photo) =>
        {
            if(OnComplete != null)
            {
                OnComplete(url, photo);
            }
        }));
    }

    public void GetAppFriends (Action<string, FacebookFriendsResult> onComplete, bool clearCache=false)
    {
        if (_friendsResult != null && !clearCache)
        {
            if (onComplete != null)
            {
                onComplete(null, _friendsResult);
            }
        }
        else
        {
            // Same caching scheme as GetMe: the stored result is reused until clearCache is true
            // or the stored value is null.
            Facebook.instance.getFriends(
                (error, result) =>
                {
                    _friendsResult = result;
                    if (onComplete != null)
                    {
                        onComplete(error, result);
                    }
                }
            );
        }
    }

    public void GetInvitableFriends (Action<string, FacebookNonAppFriendsResult> onComplete, bool clearCache=false)
    {
        if (_invitableFriendsResult != null && !clearCache)
        {
            if (onComplete != null)
            {
                onComplete(null, _invitableFriendsResult);
            }
        }
        else
        {
            Facebook.instance.graphRequest("me/invitable_friends", 
                (string error, object obj) =>
                {
                    // The decoded value is cached even when error is set, but on error the caller
                    // gets null instead of that value.
                    _invitableFriendsResult = Json.decodeObject<FacebookNonAppFriendsResult>(obj);

                    if( onComplete != null)
                    {
                        if(error != null)
                        {
                            onComplete (error, null);
                        }
                        else
                        {
                            onComplete (null, _invitableFriendsResult);
                        }
                    }
                }
            );
        }
    }

    public void SendInvitations ()
    {
        var parameters = new Dictionary<string, string>()
        {
            { "title",   "Battles Spheres" },
            { "message", "This game is really fun! Come and join me!" }
        };
        // No "to" entry is passed here, unlike in the overload below.
        FacebookAndroid.showDialog ("apprequests", parameters);
    }

    public void SendInvitations (string[] friendsToInviteIds)
    {
        StringBuilder friendIdsToRequest = new StringBuilder ();

        // Joins the ids with commas, so {"11","22","33"} gives "11,22,33". An empty array gives an
        // empty "to" value, and a null array throws at Length.
        for (int i = 0; i < friendsToInviteIds.Length; i++)
        {
            if (i > 0)
            {
                friendIdsToRequest.Append (',');
            }
            friendIdsToRequest.Append(friendsToInviteIds[i]);
        }

        var parameters = new Dictionary<string, string>()
        {
            { "to",      friendIdsToRequest.ToString() },
            { "title",   "Battles Spheres" },
            { "message", "This game is really fun! Come join me!" }
        };
        FacebookAndroid.showDialog ("apprequests", parameters);
    }

    #region screenshot

    public void ShareScreenshot ()
    {
        StartCoroutine(ShareScreenshotCoroutine());
    }

    /// <summary>
    /// Captures the screen, writes it to persistent storage and hands the file to Android sharing.
    /// </summary>
    private IEnumerator ShareScreenshotCoroutine ()
    {
        // wait for graphics to render
        yield return new WaitForEndOfFrame();

        // create a texture to pass to encoding
        Texture2D screenTexture = new Texture2D(Screen.width,Screen.height,TextureFormat.RGB24,true);

        // put buffer into texture
        screenTexture.ReadPixels(new Rect(0,0,Screen.width,Screen.height), 0,0);
        // The pixel copy above is valid only because the end-of-frame wait let the whole frame
        // render first; Apply then pushes the copied pixels to the texture.
        screenTexture.Apply();

        // convert texture to Jpg
        byte[] dataToSave = screenTexture.EncodeToJPG();

        string destination = Path.Combine(Application.persistentDataPath,"BattleSpheres.png");

        string textFb = string.Empty;

        if (GameGlobals.Region == ReleaseRegion.KOR)
        {
            textFb = "#BattleSpheres\nhttp://game-site.example";
        }
        else
        {
            textFb = "#BattleSpheres\nhttp://game-site.example";
        }

        // The file is written in the editor too; only the Android calls below are skipped there.
        File.WriteAllBytes(destination,dataToSave);

        // AndroidJavaClass and AndroidJavaObject need an Android runtime, so this block is skipped
        // in the editor.
        if(!Application.isEditor)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction",intentClass.GetStatic<string>("ACTION_SEND"));

            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic <AndroidJavaObject> ("parse", "file://"+destination);
            intentObject.Call <AndroidJavaObject> ("putExtra", intentClass.GetStatic <string> ("EXTRA_STREAM"), uriObject);
            intentObject.Call <AndroidJavaObject> ("setType", "image/jpeg");

            AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic <AndroidJavaObject> ("currentActivity");
            // Launches the ACTION_SEND intent from Unity's current activity. The native share call
            // below is then made as well, with the same file.
            currentActivity.Call ("startActivity" , intentObject);

            EtceteraAndroid.shareWithNativeShareIntent(textFb, "Battle Spheres", "Share our game!", destination);
        }
    }

    #endregion
}
