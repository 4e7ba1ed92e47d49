using System;
using System.Collections;
using System.Globalization;
using TMPro;
using UnityEngine;

/// <summary>
/// Static helpers: time conversions and formatting, text measuring, rounding, waits and the request password.
/// </summary>
public static class Utility
{
	private const string PASSWORD = "SolvaraGamesPassword";

	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static readonly WaitForFixedUpdate WaitForFixedUpdate = new WaitForFixedUpdate();

	#region Time
	public static DateTime UnixTimestampToDateTime(int timestamp)
	{
		return UnixEpoch.AddSeconds(timestamp);
	}

	public static int DateTimeToUnixTimestamp(DateTime dateTime)
	{
		return (int)(dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
	}

	/// <summary>
	/// Days since 1 Jan 1970 (UTC) at the timestamp.
	/// </summary>
	public static int UnixTimeToDay(int timestamp)
	{
		return timestamp / 86400;
	}

	/// <summary>
	/// "1d 02:03:04" (or "02:03:04"); with largestUnitOnly, the largest unit in words: "3 days", "2 hours", "5 mins", "10 secs".
	/// </summary>
	public static string SecondsToString(int seconds, bool largestUnitOnly = false)
	{
		int days = seconds / 86400;
		int hours = seconds % 86400 / 3600;
		int mins = seconds % 3600 / 60;
		int secs = seconds % 60;

		if (largestUnitOnly)
		{
			if (days > 0)
				return days + (days > 1 ? " days" : " day");
			if (hours > 0)
				return hours + (hours > 1 ? " hours" : " hour");
			if (mins > 0)
				return mins + (mins > 1 ? " mins" : " min");
			return secs + (secs > 1 ? " secs" : " sec");
		}

		string time = string.Format("{0:00}:{1:00}:{2:00}", hours, mins, secs);
		return (days > 0) ? days + "d " + time : time;
	}

	public static string MonthToString(int month)
	{
		return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
	}
	#endregion

	#region Numbers
	/// <summary>
	/// Rounds to the nearest int.
	/// </summary>
	public static int FloatToInt(this float value)
	{
		return Mathf.RoundToInt(value);
	}

	public static bool HasSameSign(float a, float b)
	{
		return (a >= 0f) == (b >= 0f);
	}

	/// <summary>
	/// 1st, 2nd, 3rd, 4th, ... 11th, 12th, 13th, ... 21st
	/// </summary>
	public static string Ordinal(int number)
	{
		if (number % 100 >= 11 && number % 100 <= 13)
			return number + "th";
		switch (number % 10)
		{
			case 1: return number + "st";
			case 2: return number + "nd";
			case 3: return number + "rd";
			default: return number + "th";
		}
	}

	public static string ToRoman(int number)
	{
		int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
		string roman = string.Empty;
		for (int i = 0; i < values.Length; i++)
		{
			while (number >= values[i])
			{
				roman += numerals[i];
				number -= values[i];
			}
		}
		return roman;
	}

	/// <summary>
	/// The layer number of a single-layer mask.
	/// </summary>
	public static int LayerMaskToInt(LayerMask layerMask)
	{
		int layer = 0;
		int value = layerMask.value;
		while (value > 1)
		{
			value >>= 1;
			layer++;
		}
		return layer;
	}
	#endregion

	#region Text
	public static float CalculateTextWidth(TextMeshPro textMesh, string text)
	{
		return textMesh.GetPreferredValues(text).x;
	}

	public static float CalculateTextHeight(TextMeshPro textMesh, string text)
	{
		return textMesh.GetPreferredValues(text).y;
	}
	#endregion

	#region Coroutines
	/// <summary>
	/// Calls back after the given time, counted in fixed updates (so it can also be stepped once per FixedUpdate by hand).
	/// </summary>
	public static IEnumerator WaitForSecondsCallBackCoroutine(float seconds, Action callback)
	{
		float t = 0f;
		while (t < seconds)
		{
			yield return WaitForFixedUpdate;
			t += Time.fixedDeltaTime;
		}
		callback();
	}
	#endregion

	/// <summary>
	/// The request password, encrypted with a new iv (returned in iv).
	/// </summary>
	public static string MyPassword(out string iv)
	{
		iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
		return SolvaraAES.Instance.Encrypt(PASSWORD, iv);
	}
}
