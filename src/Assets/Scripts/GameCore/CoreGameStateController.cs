/*
 * Copies the live match held by CoreGameManager into a serializable SaveGameState and stores it on
 * PersistentDataController. SaveGameState is a plain data container. SaveGameState() reuses the
 * existing save object once the match is past turn zero, and otherwise starts a new one. It then
 * overwrites the match-wide values and rebuilds the per-unit and per-deposit arrays. Each array
 * keeps the index of its source list, so a null source entry leaves a null slot at the same index.
 */
using UnityEngine;

/// <summary>
/// Saved game state data.
/// </summary>
[System.Serializable]
public class SaveGameState
{
    /// <summary>
    /// Never written by SaveGameState(). It survives when the existing save object is reused and
    /// returns to 0 whenever a new object is created.
    /// </summary>
    public int ResumeCount = 0;

    public CoreGameSetup Setup;
    public CoreGameEarnings? Earnings;

    public int Team1CurHp;
    public int Team1MaxHp;
    public int Team2CurHp;
    public int Team2MaxHp;

    public int WaveNum;
    public int TurnNum;
    public int ActiveTeamIdx;
    public int Team1ActiveUnitIdx;
    public int Team2ActiveUnitIdx;

	/// <summary>
	/// Team2PlayerUnitsState is only rebuilt in Duel mode. In other modes it keeps whatever a
	/// reused save held, or stays null on a new save.
	/// </summary>
	public UserUnitSaveState[] Team1PlayerUnitsState;
	public UserUnitSaveState[] Team2PlayerUnitsState;
    public CreepUnitSaveState[] CreepUnitsSaveState;

    public DepositsSaveState[] DepositsSaveState;
}

/// <summary>
/// Core game state controller.
/// Saves the game state
/// </summary>
public class CoreGameStateController : SolvaraMonoSingleton<CoreGameStateController>
{
	public void SaveGameState()
	{
        if (Debug.isDebugBuild) Debug.Log("Saving game");

        // A new object is made when no save exists or the turn number is zero or below. That way a
        // fresh match does not carry over ResumeCount or team 2 data from an earlier save.
        if (PersistentDataController.Instance.SaveGame == null || CoreGameManager.Instance.TurnNumber <= 0)
            PersistentDataController.Instance.SaveGame = new SaveGameState();

        var sgs = PersistentDataController.Instance.SaveGame;

        sgs.Setup = CoreGameManager.Setup;
        sgs.Earnings = CoreGameManager.Earnings;
        sgs.WaveNum = CoreGameManager.Instance.WaveNumber;
        sgs.TurnNum = CoreGameManager.Instance.TurnNumber;
        sgs.ActiveTeamIdx = CoreGameManager.Instance.CurActiveTeamIdx;
        sgs.Team1ActiveUnitIdx = CoreGameManager.Instance.ActiveTeam1Idx;
        sgs.Team2ActiveUnitIdx = CoreGameManager.Instance.ActiveTeam2Idx;
        sgs.Team1CurHp = CoreGameManager.Instance.Team1CurHP;
        sgs.Team1MaxHp = CoreGameManager.Instance.Team1MaxHP;
        sgs.Team2CurHp = CoreGameManager.Instance.Team2CurHP;
        sgs.Team2MaxHp = CoreGameManager.Instance.Team2MaxHP;

		// The buffer is sized to the whole list so slot indices line up with the units. For
		// example, 4 units with slot 2 null give a length-4 array with buf[2] left null.
		UserUnitSaveState[] buf = new UserUnitSaveState[CoreGameManager.Instance.Team1PlayerUnits.Count];
		for (int i = 0; i < CoreGameManager.Instance.Team1PlayerUnits.Count; i++)
		{
			WanJiaQiu wjq = CoreGameManager.Instance.Team1PlayerUnits[i];
			if (wjq == null)
			{
				continue;
			}
			buf[i] = new UserUnitSaveState();
			buf[i].Position = wjq.transform.localPosition;
			buf[i].StatusControl = wjq.StatusControl;
			buf[i].SSCd = wjq.SpecialSkillTurnsBeforeUsable;
		}
        sgs.Team1PlayerUnitsState = buf;

        // Only Duel stores a second player team. Other modes skip it entirely.
        if (CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
        {
		    buf = new UserUnitSaveState[CoreGameManager.Instance.Team2PlayerUnits.Count];
            for (int i = 0; i < CoreGameManager.Instance.Team2PlayerUnits.Count; i++)
            {
                WanJiaQiu wjq = CoreGameManager.Instance.Team2PlayerUnits[i];
                if (wjq == null)
                {
                    continue;
                }
                buf[i] = new UserUnitSaveState();
                buf[i].Position = wjq.transform.localPosition;
                buf[i].StatusControl = wjq.StatusControl;
                buf[i].SSCd = wjq.SpecialSkillTurnsBeforeUsable;
            }
            sgs.Team2PlayerUnitsState = buf;
        }

        CreepUnitSaveState[] cusBuf = new CreepUnitSaveState[CoreGameManager.Instance.CreepUnits.Count];
		for (int i = 0; i < CoreGameManager.Instance.CreepUnits.Count; i++)
		{
            CreepUnit cu = CoreGameManager.Instance.CreepUnits[i];
			if (cu != null)
			{
                cusBuf[i] = new CreepUnitSaveState();
                cusBuf[i].CreepData = cu.AssignedCreepUnitData;
                // Creeps are stored as rounded integer coordinates (x 3.6 becomes 4). Player units
                // and deposits keep their full Vector3 local position.
                cusBuf[i].PosX = Mathf.RoundToInt(cu.transform.localPosition.x);
                cusBuf[i].PosY = Mathf.RoundToInt(cu.transform.localPosition.y);
                cusBuf[i].StatusControl = cu.StatusControl;
                cusBuf[i].CurHp = cu.CurHp;
                cusBuf[i].AttackCds = cu.AttackSkillsCooldown;
			}
			else
			{
                // The array slot is already null by default, so this only keeps the index
                // alignment explicit.
                cusBuf[i] = null;
			}
		}
        sgs.CreepUnitsSaveState = cusBuf;

		DepositsSaveState[] dssBuf = new DepositsSaveState[CoreGameManager.Instance.Deposits.Count];
		for (int i = 0; i < CoreGameManager.Instance.Deposits.Count; i++)
		{
			DepositEntity de = CoreGameManager.Instance.Deposits[i];
			
			if (de != null)
			{
				dssBuf[i] = new DepositsSaveState();
				// Deposits are identified by their GameObject name plus position, not by a data
				// reference.
				dssBuf[i].DepositName = de.name;
				dssBuf[i].Position = de.transform.localPosition;
				dssBuf[i].RemainingDuration = de.Remaining;
			}
		}
		sgs.DepositsSaveState = dssBuf;

        // sgs is already the object held here, so this reassigns the same reference.
        PersistentDataController.Instance.SaveGame = sgs;
    }

}
