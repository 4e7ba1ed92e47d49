using System;

/// <summary>
/// A string kept in memory masked with a random key (changed on every write), so memory scanners cannot find or edit it.
/// </summary>
public struct SecuredString
{
	private static readonly Random KeyGenerator = new Random();

	private char _key;
	private char[] _masked;

	public string Value
	{
		get
		{
			if (_masked == null)
				return null;
			char[] chars = new char[_masked.Length];
			for (int i = 0; i < chars.Length; i++)
				chars[i] = (char)(_masked[i] ^ _key);
			return new string(chars);
		}
		set
		{
			_key = (char)KeyGenerator.Next(1, char.MaxValue);
			_masked = (value == null) ? null : value.ToCharArray();
			if (_masked != null)
				for (int i = 0; i < _masked.Length; i++)
					_masked[i] = (char)(_masked[i] ^ _key);
		}
	}
}
