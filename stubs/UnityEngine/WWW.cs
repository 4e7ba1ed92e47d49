// Stand-in for Unity's UnityEngine.WWW and WWWForm (engine not rebuilt): real HTTP through HttpClient, a form
// POST (application/x-www-form-urlencoded) or a GET, started when constructed and finished on a background task.
// So that runs repeat, the next frame begins only once the requests started before it have finished: a WWW is
// done one frame after it was made (or after the 30 s timeout, with an error). LoadFromCacheOrDownload gives a placeholder AssetBundle.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum ThreadPriority { Low = 0 }

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static readonly List<Task> inFlight = new List<Task>();
		volatile bool done;
		byte[] body = new byte[0];

		public string url { get; }
		public string error { get; private set; }
		public bool isDone => done;
		public float progress => done ? 1f : 0f;
		public ThreadPriority threadPriority { get; set; }
		public AssetBundle assetBundle { get; private set; }
		public string text => Encoding.UTF8.GetString(body);
		public Texture2D texture => new Texture2D { name = url };

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Task task = Task.Run(async () =>
			{
				try
				{
					using HttpResponseMessage response = form == null
						? await client.GetAsync(url)
						: await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
					body = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
				done = true;
			});
			lock (inFlight) inFlight.Add(task);
		}

		internal static void WaitForRequests()
		{
			Task[] tasks;
			lock (inFlight) { tasks = inFlight.ToArray(); inFlight.Clear(); }
			Task.WaitAll(tasks);
		}

		WWW(string url, AssetBundle bundle)
		{
			this.url = url;
			assetBundle = bundle;
			done = true;
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) => LoadFromCacheOrDownload(url, version, 0);
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
			=> new WWW(url, new AssetBundle { name = url.Substring(url.LastIndexOf('/') + 1) });

		public void Dispose() { }
	}
}
