/*
 * Plain data carried into and out of a match: CoreGameSetup describes the match to build, and
 * CoreGameEarnings accumulates its rewards. Each earnings amount is kept in a SecuredInt behind an
 * int property. Captured units carry a stored hash: AddUnitCaptured checks it first, then
 * recomputes it. HashCheck shows an error dialog and throws when the stored and computed hashes
 * disagree.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CoreGameSetup
{
	public List<string> CoopPlayerNames = new List<string>();
	public GameModeEnum GameMode;
	public string RoomName;
	public int RandomSeed;
	public int WorldId;
	public int ChapterId;
	public string StageId;
	
	public string ChapterName; //in Conquest mode, this will save the empire name
	public int ChapterCreationTimestamp; //in Conquest mode, this will save the empire creation timestamp
	
	public StageData StageData;
	
	public WorldTypeEnum WorldType;
	public int Difficulty;
	
	public FriendData FriendBrought;
	public bool IsFriendBroughtStranger;
	
	public UserUnitData[] Team1StartingUnits;
	public UserUnitData[] Team2StartingUnits;
	
	public int[] Team1UnitsPlayerIdx;
	public int[] Team2UnitsPlayerIdx;
	
	public string GameInstanceId;
	public int TeamIdx;
	public int PlayerIdx;
	
	public float HpBonusMultiplier;
	public float AtkBonusMultiplier;
	
	public string OpponentName;
	public int OpponentLevel;
	
	public int OpponentLeague;
	public int OpponentRating;
	
	public int BTStartWaveIdx;
	public float[] BTCreepsHpLeft;
    public SecuredInt ReviveCount;

    public SecuredBool Check;
	public SecuredBool Check2;
}
[System.Serializable]
public struct CoreGameEarnings
{
	public int CoinsEarned {
		get {
			return _coinsEarned.Value;
		}
		set {
			_coinsEarned.Value = value;
		}
	}

	public int OrbsEarned {
		get {
			return _orbsEarned.Value;			
		}
		set {
			_orbsEarned.Value = value;
		}
	}

	public int GemsEarned {
		get {
			return _gemsEarned.Value;
		}
		set {
			_gemsEarned.Value = value;
		}
	}

	public int ValorEarned {
		get {
			return _valorEarned.Value;	
		}
		set {
			_valorEarned.Value = value;
		}
	}

	public int StaminaEarned {
		get {
			return _staminaEarned.Value;
		}
		set {
			_staminaEarned.Value = value;
		}
	}

	public int PlayerExpEarned {
		get {
			return _playerExpEarned.Value;
		}
		set {
			_playerExpEarned.Value = value;
		}
	}

	public int EventTokensEarned {
		get {
			return _eventTokensEarned.Value;
		}
		set {
			_eventTokensEarned.Value = value;
		}
	}

	/// <summary>
	/// Created on first read with room for 8, so a default struct still returns a usable list.
	/// </summary>
	public List<UserUnitData> CapturedUnits {
		get {
			if(_capturedUnits == null)
				_capturedUnits = new List<UserUnitData>(8);	
			return _capturedUnits;
		}
	}
	
	/// <summary>
	/// HashCheck compares the captured list against this value; setting it replaces that reference
	/// value.
	/// </summary>
	public int Hash {
		get {
			return _hash;
		}
		set {
			_hash = value;
		}
	}
	
	/// <summary>
	/// The check runs before the add, so a list already out of step with its hash is rejected; then
	/// the hash is recomputed to include the new unit.
	/// </summary>
	public void AddUnitCaptured(UserUnitData unit)
	{
		HashCheck();
		CapturedUnits.Add(unit);
		_hash = GetCapturedUnitsHash();
	}
	
	private SecuredInt _coinsEarned;
	private SecuredInt _orbsEarned;
	private SecuredInt _gemsEarned;
	private SecuredInt _valorEarned;
	private SecuredInt _staminaEarned;
	private SecuredInt _playerExpEarned;
	private SecuredInt _eventTokensEarned;
	private List<UserUnitData> _capturedUnits;
	private int _hash;

	public void HashCheck()
	{
		// An empty list always passes, whatever the stored hash.
		if(CapturedUnits.Count == 0)
			return;
		if(GetCapturedUnitsHash() != _hash)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Data error", null, null, true, false);
			Debug.LogError("Hash check fail");
			throw new System.Exception("Data error");
		}
	}
	
	/// <summary>
	/// Built from the units' AttrType, Exp and UnitNum.
	/// </summary>
	private int GetCapturedUnitsHash()
	{
		int hash = 0;
		for(int i = 0; i < CapturedUnits.Count; i++)
		{
			hash = (int)CapturedUnits[i].AttrType + CapturedUnits[i].Exp + CapturedUnits[i].UnitNum;
		}
		return hash;
	}
}
