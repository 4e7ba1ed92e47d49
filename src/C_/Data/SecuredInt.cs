using System;

/// <summary>
/// An int kept in memory masked with a random key (changed on every write), so memory scanners cannot find or edit it.
/// </summary>
public struct SecuredInt
{
	private static readonly Random KeyGenerator = new Random();

	private int _key;
	private int _masked;

	public int Value
	{
		get { return _masked ^ _key; }
		set
		{
			_key = KeyGenerator.Next();
			_masked = value ^ _key;
		}
	}

	public static implicit operator SecuredInt(int value)
	{
		SecuredInt secured = new SecuredInt();
		secured.Value = value;
		return secured;
	}

	public static implicit operator int(SecuredInt secured)
	{
		return secured.Value;
	}
}
