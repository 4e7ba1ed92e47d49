/*
 * Player progression: total Exp, the tutorial clear time, and three maps of cleared stages. Each
 * instance helper calls CalculateCurLvlAndExp to split total Exp into a level and leftover exp,
 * then returns or combines those parts.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class UserProgress 
{
	public int Exp;
	public int TutorialClearedTimestamp;
	public Dictionary<string, int> StagesCleared = new Dictionary<string, int>();
	public Dictionary<string, int> StagesClearedD2 = new Dictionary<string, int>();
	public Dictionary<string, int> StagesClearedD3 = new Dictionary<string, int>();

	public float CalculateExpPercentageToReachNxtLvl()
	{
		int curlvl = 1, expAtLvl = 0;
		CalculateCurLvlAndExp (this.Exp, ref curlvl, ref expAtLvl);

		// At the maximum level the progress bar reads full instead of dividing by the next level's
		// requirement.
		if (curlvl >= GameGlobals.MaxUserLevel)
			return 1.0f;

		return (float)expAtLvl / (float)ExpRequiredToReachNextLevel(curlvl);
	}

	public int CalculateCurLvl()
	{
		int curlvl = 1, expAtLvl = 0;
		CalculateCurLvlAndExp (this.Exp, ref curlvl, ref expAtLvl);
		return curlvl;
	}

	public int CalculateCurLvlExp()
	{
		int curlvl = 1, expAtLvl = 0;
		CalculateCurLvlAndExp (this.Exp, ref curlvl, ref expAtLvl);
		return expAtLvl;
	}

	public int CalculateCurExpRequiredToReachNextLevel()
	{
		int curlvl = 1, expAtLvl = 0;
		CalculateCurLvlAndExp (this.Exp, ref curlvl, ref expAtLvl);
		return ExpRequiredToReachNextLevel (curlvl) - expAtLvl;
	}

	public static void CalculateCurLvlAndExp(int totalExp, ref int lvl, ref int expAtLvl)
	{
		lvl = 1;
		expAtLvl = totalExp;
		int curLvlExpRequired = 0;
		// Subtracts each level's requirement while enough exp remains, stopping at MaxUserLevel.
		// For example, 25 total exp: level 1 needs 10, leaving 15 at level 2, which needs 39, so
		// the result is level 2 with 15 exp.
		while ( expAtLvl >= (curLvlExpRequired = UserProgress.ExpRequiredToReachNextLevel(lvl)) && lvl < GameGlobals.MaxUserLevel)
		{
			expAtLvl -= curLvlExpRequired;
			lvl++;
		}
	}

	public static int ExpRequiredToReachNextLevel(int curLvl)
	{
		// Level 1 needs 10 exp; level 2 floors 39.29 to 39.
		return Mathf.FloorToInt(2.929f * Mathf.Pow((float)(curLvl-1), 1.478f) * 10.0f + 10.0f);
	}
}
