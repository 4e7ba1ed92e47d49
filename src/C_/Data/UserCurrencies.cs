/*
 * Player currency balances, each held in a SecuredInt and exposed as an int property. The setters
 * for coins, gems, orbs, valor points, stamina, arena tickets and box space fire
 * OnCurrenciesUpdated after storing the value. The setters for the two regen timestamps and for
 * event tokens store silently. GetMaxStaminaAtLvl derives the stamina cap from player level.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

[Serializable]
public class UserCurrencies
{
	/// <summary>
	/// JsonIgnore keeps the callback out of serialized data, and it is checked for null before each
	/// call.
	/// </summary>
	[JsonIgnore] public Action OnCurrenciesUpdated; 

	private SecuredInt _coins; 
	private SecuredInt _gems; 
	private SecuredInt _orbs; 
	private SecuredInt _valorPoints; 
	private SecuredInt _boxSpace; 
	private SecuredInt _eventToken;

	private SecuredInt _stamina; 
	private SecuredInt _lastStamRegen;
	
	private SecuredInt _arenaStamina;
	private SecuredInt _pvpLastStamRegen;

	public int Coins{
		get{ return _coins.Value; }
		set{ _coins.Value = value; if( OnCurrenciesUpdated != null){ OnCurrenciesUpdated(); } }
	}

	public int Gems{
		get{ return _gems.Value; }
		set{ _gems.Value = value; if( OnCurrenciesUpdated != null){ OnCurrenciesUpdated(); } }
	}

	public int Orbs{
		get{ return _orbs.Value; }
		set{ _orbs.Value = value; if( OnCurrenciesUpdated != null){ OnCurrenciesUpdated(); } }
	}

	public int ValorPoints{
		get{ return _valorPoints.Value; }
		set{ _valorPoints.Value = value; if( OnCurrenciesUpdated != null){ OnCurrenciesUpdated(); } }
	}

	public int Stamina{
		get{ return _stamina.Value; }
		set{ _stamina.Value = value; if( OnCurrenciesUpdated != null){ OnCurrenciesUpdated(); } }
	}

	/// <summary>
	/// Arena tickets are backed by the _arenaStamina field, and their refresh time by
	/// _pvpLastStamRegen.
	/// </summary>
	public int ArenaTickets{
		get{ return _arenaStamina.Value; }
		set{ _arenaStamina.Value = value; if( OnCurrenciesUpdated != null){ OnCurrenciesUpdated(); } }
	}

	public int BoxSpace{
		get{ return _boxSpace.Value; }
		set{ _boxSpace.Value = value; if( OnCurrenciesUpdated != null){ OnCurrenciesUpdated(); } }
	}
	
	public int LastStamRegen{
		get{ return _lastStamRegen.Value; }
		set{ _lastStamRegen.Value = value; }
	}

	public int LastArenaTicketsRefresh{
		get{ return _pvpLastStamRegen.Value; }
		set{ _pvpLastStamRegen.Value = value; }
	}

	public int EventToken{
		get{ return _eventToken.Value; }
		set{ _eventToken.Value = value; }
	}

	public static int GetMaxStaminaAtLvl(int curPlayerLvl){
		// Up to level 50, the cap is 35*level/50 floored plus 15: level 20 gives 14+15=29 and
		// level 50 gives 50. Above 50, the cap equals the level.
		return curPlayerLvl<=50? Mathf.FloorToInt(35*curPlayerLvl/50.0f)+15 : curPlayerLvl;
	}
}
