/*
 * Represents one owned unit's id, species number, experience totals and attribute type, with
 * helpers that turn raw experience into levels. CalculateCurLvlAndExp spends total Exp level by
 * level against ExpRequiredToReachNextLevel, and the instance methods only choose which of its
 * results to return. UserData's stat comparers apply GetAttrTypeMultiplier.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class UserUnitData
{
	[JsonProperty(PropertyName = "_id")]
	public string MongoId;

	public int UnitNum;

	public int Exp;

	public int HpBless;

	public int AtkBless;

	public int SpdBless;

	public int RecBless;

	// Skill experiences
	public int SSExp;

	public int FSExp;

	public int PS1Exp;

	public int PS2Exp;

	public int PS3Exp;

    public AttributeTypeEnum AttrType;

	public bool Lock;

	private int _timestampCache = -1;

	/// <summary>
	/// Attribute multipliers per attribute type of unit.
	/// </summary>
	private static float[,] multipliers =
	{
		{
			1f,
			1f,
			1f,
			1f
		},
		{
			1.15f,
			0.95f,
			0.95f,
			0.975f
		},
		{
			0.95f,
			1.15f,
			0.95f,
			0.975f
		},
		{
			0.95f,
			0.95f,
			1.2f,
			0.975f
		},
		{
			0.95f,
			0.95f,
			0.95f,
			1.075f
		},
		{
			1.3f,
			0.9f,
			0.9f,
			0.95f
		},
		{
			0.9f,
			1.3f,
			0.9f,
			0.95f
		},
		{
			0.9f,
			0.9f,
			1.3f,
			0.95f
		},
		{
			0.9f,
			0.9f,
			0.9f,
			1.125f
		}
	};

	[JsonIgnore]
	public int TimeStamp
	{
		get
		{
			if (this._timestampCache < 0)
			{
				// Parses the first eight characters of MongoId as hexadecimal and caches the
				// result, where -1 means not yet computed; a null id gives 0.
				this._timestampCache = ((this.MongoId != null)
					? Convert.ToInt32(this.MongoId.Substring(0, 8), 16)
					: 0);
			}
			return this._timestampCache;
		}
	}

	[JsonIgnore]
	public int SSLvl
	{
		get
		{
			return UserUnitData.CalculateCurSkillLvl(this.SSExp, GameGlobals.MaxSkillLvl);
		}
	}

	[JsonIgnore]
	public int FSLvl
	{
		get
		{
			return UserUnitData.CalculateCurSkillLvl(this.FSExp, GameGlobals.MaxSkillLvl);
		}
	}

	[JsonIgnore]
	public int PS1Lvl
	{
		get
		{
			return UserUnitData.CalculateCurSkillLvl(this.PS1Exp, GameGlobals.MaxSkillLvl);
		}
	}

	[JsonIgnore]
	public int PS2Lvl
	{
		get
		{
			return UserUnitData.CalculateCurSkillLvl(this.PS2Exp, GameGlobals.MaxSkillLvl);
		}
	}

	[JsonIgnore]
	public int PS3Lvl
	{
		get
		{
			return UserUnitData.CalculateCurSkillLvl(this.PS3Exp, GameGlobals.MaxSkillLvl);
		}
	}

	public int GetPSLvl(int idx)
	{
		if (idx == 0)
		{
			return this.PS1Lvl;
		}
		if (idx == 1)
		{
			return this.PS2Lvl;
		}
		if (idx == 2)
		{
			return this.PS3Lvl;
		}
		return 1;
	}

	public UserUnitData Clone()
	{
		// Shallow copy that is a new reference, so UserData.GetUnitTeamSlot will not find it in a
		// team.
		return this.MemberwiseClone() as UserUnitData;
	}

	public float CalculateExpPercentageToReachNxtLvl(int expCurve, int maxLvl)
	{
		int lvl = 1;
		int expAtLvl = 0;
		UserUnitData.CalculateCurLvlAndExp(this.Exp, expCurve, maxLvl, ref lvl, ref expAtLvl);
		// Fraction of the current level already earned, which stays below 1; passing the cap
		// zeroes the leftover, so this returns 0 there.
		return (float)expAtLvl / (float)UserUnitData.ExpRequiredToReachNextLevel(lvl, expCurve);
	}

	public int CalculateCurLvl(int expCurve, int maxLvl)
	{
		int lvl = 1;
		int expAtLvl = 0;
		UserUnitData.CalculateCurLvlAndExp(this.Exp, expCurve, maxLvl, ref lvl, ref expAtLvl);
		return lvl;
	}

	public int CalculateCurLvlExp(int expCurve, int maxLvl)
	{
		int lvl = 1;
		int expAtLvl = 0;
		UserUnitData.CalculateCurLvlAndExp(this.Exp, expCurve, maxLvl, ref lvl, ref expAtLvl);
		return expAtLvl;
	}

	public int CalculateCurExpRequiredToReachNextLevel(int expCurve, int maxLvl)
	{
		int lvl = 1;
		int expAtLvl = 0;
		UserUnitData.CalculateCurLvlAndExp(this.Exp, expCurve, maxLvl, ref lvl, ref expAtLvl);
		return UserUnitData.ExpRequiredToReachNextLevel(lvl, expCurve) - expAtLvl;
	}

	public void SetExpToLvl(int lvl, int expCurve, int maxLvl)
	{
		// Each pass tops Exp up to the start of the next level, so lvl − 1 passes starting from
		// Exp 0 end exactly at level lvl.
		for (int i = 1; i < lvl; i++)
		{
			this.Exp += this.CalculateCurExpRequiredToReachNextLevel(expCurve, maxLvl);
		}
	}

	public static void CalculateCurLvlAndExp(int totalExp, int expCurve, int maxLvl, ref int lvl,
		ref int expAtLvl)
	{
		if (expCurve <= 0)
		{
			expCurve = 1;
		}
		lvl = 1;
		expAtLvl = totalExp;
		int curLvlExpRequired;
		// With expCurve 10, level 1 needs 10 and level 2 needs 39, so a total of 50 ends at level
		// 3 with 1 left over. With maxLvl 2, it returns level 2 with 0 left over.
		while (expAtLvl >= (curLvlExpRequired = UserUnitData.ExpRequiredToReachNextLevel(lvl, expCurve)))
		{
			if (lvl == maxLvl)
			{
				expAtLvl = 0;
				return;
			}
			expAtLvl -= curLvlExpRequired;
			lvl++;
		}
	}

	public static int ExpRequiredToReachNextLevel(int curLvl, int expCurve)
	{
		// Level 1 always needs exactly expCurve, because (curLvl − 1) raised to 1.478 is 0 at that
		// level.
		return Mathf.FloorToInt(2.929f * Mathf.Pow((float)(curLvl - 1), 1.478f) * (float)expCurve +
			(float)expCurve);
	}

	public static int CalculateCurSkillLvl(int totalExp, int maxLvl)
	{
		// The skill level is exp + 1 clamped to 1..maxLvl, so 0 exp gives level 1 and 3 exp gives
		// level 4 when the cap allows it.
		return Mathf.Clamp(totalExp + 1, 1, maxLvl);
	}

	public static float GetAttrTypeMultiplier(AttributeEnum attribute,
		AttributeTypeEnum unitType)
	{
		return multipliers[(int)unitType, (int)attribute];
	}
}
