/// <summary>
/// Base-36 codes for numbers (referral ids): Base36Encode(value) + Hash(value), where Hash is one check character.
/// </summary>
public static class Base36Encoder
{
	private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

	public static string Base36Encode(ulong value)
	{
		string result = string.Empty;
		do
		{
			result = Digits[(int)(value % 36)] + result;
			value /= 36;
		}
		while (value > 0);
		return result;
	}

	/// <summary>
	/// The value of a code made of its base-36 digits and its check character (left out).
	/// </summary>
	public static ulong Base36Decode(string code)
	{
		ulong value = 0;
		for (int i = 0; i < code.Length - 1; i++)
		{
			value = value * 36 + (ulong)Digits.IndexOf(char.ToUpperInvariant(code[i]));
		}
		return value;
	}

	/// <summary>
	/// The check character of value.
	/// </summary>
	public static string Hash(ulong value)
	{
		ulong h = value ^ (value >> 29);
		h *= 0xBF58476D1CE4E5B9UL;
		h ^= h >> 32;
		return Digits[(int)(h % 36)].ToString();
	}

	/// <summary>
	/// Whether code is base-36 digits followed by their right check character.
	/// </summary>
	public static bool HashCheck(string code)
	{
		if (code == null || code.Length < 2)
		{
			return false;
		}
		for (int i = 0; i < code.Length; i++)
		{
			if (Digits.IndexOf(char.ToUpperInvariant(code[i])) < 0)
			{
				return false;
			}
		}
		return Hash(Base36Decode(code)) == char.ToUpperInvariant(code[code.Length - 1]).ToString();
	}
}
