/*
 * Empty base class from which UnitData derives.
 */
using UnityEngine;

public class EntityData
{
	public EntityData ()
	{
	}
}
