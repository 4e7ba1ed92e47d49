/*
 * Downloads and holds the sprite bundles that show game units (portraits, icon sprite collections,
 * discs) and the translation font, and hands these assets to callers. Start runs the load in a
 * fixed order: it waits for persistent and unit data, fetches the encrypted CRC table, waits for
 * the language pack and font, then runs the portrait, icon and disc download coroutines one after
 * another. PullLanguagePack fetches the translation pack and then starts the font download, whose
 * callback sets the flags that Start waits on. Every download loop shares _wwwBuf, the progress
 * fields and the same pattern: pick a platform URL, catch stalls with a 15-second timeout, and
 * allow two attempts before showing an error dialog. Reset unloads the bundles and runs Start
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Single persistent instance. Awake destroys any duplicate, and DontDestroyOnLoad keeps this one
/// alive across scene loads, including the scene-0 reload that the font callback can trigger.
/// </summary>
public class DynamicAssetsManager : SolvaraMonoSingleton<DynamicAssetsManager>
{
  /// <summary>
  /// Maps bundle names (for example Platform + "_portraits" + index, or Platform + "_fs") to CRC
  /// values. It stays null until the PullHashes callback fills it, and Reset clears it again. Start
  /// and the font coroutine poll it for non-null before any download reads it.
  /// </summary>
  Dictionary<string, uint> _crcs;

  /// <summary>
  /// Unity runs this as a coroutine on startup, and Reset starts it again. Each wait yields one
  /// frame at a time, so the sequence continues across frames without blocking. Loading finishes
  /// only when all three category coroutines have returned.
  /// </summary>
  IEnumerator Start()
  {
    // The flags are cleared first so that, after a Reset, IsLoadingComplete and
    // IsLanguageLoadingComplete report false until this run sets them again.
    _loadComplete = false;

    _languageLoaded = false;
    _fontloaded = false;

    // wait for persistentdata to load
    while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
      yield return null;

    // wait for local unit data to load
    if (!(Application.isEditor && Application.loadedLevel == 2))
    {
      // This wait is skipped only when running in the editor with scene 2 loaded. The second wait
      // further down is not skipped, so the sequence still cannot reach the unit bundles before
      // unit data arrives.
      while (!SolvaraMonoSingleton<UnitDataService>.Instance.IsUnitDataPulled)
        yield return null;
    }

    // In debug builds the whole bundle cache is cleared, so every LoadFromCacheOrDownload below
    // fetches from the source again instead of reusing cached copies.
    if (Debug.isDebugBuild)
    {
      Debug.LogWarning("[EDITOR] Cache cleaning is on. Redundant server bandwith maybe?");
      Caching.CleanCache();
    }

    // These values feed CurrentLoadingBundleType and TotalBundles, so a progress display shows a
    // single integrity-check step while the hash table is being fetched.
    _bundleType = "Integrity check";
    _totalBundles = 1;


    // get hashes for integrity check
    PullHashes();
    // PullHashes only sends the request; the result arrives later in a callback. Polling for _crcs
    // is how this sequence knows the CRC table is ready before any bundle lookup uses it.
    while (_crcs == null)
      yield return null;

    // For non-English users this holds until both the language pack and the translation font are
    // loaded. Those flags are set by PullLanguagePack and its font coroutine, which this method
    // does not start itself.
    while (!IsLanguageLoadingComplete)
      yield return null;

    // Second unit-data wait. It applies in every case, including the editor scene-2 case skipped
    // above, because the three category coroutines read bundle indices and versions from the unit
    // data.
    while (!SolvaraMonoSingleton<UnitDataService>.Instance.IsUnitDataPulled)
      yield return null;


    // load units
    _bundleType = "Portraits";
    // Each category runs as a nested coroutine and finishes before the next begins, so only one
    // download uses _wwwBuf at a time from this sequence. A nested coroutine that hits yield break
    // ends only itself, and this method moves on to the next category.
    yield return StartCoroutine(DownloadAndLoadPortraitsCoroutine());
    _bundleType = "Icons";
    yield return StartCoroutine(DownloadAndLoadIconsCoroutine());
    _bundleType = "Discs";
    yield return StartCoroutine(DownloadAndLoadDiscsCoroutine());


    // _loadComplete turns true here, but icon collections are filled in by ContinuationManager
    // callbacks. Some icon entries can therefore still be null at this point.
    _wwwBuf = null;
    _loadComplete = true;

    // Releases assets no longer referenced after the downloads, then forces a garbage collection
    // to reclaim the WWW buffers and other temporary objects.
    Resources.UnloadUnusedAssets();
    GC.Collect();
  }

  /// <summary>
  /// Label for the category being loaded ("Integrity check", "Portraits", "Icons", "Discs"), read
  /// through CurrentLoadingBundleType.
  /// </summary>
  private string _bundleType = string.Empty;

  public bool IsLoadingComplete
  {
    get { return _loadComplete; }
  }

  /// <summary>
  /// Returns true with no condition, so callers waiting on skills never block.
  /// </summary>
  public bool IsSkillsLoadingComplete
  {
    get { return true; }
  }

  /// <summary>
  /// Start polls this property. It is true at once when the preferred language is English or the
  /// enum default. It is also true in a China-region case, described in the comment inside.
  /// Otherwise it waits for both the pack and the font flags.
  /// </summary>
  public bool IsLanguageLoadingComplete
  {
    get
    {
      // English and the default language need no downloaded pack or font, so loading counts as
      // complete immediately.
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == default(Language) ||
          SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English)
        return true;
      // CN users that don't have a mongoId saved yet will have their preferred language = Language.ChineseSimplified but the game language will not be loaded yet and ChineseSimplified=false hence prompting user for choice
      if (string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId) &&
          GameGlobals.Region == ReleaseRegion.China &&
          SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseSimplified)
        return true;
      // Both flags are needed: PullLanguagePack sets _languageLoaded, and the font continuation
      // sets _fontloaded only after a non-null TextMeshProFont was extracted.
      return _languageLoaded && _fontloaded;
    }
  }

  /// <summary>
  /// Server-side names sent as "dataPHP" in the PullLanguagePack request, chosen by the user's
  /// preferred language.
  /// </summary>
  public static string ArabicPHPFilePath = "includeArabicTranslation.php";
  public static string ChineseSimplifiedPHPFilePath = "includeChineseSimplifiedTranslation.php";
  public static string ChineseTraditionalPHPFilePath = "includeChineseTraditionalTranslation.php";
  public static string VietPHPFilePath = "includeVietnameseTranslation.php";
  public static string ThaiPHPFilePath = "includeThaiTranslation.php";

  public string CurrentLoadingBundleType
  {
    get { return _bundleType; }
  }

  /// <summary>
  /// Exposes the active download so a UI can read its progress. It is null between downloads and
  /// after Start finishes.
  /// </summary>
  public WWW CurrentWWW
  {
    get { return _wwwBuf; }
  }

  public int CurrentWWWIdx
  {
    get { return _curLoadingBundleIdx; }
  }

  public int TotalBundles
  {
    get { return _totalBundles; }
  }

  /// <summary>
  /// Bundle 0 means the sprite is a local Resources asset named after the unit number. Otherwise
  /// the sprite is loaded by that name from the downloaded bundle at index PortraitBundle. If that
  /// index has no loaded bundle, the method falls back to unit 1's local portrait.
  /// </summary>
  public Sprite GetPortraitSpriteByUnit(int unitNum)
  {
    var ugd = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum);
    if (ugd.PortraitBundle == 0)
      return Resources.Load<Sprite>("portraits/" + unitNum);

    // Example: a unit with PortraitBundle 3 while the list holds 3 entries gives 3 < 3, which is
    // false, so the fallback "portraits/1" is returned. An entry that is still null because its
    // download failed takes the same fallback.
    if (ugd.PortraitBundle < _unitsPortraitAssetBundle.Count && // bounds
        _unitsPortraitAssetBundle[ugd.PortraitBundle] != null)
      return _unitsPortraitAssetBundle[ugd.PortraitBundle].Load(unitNum.ToString(), typeof(Sprite)) as Sprite;
    else
      return Resources.Load<Sprite>("portraits/1");
  }

  /// <summary>
  /// Icon collections are indexed by IconBundle. Entry 0 is the local default collection. Other
  /// entries become non-null only after their async bundle load completes.
  /// </summary>
  public tk2dSpriteCollectionData GetIconSpriteCollectionByUnit(int unitNum)
  {
    if (_unitsIconsSpriteCollections == null)
      return null;
    var ugd = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum); // ugd is GameData while the loaded asset bundles are from sever PersistentData
    // The index is clamped into the list range. Example: IconBundle 5 with 3 entries gives index
    // 2. A unit with no local game data gets entry 0. The result can be null when the clamped
    // entry is still loading.
    if (ugd != null)
      return
        _unitsIconsSpriteCollections[Mathf.Clamp(ugd.IconBundle, 0, _unitsIconsSpriteCollections.Count - 1)];
    else
      return
        _unitsIconsSpriteCollections[0];
  }

  /// <summary>
  /// Same scheme as portraits: bundle 0 loads "discs/&lt;unitNum&gt;" from Resources. Any other
  /// value indexes the disc bundle list directly and loads the sprite named by the unit number.
  /// </summary>
  public Sprite GetDiscSpriteByUnit(int unitNum)
  {
    var ugd = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum);
    if (ugd.DiscBundle == 0)
      return Resources.Load<Sprite>("discs/" + unitNum);

    return _unitsDiscsAssetBundle[ugd.DiscBundle].Load(unitNum.ToString(), typeof(Sprite)) as Sprite;
  }

  /// <summary>
  /// The path is the enum value's ToString, a slash, then the name, so the Resources folder must be
  /// named exactly after the SkillType member.
  /// </summary>
  public Object LoadSkill(SkillType type, string name)
  {
    return Resources.Load(type + "/" + name);
  }

  /// <summary>
  /// Singleton guard: if Reference is already set, this object is a duplicate and destroys itself
  /// before base.Awake can register it.
  /// </summary>
  protected override void Awake()
  {
    if (Reference != null)
    {
      Destroy(gameObject);
      return;
    }

    base.Awake();
    DontDestroyOnLoad(this);
    // In the editor, when play starts from a scene other than 0, the default icon collection is
    // loaded immediately so icons work before Start runs. The icons coroutine then skips index 0
    // because the entry is non-null.
    if (Application.isEditor && Application.loadedLevel != 0)
    {
      _unitsIconsSpriteCollections.Add(
        tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("UnitIcons0SpriteCollection"));
    }
  }

  /// <summary>
  /// Returns the manager to its pre-load state and loads everything again. Unload(false) releases
  /// each bundle but keeps assets already loaded from it alive. Sprites already handed out
  /// therefore stay valid, while later lookups fall back until the new downloads finish.
  /// </summary>
  public void Reset()
  {
    _loadComplete = false;
    _crcs = null;

    // The skill bundles are released and nulled so a later load does not find stale references.
    if (_ssBundle != null)
      _ssBundle.Unload(false);
    if (_fsBundle != null)
      _fsBundle.Unload(false);
    if (_psBundle != null)
      _psBundle.Unload(false);
    _ssBundle = _fsBundle = _psBundle = null;

    for (int i = 0; i < _unitsPortraitAssetBundle.Count; i++)
    {
      if (_unitsPortraitAssetBundle[i] != null)
        _unitsPortraitAssetBundle[i].Unload(false);
    }
    _unitsPortraitAssetBundle.Clear();

    // The icon list keeps only entry 0, the locally loaded default collection. It is not
    // downloaded, so keeping it saves a reload. The icon coroutine skips non-null entries, which
    // leaves it untouched.
    if (_unitsIconsSpriteCollections.Count > 1)
      _unitsIconsSpriteCollections.RemoveRange(1, _unitsIconsSpriteCollections.Count - 1);

    for (int i = 0; i < _unitsDiscsAssetBundle.Count; i++)
    {
      if (_unitsDiscsAssetBundle[i] != null)
        _unitsDiscsAssetBundle[i].Unload(false);
    }
    _unitsDiscsAssetBundle.Clear();

    // Start is started again as a coroutine. It clears the flags and runs the full
    // wait-and-download sequence, including a new hash pull, because _crcs is now null.
    StartCoroutine(Start());
  }

  /// <summary>
  /// Asks the server for the bundle CRC table. The request posts the build, the restart version and
  /// a fresh IV. The response is decrypted with that same IV and parsed into _crcs.
  /// </summary>
  public void PullHashes()
  {
    WWWForm form = new WWWForm();
    form.AddField("build", GameGlobals.Build.ToString());
    form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

    // A new IV is made for each request and kept in this local, so the callback can decrypt the
    // reply with the IV that was sent.
    string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
    form.AddField("iv", iv);

    string url = GameGlobals.WebServerAddr + "/dynamicAssetsHashes.php";
    // The callback returns false when the WWW reports an error, and true once _crcs has been
    // assigned. Decrypt and JSON parsing run without a try block here.
    WWWUtility.RepeatIfUnsucessfulJob(url, form, delegate(WWW www)
    {
      if (www.error != null)
      {
        Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
        return false;
      }

      if (Debug.isDebugBuild)
        Debug.Log("dynamicAssetsHashes.php: " + www.text);

      string resultEncrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
      if (Debug.isDebugBuild)
        Debug.Log(resultEncrypted);
      // Assigning _crcs to a non-null dictionary is the signal that releases Start's polling loop.
      _crcs = JsonConvert.DeserializeObject<Dictionary<string, uint>>(
        resultEncrypted);
      return true;
    });
  }

  /// <summary>
  /// Downloads the skill bundle whose name ends in "_ss" and stores it in _ssBundle. The version
  /// passed to the cache comes from the first persistent unit. It uses the same retry and stall
  /// loop as the unit bundle coroutines.
  /// </summary>
  private IEnumerator DownloadAndLoadSSSkillsCoroutine()
  {
    // make a WWW call for asset bundle
    string bundleString =
      GameGlobals.Platform +
      "_ss";
    // If the table has no entry for this name, TryGetValue leaves crc at 0, and Unity then loads
    // the bundle without a CRC comparison.
    uint crc = 0;
    _crcs.TryGetValue(bundleString, out crc);
    // Units[0] supplies the skill bundle version numbers, so an empty Units array would fail here.
    var localUnitData =
      SolvaraMonoSingleton<PersistentDataController>.Instance.Units[0];


    // tries counts requests started, including those restarted after a stall timeout. The check
    // below allows two requests: tries 0 then 1 create requests, and at tries 2 the error dialog
    // appears.
    int tries = 0;
    _wwwBuf = null;
    float wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
    float wwwProgressLastVal = 0.0f;
    // The loop runs until there is a request with no error that reports isDone. A null or failed
    // buffer triggers a new request inside the loop. A request still in progress falls through to
    // the stall check.
    while ((_wwwBuf == null) || (_wwwBuf.error != null) || !_wwwBuf.isDone)
    {
      if ((_wwwBuf == null) || (_wwwBuf.error != null))
      {
        if (_wwwBuf != null && _wwwBuf.error != null)
        {
          Debug.LogWarning(_wwwBuf.error);
          _wwwBuf.Dispose();
          _wwwBuf = null;
          Debug.Log("Cleaning cache");
        }

        // Example: the first request fails and tries is 1, so a second request is made and tries
        // becomes 2. If that one also fails or stalls, 2 > 1 ends the coroutine with a dialog that
        // has no buttons.
        if (tries > 1)
        {
          Debug.LogError("Error: failed to download " + bundleString);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
            "Sorry... An error has occurred.\nCould you try restarting the game?", null, null, true, false);
          yield break; // quit coroutine but not downloading error
        }

        tries++;

        wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
        wwwProgressLastVal = 0;

        if (Application.platform == RuntimePlatform.Android)
          _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                GameGlobals.Platform +
                                                "_" + "ss" + ".unity3d?" + Utility.DateTimeToUnixTimestamp(DateTime.Now),
            localUnitData.SSBundleVersion, crc);
        else if (Application.platform == RuntimePlatform.WindowsEditor)
          _wwwBuf =
            WWW.LoadFromCacheOrDownload(
              "file://" + Application.dataPath + "/BundlesExport/" +
              GameGlobals.Platform +
              "_" + "ss" + ".unity3d", localUnitData.SSBundleVersion);
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
          _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                GameGlobals.Platform + "_" + "ss" + ".unity3d?" +
                                                Utility.DateTimeToUnixTimestamp(DateTime.Now), localUnitData.SSBundleVersion,
              crc);
        }
        else if (Application.platform == RuntimePlatform.OSXEditor)
        {
          _wwwBuf =
            WWW.LoadFromCacheOrDownload(
              "file://" + Application.dataPath + "/BundlesExport/" +
              GameGlobals.Platform +
              "_" + "ss" + ".unity3d", localUnitData.SSBundleVersion);
        }
        else
        {
          // On any other platform no request is made and the coroutine ends with _ssBundle
          // unchanged.
          yield break;
        }

        // Low thread priority for the background download and decompression.
        _wwwBuf.threadPriority = ThreadPriority.Low;
      }

      // Progress that changes resets the stall timer. If progress has not changed for more than 15
      // seconds of level time, the user is shown a network-error dialog.
      if (_wwwBuf.progress != wwwProgressLastVal)
      {
        wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
        wwwProgressLastVal = _wwwBuf.progress;
      }
      else if (Time.timeSinceLevelLoad - wwwProgressLastIncreasedTime > 15.0f)
      {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network Error",
          "Unable to connect to server. Could you please check your connection and try again?", "Ok", null, true, false);
        // Waits for the Ok button to be pressed and then released, so the same press is not read
        // twice before the dialog closes.
        while (!SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
          yield return null;
        while (SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
          yield return null;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(true);
        if (_wwwBuf != null)
        {
          _wwwBuf.Dispose();
        }
        // Nulling the buffer makes the next loop pass start a new request. That request counts
        // toward the two-attempt limit.
        _wwwBuf = null;
      }


      yield return null;
    }

    _ssBundle = _wwwBuf.assetBundle;
    _wwwBuf.Dispose();
  }

  /// <summary>
  /// Same download loop as the "_ss" coroutine, using the "_fs" name, FSBundleVersion, and storing
  /// the result in _fsBundle. The check tries &gt;= 2 allows the same two attempts as tries &gt; 1.
  /// </summary>
  private IEnumerator DownloadAndLoadFSSkillsCoroutine()
  {
    // make a WWW call for asset bundle
    string bundleString =
      GameGlobals.Platform +
      "_fs";
    uint crc = 0;
    _crcs.TryGetValue(bundleString, out crc);
    var localUnitData =
      SolvaraMonoSingleton<PersistentDataController>.Instance.Units[0];


    int tries = 0;
    _wwwBuf = null;
    float wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
    float wwwProgressLastVal = 0.0f;
    while ((_wwwBuf == null) || (_wwwBuf.error != null) || !_wwwBuf.isDone)
    {
      if ((_wwwBuf == null) || (_wwwBuf.error != null))
      {
        if (_wwwBuf != null && _wwwBuf.error != null)
        {
          Debug.LogWarning(_wwwBuf.error);
          _wwwBuf.Dispose();
          _wwwBuf = null;
        }

        // Example: two failed requests leave tries at 2, which triggers the error dialog and ends
        // the coroutine.
        if (tries >= 2)
        {
          Debug.LogError("Error: failed to download " + bundleString);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
            "Sorry... An error has occured.\nCould you try restarting the game?", null, null, true, false);
          yield break; // quit coroutine but not downloading error
        }

        tries++;

        wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
        wwwProgressLastVal = 0;

        if (Application.platform == RuntimePlatform.Android)
          _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                GameGlobals.Platform +
                                                "_" + "fs" + ".unity3d?" + Utility.DateTimeToUnixTimestamp(DateTime.Now),
            localUnitData.FSBundleVersion, crc);
        else if (Application.platform == RuntimePlatform.WindowsEditor)
          _wwwBuf =
            WWW.LoadFromCacheOrDownload(
              "file://" + Application.dataPath + "/BundlesExport/" +
              GameGlobals.Platform +
              "_" + "fs" + ".unity3d", localUnitData.FSBundleVersion);
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
          _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                GameGlobals.Platform + "_" + "fs" + ".unity3d?" +
                                                Utility.DateTimeToUnixTimestamp(DateTime.Now), localUnitData.FSBundleVersion,
              crc);
        }
        else if (Application.platform == RuntimePlatform.OSXEditor)
        {
          _wwwBuf =
            WWW.LoadFromCacheOrDownload(
              "file://" + Application.dataPath + "/BundlesExport/" +
              GameGlobals.Platform +
              "_" + "fs" + ".unity3d", localUnitData.FSBundleVersion);
        }
        else
        {
          yield break;
        }

        _wwwBuf.threadPriority = ThreadPriority.Low;
      }

      if (_wwwBuf.progress != wwwProgressLastVal)
      {
        wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
        wwwProgressLastVal = _wwwBuf.progress;
      }
      else if (Time.timeSinceLevelLoad - wwwProgressLastIncreasedTime > 15.0f)
      {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network Error",
          "Unable to connect to server. Could you please check your connection and try again?", "Ok", null, true, false);
        while (!SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
          yield return null;
        while (SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
          yield return null;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(true);
        if (_wwwBuf != null)
        {
          _wwwBuf.Dispose();
        }
        _wwwBuf = null;
      }


      yield return null;
    }

    _fsBundle = _wwwBuf.assetBundle;
    _wwwBuf.Dispose();
  }

  /// <summary>
  /// Same download loop again, for the "_ps" name and PSBundleVersion, storing the result in
  /// _psBundle.
  /// </summary>
  private IEnumerator DownloadAndLoadPSSkillsCoroutine()
  {
    // make a WWW call for asset bundle
    string bundleString =
      GameGlobals.Platform +
      "_ps";
    uint crc = 0;
    _crcs.TryGetValue(bundleString, out crc);
    var localUnitData =
      SolvaraMonoSingleton<PersistentDataController>.Instance.Units[0];

    int tries = 0;
    _wwwBuf = null;
    float wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
    float wwwProgressLastVal = 0.0f;
    while ((_wwwBuf == null) || (_wwwBuf.error != null) || !_wwwBuf.isDone)
    {
      if ((_wwwBuf == null) || (_wwwBuf.error != null))
      {
        if (_wwwBuf != null && _wwwBuf.error != null)
        {
          Debug.LogWarning(_wwwBuf.error);
          _wwwBuf.Dispose();
          _wwwBuf = null;
        }

        if (tries >= 2)
        {
          Debug.LogError("Error: failed to download " + bundleString);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
            ("Sorry... An error has occured.\nCould you try restarting the game?"), null, null, true, false);
          yield break; // quit coroutine but not downloading error
        }

        tries++;

        wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
        wwwProgressLastVal = 0;

        if (Application.platform == RuntimePlatform.Android)
          _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                GameGlobals.Platform +
                                                "_" + "ps" + ".unity3d?" + Utility.DateTimeToUnixTimestamp(DateTime.Now),
            localUnitData.PSBundleVersion, crc);
        else if (Application.platform == RuntimePlatform.WindowsEditor)
          _wwwBuf =
            WWW.LoadFromCacheOrDownload(
              "file://" + Application.dataPath + "/BundlesExport/" +
              GameGlobals.Platform +
              "_" + "ps" + ".unity3d", localUnitData.PSBundleVersion);
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
          _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                GameGlobals.Platform + "_" + "ps" + ".unity3d?" +
                                                Utility.DateTimeToUnixTimestamp(DateTime.Now), localUnitData.PSBundleVersion,
              crc);
        }
        else if (Application.platform == RuntimePlatform.OSXEditor)
        {
          _wwwBuf =
            WWW.LoadFromCacheOrDownload(
              "file://" + Application.dataPath + "/BundlesExport/" +
              GameGlobals.Platform +
              "_" + "ps" + ".unity3d", localUnitData.PSBundleVersion);
        }
        else
        {
          yield break;
        }

        _wwwBuf.threadPriority = ThreadPriority.Low;
      }

      if (_wwwBuf.progress != wwwProgressLastVal)
      {
        wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
        wwwProgressLastVal = _wwwBuf.progress;
      }
      else if (Time.timeSinceLevelLoad - wwwProgressLastIncreasedTime > 15.0f)
      {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network Error",
          "Unable to connect to server. Could you please check your connection and try again?", "Ok", null, true, false);
        while (!SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
          yield return null;
        while (SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
          yield return null;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(true);
        if (_wwwBuf != null)
        {
          _wwwBuf.Dispose();
        }
        _wwwBuf = null;
      }


      yield return null;
    }

    _psBundle = _wwwBuf.assetBundle;
    _wwwBuf.Dispose();
  }

  /// <summary>
  /// Index equals the PortraitBundle number. Entry 0 stays null because bundle 0 portraits come
  /// from Resources. An entry stays null when its download failed or was never attempted.
  /// </summary>
  public List<AssetBundle> _unitsPortraitAssetBundle = new List<AssetBundle>(2);

  /// <summary>
  /// Builds a version list with one slot per bundle number. Each slot holds the highest version any
  /// unit reports for that bundle. The coroutine then downloads every bundle from index 1 up that
  /// is not already loaded.
  /// </summary>
  private IEnumerator DownloadAndLoadPortraitsCoroutine()
  {
    List<int> serverBundlesVersion = new List<int>(10);
    // bundle the units
    for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length; i++)
    {
      UnitData localUnitData =
        SolvaraMonoSingleton<PersistentDataController>.Instance.Units[i];
      // The list grows with zeros until the unit's bundle index exists. Bundle numbers with no
      // units keep version 0.
      while (serverBundlesVersion.Count <= localUnitData.PortraitBundle)
        serverBundlesVersion.Add(0);

      serverBundlesVersion[localUnitData.PortraitBundle] = Mathf.Max(
        serverBundlesVersion[localUnitData.PortraitBundle], localUnitData.PortraitBundleVersion);
    }

    // Example: units on bundle 0 v1, bundle 2 v5 and bundle 2 v7 give [1, 0, 7], so _totalBundles
    // is 3. Indices 1 (version 0) and 2 (version 7) are then requested.
    _totalBundles = serverBundlesVersion.Count;
    // setup total bundles
    // (portraits)
    for (int i = _unitsPortraitAssetBundle.Count; i < _totalBundles; i++)
      _unitsPortraitAssetBundle.Add(null);

    // load bundle incrementally
    string portraitBundleName = String.Empty;
    portraitBundleName =
      GameGlobals.Platform +
      "_" + "portraits";
    

    // _curLoadingBundleIdx tracks the index being loaded for progress display, against
    // _totalBundles.
    for (int i = 1; i < serverBundlesVersion.Count; i++) // [0] is loaded from local resources
    {
      _curLoadingBundleIdx = i;

      // Bundles loaded in an earlier run are kept; only Reset clears the list and forces a new
      // download.
      if (_unitsPortraitAssetBundle[i] != null)
        continue;

      int tries = 0;
      uint crc = 0;
      // The CRC key is the bundle name plus the index, for example Platform + "_portraits2".
      _crcs.TryGetValue(portraitBundleName + i, out crc);

      _wwwBuf = null;
      float wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
      float wwwProgressLastVal = 0.0f;
      // Per-bundle copy of the retry and stall loop: up to two requests per index. If both fail,
      // the whole coroutine ends, and later indices are not attempted.
      while ((_wwwBuf == null) || (_wwwBuf.error != null) || !_wwwBuf.isDone)
      {
        if ((_wwwBuf == null) || (_wwwBuf.error != null))
        {
          if (_wwwBuf != null && _wwwBuf.error != null)
          {
            Debug.LogWarning(_wwwBuf.error);
            _wwwBuf.Dispose();
            _wwwBuf = null;
          }

          // Example: index 1 fails twice, the dialog appears, and yield break skips every
          // remaining portrait bundle. Start then continues with icons.
          if (tries > 1)
          {
            Debug.LogError("Error: failed to download " + portraitBundleName);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
              ("Sorry... An error has occured.\nCould you try restarting the game?"), null, null, true, false);
            yield break; // quit coroutine but not downloading error
          }

          tries++;

          wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
          wwwProgressLastVal = 0;

          // The version argument is the highest version computed for this index, so the cached
          // copy is used only while that version is unchanged.
          if (Application.platform == RuntimePlatform.Android)
            _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" + portraitBundleName + i
                                                  + ".unity3d?" + Utility.DateTimeToUnixTimestamp(DateTime.Now),
              serverBundlesVersion[i], crc);
          else if (Application.platform == RuntimePlatform.WindowsEditor)
            _wwwBuf =
              WWW.LoadFromCacheOrDownload(
                "file://" + Application.dataPath + "/BundlesExport/" +
                portraitBundleName + i + ".unity3d", serverBundlesVersion[i]);
          else if (Application.platform == RuntimePlatform.IPhonePlayer)
          {
            _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                  portraitBundleName + i + ".unity3d?" +
                                                  Utility.DateTimeToUnixTimestamp(DateTime.Now), serverBundlesVersion[i],
                crc);
          }
          else if (Application.platform == RuntimePlatform.OSXEditor)
          {
            _wwwBuf =
              WWW.LoadFromCacheOrDownload(
                "file://" + Application.dataPath + "/BundlesExport/" +
                portraitBundleName + i + ".unity3d",
                serverBundlesVersion[i]);
          }
          else
          {
            // An unsupported platform ends the coroutine, leaving the remaining entries null.
            yield break;
          }

          _wwwBuf.threadPriority = ThreadPriority.Low;
        }

        // Stall check: no progress change for more than 15 seconds shows the network dialog, then
        // the buffer is discarded and counted as an attempt.
        if (_wwwBuf.progress != wwwProgressLastVal)
        {
          wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
          wwwProgressLastVal = _wwwBuf.progress;
        }
        else if (Time.timeSinceLevelLoad - wwwProgressLastIncreasedTime > 15.0f)
        {
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network Error",
            "Unable to connect to server. Could you please check your connection and try again?", "Ok", null, true, false);
          while (!SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
            yield return null;
          while (SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
            yield return null;
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(true);

          if (_wwwBuf != null)
          {
            _wwwBuf.Dispose();
          }
          _wwwBuf = null;
        }
        yield return null;
      }

      // Stores the loaded bundle; sprites are later loaded from it on demand by
      // GetPortraitSpriteByUnit.
      _unitsPortraitAssetBundle[i] = _wwwBuf.assetBundle;
    }
  }

  /// <summary>
  /// Index equals IconBundle. Entry 0 is the default collection loaded from Resources. Other
  /// entries are filled asynchronously by ContinuationManager callbacks, and Reset keeps only entry
  /// 0.
  /// </summary>
  public List<tk2dSpriteCollectionData> _unitsIconsSpriteCollections = new List<tk2dSpriteCollectionData>(2);

  /// <summary>
  /// Same version computation as portraits, but the result for each index is a tk2d sprite
  /// collection. The collection is pulled out of the downloaded bundle, and the bundle is then
  /// unloaded, so the list holds collections, not bundles.
  /// </summary>
  private IEnumerator DownloadAndLoadIconsCoroutine()
  {
    List<int> serverBundlesVersion = new List<int>(10);
    // bundle the units
    for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length; i++)
    {
      UnitData localUnitData =
        SolvaraMonoSingleton<PersistentDataController>.Instance.Units[i];
      while (serverBundlesVersion.Count <= localUnitData.IconBundle)
        serverBundlesVersion.Add(0);

      serverBundlesVersion[localUnitData.IconBundle] = Mathf.Max(
        serverBundlesVersion[localUnitData.IconBundle], localUnitData.IconBundleVersion);
    }

    // setup total bundles
    // (icons)
    _totalBundles = serverBundlesVersion.Count;
    for (int i = _unitsIconsSpriteCollections.Count; i < _totalBundles; i++)
      _unitsIconsSpriteCollections.Add(null);

    // load bundle incrementally
    string iconsBundleName = String.Empty;
    string iconsColName = String.Empty;
    iconsColName = "UnitIcons";
    iconsBundleName =
      GameGlobals.Platform +
      "_" + "icons";
    

    // Starts at 0 so the local default collection is filled here when Awake did not already load
    // it.
    for (int i = 0; i < serverBundlesVersion.Count; i++)
    {
      _curLoadingBundleIdx = i;

      // icon[0] is resources local default - StarterUnit
      if (_unitsIconsSpriteCollections[i] != null)
        continue;

      // Index 0 never downloads; it always loads the Resources collection
      // "UnitIcons0SpriteCollection".
      if (i == 0)
      {
        _unitsIconsSpriteCollections[0] =
          tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("UnitIcons0SpriteCollection");
      }
      else
      {
        int tries = 0;
        uint crc = 0;
        _crcs.TryGetValue(iconsBundleName + i, out crc);

        _wwwBuf = null;
        float wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
        float wwwProgressLastVal = 0.0f;
        while ((_wwwBuf == null) || (_wwwBuf.error != null) || !_wwwBuf.isDone)
        {
          if ((_wwwBuf == null) || (_wwwBuf.error != null))
          {
            if (_wwwBuf != null && _wwwBuf.error != null)
            {
              Debug.LogWarning(_wwwBuf.error);
              _wwwBuf.Dispose();
              _wwwBuf = null;
            }

            if (tries > 1)
            {
              Debug.LogError("Error: failed to download " + iconsBundleName);
              SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
              SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
                ("Sorry... An error has occured.\nCould you try restarting the game?"), null, null, true, false);
              yield break; // quit coroutine but not downloading error
            }

            tries++;

            // A failed request was already disposed and nulled above, so the buffer is null
            // whenever this branch is reached and a new request is created.
            if (_wwwBuf == null)
            {
              wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
              wwwProgressLastVal = 0.0f;

              if (Application.platform == RuntimePlatform.Android)
                _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                      iconsBundleName + i + ".unity3d?" +
                                                      Utility.DateTimeToUnixTimestamp(DateTime.Now),
                  serverBundlesVersion[i], crc);
              else if (Application.platform == RuntimePlatform.WindowsEditor)
                _wwwBuf =
                  WWW.LoadFromCacheOrDownload(
                    "file://" + Application.dataPath + "/BundlesExport/" +
                    iconsBundleName + i + ".unity3d", serverBundlesVersion[i]);
              else if (Application.platform == RuntimePlatform.IPhonePlayer)
              {
                _wwwBuf =
                  WWW.LoadFromCacheOrDownload(
                    GameGlobals.WebServerAddrHttp + "/bundles/" +
                    iconsBundleName + i + ".unity3d?" + Utility.DateTimeToUnixTimestamp(DateTime.Now),
                    serverBundlesVersion[i], crc);
              }
              else if (Application.platform == RuntimePlatform.OSXEditor)
              {
                _wwwBuf =
                  WWW.LoadFromCacheOrDownload(
                    "file://" + Application.dataPath + "/BundlesExport/" +
                    iconsBundleName + i + ".unity3d", serverBundlesVersion[i]);
              }
              else
              {
                yield break;
              }

              _wwwBuf.threadPriority = ThreadPriority.Low;
            }
          }

          if (_wwwBuf.progress != wwwProgressLastVal)
          {
            wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
            wwwProgressLastVal = _wwwBuf.progress;
          }
          else if (Time.timeSinceLevelLoad - wwwProgressLastIncreasedTime > 15.0f)
          {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network Error",
              "Unable to connect to server. Could you please check your connection and try again?", "Ok", null, true,
              false);
            while (!SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
              yield return null;
            while (SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
              yield return null;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(true);
            if (_wwwBuf != null)
            {
              _wwwBuf.Dispose();
            }
            _wwwBuf = null;
          }
          yield return null;
        }

        if (Debug.isDebugBuild)
          Debug.Log("Loading bundle: UnitIcons" + i + "SpriteCollection");

        // Copies for the closure. The for-loop variable i and the shared _wwwBuf both change
        // before the callback runs, so without these the callback would write the wrong index and
        // dispose the wrong request.
        int localI = i;
        WWW localWww = _wwwBuf;
        AssetBundle bundle = _wwwBuf.assetBundle;
        // The collection asset inside the bundle must be named "UnitIcons" + index +
        // "SpriteCollection", for example "UnitIcons3SpriteCollection".
        var async = bundle.LoadAsync(iconsColName + i + "SpriteCollection", typeof (tk2dSpriteCollectionData));
        async.priority = 0;
        // The coroutine does not wait for the async load. ContinuationManager runs the callback
        // once isDone is true, while this loop moves on to the next index.
        ContinuationManager.Add(() => async.isDone, () =>
        {
          _unitsIconsSpriteCollections[localI] = async.asset as tk2dSpriteCollectionData;
          if (Debug.isDebugBuild)
            Debug.Log("Load bundle complete: UnitIcons" + localI + "SpriteCollection");
          // Unload(false) frees the bundle data but keeps the extracted collection alive. The WWW
          // is disposed only after the asset is out, because the bundle came from it.
          bundle.Unload(false);
          localWww.Dispose();
        });
      }
    }
  }

  /// <summary>
  /// Index equals DiscBundle. Entry 0 stays null because bundle 0 discs come from Resources.
  /// </summary>
  public List<AssetBundle> _unitsDiscsAssetBundle = new List<AssetBundle>(2);

  /// <summary>
  /// Same flow as the portrait coroutine: the highest version per disc bundle, then indices from 1
  /// up with the two-attempt and stall handling. Each finished bundle is stored directly in the
  /// list.
  /// </summary>
  private IEnumerator DownloadAndLoadDiscsCoroutine()
  {
    List<int> serverBundlesVersion = new List<int>(10);
    // bundle the units
    for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length; i++)
    {
      UnitData localUnitData =
        SolvaraMonoSingleton<PersistentDataController>.Instance.Units[i];
      while (serverBundlesVersion.Count <= localUnitData.DiscBundle)
        serverBundlesVersion.Add(0);

      serverBundlesVersion[localUnitData.DiscBundle] = Mathf.Max(
        serverBundlesVersion[localUnitData.DiscBundle], localUnitData.DiscBundleVersion);
    }

    _totalBundles = serverBundlesVersion.Count;
    // setup total bundles
    // (discs)
    for (int i = _unitsDiscsAssetBundle.Count; i < _totalBundles; i++)
      _unitsDiscsAssetBundle.Add(null);

    // load bundle incrementally
    string discsBundleName = String.Empty;
    discsBundleName =
      GameGlobals.Platform +
      "_" + "discs";
   

    // _totalBundles and _curLoadingBundleIdx now describe disc progress, replacing the values the
    // icon pass left.
    for (int i = 1; i < serverBundlesVersion.Count; i++) // [0] is loaded from local resources
    {
      _curLoadingBundleIdx = i;

      if (_unitsDiscsAssetBundle[i] != null)
        continue;

      int tries = 0;
      uint crc = 0;
      _crcs.TryGetValue(discsBundleName + i, out crc);

      _wwwBuf = null;
      float wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
      float wwwProgressLastVal = 0.0f;
      while ((_wwwBuf == null) || (_wwwBuf.error != null) || !_wwwBuf.isDone)
      {
        if ((_wwwBuf == null) || (_wwwBuf.error != null))
        {
          if (_wwwBuf != null && _wwwBuf.error != null)
          {
            Debug.LogWarning(_wwwBuf.error);
            _wwwBuf.Dispose();
            _wwwBuf = null;
          }

          if (tries > 1)
          {
            Debug.LogError("Error: failed to download " + discsBundleName);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
              ("Sorry... An error has occured.\nCould you try restarting the game?"), null, null, true, false);
           
            yield break; // quit coroutine but not downloading error
          }

          tries++;

          // As with icons, a failed request was nulled above, so this branch always creates the
          // new request.
          if (_wwwBuf == null)
          {
            wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
            wwwProgressLastVal = 0.0f;

            if (Application.platform == RuntimePlatform.Android)
              _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" + discsBundleName + i
                                                    + ".unity3d?" + Utility.DateTimeToUnixTimestamp(DateTime.Now),
                serverBundlesVersion[i], crc);
            else if (Application.platform == RuntimePlatform.WindowsEditor)
              _wwwBuf =
                WWW.LoadFromCacheOrDownload(
                  "file://" + Application.dataPath + "/BundlesExport/" +
                  discsBundleName + i + ".unity3d", serverBundlesVersion[i]);
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
              _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                    discsBundleName + i + ".unity3d?" +
                                                    Utility.DateTimeToUnixTimestamp(DateTime.Now),
                serverBundlesVersion[i], crc);
            }
            else if (Application.platform == RuntimePlatform.OSXEditor)
            {
              _wwwBuf =
                WWW.LoadFromCacheOrDownload(
                  "file://" + Application.dataPath + "/BundlesExport/" +
                  discsBundleName + i + ".unity3d", serverBundlesVersion[i]);
            }
            else
            {
              yield break;
            }

            _wwwBuf.threadPriority = ThreadPriority.Low;
          }
        }

        if (_wwwBuf.progress != wwwProgressLastVal)
        {
          wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
          wwwProgressLastVal = _wwwBuf.progress;
        }
        else if (Time.timeSinceLevelLoad - wwwProgressLastIncreasedTime > 15.0f)
        {
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network Error",
            "Unable to connect to server. Could you please check your connection and try again?", "Ok", null, true, false);
          while (!SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
            yield return null;
          while (SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
            yield return null;
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(true);

          if (_wwwBuf != null)
          {
            _wwwBuf.Dispose();
          }
          _wwwBuf = null;
        }
        yield return null;
      }

      // Stored bundles serve GetDiscSpriteByUnit, which loads sprites by unit number.
      _unitsDiscsAssetBundle[i] = _wwwBuf.assetBundle;
    }
  }

  /// <summary>
  /// Downloads the font bundle for the current language pack and extracts a TextMeshProFont named
  /// after that language. Its callback sets _fontloaded, which IsLanguageLoadingComplete needs for
  /// non-English users.
  /// </summary>
  private IEnumerator DownloadAndLoadTranslationFontCoroutine()
  {
    // English needs no downloaded font. The coroutine ends without setting _fontloaded, which is
    // fine because IsLanguageLoadingComplete returns true for English.
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English)
      yield break;

    // The CRC table may still be on its way when PullLanguagePack starts this coroutine, so it
    // waits for it here.
    while (_crcs == null)
      yield return null;

    // make a WWW call for asset bundle
    string translationFontBundleName = String.Empty;
    // The bundle name uses the language of the stored pack, not the preferred language, for
    // example Platform + "_" + the enum name.
    translationFontBundleName =
      GameGlobals.Platform + "_" +
      SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage;
    
    int tries = 0;
    uint crc = 0;
    _crcs.TryGetValue(translationFontBundleName, out crc);

    _wwwBuf = null;
    float wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
    float wwwProgressLastVal = 0.0f;
    while ((_wwwBuf == null) || (_wwwBuf.error != null) || !_wwwBuf.isDone)
    {
      if ((_wwwBuf == null) || (_wwwBuf.error != null))
      {
        if (_wwwBuf != null && _wwwBuf.error != null)
        {
          Debug.LogWarning(_wwwBuf.error);
          _wwwBuf.Dispose();
          _wwwBuf = null;
        }

        if (tries > 1)
        {
          Debug.LogError("Error: failed to download " + translationFontBundleName);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
            ("Sorry... An error has occured.\nCould you try restarting the game?"), null, null, true, false);
          yield break; // quit coroutine but not downloading error
        }

        tries++;

        if (_wwwBuf == null)
        {
          wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
          wwwProgressLastVal = 0.0f;

          // The cache version is always 0, so a cached copy is reused whatever the server holds.
          // The CRC is the only check on content.
          if (Application.platform == RuntimePlatform.Android)
            _wwwBuf = WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                                  translationFontBundleName + ".unity3d?" +
                                                  Utility.DateTimeToUnixTimestamp(DateTime.Now),
              0, crc);
          else if (Application.platform == RuntimePlatform.WindowsEditor)
            _wwwBuf =
              WWW.LoadFromCacheOrDownload(
                "file://" + Application.dataPath + "/BundlesExport/" +
                translationFontBundleName + ".unity3d", 0);
          else if (Application.platform == RuntimePlatform.IPhonePlayer)
          {
            _wwwBuf =
              WWW.LoadFromCacheOrDownload(GameGlobals.WebServerAddrHttp + "/bundles/" +
                                          translationFontBundleName + ".unity3d?" + Utility.DateTimeToUnixTimestamp(DateTime.Now), 0,
                crc);
          }
          else if (Application.platform == RuntimePlatform.OSXEditor)
          {
            _wwwBuf =
              WWW.LoadFromCacheOrDownload(
                "file://" + Application.dataPath + "/BundlesExport/" +
                translationFontBundleName + ".unity3d", 0);
          }
          else
          {
            yield break;
          }

          _wwwBuf.threadPriority = ThreadPriority.Low;
        }
      }

      if (_wwwBuf.progress != wwwProgressLastVal)
      {
        wwwProgressLastIncreasedTime = Time.timeSinceLevelLoad;
        wwwProgressLastVal = _wwwBuf.progress;
      }
      else if (Time.timeSinceLevelLoad - wwwProgressLastIncreasedTime > 15.0f)
      {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network Error",
          "Unable to connect to server. Could you please check your connection and try again?", "Ok", null, true, false);
        while (!SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
          yield return null;
        while (SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.IsPressed)
          yield return null;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateOut(true);

        if (_wwwBuf != null)
        {
          _wwwBuf.Dispose();
        }
        _wwwBuf = null;
      }
      yield return null;
    }

    if (Debug.isDebugBuild)
      Debug.Log("Loading bundle: Translation fonts");

    // The asset name is the language enum's ToString, so the font inside each bundle must be named
    // exactly that.
    var bundle = _wwwBuf.assetBundle;
    var async = _wwwBuf.assetBundle.LoadAsync(SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage.ToString(), typeof (TextMeshProFont));
    async.priority = 0;
    // Runs when the async load finishes, after this coroutine has already returned.
    ContinuationManager.Add(() => async.isDone, () =>
    {
      if (Debug.isDebugBuild)
        Debug.Log("Load bundle complete: Translation FontData");
      _translationFontData = async.asset as TextMeshProFont;
      // A null or non-font asset starts the whole download coroutine again. _fontloaded stays
      // false meanwhile, so Start keeps waiting.
      if (_translationFontData == null)
      {
        StartCoroutine(DownloadAndLoadTranslationFontCoroutine()); // this is heavily cached and should work asap?
        return;
      }
      // The shader is set by name on the loaded font's material before the font is marked ready.
      _translationFontData.material.shader = Shader.Find("TMPro/Mobile/Distance Field");
      _fontloaded = true;
      bundle.Unload(false);
      // Users with no MongoId are still in first-run setup. Reloading scene 0 below rebuilds text
      // with the new pack and font.
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId == null || SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId.Length == 0)
      {
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English &&
            !(GameGlobals.Region == ReleaseRegion.China &&
              SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseSimplified))
        {
          // need to reload to regenerate the textmesharrays
          if (Debug.isDebugBuild)
            Debug.Log("Preload Scene reload after downloading translations + font");
          // Every language except English takes this reload, with one exception: a China-region
          // user on Simplified Chinese. That case matches the early-true branch in
          // IsLanguageLoadingComplete.
          Application.LoadLevel(0);
        }
      }
    });
  }

  /// <summary>
  /// Requests the translation pack for the preferred language. It saves a newer pack locally, then
  /// starts the font download. forcePull skips both the already-English check and the
  /// already-loaded check.
  /// </summary>
  public void PullLanguagePack(bool forcePull = false)
  {
    // When both the preference and the stored pack are English there is nothing to fetch, unless
    // forcePull is set.
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English &&
        SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.English && !forcePull)
    {
      // no op
      return;
    }

    // _languageLoading blocks a second request while one is running, even with forcePull.
    if (_languageLoading || (_languageLoaded && !forcePull))
      return;

    if (Debug.isDebugBuild)
      Debug.Log("Pulling language pack from server");
    _languageLoaded = false;
    _languageLoading = true;
    _fontloaded = false;

    var form = new WWWForm();
    string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
    form.AddField("build", GameGlobals.Build.ToString());
    form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
    form.AddField("iv", iv);

    // Request payload. It carries the user's MongoId and, depending on the language, the cached
    // pack version, the server script name and the preferred language. It is serialized to JSON
    // and encrypted.
    var passtohash = new Hashtable(4)
    {
      {"user", SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId},
    };

    // For each supported language, the cached version is sent only when the stored pack already is
    // that language. Otherwise 0 is sent, which asks for a full pack. Example: switching from Thai
    // to Arabic sends dataVersion 0.
    switch (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage)
    {
      case Language.Arabic:
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.Arabic)
          passtohash.Add("dataVersion", SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version);
        else
          passtohash.Add("dataVersion", 0);
        passtohash.Add("dataPHP", ArabicPHPFilePath);
        passtohash.Add("preferredLanguage", SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
        break;
      case Language.ChineseSimplified:
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.ChineseSimplified)
          passtohash.Add("dataVersion", SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version);
        else
          passtohash.Add("dataVersion", 0);
        passtohash.Add("dataPHP", ChineseSimplifiedPHPFilePath);
        passtohash.Add("preferredLanguage", SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
        break;
      case Language.ChineseTraditional:
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.ChineseTraditional)
          passtohash.Add("dataVersion", SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version);
        else
          passtohash.Add("dataVersion", 0);
        passtohash.Add("dataPHP", ChineseTraditionalPHPFilePath);
        passtohash.Add("preferredLanguage", SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
        break;
      case Language.Vietnamese:
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.Vietnamese)
          passtohash.Add("dataVersion", SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version);
        else
          passtohash.Add("dataVersion", 0);
        passtohash.Add("dataPHP", VietPHPFilePath);
        passtohash.Add("preferredLanguage", SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
        break;
      case Language.Thai:
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.Thai)
          passtohash.Add("dataVersion", SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version);
        else
          passtohash.Add("dataVersion", 0);
        passtohash.Add("dataPHP", ThaiPHPFilePath);
        passtohash.Add("preferredLanguage", SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
        break;
      // An English request carries only the preferred language, with no version or script name.
      case Language.English:
        passtohash.Add("preferredLanguage", SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
        break;
      // Any other language sends no request, and the method returns with the flags already changed
      // above.
      default:
        return;
    }

    // Encrypted with the same IV that the callback uses for decryption.
    form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(passtohash), iv));
    form.AddField("iv", iv);

    // The timestamp query makes every request URL different.
    string url = GameGlobals.WebServerAddrHttp + "/dataLanguage.php?" +
                 Utility.DateTimeToUnixTimestamp(
                   DateTime.Now);

    // Returning false reports failure to WWWUtility. Causes are a transport error, a reply
    // starting "error:", or any exception while decrypting or parsing.
    WWWUtility.RepeatIfUnsucessfulJob(url, form, delegate(WWW www)
    {
      if (www.error != null)
      {
        Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
        return false;
      }

      // The server signals errors as plain text with this prefix, so such replies are rejected
      // before decryption.
      if (www.text.StartsWith("error:"))
      {
        Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
        return false;
      }


      if (Debug.isDebugBuild)
        Debug.Log("dataLanguage.php: " + www.text);

      try
      {
        string resultUnencrypted = SolvaraAES.Instance.Decrypt(www.text, iv);


        if (Debug.isDebugBuild)
          Debug.Log("dataLanguage.php: " + resultUnencrypted);

        TranslationData userProfileService =
          JsonConvert.DeserializeObject<TranslationData>(
            resultUnencrypted);

        // If the stored pack already has the preferred language and the server version is not
        // newer, the cached pack is kept. Example: cached version 5 and server version 5 keep the
        // cache; server version 6 replaces it.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage ==
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage  // already loaded from local cache 
            && userProfileService.Version <= SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version)
        {
          _languageLoaded = true;
          _languageLoading = false;
        }
        else
        {
          // The new pack replaces the stored one and is saved at once, so the next launch starts
          // from it.
          SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack = userProfileService;
          SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
          _languageLoaded = true;
          _languageLoading = false;
        }

        // The font is loaded for whichever pack is now stored. The coroutine returns at once for
        // English, so _fontloaded stays false in that case.
        StartCoroutine(DownloadAndLoadTranslationFontCoroutine());

        // IAP package data is requested after every successful language pull.
        SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackageData(null);
        return true;
      }


      catch (Exception e)
      {
        // Decryption or JSON failures land here and count as an unsuccessful call.
        Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + e.Message + "]!");
        return false;
      }
    });
  }

  /// <summary>
  /// Font used for digits and punctuation in every language, assigned outside this code.
  /// </summary>
  public TextMeshProFont PassionOneFontData;
  /// <summary>
  /// Set by the font download or LoadChineseSimplifiedResources. It stays null until one of them
  /// succeeds.
  /// </summary>
  private TextMeshProFont _translationFontData;

  /// <summary>
  /// Digits and punctuation always get PassionOneFontData. Other text gets the translation font
  /// once it is loaded. Until then, or when the caller already uses it, the caller's own font comes
  /// back.
  /// </summary>
  public TextMeshProFont GetFontData(bool isDigitOrPunc, TextMeshProFont curFontData)
  {
    if (isDigitOrPunc)
      return PassionOneFontData;

    // When curFontData already is the translation font, the last line returns the same object.
    if (_translationFontData != null && curFontData != _translationFontData)
      return _translationFontData;
    return curFontData;
  }

  /// <summary>
  /// Shared by every download loop and exposed through CurrentWWW. Each loop sets it to null before
  /// its first request.
  /// </summary>
  private WWW _wwwBuf;
  /// <summary>
  /// Index of the bundle being loaded within the current category, read through CurrentWWWIdx.
  /// </summary>
  private int _curLoadingBundleIdx;
  private int _totalBundles;
  /// <summary>
  /// Skill bundles filled by the "_ss", "_fs" and "_ps" coroutines, and unloaded and nulled by
  /// Reset.
  /// </summary>
  private AssetBundle _ssBundle, _fsBundle, _psBundle;

  /// <summary>
  /// _loadComplete is set only at the end of Start. _languageLoaded and _languageLoading are
  /// managed by PullLanguagePack. _fontloaded is set by the font callback.
  /// </summary>
  private bool _loadComplete;
  private bool _languageLoaded;
  private bool _fontloaded;
  private bool _languageLoading;

  /// <summary>
  /// Switches to Simplified Chinese from assets in Resources, with no network request. It loads the
  /// font, and, unless Simplified Chinese is already preferred, the dictionary and the preference.
  /// Nothing here saves local data.
  /// </summary>
  public void LoadChineseSimplifiedResources()
  {
    _translationFontData = Resources.Load<TextMeshProFont>("language/ChineseSimplified");
    // When Simplified Chinese is already preferred, the dictionary is left as it is and only the
    // font is swapped in.
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.ChineseSimplified)
    {
      SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Dictionary =
        JsonConvert.DeserializeObject<Dictionary<string, string>>(
          Resources.Load<TextAsset>("language/includeChineseSimplifiedTranslation").text);
      SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.ChineseSimplified;
    }
    // Assigning each TextMeshPro its own text makes it rebuild its text, so visible text picks up
    // the new font and dictionary.
    TextMeshPro[] texts = Object.FindObjectsOfType<TextMeshPro>();
    for (int i = 0; i < texts.Length; i++)
    {
      texts[i].text = texts[i].text;
    }
  }
}
