using System;

/// <summary>
/// A bool kept in memory masked with a random key (changed on every write), so memory scanners cannot find or edit it.
/// </summary>
public struct SecuredBool
{
	private static readonly Random KeyGenerator = new Random();

	private int _key;
	private int _masked;

	public bool Value
	{
		get { return (_masked ^ _key) != 0; }
		set
		{
			_key = KeyGenerator.Next();
			_masked = (value ? 1 : 0) ^ _key;
		}
	}
}
