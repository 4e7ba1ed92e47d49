/*
 * Serializable stage-access condition: a requirement type plus a string Detail, such as a stage
 * id.
 */
using System;
using UnityEngine;

[Serializable]
public class RequirementToAccessStage
{
	public enum RequirementType
	{
		Stage,
		Location,
		Unit,
		ElementAtLeastOne,
		ElementNone,
		ElementAll,
	}

	public string Detail;
	public RequirementType Type;
}
