/*
 * Tracks a unit's statuses and a block of stat modifiers, both marked DataMember for
 * serialization. Add filters a status, stores it, initialises it on the parent and refreshes which
 * status shows its animation. Remove detaches a status and picks a new animation owner when it was
 * the one shown. The turn updates walk a copy of the list, so statuses can change it while they
 * update. Only one status at a time has its animation created, chosen by StatusEffectPriority.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

using UnityEngine;

/// <summary>
/// Stat modifiers for a unit: flat bonuses, multipliers that start at 1, and stack counters where
/// any count above zero switches a state on, as IsFlying does for FlyingStack.
/// </summary>
[Serializable]
public class StatusParameters
{
    static readonly float PUSH_STRENGTH_MULTIPLER = 0.55f;
    static readonly float VEL_LOSS_PER_ATK_MULTIPLIER = 0.8f;
    static readonly float VEL_LOSS_PER_WALL_HIT_MULTIPLIER = 0.9f;

    public int AtkBonus;
    public int HpBonus;
    public int SpdBonus;
    public int RecBonus;

    public float CriticalPctChance;
    public float AtkMult = 1.0f;
    public float HpMult = 1.0f;
    public float SpdMult = 1.0f;
    public float RecMult = 1.0f;

    public int FlyingStack;
    public int StatusImmuneStack;
    public int DmgImmuneStack;
    public int StunStack;
    public int GroundedStack;
    public int FesterStack;

    public float CriticalDmgPct = 2.0f;
    public float DmgMultiplier = 1.0f;
    public int DmgBonus;
    public float FSDmgMultiplier = 1.0f;
    public int FSDmgBonus;
    public float FSMultiplier = 1.0f;
    public float StrikeDmgMultiplier = 1.0f;
    public int StrikeDmgBonus;

    public int DmgReduction;
    public float DmgReductionMult;

    public float SpeedMultPerEnemyHit = VEL_LOSS_PER_ATK_MULTIPLIER;
    public float SpeedLossPerWallHit = VEL_LOSS_PER_WALL_HIT_MULTIPLIER;

    public bool IsFlying { get { return FlyingStack > 0; } }

    public float FriendPushStrength = PUSH_STRENGTH_MULTIPLER;
    public bool AffectedByAura;
    public bool Machine;
}

[Serializable]
[DataContract]
public class StatusController : Controller
{
	/// <summary>
	/// Holds the status whose animation is currently shown, or null, so it can be dissolved when it
	/// is replaced or removed.
	/// </summary>
	private StatusData _statusGivingAnimation;

	/// <summary>
	/// BeforeAddingStatus fires on every Add, even for statuses that are then rejected;
	/// AfterAddingStatus fires only for statuses that are stored.
	/// </summary>
	public Action<StatusData> BeforeAddingStatus;
	public Action<StatusData> AfterAddingStatus;

	[DataMember]  public List<StatusData> Statuses = new List<StatusData>();

	[DataMember]  public StatusParameters Parameters = new StatusParameters();

	public StatusController(UnitEntity parent)
	{
		Parent = parent;
	}

	public UnitEntity Parent { get; private set; }

	public bool CanAttackMove  { get { return true; } }
	public bool CanActivateSS { get { return true; } }
	public bool CanActivateFS { get { return true; } }
	public bool CanActivatePassive { get { return true; } }

	/// <summary>
	/// True if any status reports IsActive; an empty list gives false.
	/// </summary>
	public bool IsActive
	{
		get
		{
			for(int i = 0; i < Statuses.Count; ++i)
			{
				if(Statuses[i].IsActive)
				{
					return true;
				}
			}
			return false;
		}
	}

	public void Add(StatusData status, UnitEntity originator)
	{
		if(BeforeAddingStatus != null) BeforeAddingStatus(status);
		// A duration of 0 is dropped before the list changes.
		if(status.Duration == 0)
			return;
		// While StatusImmuneStack is above zero, only Negative buffs are blocked.
		if(Parameters.StatusImmuneStack > 0 && status.BuffType == StatusData.BuffTypeEnum.Negative)
			return;

		// The status is stored before it initialises and before the animation choice, so it can
		// win that choice.
		Statuses.Add(status);
		status.Initialise(Parent, originator, false);
		// Then play an animation based on this buff's priority for actually giving the buff
		SelectAndPlayStatusEffect();

		if(AfterAddingStatus != null) AfterAddingStatus(status);
	}

	public bool Remove(StatusData status)
	{
		// A duration of -1 cannot be removed this way, and the call returns false.
		if(status == null || status.Duration == -1)
			return false;

		for(int i = 0; i < Statuses.Count; ++i)
		{
			if(Statuses[i] == status)
			{
				// RemoveFromTarget runs while the status is still in the list.
				Statuses[i].RemoveFromTarget(true);
				Statuses.RemoveAt(i);
				
				// The next highest-priority status takes over the animation, if there is one.
				if(status == _statusGivingAnimation)
				{
					_statusGivingAnimation.DissolveStatusAnimation();
					_statusGivingAnimation = null;
					SelectAndPlayStatusEffect();
				}
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the first status that is a T, matches the originator when one is given, and has
	/// exactly the given name (ordinal comparison), or null.
	/// </summary>
	public T Find<T>(string name = null, UnitEntity originator = null)
		where T : StatusData	
	{
		for(int i = 0; i < Statuses.Count; ++i)
		{
			if(originator != null && Statuses[i].Originator != originator) continue;
			T status = Statuses[i] as T;
			if(status == null)
				continue;
			if(name != null && !status.Name.Equals(name, StringComparison.Ordinal))
				continue;
			return status;
		}
		return null;
	}

	/// <summary>
	/// Initialises every stored status again with no originator and the flag set to true.
	/// </summary>
	public void ReInitialiseStatuses()
	{
		for(int i = 0; i < Statuses.Count; ++i)
		{
			Statuses[i].Initialise(Parent, null, true);
		}
	}

	internal void UpdateDurationsAtStartTurn()
	{
		StatusData[] statusesArr = Statuses.ToArray(); // so that the Statuses can modify themselves
		for(int i = 0; i < statusesArr.Length; ++i){
			// Null entries are skipped.
			if(statusesArr[i] != null)
				statusesArr[i].UpdateTurnStart();
		}
	}

	internal void UpdateDurationsAtEndTurn()
	{
		StatusData[] statusesArr = Statuses.ToArray(); // so that the Statuses can modify themselves
		for(int i = 0; i < statusesArr.Length; ++i){
			if(statusesArr[i] != null)
				statusesArr[i].UpdateTurnEnd();
		}
	}

	/// <summary>
	/// Ties go to the later status because &gt;= replaces on equal priority; for priorities [2,3,3]
	/// the third wins. A priority of 0 or below never shows. If nothing qualifies, the current
	/// animation is left running.
	/// </summary>
	void SelectAndPlayStatusEffect()
	{
		// from the Statuses, select the one with the highest priority, then play it
		StatusData hightestPrio = null;
		for(int i = 0; i < Statuses.Count; ++i)
		{
			if(Statuses[i].StatusEffectPriority > 0)
			{
				if(hightestPrio == null || Statuses[i].StatusEffectPriority >= hightestPrio.StatusEffectPriority)
				{
					// take the latest added if the same priority
					hightestPrio = Statuses[i];
				}
			}
		}

		if(hightestPrio != null) // at least one of the Statuses can give an animation
		{
			// If the winner is already showing, nothing restarts.
			if(_statusGivingAnimation == hightestPrio)
				return;

			if(_statusGivingAnimation != null)
			{
				_statusGivingAnimation.DissolveStatusAnimation();
			}
			hightestPrio.CreateStatusAnimation();
			_statusGivingAnimation = hightestPrio;
		}
	}
}
