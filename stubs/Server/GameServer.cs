// Stand-in for the game's PHP web server (not rebuilt): an HttpListener on 127.0.0.1 that answers each
// /xxx.php call from its data folder: data/<xxx>.json is sent encrypted with the request's iv as
// SolvaraAES.Decrypt expects (a JSON string is sent as its text), data/<xxx>.txt is sent as it is.
// A request naming a stage, or a language pack's file (dataPHP), gets data/<xxx>.<stage or file>.json where there
// is one; "{field}" in an answer is the request's data field of that name, as a JSON string holds it (a rename
// answers the name sent, a chat message sent is among the messages answered).
// Bundle, news and other non-PHP URLs answer empty; unknown endpoints answer 404. It computes nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

public sealed class GameServer : IDisposable
{
	static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("SolvaraGamesSecretKey"));

	readonly HttpListener _listener = new HttpListener();
	readonly string _dataDir;
	readonly Dictionary<string, (string content, bool plain)> _answers = new Dictionary<string, (string, bool)>();

	/// <summary>Base address without a trailing slash, e.g. http://127.0.0.1:8642.</summary>
	public string Url { get; }

	/// <summary>Every request received: its path, its form and query fields, and its decrypted data field.</summary>
	public List<(string path, Dictionary<string, string> form, string data)> Requests { get; } = new List<(string, Dictionary<string, string>, string)>();

	public GameServer(int port, string dataDir = null)
	{
		_dataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "data");
		if (port == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Url = "http://127.0.0.1:" + port;
		_listener.Prefixes.Add(Url + "/");
	}

	public static void Main(string[] args)
	{
		using var server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 8642, args.Length > 1 ? args[1] : null);
		server.Start();
		Console.WriteLine("Game server stand-in on " + server.Url + " serving " + server._dataDir);
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start()
	{
		_listener.Start();
		new Thread(() =>
		{
			while (_listener.IsListening)
			{
				try { Answer(_listener.GetContext()); }
				catch (Exception) { } // the listener was closed, or the caller went away
			}
		}) { IsBackground = true }.Start();
	}

	/// <summary>Gives an endpoint ("accountNew" or "/accountNew.php") its own answer: JSON sent encrypted, or plain text as it is.</summary>
	public void SetAnswer(string endpoint, string content, bool plain = false)
	{
		lock (_answers) _answers[Name(endpoint)] = (content, plain);
	}

	public void Dispose()
	{
		_listener.Close();
	}

	public static string Encrypt(string plain, string iv)
	{
		using var aes = Aes.Create();
		aes.Key = Key;
		return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), Encoding.ASCII.GetBytes(iv)));
	}

	public static string Decrypt(string cipher, string iv)
	{
		using var aes = Aes.Create();
		aes.Key = Key;
		return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipher), Encoding.ASCII.GetBytes(iv)));
	}

	static string Name(string endpoint)
	{
		endpoint = endpoint.TrimStart('/');
		return endpoint.EndsWith(".php") ? endpoint.Substring(0, endpoint.Length - 4) : endpoint;
	}

	static void ReadFields(string text, Dictionary<string, string> fields)
	{
		foreach (string pair in text.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			fields[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
	}

	void Answer(HttpListenerContext ctx)
	{
		string path = ctx.Request.Url.AbsolutePath;
		var form = new Dictionary<string, string>();
		string body = "";
		int status = 200;
		try
		{
			ReadFields(ctx.Request.Url.Query, form);
			using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				ReadFields(reader.ReadToEnd(), form);
			form.TryGetValue("iv", out string iv);
			string data = form.TryGetValue("data", out string cipher) && iv != null ? Decrypt(cipher, iv) : null;
			lock (Requests) Requests.Add((path, form, data));

			if (path.EndsWith(".php") && !path.StartsWith("/news/"))
			{
				var fields = new Dictionary<string, string>();
				if (data != null && data.StartsWith("{"))
					foreach (var p in JsonDocument.Parse(data).RootElement.EnumerateObject())
						fields[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
				string name = Name(path), file = Path.Combine(_dataDir, name);
				foreach (string key in new[] { "stage", "dataPHP" })
					if (fields.TryGetValue(key, out string value) && File.Exists(file + "." + value + ".json"))
						file += "." + value;
				(string content, bool plain) answer;
				bool found;
				lock (_answers) found = _answers.TryGetValue(name, out answer);
				if (!found && File.Exists(file + ".json"))
					answer = (File.ReadAllText(file + ".json"), false);
				else if (!found && File.Exists(file + ".txt"))
					answer = (File.ReadAllText(file + ".txt"), true);
				else if (!found)
					status = 404;
				if (status == 200)
				{
					body = answer.content;
					foreach (var field in fields)
						body = body.Replace("{" + field.Key + "}", JsonEncodedText.Encode(field.Value, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString());
					if (!answer.plain && iv != null) body = Encrypt(Text(body), iv);
				}
			}
		}
		catch (Exception e)
		{
			status = 500;
			body = "error: " + e.Message;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(body);
		ctx.Response.StatusCode = status;
		ctx.Response.ContentLength64 = bytes.Length;
		ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		ctx.Response.Close();
	}

	/// <summary>The text to encrypt: a JSON string's own text, else the JSON as written.</summary>
	static string Text(string json)
	{
		using var doc = JsonDocument.Parse(json);
		return doc.RootElement.ValueKind == JsonValueKind.String ? doc.RootElement.GetString() : json.Trim();
	}
}
