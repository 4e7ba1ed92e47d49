using System;

public static class StringExtensions {
	/// <summary>
	/// Replaces every occurrence of oldValue, ignoring case.
	/// </summary>
	public static string ReplaceInsensitive(this string str, string oldValue, string newValue) {
		return str.Replace(oldValue, newValue, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The string with its characters in reverse order (right-to-left text).
	/// </summary>
	public static string Reverse(this string str) {
		char[] chars = str.ToCharArray();
		Array.Reverse(chars);
		return new string(chars);
	}
}
