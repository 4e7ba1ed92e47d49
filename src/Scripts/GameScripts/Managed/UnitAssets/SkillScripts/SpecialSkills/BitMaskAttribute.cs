using System;

/// <summary>
/// Marks an enum field whose value is a set of flags of the given enum type (edited as a mask).
/// </summary>
public class BitMaskAttribute : Attribute
{
	public BitMaskAttribute(Type aType)
	{
	}
}
