/*
 * Fetches world, chapter and stage data from the web server, then downloads each chapter's display
 * image. The request carries the local data version and a random IV. The encrypted JSON answer is
 * decrypted with that IV, stored in PersistentDataController, and its version saved. A failed or
 * unreadable answer returns false, so WWWUtility repeats the request. Images are cached by URL,
 * and a counter tracks how many chapter images are still loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// World data service.
/// Pulls the worlds, chapters and stages from the web server into PersistentDataController.Worlds,
/// then loads the chapters' display images.
/// </summary>
public class WorldDataService : SolvaraMonoSingleton<WorldDataService>
{
	public class WorldDataReturnCall
	{
		public int Timestamp;
		public int Version;
		public WorldData[] Worlds;
	}

	/// <summary>
	/// A nonzero value marks the world data as pulled; the server's Timestamp from the last answer
	/// is stored here.
	/// </summary>
	int _lastPulledTimestamp = 0;
	/// <summary>
	/// Counts chapter image callbacks still outstanding; each finished download or cache hit lowers
	/// it by one.
	/// </summary>
	int _chapterImagesLeft = 0;
	Dictionary<string, Texture2D> _imageCache = new Dictionary<string, Texture2D>();

	public bool IsWorldDataPulled { get { return _lastPulledTimestamp > 0; } }

	/// <summary>
	/// Both the data and every chapter image must be done; a count below zero also counts as
	/// loaded.
	/// </summary>
	public bool IsChapterImagesLoaded { get { return IsWorldDataPulled && _chapterImagesLeft <= 0; } }

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(this);
	}

	IEnumerator Start()
	{
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}
		PullDataFromServer();
	}

	public void Reset()
	{
		_lastPulledTimestamp = 0;
		StartCoroutine(Start());
	}

	public void PullDataFromServer()
	{
		if (Debug.isDebugBuild) { Debug.Log("Pulling world data from server"); }

		WWWForm form = new WWWForm();
		string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", iv);
		// The server is given the cached data version; the Version in its answer is written back
		// in its place.
		form.AddField("dataVersion", SolvaraMonoSingleton<PersistentDataController>.Instance.LocalFileVersions.WorldData);
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		// Cleared before the request, so IsWorldDataPulled is false until this pull succeeds.
		_lastPulledTimestamp = 0;

		string m_phpAdress = GameGlobals.WebServerAddr + "/dataWorlds.php";
		WWWUtility.RepeatIfUnsucessfulJob(m_phpAdress, form, (www) => {

			//Check if the page has an error loading
			if (www.error != null) {
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}

			//Check for an in-page error
			if (www.text.StartsWith("error:")) {
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				return false;
			}

			try {
				string decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
				WorldDataReturnCall call = JsonConvert.DeserializeObject<WorldDataReturnCall>(decrypted);

				if (call != null) {
					// A missing Worlds array leaves the previously stored worlds in place; the
					// version and timestamp are still updated.
					if (call.Worlds != null) {
						SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds = call.Worlds;
					}

					SolvaraMonoSingleton<PersistentDataController>.Instance.LocalFileVersions.WorldData = call.Version;
					_lastPulledTimestamp = call.Timestamp;
					LoadChapterImages();
				}

				return true;
			} catch (Exception e) {
				Debug.LogError(e.Message);
				return false;
			}
		});
	}

	void LoadChapterImages()
	{
		List<string> urls = new List<string>();
		WorldData[] worlds = SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds;
		for (int i = 0; i < worlds.Length; i++) {
			if (worlds[i].Chapters == null) {
				continue;
			}
			for (int j = 0; j < worlds[i].Chapters.Length; j++) {
				string url = worlds[i].Chapters[j].DisplayImageUrl;
				if (!string.IsNullOrEmpty(url) && !urls.Contains(url)) {
					urls.Add(url);
				}
			}
		}

		// URLs are deduplicated and empty ones skipped, so the counter matches the number of
		// callbacks. Cache hits call back synchronously and lower it at once.
		_chapterImagesLeft = urls.Count;
		for (int i = 0; i < urls.Count; i++) {
			GetImageFromCacheOrDownload(urls[i], (url, texture) => { _chapterImagesLeft--; });
		}
	}

	/// <summary>
	/// Gives the image at url (null if it could not be downloaded), downloading it the first time.
	/// </summary>
	public void GetImageFromCacheOrDownload(string url, Action<string, Texture2D> onComplete)
	{
		Texture2D cached = null;
		// An empty URL or a cached one calls back right away; an empty URL gives a null texture.
		if (string.IsNullOrEmpty(url) || _imageCache.TryGetValue(url, out cached)) {
			if (onComplete != null) {
				onComplete(url, cached);
			}
			return;
		}

		WWWUtility.RepeatIfUnsucessfulJob(url, (www) => {
			Texture2D texture = null;
			if (www.error != null) {
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
			} else {
				texture = www.texture;
				// Only successful downloads are cached; on an error the texture stays null and
				// nothing is stored.
				_imageCache[url] = texture;
			}

			if (onComplete != null) {
				onComplete(url, texture);
			}
			// Returning true on error too stops any retry, so a failed image is reported once as
			// null.
			return true;
		});
	}
}
