using System;
using System.Collections.Generic;

/// <summary>
/// A language pack: English text to the text in CurrentLanguage.
/// </summary>
[Serializable]
public class TranslationData
{
	public Language CurrentLanguage;
	public int Version;
	public Dictionary<string, string> Dictionary;

	public string Translate(string text)
	{
		bool fullyTranslated = true;
		return Translate(text, ref fullyTranslated);
	}

	/// <summary>
	/// Translates text as a whole, else line by line; fullyTranslated is set false when some of it stays untranslated.
	/// </summary>
	public string Translate(string text, ref bool fullyTranslated)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}

		string translated;
		if (Dictionary != null && Dictionary.TryGetValue(text, out translated))
		{
			return translated;
		}

		string[] lines = text.Split('\n');
		for (int i = 0; i < lines.Length; i++)
		{
			if (Dictionary != null && lines.Length > 1 && Dictionary.TryGetValue(lines[i], out translated))
			{
				lines[i] = translated;
			}
			else if (lines[i].Trim().Length > 0)
			{
				fullyTranslated = false;
			}
		}
		return string.Join("\n", lines);
	}
}
