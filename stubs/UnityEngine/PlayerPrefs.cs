// Stand-in for Unity's UnityEngine.PlayerPrefs (engine not rebuilt): kept in the file PlayerPrefs.txt under
// Application.persistentDataPath, a "key<TAB>value" line each (tab, newline and backslash escaped).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> loaded;

		static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static Dictionary<string, string> Values
		{
			get
			{
				if (loaded != null) return loaded;
				loaded = new Dictionary<string, string>();
				if (System.IO.File.Exists(File))
					foreach (string line in System.IO.File.ReadAllLines(File))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0) loaded[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				return loaded;
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}

		public static string GetString(string key) => Values.TryGetValue(key, out string v) ? v : "";
		/// <summary>
		/// This writes the whole file on every set, where Unity keeps changes in memory until Save
		/// or quit.
		/// </summary>
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }

		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Values) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
			System.IO.File.WriteAllText(File, sb.ToString());
		}
	}
}
