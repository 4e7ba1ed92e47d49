/*
 * Abstract base for status effects on a unit. Subclasses supply the description, short form and
 * buff type, and they hook into turn start and end, cleanup and animation. The base class counts
 * down the remaining turns and keeps the originator as a team index and a unit index rather than a
 * reference. The public index properties can therefore be saved, and the unit is looked up again
 * from CoreGameManager's lists each time it is read. Initialise must run once before any
 * countdown, because removal goes through the affected unit's StatusControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public abstract class StatusData
{
	public enum BuffTypeEnum
	{
		Positive = 0,
		Neutral = 1,
		Negative = 2,
	}
	/// <summary>
	/// A negative Duration means the status never counts down.
	/// </summary>
	public int Duration;
	int _remaining;

	int _orignatorTeamIdx = -1;
	public virtual int OrignatorTeamIdx { get { return _orignatorTeamIdx; } set { _orignatorTeamIdx = value; } }
	int _originatorUnitIdx = -1;
	public virtual int OriginatorUnitIdx { get { return _originatorUnitIdx; } set { _originatorUnitIdx = value; } }

	[JsonIgnore]
	public UnitEntity Originator
	{
		get 
		{
			// Team 0 maps to creeps and teams 1 and 2 map to the player teams. An unknown team,
			// such as -1, or an index out of range gives null.
			if (_orignatorTeamIdx == 0 && _originatorUnitIdx >= 0 && _originatorUnitIdx < CoreGameManager.Instance.CreepUnits.Count)
			{
				return CoreGameManager.Instance.CreepUnits[_originatorUnitIdx];
			}
			if (_orignatorTeamIdx == 1 && _originatorUnitIdx >= 0 && _originatorUnitIdx < CoreGameManager.Instance.Team1PlayerUnits.Count)
			{
				return CoreGameManager.Instance.Team1PlayerUnits[_originatorUnitIdx];
			}
			if (_orignatorTeamIdx == 2 && _originatorUnitIdx >= 0 && _originatorUnitIdx < CoreGameManager.Instance.Team2PlayerUnits.Count)
			{
				return CoreGameManager.Instance.Team2PlayerUnits[_originatorUnitIdx];
			}
			return null;
		}
	} 

	[JsonIgnore]
	public UnitEntity AffectedUnit { get; private set; }

	[JsonIgnore]
	public virtual int StatusEffectPriority { get { return 0; } }

	[JsonIgnore]
	public abstract string Description { get; }

	[JsonIgnore]
	public abstract string ShortForm { get; }

	[JsonIgnore]
	public abstract BuffTypeEnum BuffType { get; }

	[JsonIgnore]
	public virtual bool IsActive { get { return false; } }

	protected StatusData ()
	{
	}

	public virtual string Name { get; set; }

	public virtual int Remaining
	{
		get
		{
			return _remaining;
		}
		set
		{
			_remaining = value;
		}
	}

	/// <summary>
	/// Throws if this instance already has a unit. When reinitFromSave is set, the Remaining value
	/// restored from the save is kept instead of being reset to Duration.
	/// </summary>
	public virtual void Initialise(UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
	{
		if (AffectedUnit != null)
		{
			throw new Exception("This status is already assigned to another unit!");
		}
		AffectedUnit = affectedUnit;
		if (originator != null)
		{
			_orignatorTeamIdx = originator.TeamIndex;
			_originatorUnitIdx = originator.UnitIdx;
		}
		else
		{
			_orignatorTeamIdx = -1;
			_originatorUnitIdx = -1;
		}
		if (!reinitFromSave)
		{
			_remaining = Duration;
		}
	}

	public void RemoveFromTarget(bool calledFromController)
	{
		// When the controller is not the caller, removal is routed through the unit's
		// StatusControl. When it is, only CleanUp runs here.
		if (!calledFromController)
		{
			AffectedUnit.StatusControl.Remove(this);
		}
		else
		{
			CleanUp();
		}
	}

	public virtual void CleanUp()
	{
	}

	public virtual void UpdateTurnStart()
	{
	}

	public virtual void UpdateTurnEnd()
	{
	}

	protected virtual void UpdateDuration()
	{
		if (Duration < 0)
		{
			return;
		}
		// For example, Duration 2 leaves 1 after the first call and removes the status on the
		// second. Duration 0 removes it on the first call.
		_remaining--;
		if (_remaining <= 0)
		{
			AffectedUnit.StatusControl.Remove(this);
		}
	}

	public virtual GameObject CreateStatusAnimation()
	{
		// This function might be called even when the status does not contain any
		// visual effect, so always assume it returns null;
		return null;
	}

	public virtual void DissolveStatusAnimation ()
	{
		// This function might be called even when the status does not contain any
		// visual effect, thus a body is provided for this function.
	}
}
